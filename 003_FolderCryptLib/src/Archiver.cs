using System;
using System.IO;
using LLCryptoLib;
using ICSharpCode.SharpZipLib.Zip;

namespace FolderCryptLib
{
    /// <summary>
    /// Packs a folder tree into a zip stream and unpacks archives back to disk, keeping the file
    /// count and the last error message for callers to read afterwards.
    /// </summary>
    public sealed class Archiver
    {
        private const int CHUNK_SIZE = 16384; // 16K
        private int nrFiles;
        private string errorMessage;

        internal Archiver()
        {
            errorMessage = String.Empty;
        }

        internal int NumberOfFiles { get { return nrFiles; } }
        internal string LastError { get { return errorMessage; } }

        /// <summary>
        /// Adds only the files directly inside pathname, not its subfolders. Entry names are made
        /// relative to initialDir when the path starts with it; otherwise the full path is used as
        /// the entry name.
        /// </summary>
        internal void AppendDirToArchive(ZipOutputStream zfs, string pathname, CallbackPoint callback, string initialDir)
        {
            string[] filenames = Directory.GetFiles(pathname);

            try
            {
                for (int i = 0; i < filenames.Length; i++)
                {
                    // The lock keeps nrFiles and the entry being written consistent if the same
                    // Archiver is shared between threads.
                    lock (this)
                    {
                        string entryName = filenames[i];
                        // IndexOf returning 0 means the path starts with initialDir, so stripping
                        // initialDir.Length characters leaves the relative part.
                        if (filenames[i].IndexOf(initialDir) == 0)
                        {
                            entryName = ZipEntry.CleanName(filenames[i].Substring(initialDir.Length));
                        }

                        // The callback receives a running count that starts at 1, since nrFiles is
                        // reset to zero in CreateEmptyArchive.
                        ++nrFiles;
                        if (callback != null)
                            callback(nrFiles, null);

                        ZipEntry entry = new ZipEntry(entryName);

                        // Get the file last write time before adding it t the archive
                        DateTime fTime = new FileInfo(filenames[i]).LastWriteTime;
                        entry.DateTime = fTime;

                        zfs.PutNextEntry(entry);

                        byte[] buffer = new byte[4096];

                        int bytesRead;

                        long inputCount = 0;
                        using (FileStream inputFile = File.OpenRead(filenames[i]))
                        {
                            long totalSize = inputFile.Length;
                            {
                                // The loop stops once the length read at open time has been
                                // copied, so it ends even if the file grows while being copied.
                                while (inputCount < totalSize)
                                {
                                    bytesRead = inputFile.Read(buffer, 0, 4096);
                                    zfs.Write(buffer, 0, bytesRead);
                                    inputCount = inputCount + bytesRead;
                                }
                            }
                        }
                        Filer.Log(Strings.S00001 + entryName);
                    }
                }
            }
            catch (ZipException e)
            {
                Filer.Log(Strings.S00002 + e.Message);
                errorMessage = e.Message;
            }
        }

        /// <summary>
        /// Errors from creating or filling the archive are swallowed here. If CreateEmptyArchive
        /// throws, CloseArchive receives null and throws ArgumentNullException out of the finally
        /// block.
        /// </summary>
        internal void SaveIntoArchive(string archivename, string pathname,
            CallbackPoint callback, int compressionLevel)
        {
            ZipOutputStream zipOutStream = null;

            try
            {
                zipOutStream = CreateEmptyArchive(archivename, compressionLevel);
                AppendDirToArchive(zipOutStream, pathname, callback, pathname);
            }
            catch (Exception)
            {
            }
            finally
            {
                CloseArchive(zipOutStream);
            }
        }

        /// <summary>
        /// Unlike the string overload, this one also walks subdirectories, with all entry names
        /// relative to di.FullName.
        /// </summary>
        internal void SaveIntoArchive(string archivename, DirectoryInfo di, 
            CallbackPoint cbp, int compressionLevel)
        {
            if (!di.Exists)
                throw new ArgumentException(Strings.S00003 + di.FullName);

            ZipOutputStream archive = null;
            try
            {
                archive = CreateEmptyArchive(archivename, compressionLevel);
                SaveIntoArchive(archive, di, cbp, di.FullName);
            }
            catch (Exception)
            {
            }
            finally
            {
                CloseArchive(archive);
            }
        }

        /// <summary>
        /// Returns false if any entry fails or an exception is thrown. On an exception nrFiles is
        /// set to -1; otherwise it holds the number of entries visited.
        /// </summary>
        internal bool ExtractFiles(ArchiveInfo archive, CallbackPoint cbp)
        {
            bool ok = true;
            int value = 0;
            nrFiles = 0;
            
            string destinationDir = archive.BasePath;
            if( destinationDir == null)
            {
                throw new ArgumentException("Archiver.ExtractFiles: " +
                    "Destination Directory cannot be null.");
            }

            ZipInputStream s = new ZipInputStream( File.OpenRead( archive.TempFilename ) );
            try
            {
                ZipEntry theEntry;

                // GetNextEntry returns null both at the end of the archive and on a ZipException,
                // so a damaged entry ends the loop quietly.
                while ( ( theEntry = GetNextEntry( ref s ) ) != null ) 
                {
                    if(cbp != null)
                        cbp(++value, null); 
                    string temp = UnzipFile(destinationDir, ref s, theEntry);
                    if (temp == null)
                        ok = false;
                }
                nrFiles = value;

            }
            catch (Exception e)
            {
                nrFiles = -1;
                Filer.Log(Strings.S00002 + e.Message);
                errorMessage = e.Message;
                ok = false;
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }

            return ok;
        }

        /// <summary>
        /// Returns the full path of the written file, or null when the entry would land outside
        /// directoryName or no file exists afterwards.
        /// </summary>
        private string UnzipFile(string directoryName, ref ZipInputStream s, ZipEntry theEntry)
        {
            string directoryPath = Path.GetDirectoryName(theEntry.Name);
            string pathname = Path.Combine(directoryName, directoryPath);

            string targetPath = Path.Combine(pathname, Path.GetFileName(theEntry.Name));
            // Rejects entry names such as "..\x" that would resolve outside the destination
            // directory.
            if (!IsInsideDirectory(directoryName, targetPath))
            {
                Filer.Log(">>> " + theEntry.Name + ": entry path is outside the destination directory.");
                errorMessage = theEntry.Name + ": entry path is outside the destination directory.";
                return null;
            }

            // On failure the entry is written once more after a busy wait of about 200 ms. The
            // retry's result is not checked; only File.Exists decides the return value.
            if (!WriteUnzippedFile(ref s, theEntry, pathname))
            {
                long endtime = System.Environment.TickCount;
                do
                {
                } while (System.Environment.TickCount - endtime < 200);
                WriteUnzippedFile(ref s, theEntry, pathname);
            }

            string filename = Path.GetFileName(theEntry.Name);
            string fullpath = Path.Combine(pathname, filename);
            if (!File.Exists(fullpath))
                fullpath = null;

            return fullpath;
        }

        /// <summary>
        /// Both paths get a trailing separator so that "C:\out" does not match "C:\outside\f" by
        /// prefix. The comparison ignores case.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            string separator = Path.DirectorySeparatorChar.ToString();
            string root = Path.GetFullPath(String.IsNullOrEmpty(baseDir) ? "." : baseDir);
            string full = Path.GetFullPath(String.IsNullOrEmpty(path) ? "." : path);
            if (!root.EndsWith(separator))
                root += separator;
            if (!full.EndsWith(separator))
                full += separator;
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private ZipEntry GetNextEntry(ref ZipInputStream s)
        {
            ZipEntry entry = null;

            try
            {
                entry = s.GetNextEntry();
                errorMessage = String.Empty;
            }
            catch (ZipException e)
            {
                string consoleString = string.Format(Strings.S00058, " ", e.Message);
                Filer.Log(consoleString);
                errorMessage = consoleString;
            }

            return entry;
        }

        internal string ExtractFileFromArchive(string archiveFile, string filepath)
        {
            string fullpath = null;
            ZipInputStream s = null;

            try
            {
                s = new ZipInputStream(File.OpenRead(archiveFile));

                ZipEntry theEntry;

                while ((theEntry = s.GetNextEntry()) != null)
                {
                    string filename = theEntry.Name;
                    // Archive entry names use "/". A backslash at index 0 is left unconverted
                    // because the test is > 0.
                    if (filepath.IndexOf("\\") > 0)
                        filepath = filepath.Replace("\\", "/");
                    if (filename == filepath)
                    {
                        fullpath = UnzipFile(Path.GetDirectoryName(archiveFile), ref s, theEntry);
                        break;
                    }
                }
                // If no entry matched, theEntry is null here and the NullReferenceException is
                // caught and logged below.
                Filer.Log(Strings.S00005 + theEntry.Name);

            }
            catch (Exception e)
            {
                Filer.Log(e.Message);
                errorMessage = e.Message;
            }
            finally
            {
                if (s != null)
                    s.Close();
            }

            return fullpath;
        }

        /// <summary>
        /// Only checks that the file exists and is not empty; it does not check the archive's
        /// contents.
        /// </summary>
        internal static bool Verify(string archivepath)
        {
            bool ok = false;

            FileInfo fi = new FileInfo(archivepath);
            if (fi.Exists && fi.Length > 0)
                ok = true;

            return ok;
        }

        /// <summary>
        /// Writes the current entry's data into directory using only the entry's file name, so the
        /// folder part of the name must already be in directory.
        /// </summary>
        internal bool WriteUnzippedFile(ref ZipInputStream s, ZipEntry entry, string directory)
        {
            bool rv = false;

            string directoryName = directory;
            string entryFilename = Path.GetFileName(entry.Name);

            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
                if (!Directory.Exists(directoryName))
                {
                    errorMessage = "Can't create output directory";
                    return false;
                }
            }

            string fullpath = Path.Combine(directoryName, entryFilename);
            lock (this)
            {
                FileStream streamWriter = null;
                if (fullpath.Length > 0)
                {
                    try
                    {
                        streamWriter = File.Create(fullpath);
                    }
                    catch (PathTooLongException)
                    {
                        Filer.Log(Strings.S00008);

                        // Reduce the size of the path name and THEN create the file
                        fullpath = fullpath.Substring(0, 240) + Path.GetExtension(fullpath);
                        streamWriter = File.Create(fullpath);
                        Filer.Log(Strings.S00009 + fullpath);
                        errorMessage = Strings.S00009 + fullpath;
                    }
                    catch (ArgumentException)
                    {
                        // Filename contains invalid characters
                        Filer.Log(">>> " + fullpath + Strings.S00010);
                        // Every entry with invalid characters in the same folder maps to this one
                        // name, so a later one overwrites an earlier one.
                        fullpath = directoryName + "\\InvalidCharsFound" + Path.GetExtension(fullpath);
                        streamWriter = File.Create(fullpath);
                        Filer.Log(">>> " + Strings.S00011 + fullpath);
                        errorMessage = Strings.S00011 + fullpath;
                    }

                    try
                    {
                        byte[] data = new byte[CHUNK_SIZE];

                        while (true)
                        {
                            int size = s.Read(data, 0, data.Length);
                            if (size > 0)
                            {
                                streamWriter.Write(data, 0, size);
                            }
                            else
                            {
                                // A zero-byte read means the entry is fully copied, which is the
                                // only path that returns true.
                                errorMessage = String.Empty;
                                rv = true;
                                break;
                            }
                        }
                        Filer.Log(Strings.S00013 + fullpath);
                    }
                    catch (IOException)
                    {
                        Filer.Log(">>> " + Strings.S00012 + fullpath + ": IOException.");
                        errorMessage = Strings.S00012 + fullpath + ": IOException.";
                    }
                    catch (ZipException e)
                    {
                        Filer.Log(">>> " + Strings.S00012 + fullpath + ": " + e.Message);
                        errorMessage = Strings.S00012 + fullpath + ": " + e.Message;
                    }
                    finally
                    {
                        streamWriter.Close();
                    }
                }
            }

            return rv;
        }

        private ZipOutputStream CreateEmptyArchive(string archivename, int compressionLevel)
        {
            nrFiles = 0;
            ZipOutputStream zipOutStream = null;

            zipOutStream = new ZipOutputStream(File.Create(archivename));
            zipOutStream.SetLevel(compressionLevel);

            string dirname = Path.GetFileNameWithoutExtension(archivename);
            Filer.Log(Strings.S00014 + dirname);
            Filer.Log(Strings.S00015 + " = " + compressionLevel);

            return zipOutStream;
        }

        /// <summary>
        /// Finish writes the zip central directory before Close. Passing null throws.
        /// </summary>
        private static void CloseArchive(ZipOutputStream zfs)
        {
            if (zfs == null)
                throw new ArgumentNullException("zfs");

            zfs.Finish();
            zfs.Close();
        }

        private void SaveIntoArchive(ZipOutputStream archive, DirectoryInfo di, 
            CallbackPoint cbp, string initialDir)
        {

            AppendDirToArchive(archive, di.FullName, cbp, initialDir);

            // recursion 
            DirectoryInfo[] d = di.GetDirectories();
            foreach (DirectoryInfo dir in d)
            {
                SaveIntoArchive(archive, dir, cbp, initialDir);
            }
        }
    }
}
