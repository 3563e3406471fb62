/*
 * Wraps SharpZipLib to pack a folder's files into a zip, read back entry contents, extract all or
 * one entry, list entries and delete the source folder. ArchiveInfo holds an archive's name,
 * algorithm, password and file count, and derives the plain folder path from the archive name.
 * Archiver keeps a running counter, nrFiles, that is shared by its writing calls:
 * CreateEmptyArchive resets it, each appended file bumps it and reports it through the callback,
 * and ExtractFiles sets it to the entry count or to -1. Writing needs CreateEmptyArchive first,
 * then AppendToArchive or SaveIntoArchive calls on the same stream, then CloseArchive.
 * ArchiveViewer reads every entry once and turns them into DataSet rows.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using ICSharpCode.SharpZipLib.Zip;

namespace CryptFolderLib
{

	public class ArchiveInfo
	{
		protected string archiveName;
		protected IEncryptionAlgo archiveMethod;
		/// <summary>
		/// Stays null until the Password setter is called, because no constructor assigns it.
		/// </summary>
		protected string archivePassword;
		protected int numberOfFiles;

		public ArchiveInfo(string name)
		{
			archiveName = name;
			archiveMethod = null;
			numberOfFiles = 0;
		}

		public ArchiveInfo(string name, IEncryptionAlgo method)
		{
			archiveName = name;
			archiveMethod = method;
			numberOfFiles = 0;
		}

		public ArchiveInfo(string name, IEncryptionAlgo method, int files)
		{
			archiveName = name;
			archiveMethod = method;
			numberOfFiles = files;
		}

		public string Password
		{
			get { return archivePassword; }
			set { archivePassword = value; }
		}

		public string Name
		{
			get { return archiveName; }
		}

		/// <summary>
		/// Drops the extension from the archive name and keeps its directory, e.g.
		/// "C:\data\Secret.cfa" gives "C:\data" + "\\" + "Secret" = "C:\data\Secret".
		/// </summary>
		public string FolderPath
		{
			get
			{
				string filename = Path.GetFileNameWithoutExtension(archiveName);
				string folder = Path.GetDirectoryName(archiveName);
				return folder + "\\" + filename;
			}
		}

		public System.IO.DirectoryInfo FolderInfo
		{
			get
			{
				return new System.IO.DirectoryInfo(FolderPath);
			}
		}

		public IEncryptionAlgo Method
		{
			get { return archiveMethod; }
			set { archiveMethod = value; }
		}

		public int Files
		{
			get { return numberOfFiles; }
			set { numberOfFiles = value; }
		}
	}


	/// <summary>
	/// Classe che incapsula l'uso della libreria SharpZipLib
	/// </summary>
	public class Archiver
	{
		protected System.Collections.Specialized.StringCollection archiveContents;
		/// <summary>
		/// Running count of files written or extracted; it continues across AppendToArchive calls
		/// on one stream and is reset only by CreateEmptyArchive or ExtractFiles.
		/// </summary>
		protected int nrFiles;

		internal Archiver()
		{
			nrFiles = 0;
			archiveContents = new StringCollection();
		}

		internal int NumberOfFiles
		{
			get { return nrFiles; }
		}

		internal StringCollection ArchiveContents
		{
			get { return archiveContents; }
		}

		/// <summary>
		/// File.Create overwrites an existing archive; the level is passed straight to SetLevel,
		/// where 0 stores data uncompressed and the overload below uses 5.
		/// </summary>
		internal ZipOutputStream CreateEmptyArchive(string archivename, int compressionLevel)
		{
			nrFiles = 0;
			ZipOutputStream retVal = new ZipOutputStream(File.Create(archivename));
			retVal.NameTransform = null;
			retVal.SetLevel(compressionLevel);
			return retVal;
		}

		/// <summary>
		/// Adds only the files directly inside pathname, not subfolders. Each file is read whole
		/// into memory. The entry is named with the path that Directory.GetFiles returns, so
		/// entries keep the directory part of pathname.
		/// </summary>
		internal void AppendToArchive(ref ZipOutputStream zfs, string pathname, CallBackPoint callback)
		{
			string[] filenames = Directory.GetFiles(pathname);
			for (int i = 0; i < filenames.Length; i++)
			{
				// The callback is invoked without a null check, so callers must pass one; it
				// receives the running total, e.g. 4 and 5 for two files after three earlier ones.
				callback(nrFiles = nrFiles + 1);

				FileStream fs = File.OpenRead(filenames[i]);
				byte[] buffer = new byte[fs.Length];
				fs.Read(buffer, 0, buffer.Length);
				fs.Close();

				ZipEntry entry = new ZipEntry(filenames[i]);
				zfs.PutNextEntry(entry);
				zfs.Write(buffer, 0, buffer.Length);
			}
		}

		/// <summary>
		/// Flat variant: top-level files only, compression level 5, archive opened and closed in
		/// one call.
		/// </summary>
		internal void SaveIntoArchive(string archivename, string pathname, CallBackPoint callback)
		{
			ZipOutputStream zfs = CreateEmptyArchive(archivename);
			AppendToArchive(ref zfs, pathname, callback);
			CloseArchive(ref zfs);
		}

		/// <summary>
		/// Depth-first: a folder's own files go in first, then each subfolder recursively, all into
		/// the same open stream.
		/// </summary>
		internal void SaveIntoArchive(ref ZipOutputStream archive, 
			System.IO.DirectoryInfo di, CallBackPoint cbp)
		{	
			AppendToArchive(ref archive, di.FullName, cbp);

			// add subfolders
			System.IO.DirectoryInfo[] subFolders = di.GetDirectories();
			foreach (System.IO.DirectoryInfo diSub in subFolders)
				SaveIntoArchive(ref archive, diSub, cbp);
		}

		internal void SaveIntoArchive(string archivename,
			System.IO.DirectoryInfo di, CallBackPoint cbp)
		{
			// Checked before CreateEmptyArchive, so a missing folder leaves no archive file
			// behind.
			if ( ! di.Exists)
				throw new System.ArgumentException("Folder doesn't exist -> "+di.FullName);
			
			ZipOutputStream archive = CreateEmptyArchive(archivename, 0);
			SaveIntoArchive(ref archive, di, cbp);
			CloseArchive(ref archive);
		}

		/// <summary>
		/// Each entry is read in chunks of up to 2048 bytes, and each chunk is decoded as UTF-8 and
		/// added as a separate string, so a 5000-byte entry adds three strings (2048, 2048, 904).
		/// archiveContents is never cleared here, so repeated calls accumulate.
		/// </summary>
		internal void ReadArchive(string filepath)
		{
            ZipInputStream s = new ZipInputStream(File.OpenRead(filepath));
            ZipEntry theEntry;
			
			int size = 2048; 
			byte[] data = new byte[2048];
            while ((theEntry = s.GetNextEntry()) != null)
            {
				while (true) 
				{
					// Read returns 0 at the end of the current entry, which ends the inner loop
					// before GetNextEntry moves on.
					size = s.Read(data, 0, data.Length);
					if (size > 0) {
						archiveContents.Add(Encoding.UTF8.GetString(data, 0, size));
					} 
					else 
					{
						break;
					}
				}
			}

			s.Close();
		}

		/// <summary>
		/// Entry names are the paths the files had when locked; a relative one is taken from
		/// folderpath, and an entry that lands outside folderpath stops the extraction.
		/// </summary>
		internal bool ExtractFiles(string archivepath, string folderpath, CallBackPoint cbp)
		{
			bool retVal = true;
            int count = 0;
			nrFiles = 0;

            using (
                ZipInputStream s = new ZipInputStream(File.OpenRead(archivepath)))
            {

                FileStream streamWriter = null;
                try
                {
                    ZipEntry theEntry;
                    while ((theEntry = s.GetNextEntry()) != null)
                    {
                        // Counts every entry, including directory-only ones, before the path is
                        // checked.
                        cbp(count = count + 1);
                        string entryPath = Path.Combine(folderpath, theEntry.Name);
                        // The thrown exception reaches the catch below, so extraction stops with
                        // false and nrFiles -1, and files already written stay on disk.
                        if (!IsInsideFolder(folderpath, entryPath))
                            throw new IOException(theEntry.Name + ": entry path is outside " + folderpath);
                        string directoryName = Path.GetDirectoryName(entryPath);
                        string fileName = Path.GetFileName(entryPath);

                        // create directory
                        if (!Directory.Exists(directoryName))
                            // building the folder needed for the entry (also a subfolder)
                            Directory.CreateDirectory(directoryName);

                        // creates the file
                        if (fileName != String.Empty)
                        {
                            streamWriter = File.Create(entryPath);

                            int size = 2048;
                            byte[] data = new byte[2048];
                            while (true)
                            {
                                size = s.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    streamWriter.Write(data, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }

                            streamWriter.Close();
                        }
                    }
                    // Reached only if every entry was written; the catch overrides it with -1.
                    nrFiles = count;
                }
                catch (System.Exception e)
                {
                    nrFiles = -1;
                    Console.WriteLine(e);
                    retVal = false;
                }
                finally
                {
                    if (streamWriter != null)
                        streamWriter.Close();
                    if (s != null)
                        s.Close();
                }
            }
			
			return retVal;
		}

		private static bool IsInsideFolder(string folder, string path)
		{
			// The trailing separator stops a sibling folder with the same prefix from matching,
			// e.g. root "C:\data\A\" does not prefix "C:\data\AB\x". GetFullPath resolves "..", so
			// "C:\data\A\..\x" becomes "C:\data\x" and fails the test.
			string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Matches the entry name exactly and case-sensitively, stops at the first match, and
		/// returns false when no entry matches.
		/// </summary>
		internal bool ExtractFileFromArchive(string archivepath, string filepath, string extractdir)
		{
			bool retVal = false;
			ZipInputStream s = new ZipInputStream(File.OpenRead(archivepath));
			ZipEntry theEntry;
			byte[] data = new byte[2048];
			while ((theEntry = s.GetNextEntry()) != null)
			{
				if (theEntry.Name.Equals(filepath))
				{
					WriteUnzippedFile(ref s, theEntry, extractdir);
					retVal = true;
					break;
				}
			}
			s.Close();

			return retVal;
		}

		/// <summary>
		/// No entry is read here, so the result rests only on the file opening and being non-empty;
		/// any exception, such as a missing file, yields false.
		/// </summary>
		internal bool VerifyArchive(string archivepath)
		{
			bool retVal = true;
			try
			{
				ZipInputStream s = new ZipInputStream(File.OpenRead(archivepath));
				if (new FileInfo(archivepath).Length == 0)
					retVal = false;
				s.Close();
			}
			catch
			{
				retVal = false;
			}

			return retVal;
		}

		/// <summary>
		/// Keeps only the entry's file name, so the file lands directly in directoryName. It reads
		/// from s at its current position, so it must follow the GetNextEntry that returned entry.
		/// </summary>
		internal void WriteUnzippedFile(ref ZipInputStream s, ZipEntry entry, string directoryName)
		{
			string fileName      = Path.GetFileName(entry.Name);
                
			if ( ! Directory.Exists(directoryName))
				Directory.CreateDirectory(directoryName);

			if (fileName != String.Empty)
			{
				FileStream streamWriter = File.Create(directoryName + "\\" + fileName);

				int size = 2048; 
				byte[] data = new byte[2048];
				while (true) 
				{
					size = s.Read(data, 0, data.Length);
					if (size > 0) 
					{
						streamWriter.Write(data, 0, size);
					} 
					else 
					{
						break;
					}
				}

				streamWriter.Close();
			}
		}


		protected ZipOutputStream CreateEmptyArchive(string archivename)
		{
			return CreateEmptyArchive(archivename, 5);
		}


		protected void CloseArchive(ref ZipOutputStream zfs)
		{
			// Finish writes the zip's closing directory records before the underlying file is
			// closed.
			zfs.Finish();
			zfs.Close();
		}

		/// <summary>
		/// Subfolders are removed before the root. The first exception returns false and leaves any
		/// remaining folders in place.
		/// </summary>
		internal bool DeleteOriginalFolder(string pathname)
		{
			bool retVal = true;
			try
			{
				DirectoryInfo diRoot = new DirectoryInfo(pathname);
				System.IO.DirectoryInfo[] subFolders = diRoot.GetDirectories();

				foreach (System.IO.DirectoryInfo di in subFolders)
					DeleteSingleFolder(di);
	
				DeleteSingleFolder(diRoot);
			}
			catch
			{
				retVal = false;
			}
			return retVal;
		}

		private void DeleteSingleFolder(System.IO.DirectoryInfo di)
		{
			System.IO.FileInfo[] files = di.GetFiles();
			foreach (System.IO.FileInfo fi in files)
			{
				// Clearing the read-only flag lets fi.Delete remove the file; only files directly
				// in di get this treatment before the recursive Delete.
				if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					fi.Attributes = FileAttributes.Normal;
				fi.Delete();
			}
			di.Delete(true);
		}
	
	}// fine classe

    /// <summary>
    /// Reads all entries once in the constructor; later calls work from that cached list.
    /// </summary>
    public class ArchiveViewer
    {
        private System.Collections.ArrayList entries;

        public ArchiveViewer(string zippathname)
        {
            entries = new System.Collections.ArrayList();
            ZipInputStream s = new ZipInputStream(File.OpenRead(zippathname));
            ZipEntry theEntry;

            while ((theEntry = s.GetNextEntry()) != null)
                entries.Add(theEntry);

            s.Close();
        }

        /// <summary>
        /// Returns a new array on each call, holding the cached entry objects.
        /// </summary>
        public ZipEntry[] GetArchiveEntries
        {
            get
            {
                ZipEntry[] retVal = new ZipEntry[entries.Count];
                Array.Copy(entries.ToArray(), retVal, entries.Count);
                return retVal;
            }
        }

        /// <summary>
        /// Builds one untyped (string) column per field. Rows come from the entries read in the
        /// constructor.
        /// </summary>
        public DataSet FillDataSet(string zippathname)
        {
            DataSet dataSet = new DataSet();
            DataTable dt = dataSet.Tables.Add("Contents");
            dt.Columns.Add("Name");
            dt.Columns.Add("Date");
            dt.Columns.Add("Time");
            dt.Columns.Add("Size");
            dt.Columns.Add("CSize");
            dt.Columns.Add("Path");

            ZipInputStream s = new ZipInputStream(File.OpenRead(zippathname));

            foreach (ZipEntry theEntry in entries)
            {
                string fileName = Path.GetFileName(theEntry.Name);
                string directoryName = Path.GetDirectoryName(theEntry.Name);

                DataRow row = dataSet.Tables["Contents"].NewRow();
                row["Name"] = fileName;
                // Date and time are formatted separately with the current culture's short date and
                // long time patterns.
                row["Date"] = theEntry.DateTime.ToShortDateString();
                row["Time"] = theEntry.DateTime.ToLongTimeString();
                row["Size"] = theEntry.Size.ToString();
                row["CSize"] = theEntry.CompressedSize.ToString();
                // The entry's directory part, empty for entries stored without a folder.
                row["Path"] = directoryName;
                dataSet.Tables["Contents"].Rows.Add(row);
            }
            s.Close();

            return dataSet;
        }
    }
}// fine namespace
