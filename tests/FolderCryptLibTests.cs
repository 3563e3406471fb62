/*
 * Tests the library layer beneath the windows. CryptFiler locks a folder into an archive,
 * DecryptFolder writes the decrypted zip to a temp path, and ExtractFromSolidArchive restores
 * files from that temp zip. ToLock describes an AES lock of the Sandbox folder that deletes the
 * originals, Lock runs it recursively, and Opened describes an existing archive by path so that
 * its algorithm comes from metadata. Other tests write crafted zips at Filer.BuildTempDirPath to
 * feed the extractor, or check metadata strings, folder naming, deletion and registry options.
 */
using System;
using System.IO;
using System.Linq;
using FolderCryptLib;
using ICSharpCode.SharpZipLib.Zip;
using LLCryptoLib.Crypto;
using LLCryptoLib.Shred;
using Xunit;

namespace Tests
{
    public class FolderCryptLibTests
    {
        /// <summary>
        /// The sandbox folder to be locked with AES, its originals deleted, without subfolders.
        /// </summary>
        private static ArchiveInfo ToLock(Sandbox box, string password)
        {
            ArchiveInfo archive = new ArchiveInfo(box.Root, box.Folder, true);
            archive.Password = password;
            // The algorithm is set here explicitly, while an opened archive takes it from its
            // metadata instead.
            archive.Metadata.Algorithm = StreamAlgorithmFactory.Create("AES");
            archive.DeleteOriginal = true;
            return archive;
        }

        private static ArchiveInfo Lock(CryptFiler filer, Sandbox box, string password)
        {
            ArchiveInfo archive = ToLock(box, password);
            archive.Recurse = true;
            // The error message is passed as the assertion text, so a failed lock shows why it
            // failed.
            Assert.True(filer.EncryptFolder(archive, null), filer.ErrorMessage);
            return archive;
        }

        /// <summary>
        /// An archive opened by name only: the algorithm comes from its metadata.
        /// </summary>
        private static ArchiveInfo Opened(string archivePath, string password)
        {
            ArchiveInfo archive = new ArchiveInfo(archivePath, new CryptFileInfo(Path.GetDirectoryName(archivePath), true));
            archive.Password = password;
            return archive;
        }

        [Fact]
        public void LocksAFolderWithMetadataThenListsExtractsOneFileAndRestoresAll()
        {
            using (Sandbox box = new Sandbox())
            {
                string[] before = Sandbox.Snapshot(box.Folder);
                CryptFiler filer = CryptFilerFactory.CreateFiler();
                ArchiveInfo locked = Lock(filer, box, "secret pass");
                Assert.False(Directory.Exists(box.Folder));
                // The ArchiveInfo's string form must not contain the password.
                Assert.DoesNotContain("secret pass", locked.ToString());
                // The metadata string is semicolon separated: algorithm, file count, kind and
                // initial folder. The sandbox's three files give the 3.
                Assert.Equal("AES;3;Folder;" + box.Root, filer.GetMetadata(locked.FullName).ToString());

                ArchiveInfo archive = Opened(locked.FullName, "secret pass");
                // DecryptFolder returns the path of the decrypted temp zip. The next test shows it
                // returns null when it fails.
                string temp = filer.DecryptFolder(archive, null);
                Assert.NotNull(temp);
                // Entry names are relative and use forward slashes, with the subfolder included.
                Assert.Equal(new[] { "a.txt", "b.bin", "sub/c.txt" },
                    new ArchiveViewer(temp).GetArchiveEntries().Select(e => e.Name).OrderBy(n => n));

                string one = Path.Combine(box.Root, "one");
                Directory.CreateDirectory(one);
                // Extracting a single entry flattens it, so sub/c.txt lands as one/c.txt.
                Assert.True(filer.ExtractFileFromSolidArchive("sub/c.txt", locked.FullName, one));
                Assert.Equal("gamma in a subfolder", File.ReadAllText(Path.Combine(one, "c.txt")));
                // Non-recursive Directory.Delete throws if the folder is missing or not empty.
                // This line therefore also checks that the single-file extraction left an empty
                // sub folder under Filer.TempDir.
                Directory.Delete(Path.Combine(Filer.TempDir, "sub"));

                // The full restore must recreate the folder exactly and remove the temp zip.
                Assert.True(filer.ExtractFromSolidArchive(archive, null), filer.ErrorMessage);
                Assert.Equal(before, Sandbox.Snapshot(box.Folder));
                Assert.False(File.Exists(temp));
            }
        }

        [Fact]
        public void AWrongPasswordGivesNoArchiveAndNothingToExtract()
        {
            using (Sandbox box = new Sandbox())
            {
                CryptFiler filer = CryptFilerFactory.CreateFiler();
                ArchiveInfo locked = Lock(filer, box, "secret pass");
                ArchiveInfo archive = Opened(locked.FullName, "not the pass");

                // A wrong password gives no temp zip, so the restore fails too. The archive stays
                // and no folder reappears.
                Assert.Null(filer.DecryptFolder(archive, null));
                Assert.False(filer.ExtractFromSolidArchive(archive, null));
                Assert.False(Directory.Exists(box.Folder));
                Assert.True(File.Exists(locked.FullName));
            }
        }

        [Fact]
        public void MetadataStringIsReadBackAndAShortOneIsInvalid()
        {
            // The path is only stored as text here, and nothing on disk is touched.
            CryptFileInfo info = new CryptFileInfo("/data", true);
            info.Algorithm = StreamAlgorithmFactory.Create("TripleDES");
            info.NrOfFiles = 7;
            info.CompressionLevel = 5;

            // Parsing the string form back must restore every field set above.
            CryptFileInfo read = new CryptFileInfo(info.ToString());
            Assert.True(read.IsValid);
            Assert.Equal("TripleDES", read.Algorithm.ToString());
            Assert.Equal(7, read.NrOfFiles);
            Assert.True(read.IsFolder);
            Assert.Equal("/data", read.InitialDirectory);
            Assert.Equal(5, read.CompressionLevel);

            // With the initial directory set to the text Unknown, the compression level must still
            // read back.
            info.InitialDirectory = "Unknown";
            Assert.Equal(5, new CryptFileInfo(info.ToString()).CompressionLevel);

            // A string with only two fields, or with an algorithm name the factory does not know,
            // is invalid.
            Assert.False(new CryptFileInfo("AES;3").IsValid);
            Assert.False(new CryptFileInfo("NoSuchAlgorithm;3;File").IsValid);
        }

        [Fact]
        public void CustomFolderNamesCollectSuffixesUntilTheyRunOut()
        {
            using (Sandbox box = new Sandbox())
            {
                string archive = box.Folder + ".crypt";
                // Each call must give a name different from those already made. The expected list
                // pins the exact four names, and a fifth call throws FolderCryptException.
                string[] made = Enumerable.Range(0, 4).Select(i => Filer.MakeCustomFolderForFiles(archive).Name).ToArray();
                Assert.Equal(new[] { "docs01", "docs010A", "docs010AAX", "docs010AAXi8" }, made);
                Assert.Throws<FolderCryptException>(() => Filer.MakeCustomFolderForFiles(archive));
            }
        }

        [Fact]
        public void AMissingTempArchiveOrAnEntryOutsideTheDestinationIsRefused()
        {
            using (Sandbox box = new Sandbox())
            {
                CryptFiler filer = CryptFilerFactory.CreateFiler();
                ArchiveInfo archive = Opened(Path.Combine(box.Root, "evil.crypt"), "x");
                // No temp zip exists yet for evil.crypt, so the restore fails at once.
                Assert.False(filer.ExtractFromSolidArchive(archive, null));

                // A hand-made zip is written at the temp path the extractor reads. NameTransform
                // null keeps ../ in the entry name.
                using (ZipOutputStream zip = new ZipOutputStream(File.Create(Filer.BuildTempDirPath(archive.FullName))))
                {
                    zip.NameTransform = null;
                    zip.PutNextEntry(new ZipEntry("../escaped.txt"));
                    zip.Write(new byte[] { 1, 2, 3 }, 0, 3);
                }
                Assert.False(filer.ExtractFromSolidArchive(archive, null));
                // The entry pointing above the target folder is refused, and nothing is written
                // into Root.
                Assert.False(File.Exists(Path.Combine(box.Root, "escaped.txt")));
            }
        }

        [Fact]
        public void AFileThatCannotBeReadFailsTheLockAndKeepsTheFolder()
        {
            using (Sandbox box = new Sandbox())
            {
                string[] before = Sandbox.Snapshot(box.Folder);
                // b.bin is held open without sharing, so reading it during the lock fails.
                using (File.Open(Path.Combine(box.Folder, "b.bin"), FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // Both the recursive and the flat lock must fail and report a message.
                    foreach (bool recurse in new[] { true, false })
                    {
                        CryptFiler filer = CryptFilerFactory.CreateFiler();
                        ArchiveInfo archive = ToLock(box, "secret pass");
                        archive.Recurse = recurse;
                        Assert.False(filer.EncryptFolder(archive, null));
                        Assert.NotEmpty(filer.ErrorMessage);
                    }
                }
                // Neither failed attempt may have deleted or changed any original.
                Assert.Equal(before, Sandbox.Snapshot(box.Folder));
            }
        }

        [Fact]
        public void ANonRecursiveLockShredsTheFilesItHoldsAndKeepsTheSubfolders()
        {
            using (Sandbox box = new Sandbox())
            {
                string[] before = Sandbox.Snapshot(box.Folder);
                CryptFiler filer = CryptFilerFactory.CreateFiler();
                ArchiveInfo archive = ToLock(box, "secret pass");
                // Recurse stays false from ToLock, so only the top-level files are archived and
                // then shredded.
                archive.Shredding = AvailableShred.Ruthless;
                Assert.True(filer.EncryptFolder(archive, null), filer.ErrorMessage);
                // Only sub/c.txt remains in the snapshot, with its content unchanged.
                Assert.Equal(new[] { "/sub/c.txt=" + Convert.ToBase64String(File.ReadAllBytes(Path.Combine(box.Folder, "sub", "c.txt"))) },
                    Sandbox.Snapshot(box.Folder));

                ArchiveInfo opened = Opened(archive.FullName, "secret pass");
                Assert.NotNull(filer.DecryptFolder(opened, null));
                Assert.True(filer.ExtractFromSolidArchive(opened, null), filer.ErrorMessage);
                // Restoring puts a.txt and b.bin back beside the kept subfolder, matching the
                // first snapshot.
                Assert.Equal(before, Sandbox.Snapshot(box.Folder));
            }
        }

        [Fact]
        public void DirectoryEntriesAreExtractedAndADamagedEntryFailsTheExtraction()
        {
            using (Sandbox box = new Sandbox())
            {
                CryptFiler filer = CryptFilerFactory.CreateFiler();
                // made.crypt holds no real archive, so only the temp zip at its path matters. The
                // restore target is Root/made.
                ArchiveInfo archive = Opened(Path.Combine(box.Root, "made.crypt"), "x");
                string temp = Filer.BuildTempDirPath(archive.FullName);
                // Writes each name as a Stored entry, so its data lies uncompressed in the file.
                // It then returns the zip's bytes so they can be altered.
                Func<string[], byte[]> zipOf = names =>
                {
                    using (ZipOutputStream zip = new ZipOutputStream(File.Create(temp)))
                        foreach (string name in names)
                        {
                            zip.PutNextEntry(new ZipEntry(name) { CompressionMethod = CompressionMethod.Stored });
                            byte[] data = System.Text.Encoding.ASCII.GetBytes("data of " + name);
                            zip.Write(data, 0, data.Length);
                        }
                    return File.ReadAllBytes(temp);
                };

                // A directory entry is followed by a file inside it, and both must come out under
                // made.
                zipOf(new[] { "dir/", "dir/d.txt" });
                Assert.True(filer.ExtractFromSolidArchive(archive, null), filer.ErrorMessage);
                Assert.Equal("data of dir/d.txt", File.ReadAllText(Path.Combine(box.Root, "made", "dir", "d.txt")));

                byte[] bytes = zipOf(new[] { "e.txt", "f.txt" });
                // Adds one to the first byte of e.txt's stored data, so it no longer matches the
                // CRC kept for that entry.
                bytes[System.Text.Encoding.ASCII.GetString(bytes).IndexOf("data of e.txt")]++;
                File.WriteAllBytes(temp, bytes);
                Assert.False(filer.ExtractFromSolidArchive(archive, null));

                bytes = zipOf(new[] { "e.txt", "f.txt" });
                // Finds the second local header signature, P K 3. The search starts at 1 to skip
                // the first header at offset 0, and it stops 4 bytes before the end to keep i + 2
                // in range.
                int second = Enumerable.Range(1, bytes.Length - 4).First(i => bytes[i] == 'P' && bytes[i + 1] == 'K' && bytes[i + 2] == 3);
                // Offset 6 of a local header is the general-purpose flag field, and inverting it
                // damages the header of f.txt.
                bytes[second + 6] ^= 0xFF;
                File.WriteAllBytes(temp, bytes);
                Assert.False(filer.ExtractFromSolidArchive(archive, null));
            }
        }

        [Fact]
        public void DeleterRemovesReadOnlyFilesAndShredsWholeFolders()
        {
            using (Sandbox box = new Sandbox())
            {
                string file = Path.Combine(box.Folder, "a.txt");
                // A read-only file must still be removed when no shredding is chosen.
                File.SetAttributes(file, FileAttributes.ReadOnly);
                new Deleter(AvailableShred.NoShred).DeleteAll(new[] { file });
                Assert.False(File.Exists(file));

                // Ruthless shredding of the whole folder must return true and remove it.
                Assert.True(new Deleter(AvailableShred.Ruthless).DeleteFolderRecurse(new DirectoryInfo(box.Folder), null));
                Assert.False(Directory.Exists(box.Folder));
            }
        }

        [Fact]
        public void OptionsAreKeptInTheRegistry()
        {
            using (RegistryGuard reg = new RegistryGuard(@"GarreZa Software\Folder Crypt\Options"))
            {
                // With both values removed, the defaults read back as encryption 1 and metadata
                // on.
                reg.Set("Encryption", null);
                reg.Set("MetadataEnabled", null);
                Options options = Config.RegistryOptions;
                Assert.Equal(1, options.EncryptionAlgo);
                Assert.True(options.AreMetadataEnabled);

                options.EncryptionAlgo = 3;
                options.AreMetadataEnabled = false;
                // The setter writes through to the registry at once, so Encryption now holds 3.
                Assert.Equal(3, reg.Get("Encryption"));
                Assert.Equal(3, options.EncryptionAlgo);
                Assert.False(options.AreMetadataEnabled);
            }
        }
    }
}
