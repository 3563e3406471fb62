/*
 * Packs folders into zip archives and unpacks them again, using SharpZipLib streams. Archiving
 * creates a new archive, walks one folder or a whole tree, writes each file as an entry named
 * relative to the starting folder, and then finishes and closes the archive. Extraction reads
 * entries one after another, checks that each target path stays under the destination folder, and
 * copies the entry data to disk. The file count and the last error text live in instance fields
 * that each pass overwrites, so NumberOfFiles and LastError describe only the most recent call.
 */
using System;
using System.IO;
using LLCryptoLib;
using ICSharpCode.SharpZipLib.Zip;

namespace FolderCryptLib
{
    public sealed class Archiver
    {
        /// <summary>
        /// Buffer size used only when copying entry data out of an archive; writing into an archive
        /// uses a separate 4096-byte buffer.
        /// </summary>
        private const int CHUNK_SIZE = 16384; // 16K
        /// <summary>
        /// Reset by CreateEmptyArchive and by ExtractFiles. Archiving increments it once per file
        /// across all recursive calls. Extraction sets it to the number of entries read, or to -1
        /// when an exception ends the pass.
        /// </summary>
        private int nrFiles;
        /// <summary>
        /// Shared by every method and never appended to. GetNextEntry empties it after each
        /// successful read, and a completed entry copy empties it too, so it holds only the most
        /// recent failure.
        /// </summary>
        private string errorMessage;

        internal Archiver()
        {
            errorMessage = String.Empty;
        }

        internal int NumberOfFiles { get { return nrFiles; } }
        internal string LastError { get { return errorMessage; } }

        /// <summary>
        /// Adds only the files directly inside pathname; subfolders are left to the recursive
        /// SaveIntoArchive. A ZipException is logged and kept as LastError, and the remaining files
        /// in this folder are skipped. Any other exception, including one from Directory.GetFiles,
        /// reaches the caller.
        /// </summary>
        internal void AppendDirToArchive(ZipOutputStream zfs, string pathname, CallbackPoint callback, string initialDir)
        {
            string[] filenames = Directory.GetFiles(pathname);

            try
            {
                for (int i = 0; i < filenames.Length; i++)
                {
                    lock (this)
                    {
                        string entryName = filenames[i];
                        // A file path that starts with initialDir gets a relative entry name. For
                        // example, with initialDir C:\data, the file C:\data\sub\a.txt yields
                        // "\sub\a.txt", which ZipEntry.CleanName then normalises. Any other file
                        // keeps its full path as the entry name.
                        if (filenames[i].IndexOf(initialDir) == 0)
                        {
                            entryName = ZipEntry.CleanName(filenames[i].Substring(initialDir.Length));
                        }

                        ++nrFiles;
                        // The callback runs before the file is written and receives the running
                        // total for the whole archive, not the index within this folder.
                        if (callback != null)
                            callback(nrFiles, null);

                        ZipEntry entry = new ZipEntry(entryName);

                        // Get the file last write time before adding it t the archive
                        DateTime fTime = new FileInfo(filenames[i]).LastWriteTime;
                        entry.DateTime = fTime;

                        // PutNextEntry ends the previous entry, so every Write that follows
                        // belongs to this file until the next entry starts.
                        zfs.PutNextEntry(entry);

                        byte[] buffer = new byte[4096];

                        int bytesRead;

                        long inputCount = 0;
                        using (FileStream inputFile = File.OpenRead(filenames[i]))
                        {
                            long totalSize = inputFile.Length;
                            {
                                // The loop stops once the length read at open time has been
                                // copied, so it ends even if the file grows while being copied,
                                // or at its end if it shrinks.
                                while (inputCount < totalSize)
                                {
                                    bytesRead = inputFile.Read(buffer, 0, 4096);
                                    if (bytesRead == 0)
                                        break;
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
                // The error is swallowed here. The SaveIntoArchive overloads therefore return
                // normally and keep recursing into other folders, and callers must check LastError
                // to notice it.
                Filer.Log(Strings.S00002 + e.Message);
                errorMessage = e.Message;
            }
        }

        /// <summary>
        /// An error from creating or filling the archive is kept as LastError and thrown on to the
        /// caller; an archive that was created is closed first.
        /// </summary>
        internal void SaveIntoArchive(string archivename, string pathname,
            CallbackPoint callback, int compressionLevel)
        {
            ZipOutputStream zipOutStream = null;

            try
            {
                zipOutStream = CreateEmptyArchive(archivename, compressionLevel);
                // Only the top-level files of pathname are archived. Subfolders are not walked,
                // unlike the DirectoryInfo overload.
                AppendDirToArchive(zipOutStream, pathname, callback, pathname);
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                throw;
            }
            finally
            {
                // Closing in finally also runs after an error, so a partly filled archive is still
                // finished and closed before the exception reaches the caller.
                if (zipOutStream != null)
                    CloseArchive(zipOutStream);
            }
        }

        /// <summary>
        /// Archives the whole tree under di, with entry names relative to di.FullName. A missing
        /// folder throws before any archive file is created.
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
            catch (Exception e)
            {
                errorMessage = e.Message;
                throw;
            }
            finally
            {
                if (archive != null)
                    CloseArchive(archive);
            }
        }

        /// <summary>
        /// Returns true only when every entry was written and the entry reader did not fail. The
        /// callback receives the 1-based number of the entry about to be extracted. A null BasePath
        /// throws before the temporary archive file is opened.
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

            // Opened outside the try block, so a missing or locked TempFilename throws straight to
            // the caller and nrFiles stays at 0.
            ZipInputStream s = new ZipInputStream( File.OpenRead( archive.TempFilename ) );
            try
            {
                ZipEntry theEntry;

                // GetNextEntry returns null both at the end of the archive and on a ZipException;
                // only the latter leaves an error message, and then the extraction failed.
                while ( ( theEntry = GetNextEntry( ref s ) ) != null ) 
                {
                    ++value;
                    if(cbp != null)
                        cbp(value, null); 
                    string temp = UnzipFile(destinationDir, ref s, theEntry);
                    if (temp == null)
                        ok = false;
                }
                // A clean end of the archive leaves errorMessage empty, because GetNextEntry
                // clears it on success. Text here therefore means the last read failed and later
                // entries were never reached.
                if (errorMessage.Length > 0)
                    ok = false;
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
        /// Returns the full path of the written file (its folder for a directory entry), or null
        /// when the entry would land outside directoryName, is not written or no file exists
        /// afterwards.
        /// </summary>
        private string UnzipFile(string directoryName, ref ZipInputStream s, ZipEntry theEntry)
        {
            // For entry "docs/a.txt" and directoryName C:\out, pathname is C:\out\docs and
            // targetPath is C:\out\docs\a.txt. An entry named "../x.txt" resolves to C:\x.txt and
            // is rejected without reading its data.
            string directoryPath = Path.GetDirectoryName(theEntry.Name);
            string pathname = Path.Combine(directoryName, directoryPath);

            string targetPath = Path.Combine(pathname, Path.GetFileName(theEntry.Name));
            if (!IsInsideDirectory(directoryName, targetPath))
            {
                Filer.Log(">>> " + theEntry.Name + ": entry path is outside the destination directory.");
                errorMessage = theEntry.Name + ": entry path is outside the destination directory.";
                return null;
            }

            // When the folder could not be created, nothing has been read from the entry yet, so
            // it is written once more after a busy wait of about 200 ms. A failed copy has used up
            // the entry, and the entry fails.
            bool written = WriteUnzippedFile(ref s, theEntry, pathname);
            if (!written && !Directory.Exists(pathname))
            {
                long starttime = System.Environment.TickCount;
                do
                {
                } while (System.Environment.TickCount - starttime < 200);
                written = WriteUnzippedFile(ref s, theEntry, pathname);
            }

            // A directory entry has no file name; its folder is all there is to write.
            string filename = Path.GetFileName(theEntry.Name);
            string fullpath = Path.Combine(pathname, filename);
            if (!written || (filename.Length > 0 && !File.Exists(fullpath)))
                fullpath = null;

            return fullpath;
        }

        /// <summary>
        /// Resolves both paths in full, which collapses "..", and gives both a trailing separator.
        /// That way C:\out2 is not taken as inside C:\out, because "C:\out2\" does not start with
        /// "C:\out\", while the base folder itself does count as inside. The comparison ignores
        /// case, and an empty argument stands for the current directory.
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

        /// <summary>
        /// Returns null both at the end of the archive and on a ZipException. Only the exception
        /// leaves text in errorMessage; a successful read clears it.
        /// </summary>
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

        /// <summary>
        /// Finds the first entry whose name equals filepath, with backslashes turned into forward
        /// slashes so that "sub\a.txt" matches "sub/a.txt". It extracts that entry under the
        /// archive's own folder, keeping the entry's subfolder, and returns the written path. It
        /// returns null when no entry matches or extraction fails.
        /// </summary>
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
                    if (filepath.IndexOf("\\") > 0)
                        filepath = filepath.Replace("\\", "/");
                    if (filename == filepath)
                    {
                        fullpath = UnzipFile(Path.GetDirectoryName(archiveFile), ref s, theEntry);
                        break;
                    }
                }
                // A null entry here means the loop ran out of entries without finding a match.
                if (theEntry == null)
                    errorMessage = filepath + ": " + Strings.S00058;
                Filer.Log(Strings.S00005 + filepath);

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
        /// Checks only that the file exists and has a size above zero. The content is never opened
        /// or parsed as a zip.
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
        /// Creates the target folder if needed, then copies the entry data to a file named after
        /// the last part of the entry name. It returns true once the stream reports the end of the
        /// entry, or at once for a directory entry. It returns false when the folder cannot be
        /// created or the copy throws an IOException or ZipException.
        /// </summary>
        internal bool WriteUnzippedFile(ref ZipInputStream s, ZipEntry entry, string directoryName)
        {
            bool rv = false;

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
            // Locks on the same object as AppendDirToArchive, so writing an entry and adding files
            // to an archive on one Archiver never overlap.
            lock (this)
            {
                FileStream streamWriter = null;
                // A directory entry has no file name: its folder, created above, is the result.
                rv = entryFilename.Length == 0;
                if (!rv)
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
                        // The entry is saved under a fixed name in the same folder, keeping the
                        // original extension.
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
                            // Read returns 0 only at the end of this entry's data. That is the
                            // sole way to reach rv = true.
                            int size = s.Read(data, 0, data.Length);
                            if (size > 0)
                            {
                                streamWriter.Write(data, 0, size);
                            }
                            else
                            {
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

        /// <summary>
        /// Resets the file counter for a new archive. File.Create replaces any existing file of
        /// that name. The compression level is passed to SetLevel unchanged.
        /// </summary>
        private ZipOutputStream CreateEmptyArchive(string archivename, int compressionLevel)
        {
            nrFiles = 0;
            ZipOutputStream zipOutStream = new ZipOutputStream(File.Create(archivename));
            zipOutStream.SetLevel(compressionLevel);

            string dirname = Path.GetFileNameWithoutExtension(archivename);
            Filer.Log(Strings.S00014 + dirname);
            Filer.Log(Strings.S00015 + " = " + compressionLevel);

            return zipOutStream;
        }

        /// <summary>
        /// Finish writes the zip central directory, which the archive needs to be readable, and
        /// Close then releases the underlying file.
        /// </summary>
        private static void CloseArchive(ZipOutputStream zfs)
        {
            if (zfs == null)
                throw new ArgumentNullException("zfs");

            zfs.Finish();
            zfs.Close();
        }

        /// <summary>
        /// Depth-first walk: the files of di come first, then each subfolder in turn. Every level
        /// passes the same initialDir, so a file two levels down is still named relative to the top
        /// folder.
        /// </summary>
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
