using System;
using System.Security;
using System.IO;
using System.Runtime.CompilerServices;

namespace CryptFolderLib
{
	/// <summary>
	/// Progress meter delegate prototype
	/// </summary>
	public delegate void CallBackPoint(int p);

	/// <summary>
	/// Proxy for CryptFolderLib module
	/// </summary>
	public class Proxy
	{

		private Archiver zip;
		private string errorMsg;

		public Proxy()
		{
			zip = new Archiver();
			errorMsg = "Ok.";
		}

		/// <summary>
		/// Returns internal system messages
		/// </summary>
		public string ErrorMessage
		{
			get{return errorMsg;}
		}

		/// <summary>
		/// Gets the number of files processed
		/// </summary>
		public int ProcessedFiles
		{
			get{return zip.NumberOfFiles;}
		}

		/// <summary>
		/// Gets the number of files contained in the folder
		/// If recursive == true counts all files in subdirectories
		/// If folder is missing raises a System.ArgumentException
		/// </summary>
		public int FolderFileCount(DirectoryInfo folder, bool recursive)
		{
			int retVal = 0;
			return FolderFileCount(folder, ref retVal, recursive);
		}

		private int FolderFileCount(DirectoryInfo folder, ref int filecount, bool recursive) 
		{
			if ( ! folder.Exists)
				throw new System.ArgumentException("Folder doesn't exist -> "+folder.ToString());
			
			filecount += folder.GetFiles().Length;
			if (recursive)
			{
				DirectoryInfo[] di = folder.GetDirectories();
				foreach (DirectoryInfo d in di)
					FolderFileCount(d,ref filecount,true);
			}

			return filecount;
		}

		/// <summary>
		/// Recursively verify the access permissions for all files in folder and subfolders
		/// </summary>
		public bool TouchFolder(DirectoryInfo folder, bool recursive)
		{
			if ( ! folder.Exists)
				return false;

			try
			{
				FileInfo[] fl = folder.GetFiles();
				foreach (FileInfo fi in fl)
				{
					if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
						fi.Attributes = FileAttributes.Normal;

					FileStream fs = fi.Open(FileMode.Append, FileAccess.Write);
					fs.Close();
				}

				if (recursive)
				{
					DirectoryInfo[] di = folder.GetDirectories();
					foreach (DirectoryInfo d in di)
						if (! TouchFolder(d,true))
							return false;
				}
			}
			catch(System.Exception ex)
			{
				return false;
			}

			return true;
		}

        /// <summary>
        /// Creates an encrypted archive of the specified folder
        /// </summary>
        /// <param name="archive">The archive to be created, with its encryption settings</param>
        /// <param name="cbp">The progress meter used while encrypting</param>
        /// <param name="recurseSubdirs">Whether to process recursively</param>
        /// <returns>True if method successful</returns>
		public bool EncryptFolder(ref ArchiveInfo archive, CallBackPoint cbp, bool recurseSubdirs)
		{
			bool retVal = false;

            string folderpathname = archive.FolderPath;
            string solidArchivePath = archive.Name;

			int allfiles = CreateSolidArchive(folderpathname, cbp, recurseSubdirs);

			if (allfiles > 0)
			{
				archive.Files = zip.NumberOfFiles;
                cbp(-allfiles);     //tells: setup for new encryption...

				if (EncryptSolidArchive(archive, cbp))
				{
					if (zip.VerifyArchive(solidArchivePath))
                    {
                        if (recurseSubdirs)
                            zip.DeleteOriginalFolder(folderpathname);
                        else
                            DeleteFolderFiles(folderpathname);

						retVal = true;
                    }
					else
						errorMsg = "Cannot create archive "+solidArchivePath;
				}
			}
			return retVal;
		}

		public string DecryptFolder(ArchiveInfo archive, CallBackPoint cbp)
		{
			string retVal = null;

			string sourceArchive = archive.Name;
			string passwd = archive.Password;
			IEncryptionAlgo method = archive.Method;

			try
			{
				if (this.Decrypt(sourceArchive, method, passwd, cbp))
				{
					retVal = TempDirPath(sourceArchive);
					//only the archive is created, we have to extract the files
				}
			}
			catch(System.Exception ex)
			{
				retVal = null;
				errorMsg = ex.Message;
			}

			return retVal;
		}

		public bool ExtractFromSolidArchive(string solidPath, CallBackPoint cbp)
		{
			string tempArchivePath = TempDirPath(solidPath);

			bool retVal = false;
			if ( File.Exists(tempArchivePath) )
			{
				retVal = zip.ExtractFiles(tempArchivePath, new ArchiveInfo(solidPath).FolderPath, cbp);
				File.Delete(tempArchivePath);
			}
			else
			{
				retVal = false;
				errorMsg = "Wrong or missing solid archive.";
			}

			return retVal;
		}

        public bool ExtractFileFromSolidArchive(string file, string sourceArchive, string dir)
        {
            bool retVal = false;

            string tempArchivePath = TempDirPath(sourceArchive);

            if (File.Exists(tempArchivePath))
                retVal = zip.ExtractFileFromArchive(tempArchivePath, file, dir);
            else
            {
                retVal = false;
                errorMsg = "Wrong or missing solid archive.";
            }

            return retVal;
        }

        /// <summary>
        /// Read from folder and compress
        /// </summary>
        /// <param name="sourceFolder">The folder to be compressed</param>
        /// <param name="cbp">Progress meter</param>
        /// <param name="recurseSubdirs">Whether to process recursively</param>
        /// <returns>Size of the solid archive in KB (at least 1), -1 on failure</returns>
		protected int CreateSolidArchive(string sourceFolder, CallBackPoint cbp, bool recurseSubdirs)
		{
			int size = -1;
            try
            {
                //Save archive in cache folder: takes advantage of large disk space better than
                //working folder or "My Documents"
                string archiveName = TempDirPath(sourceFolder);
                if (!recurseSubdirs)
                    zip.SaveIntoArchive(archiveName, sourceFolder, cbp);
                else
                {
                    DirectoryInfo di = new DirectoryInfo(sourceFolder);
                    zip.SaveIntoArchive(archiveName, di, cbp);
                }

				FileInfo fi = new FileInfo(archiveName);
				if (fi.Exists)
					size = (int)Math.Max(1, fi.Length/1024);
			}
			catch(System.Exception ex)
			{
				size = -1;
				errorMsg = ex.Message;
			}

			return size;
		}

		#region Encrypt/Decrypt, wars are fought over them! Bwahaaa!!!

		/// <summary>
		/// Invokes decrypt/inflating for an archive
		/// </summary>
		/// <param name="encryptedPath">Path to the encrypted archive</param>
		/// <param name="method">The algorithm to be used for decryption</param>
		/// <param name="password">User passphrase to unlock keys</param>
		/// <param name="cbp">Progress meter</param>
		protected bool Decrypt(string encryptedPath, IEncryptionAlgo method, 
			string password, CallBackPoint cbp)
		{
			bool retVal = true;

			try
			{
				string tempArchivePath = TempDirPath(encryptedPath);

				Crypter c = new Crypter(method);
				c.GenerateKeys(password);
				c.EncryptData(encryptedPath, tempArchivePath, false, cbp);
			}
			catch
			{
				retVal = false;
				errorMsg = "Wrong decryption password or method.";
			}

			return retVal;
		}

		/// <summary>
		/// Encrypts the solid archive of the specified folder
		/// </summary>
		/// <param name="archive">The encrypted archive, with its password and algorithm</param>
		/// <param name="cbp">The progress meter used while encrypting</param>
		/// <returns>True if method successful</returns>
		protected bool EncryptSolidArchive(ArchiveInfo archive,  CallBackPoint cbp)
		{
			bool retVal = true;

			try
			{
                string encryptedname = archive.Name;
                IEncryptionAlgo method = archive.Method;
                string password = archive.Password;
                string solidTempPath = TempDirPath(archive.FolderPath);

                if (File.Exists(solidTempPath))
                {
                    Crypter c = new Crypter(method);
                    c.GenerateKeys(password);
                    c.EncryptData(solidTempPath, encryptedname, true, cbp);
                    File.Delete(solidTempPath);
                }
                else
                {
                    errorMsg = "Can't find solid archive: " + solidTempPath;
                    retVal = false;
                }
			}
			catch(System.Exception ex)
			{
				retVal = false;
				errorMsg = ex.Message;
			}

			return retVal;
		}
		#endregion

        /// <summary>
        /// Delete all files from folder: only files, not directories
        /// </summary>
        protected void DeleteFolderFiles(string folder)
        {
            DirectoryInfo di = new DirectoryInfo(folder);
            FileInfo[] files = di.GetFiles();
            foreach (FileInfo fi in files)
                fi.Delete();
        }


		/// <summary>
		/// Return a pathname for solid archive in temp cache folder
		/// </summary>
		public string TempDirPath(string archivePath)
		{
            System.Text.StringBuilder tempPath = new System.Text.StringBuilder(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            tempPath.Append("\\");
			tempPath.Append(Path.GetFileName(archivePath));
			tempPath.Append(".tmp");
			return tempPath.ToString();
		}


	}
}
