using System;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Windows.Forms;

using LLCryptoLib;
using LLCryptoLib.Crypto;
using LLCryptoLib.Shred;
using AxsUtils;
using AxsUtils.Win32;

namespace FolderCryptLib
{
    /// <summary>
    /// The base class to be used when encrypting/decrypting
    /// </summary>
    public abstract class Filer
    {
        /// <summary>
        /// Holds the text of the last failure, for callers to read after a false return. It starts
        /// as the "no error" resource string and is never reset on success.
        /// </summary>
        protected string errorMsg;
        /// <summary>
        /// This class never assigns zip; a derived class must set it before CreateSolidArchive or
        /// Encrypt runs.
        /// </summary>
        protected Archiver zip;

        #region constructor(s)

        /// <summary>
        /// do not instantiate
        /// </summary>
        protected Filer()
        {
            errorMsg = Strings.S00035;
        }
        #endregion

        #region static methods
        /// <summary>
        /// Simple Trace logger
        /// </summary>
        /// <param name="message"></param>
        public static void Log(string message)
        {
            DateTime now = DateTime.Now;
            StringBuilder sb = new StringBuilder();
            sb.Append(now.ToString(Config.CULTURE_INFO));
            sb.Append(" > ");
            // An empty char array makes TrimEnd strip trailing whitespace, such as a newline
            // already in the message. A null message throws.
            sb.Append(message.TrimEnd(new char[0]));
            Trace.WriteLine(sb.ToString());
        }

        /// <summary>
        /// Projects how much disk space will be consumed when saving the encrypted archive
        /// </summary>
        /// <param name="archive"></param>
        /// <returns></returns>
        public static long PredictArchiveSize(ArchiveInfo archive)
        {
            if (archive == null)
            {
                throw new ArgumentNullException("archive");
            }
            // The -1 is always replaced. Both helpers return 0 or a partial sum on errors, so a
            // missing or unreadable source predicts too little rather than failing.
            long folderSize = -1;

            // This is the uncompressed source size. Top-level files of 100 and 300 bytes plus a
            // subfolder holding 600 bytes give 400 without recursion and 1000 with it.
            if (!archive.Recurse)
            {
                folderSize = Filer.FolderFileSize(archive.SourcePath);
            }
            else
            {
                folderSize = Filer.FolderSize(archive.SourcePath);
            }

            return folderSize;
        }
        /// <summary>
        /// Generates the directory path to a folder named (hopefully) unique
        /// </summary>
        /// <param name="itemPath"></param>
        /// <returns></returns>
        public static string PrepareArchiveForFiles(string itemPath)
        {
            string soFarPath = Path.GetDirectoryName(itemPath);
            // Appending ".xxx" keeps the last folder name intact as the "file name", even if it
            // contains a dot: "C:\data\my.docs\a.txt" gives "C:\data\my.docs\my.docs".
            string fextension = Path.GetFileNameWithoutExtension(soFarPath + ".xxx");
            // For an item at a drive root, "C:\.xxx" yields an empty name, so the item's own name
            // is used: "C:\a.txt" gives "C:\a".
            if (String.IsNullOrEmpty(fextension))
            {
                fextension = Path.GetFileNameWithoutExtension(itemPath);
            }

            return Path.Combine(soFarPath, fextension);
        }
        /// <summary>
        /// Copies the given filesystem paths to a folder; creates the folder if it does not exist
        /// </summary>
        /// <param name="itemsFullPath"></param>
        public static void CreateTemporaryItemsDir(string dirName, string[] itemsFullPath)
        {
            // Does nothing if the folder already exists, and any existing contents stay in it.
            Directory.CreateDirectory(dirName);

            FileManager fm;
            foreach (string fileItem in itemsFullPath)
            {
                if (Directory.Exists(fileItem))
                {
                    fm = FileManager.Reference;

                    // A folder that fails to copy is only logged and the remaining items are still
                    // copied, so the result can lack that folder.
                    try
                    {
                        fm.CopyFolder(fileItem, dirName, true);
                    }
                    catch (IOException e)
                    {
                        Log("Crete temporary dir for items failure.");
                        Log(e.Message);
                    }

                }
                else if (File.Exists(fileItem))
                {
                    // Files are copied flat by name with overwrite: two selected files with the
                    // same name from different folders leave only the last one.
                    string destPath = Path.Combine(dirName, Path.GetFileName(fileItem));
                    File.Copy(fileItem, destPath, true);
                }
                else
                {
                    // Paths that exist as neither folder nor file are skipped with only a log
                    // entry.
                    Filer.Log("Cannot create archive temp path: " + fileItem + " does not exist.");
                }
            }
        }
        /// <summary>
        /// Make a folder (usually called app.file) and copy there the selected files for
        /// encryption. This prepares for the archive creation step; thus, the destination dir
        /// will be processed properly
        /// </summary>
        /// <param name="fileItems"></param>
        public static DirectoryInfo PrepareFilesForEncryption(string archiveName, string[] filePaths)
        {
            /* Make a folder named something like archiveName and copy there all files in pathlist
             * They are passed on later for compressing and encrypting (user does not know it, this is all internal)
             */
            DirectoryInfo di = Filer.MakeCustomFolderForFiles(archiveName);

            // The folder is always newly created, so only the copied items end up in it.
            Filer.CreateTemporaryItemsDir(di.FullName, filePaths);

            return di;
        }
        /// <summary>
        /// Counts the number of files in a folder; useful for providing progress info
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="recursive"></param>
        /// <returns></returns>
        public static int FolderFileCount(DirectoryInfo folder, bool recursive)
        {
            int filecount = 0;
            // Starts the shared counter at zero; the private overload adds to it while recursing.
            return FolderFileCount(folder, ref filecount, recursive);
        }
        #endregion

        #region instance methods
        /// <summary>
        /// Touches all files (and optionally subfolders) within a folder - the last access date is changed.
        /// Cave: when recursive is 'true' that folder will be set as last accessed too!
        /// </summary>
        /// <param name="folder">the folder to touch; considered the top one</param>
        /// <param name="recursive">if true, folder's subfolders will be recursivel touched</param>
        /// <returns></returns>
        public bool TouchFolder(DirectoryInfo folder, bool recursive)
        {
            if (!folder.Exists)
            {
                errorMsg = Strings.S00031 + folder.ToString() + Strings.S00021;
                return false;
            }
            // Probes by writing a file into the folder itself, so a folder the user cannot write
            // to fails here as well as a read-only drive.
            if (IsReadOnly(folder.FullName))
            {
                errorMsg = Strings.S00060;
                return false;
            }

            FileAttributes fa;
            FileStream fs;
            DirectoryInfo[] folders;

            try
            {
                FileInfo[] files = folder.GetFiles();
                foreach (FileInfo file in files)
                {
                    if ((file.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        // Subtracting 1 clears ReadOnly only because its flag value is 1 and the
                        // bit is known to be set here. Without the check this would corrupt other
                        // attributes. The attribute is not restored afterwards.
                        fa = file.Attributes - 1;   //remove the acccess bit
                        file.Attributes = fa;
                    }
                    /* This must be performed if user rights are limited...
                     * Modifying the time stamp directly fails if access rights are not at maximum.
                     * Here basically the previous approach is used (not as elegant but it has worked for years) 
                     */
                    fs = file.Open(FileMode.Append, FileAccess.Write);	//open it
                    // No bytes are written; the file contents stay unchanged.
                    fs.Close();	//close it, throw away the handle
                }

                if (recursive)
                {
                    folders = folder.GetDirectories();
                    foreach (DirectoryInfo inFolder in folders)
                    {
                        // Stops at the first subfolder that fails. Folders already touched stay
                        // changed, and errorMsg holds the inner failure.
                        if (!TouchFolder(inFolder, true))
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including access denied on a single file, ends the walk with
                // false; earlier files are already touched.
                errorMsg = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Move a file; if another file already exists in the destination path with the same name
        /// then the file will be copied (as is - existing file will be overwritten)
        /// </summary>
        /// <param name="file"></param>
        /// <param name="destinationDir"></param>
        public bool MoveFile(string file, string destinationDir)
        {
            if (destinationDir == null)
            {
                throw new ArgumentNullException("destinationDir");
            }

            bool rv = true;

            // The probe writes into destinationDir, so a missing destination folder also reports
            // read-only.
            if (IsReadOnly(destinationDir))
            {
                errorMsg = destinationDir + Strings.S00036;
                rv = false;
            }
            else
            {
                // "F:" combined with a name gives the drive-relative "F:a.txt"; adding the
                // backslash makes it "F:\a.txt" at the root.
                if (destinationDir.EndsWith(":"))
                {
                    destinationDir += "\\"; //root = ok, but f:\\ = no!!!
                }

                try
                {
                    string path = Path.Combine(destinationDir, Path.GetFileName(file));
                    // Case-insensitive comparison: moving a file onto itself does nothing and
                    // still returns true.
                    if (String.Compare(file, path, true) != 0)
                    {
                        // Copy then delete, so an existing target is replaced. If deleting the
                        // source fails with an IOException, the file is left in both places and
                        // false is returned. Access-denied errors are not caught and reach the
                        // caller.
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }
                        File.Copy(file, path);
                        File.Delete(file);
                    }
                }
                catch (IOException e)
                {
                    errorMsg = e.Message;
                    rv = false;
                }
            }
            return rv;
        }
        /// <summary>
        /// Detects if the drive is read-only
        /// </summary>
        /// <param name="destination"></param>
        /// <returns></returns>
        public static bool IsReadOnly(string destination)
        {
            bool rv = false;
            // This fixed probe name is created and then deleted in destination; an existing file
            // with that name would be overwritten and removed.
            string testfile = destination + "\\" + "lk423j4dklh23i4u.axs";
            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                // Any failure to create or write counts as read-only, including a missing folder,
                // a full disk or denied access.
                fs = File.Create(testfile);
                sw = new StreamWriter(fs);
                sw.WriteLine("xxx");
            }
            catch (Exception)
            {
                rv = true;
            }
            finally
            {
                try
                {
                    if (sw != null)
                    {
                        // Closing the writer also closes fs, so the second Close is harmless.
                        // Close can throw when the buffered line cannot be flushed, so errors are
                        // swallowed.
                        sw.Close();
                    }
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }
                catch
                {
                    //do nothing - the drive may be read-only
                }
            }
            try
            {
                // A probe that cannot be deleted also makes the result true.
                if (File.Exists(testfile))
                {
                    File.Delete(testfile);	//delete test output file
                }
            }
            catch (Exception)
            {
                rv = true;
            }

            return rv;
        }

        /// <summary>
        /// obtain the default local temp path to current user profile
        /// </summary>
        public static string TempDir
        {
            // Per-user folder from Windows Forms, built from the application's company, product
            // and version and created on first access. Every temporary archive lives here.
            get { return Application.LocalUserAppDataPath; }
        }

        /// <summary>
        /// Clears the temporary directory created by the application; no shredding
        /// (we ensure security by AES encrypting its content)
        /// </summary>
        public static void ClearTempDir()
        {
            // Deletes everything under TempDir, not only this run's files. The first failure, such
            // as a locked file, silently stops the rest.
            string tempDir = Filer.TempDir;

            try
            {
                DirectoryInfo di = new DirectoryInfo(tempDir);
                foreach (FileInfo fi in di.GetFiles())
                {
                    fi.Delete();
                }
                foreach (DirectoryInfo di2 in di.GetDirectories())
                {
                    di2.Delete(true);
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Clears the temporary directory created by the application; the files are
        /// shredded when the options require it
        /// </summary>
        public static void ClearTempDir(Options registry)
        {
            string tempDir = Filer.TempDir;

            try
            {
                DirectoryInfo di = new DirectoryInfo(tempDir);
                foreach (FileInfo fi in di.GetFiles())
                {
                    // A null registry throws here and ends the clearing silently.
                    if (registry.ShredOnExit)
                    {
                        Shredder s = new Shredder(new Random());
                        IShredMethod mtd = ShredMethods.Get(AvailableShred.Ruthless);
                        // The wipe result is ignored, and no plain delete follows a failed wipe.
                        if (s.WipeFile(fi, mtd, true))
                        {
                            //OK - shredded the file
                        }
                    }
                    else
                    {
                        fi.Delete();
                    }
                }
                foreach (DirectoryInfo di2 in di.GetDirectories())
                {
                    // Subfolders are deleted plainly and never shredded, even with ShredOnExit.
                    di2.Delete(true);
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Gets the path of the temporary archive built for the given path, inside the temp dir
        /// </summary>
        /// <param name="archivePath"></param>
        /// <returns></returns>
        public static string BuildTempDirPath(string archivePath)
        {
            string folder = Filer.TempDir;           
            // Only the last path segment is used: "D:\docs\report" gives "<TempDir>\report.tmp".
            // Sources with the same last name share one temp file.
            string file = Path.GetFileName(archivePath);
            file += ".tmp";
            string path = Path.Combine(folder, file);
            return path;
        }
        /// <summary>
        /// Creates a Solid Archive using the all files and folders within the specified one
        /// </summary>
        /// <param name="sourceFolder"></param>
        /// <param name="cbp"></param>
        /// <returns></returns>
        protected int CreateSolidArchive(string sourceFolder, CallbackPoint cbp, 
            bool recurseSubdirs, int compressionLevel)
        {
            int rv = -1;
            try
            {
                string tmpArchiveName = BuildTempDirPath(sourceFolder);
                if (recurseSubdirs == false)
                {
                    zip.SaveIntoArchive(tmpArchiveName, sourceFolder, cbp, compressionLevel);
                }
                else
                {
                    DirectoryInfo dirSrc = new DirectoryInfo(sourceFolder);
                    zip.SaveIntoArchive(tmpArchiveName, dirSrc, cbp, compressionLevel);
                }
                FileInfo fi = new FileInfo(tmpArchiveName);
                // Size in KiB rounded down, at least 1 for any non-empty file: 1000 bytes give 1
                // and 5000 give 4. A missing or empty result, or an exception, gives -1. Encrypt
                // treats anything not positive as failure.
                if (fi.Exists && fi.Length > 0)
                {
                    if (fi.Length <= 1024)
                    {
                        rv = 1;
                    }
                    else
                    {
                        rv = (int)(fi.Length / 1024);	//equal with kBytes
                    }
                }
            }
            catch (Exception e)
            {
                Log(Strings.S00037 + e.Message);
                this.errorMsg = e.Message;
                rv = -1;
            }

            return rv;
        }

        /// <summary>
        /// Cave: MIGHT be wrong folder!
        /// Folder MUST NOT end in a '\'!!!
        /// FQUN is invariably needed a folder path, even if really it is a path to some file;
        /// in the end, ending in .crypt basically removes the last item
        /// </summary>
        /// <param name="itemFullPath"></param>
        /// <returns></returns>
        public static string GetArchiveNameFromItem(string itemFullPath)
        {
            // Uses the parent folder's name: "C:\data\docs\a.txt" gives "C:\data\docs\docs.crypt".
            // A dot in that folder name is read as an extension, so "my.docs" gives "my.crypt".
            string dn = Path.GetDirectoryName(itemFullPath);
            string fn = Path.GetFileNameWithoutExtension(dn);
            fn += ".crypt";
            return Path.Combine(dn, fn);
        }

        public static string GetCustomFolderNameForFiles(string archiveName)
        {
            // Strips the extension in place: "C:\data\docs.crypt" gives "C:\data\docs".
            return Path.Combine(Path.GetDirectoryName(archiveName), Path.GetFileNameWithoutExtension(archiveName)) ;
        }

        public static DirectoryInfo MakeCustomFolderForFiles(string archiveName)
        {
            string dirName = GetCustomFolderNameForFiles(archiveName);
            Log("Making custom folder for files in " + dirName);
            DirectoryInfo di = null;
            // Suffixes accumulate rather than replace: "docs" becomes "docs01", then "docs010A",
            // "docs010AAX" and "docs010AAXi8". If all four exist, a FolderCryptException is
            // thrown.
            string[] colliders = { "01", "0A", "AX", "i8" };
            int i = 0;

            while (Directory.Exists(dirName))
            {
                Log(dirName + " exists. Changing name...");
                string pathPostfix = colliders[i];
                dirName += pathPostfix;
                if (!Directory.Exists(dirName))
                {
                    break;
                }
                i++;
                if (i >= colliders.Length)
                {
                    throw new FolderCryptException("Changing directoy name overflow");
                }
            }

            di = Directory.CreateDirectory(dirName);
            Log("Created new dir: " + dirName);

            return di;
        }
        public static DirectoryInfo MakeCustomFolderForFiles(ArchiveInfo ai)
        {
            DirectoryInfo di = MakeCustomFolderForFiles(ai.FullName);
            // Setting InitialDirectory equal to DestinationDir makes Encrypt skip its final move
            // unless DestinationDir changes afterwards. With IsFolder true, originals are deleted
            // only when DeleteOriginal is set.
            ai.Metadata.InitialDirectory = ai.DestinationDir;
            ai.Metadata.IsFolder = true;
            return di;
        }
        /// <summary>
        /// Perform Encryption for ArchiveInfo archive
        /// </summary>
        /// <returns></returns>
        protected bool Encrypt(ArchiveInfo archive, CallbackPoint cbp)
        {
            if (archive == null)
            {
                throw new ArgumentNullException("archive");
            }
            bool rv = false;
            DirectoryInfo di = new DirectoryInfo(archive.SourcePath);
            string archiveName = archive.FullName;
            // Takes a drive prefix such as "C:". A DestinationDir shorter than two characters
            // throws. If GetDiskSpace rejects the prefix with ArgumentException, the space check
            // passes.
            string pathDrive = archive.DestinationDir.Substring(0, 2);
            // PredictArchiveSize never returns a negative value, so this cast cannot wrap.
            UInt64 predictedSize = (UInt64)PredictArchiveSize(archive);

            if (EnoughDiskSpace(pathDrive, predictedSize) == false)
            {
                this.errorMsg = Strings.S00061;
                return false;
            }
            // Packs into the temp file first; nothing is written at the destination yet.
            int sizeOfArchive = CreateSolidArchive(di.FullName, cbp, archive.Recurse, archive.Metadata.CompressionLevel);
            if (sizeOfArchive > 0)
            {
                int count = zip.NumberOfFiles;
                archive.Metadata.NrOfFiles = count;
                if (cbp != null)
                {
                    /* because (-) = archiving progress, and (+) = encrypting progress,
                     * same method supports both
                     */
                    cbp(-sizeOfArchive, Strings.S00038);
                }

                if (EncryptSolidArchive(archive, cbp))
                {
                    // Originals are removed only after the encrypted file passes Verify. Deleting
                    // before this point would lose data when encryption or verification fails.
                    if (Archiver.Verify(archiveName))
                    {
                        // Deletion also runs when the source is not marked as a folder, regardless
                        // of DeleteOriginal.
                        if (archive.DeleteOriginal || archive.Metadata.IsFolder == false)
                        {
                            string msg = Strings.S00040;
                            if (archive.Shredding != AvailableShred.Forget)
                            {
                                msg = Strings.S00039;   //	shredding
                            }
                            // Counted before deleting so the callback receives the total first. A
                            // source folder that no longer exists throws ArgumentException out of
                            // Encrypt.
                            int totalFiles = FolderFileCount(di, archive.Recurse);
                            if (cbp != null)
                            {
                                /* when negative == that much files are about to be deleted;
                                 * remaining process is the actual delete - we know exactly 
                                 * how much to wait and report
                                 */
                                cbp(-totalFiles, msg);
                            }
                            Deleter ddm = new Deleter(archive.Shredding);
                            if (archive.Recurse)
                            {
                                ddm.DeleteFolderRecurse(di, cbp);
                            }
                            else
                            {
                                ddm.DeleteFolderNoRecurse(di, cbp);
                            }
                        }

                        // A failed move, such as an existing target, is ignored: FullName stays
                        // unchanged and true is still returned.
                        if (archive.Metadata.InitialDirectory != archive.DestinationDir &&
                                File.Exists(archive.FullName))
                        {
                            string movePath = archive.DestinationDir + "\\" + archive.Name;
                            try
                            {
                                File.Move(archive.FullName, movePath);
                                archive.FullName = movePath;
                            }
                            catch (Exception)
                            {
                                //that's OK - meaning destination should be a FAT one - so no metadata can exist there!
                            }
                        }
                        rv = true;
                    }
                    else
                    {
                        // Reached only when Verify fails; the encrypted file is kept.
                        this.errorMsg = Strings.S00041 + archiveName + Strings.S00042;
                    }
                }
            }
            return rv;
        }
        /// <summary>
        /// Verifies if enough space is available at destination; decryption is in question, here
        /// </summary>
        /// <param name="file"></param>
        /// <param name="pathToBeSaved"></param>
        /// <returns></returns>
        protected bool IsThereEnoughSpaceForFile(string file, string pathToBeSaved)
        {
            if (pathToBeSaved == null)
            {
                throw new ArgumentNullException("pathToBeSaved");
            }
            //find out if we are about to save the file at a drive; no such drives exist as directory string (e.g. \\some computer\C$ is a drive seen as dierctory)
            string driveStr = pathToBeSaved.Substring(0, 2);	//only a drive can end with ':', so it is safer doing it
            // Only paths starting with a drive letter such as "D:" are checked; UNC and relative
            // paths always pass. A path shorter than two characters throws above.
            if (driveStr.EndsWith(":"))
            {
                FileInfo fi = new FileInfo(file);
                ulong diskSpace = Win32.DiskManagement.GetDiskSpace(driveStr);

                // An exact fit fails: 100 bytes free for a 100-byte file returns false. The
                // encrypted file's size stands in for the output size, and a missing file throws.
                if (diskSpace <= (UInt64)fi.Length)
                {
                    this.errorMsg = Strings.S00061;
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Verifies if enough space is available at destination; encryption is in question, here
        /// </summary>
        /// <param name="pathToBeSaved"></param>
        /// <param name="neededSpace"></param>
        /// <returns></returns>
        protected bool IsThereEnoughSpaceForFile(string pathToBeSaved, ulong neededSpace)
        {
            //find out if we are about to save the file at a drive; no such drives exist as directory string (e.g. \\some computer\C$ is a drive seen as dierctory)
            string driveStr = pathToBeSaved.Substring(0, 2);	//only a drive can end with ':', so it is safer doing it
            // Same drive-letter rule as the overload above; pathToBeSaved must not be null or
            // shorter than two characters.
            if (driveStr.EndsWith(":"))
            {
                ulong diskSpace = Win32.DiskManagement.GetDiskSpace(driveStr);

                // An exact fit also fails here.
                if (diskSpace <= neededSpace)
                {
                    this.errorMsg = Strings.S00061;
                    return false;
                }
            }
            return true;
        }
        protected bool EncryptSolidArchive(ArchiveInfo archive, CallbackPoint cbp)
        {
            if (archive == null)
            {
                throw new ArgumentNullException("archive");
            }
            bool rv = true;
            try
            {
                string archiveName = archive.FullName;
                IStreamAlgorithm algorithm = archive.Metadata.Algorithm;
                string password = archive.Password;

                // Must match the temp path CreateSolidArchive wrote; Encrypt passes the folder's
                // full name there and SourcePath here.
                string tmpArchiveName = Filer.BuildTempDirPath(archive.SourcePath);

                Log(Strings.S00043 + archiveName + Strings.S00044 + algorithm.ToString() + "...");
                if (File.Exists(tmpArchiveName))
                {
                    StreamCrypter sce = new StreamCrypter(algorithm);
                    sce.GenerateKeys(password);

                    Log(Strings.S00045);

                    try
                    {
                        // The temp archive is the input, and the encrypted result is written to
                        // archiveName.
                        sce.EncryptDecrypt(tmpArchiveName, archiveName, true, cbp);
                        Log("Encrypted to " + archiveName);
                        FileInfo fi = new FileInfo(archiveName);
                        Log(archiveName + " is " + fi.Length + " bytes");
                    }
                    catch (LLCryptoLibException e)
                    {
                        // Only LLCryptoLibException is handled here; other exceptions reach the
                        // outer catch, which also returns false.
                        this.errorMsg = e.Message;
                        Log(errorMsg);
                        rv = false;
                    }
                    // The temp archive is removed only on success; after a failure it stays in
                    // TempDir until ClearTempDir runs. The removal is a plain delete, and if it
                    // fails the method still returns true.
                    if (rv == true)
                    {
                        //always wipe archive, no matter how crazy is the shredding selection
                        try
                        {
                            File.Delete(tmpArchiveName);
                        }
                        catch (IOException e)
                        {
                            Log(Strings.S00020 + tmpArchiveName + ": " + e.Message);
                        }
                    }
                }
                else
                {
                    // No temp file under the expected name means archiving produced no output
                    // there.
                    this.errorMsg = Strings.S00046 + tmpArchiveName;
                    Log(this.errorMsg);
                    rv = false;
                }
            }
            catch (Exception e)
            {
                rv = false;
                this.errorMsg = e.Message;
                Log(Strings.S00047 + e.Message);
            }
            return rv;
        }

        private static int FolderFileCount(DirectoryInfo folder, ref int filecount, bool recursive)
        {
            if (folder.Exists == false)
            {
                // Throws for a missing folder at any depth. Unlike FolderSize, access errors are
                // not caught and reach the caller. Only files are counted, not folders.
                throw new ArgumentException(Strings.S00048 + folder.ToString());
            }
            //file count
            filecount += folder.GetFiles().Length;
            if (recursive)
            {
                DirectoryInfo[] subfolders = folder.GetDirectories();
                foreach (DirectoryInfo subfolder in subfolders)
                {
                    FolderFileCount(subfolder, ref filecount, true);
                }
            }
            return filecount;
        }

        static long FolderSize(string path)
        {
            long folderSize = 0;
            try
            {
                // The catch sits outside the loop: if listing subfolders fails, the files already
                // summed are kept and the rest is skipped, so the total can come out low.
                folderSize = FolderFileSize(path);
                DirectoryInfo dir = new DirectoryInfo(path);
                DirectoryInfo[] folders = dir.GetDirectories();
                foreach (DirectoryInfo folder in folders)
                {
                    folderSize += FolderSize(folder.FullName);
                }
            }
            catch (Exception)
            {
                //probably not enough rights to access - this is OK
            }
            return folderSize;
        }
        /// <summary>
        /// Gets the size of all the files present in a folder
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        static long FolderFileSize(string path)
        {
            long folderSize = 0;
            try
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                // A missing or unreadable folder yields 0 instead of an exception.
                FileInfo[] files = dir.GetFiles();
                foreach (FileInfo file in files)
                {
                    folderSize += file.Length;
                }
            }
            catch (Exception)
            {
                //probably not enough rights to access - this is OK
            }
            return folderSize;
        }
        /// <summary>
        /// Detects if selected dest disk has enough space for the archive being saved
        /// </summary>
        /// <param name="disk"></param>
        /// <param name="bytesNeeded"></param>
        /// <returns></returns>
        static bool EnoughDiskSpace(string disk, ulong bytesNeeded)
        {
            bool rv = true;

            ulong space;
            try
            {
                space = Win32.DiskManagement.GetDiskSpace(disk);
            }
            catch (ArgumentException)
            {
                // cannot predict - happens with C$ (computer shares) and in general
                //with special drives
                return true;
            }

            // Fails when free space equals the need. Only ArgumentException is treated as unknown;
            // other exceptions reach the caller.
            if (bytesNeeded >= space)
            {
                rv = false;
            }
            return rv;
        }
        #endregion
    }
}
