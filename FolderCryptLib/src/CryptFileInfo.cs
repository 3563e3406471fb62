/*
 * Describes an encrypted archive (algorithm, file count, file or folder, source directory and
 * compression level) and converts it to and from a semicolon-separated metadata string. One
 * constructor builds the record for a new archive. The other parses a stored string, and ToString
 * or ToStringWOAlgorithm produce the string written back. A level of -1 means none is set.
 */
using System;
using System.Text;
using LLCryptoLib.Crypto;

namespace FolderCryptLib
{
	/// <summary>
	/// Description of CryptFile.
	/// </summary>
	public sealed class CryptFileInfo
	{
		//variables
		private bool prvIsFolder;
		private IStreamAlgorithm prvAlgorithm;
		private int numberOfFiles;
		private string initialDir;
		private sbyte compression;
		/// <summary>
		/// Stays false for the directory constructor; only a parse that throws nothing sets it to
		/// true.
		/// </summary>
		private bool isValid;
		
		/// <summary>
		/// Initialize instances with original dir and if is archive of a folder or 
		/// individual file.
		/// </summary>
		public CryptFileInfo(string originalDir, bool isArchiveFolder)
		{
			initialDir = originalDir;
			prvIsFolder = isArchiveFolder;
			compression = -1;
		}
		
		/// <summary>
		/// Initialize instances with metadata info string.
		/// </summary>
		public CryptFileInfo(string infostring)
		{
			// Any exception, including one from a string with fewer than three fields, is
			// swallowed here. The object is left marked invalid, keeping whatever fields were read
			// before the failure.
			try {
				ReadMetadataString(infostring);
				isValid = true;
			} catch {
				isValid = false;
			}
		}
		
		public bool IsValid
		{
			get {
				return isValid;
			}
		}
		
		public bool IsFolder
		{
			get {
				return prvIsFolder;
			}
			set {
				prvIsFolder = value;
			}
		}

		public IStreamAlgorithm Algorithm
		{
			get {
				return prvAlgorithm;
			}
			set {
				this.prvAlgorithm = value;
			}
		}

		public string InitialDirectory
		{
			get {
				return initialDir;
			}
			set {
				initialDir = value;
			}
		}
		
		public int NrOfFiles
		{
			get {
				return numberOfFiles;
			}

			set {
				numberOfFiles = value;
			}
		}

		public sbyte CompressionLevel
		{
			get {
				return compression;
			}

			set {
				compression = value;
			}
		}
		
		// Methods
		public string ToStringWOAlgorithm()
		{
			return ToMetadataString("null");
		}
		
		public override string ToString()
		{	
			// Requires Algorithm to be set; ToStringWOAlgorithm writes the literal "null" in its
			// place.
			return ToMetadataString(prvAlgorithm.ToString());			
		}
		
		/// <summary>
		/// Format is algorithm;count;File|Folder[;dir][;level]. The level is read only after a
		/// directory, so a directory "Unknown" is written whenever a level follows.
		/// Example: "X;3;Folder;C:\\data;5".
		/// </summary>
		private string ToMetadataString(string algorithm)
		{
			StringBuilder descMetadata = new StringBuilder();
				
			string nrOfFileDesc = Convert.ToString(numberOfFiles);
				
			descMetadata.Append(algorithm);
			descMetadata.Append(";");
			descMetadata.Append(nrOfFileDesc);
			descMetadata.Append(";");
			descMetadata.Append(FileOrFolderStr);
			// A null directory is written as an empty field. Example: algorithm A, 2 files, a
			// file, directory "Unknown" and level 0 give "A;2;File", which reads back with a null
			// directory and level -1.
			if (initialDir != "Unknown" || compression > 0) {
				descMetadata.Append(";");
				descMetadata.Append(initialDir);
			}
			if (compression > 0) {
				descMetadata.Append(";");
				descMetadata.Append(Convert.ToString(compression));
			}
			return descMetadata.ToString();
		
		}
		private string FileOrFolderStr {
			get {
				string str = "File";
				if (prvIsFolder) {
					str = "Folder";
				}
				return str;
			}
		}
		
		private void ReadMetadataString(string infostring)
		{
			string[] infoarray = infostring.Split(new Char[] {';'});
			// Split always returns at least one element, so this branch always runs. Indexes 1 and
			// 2 are read unchecked and throw to the caller when missing.
			if (infoarray.Length > 0) {
				prvAlgorithm = StreamAlgorithmFactory.Create(infoarray[0]);
				try {
					// A non-numeric count becomes 0 and one beyond the int range becomes
					// Int32.MaxValue. Both cases are logged to the console rather than failing the
					// parse.
					this.numberOfFiles = Int32.Parse(infoarray[1]);
				} catch (FormatException ex) {
					System.Console.WriteLine("Error reading metadata nr of files: " + ex.Message);
					numberOfFiles = 0;
				} catch (OverflowException ex) {
					System.Console.WriteLine("Error reading metadata nr of files: " + ex.Message);
					numberOfFiles = Int32.MaxValue;
				}
				string typeStr = infoarray[2];
				// Any type word other than the exact "File" is taken as a folder.
				if (typeStr.Equals("File")) {
					prvIsFolder = false;
				} else {	/* isFolder */
					prvIsFolder = true;
				}
				
				if (infoarray.Length > 3) {
					initialDir = infoarray[3];
				} else {
					initialDir = null;
				}
				
				if (infoarray.Length > 4) {
					sbyte compress = -1;
					try {
						// A bad level is logged and stored as -1 instead of invalidating the
						// record.
						compress = SByte.Parse(infoarray[4]);
					} catch (Exception ex) {
						Console.WriteLine("Error reading metadata compression level: " + ex.Message);
					}
					compression = compress;
				} else {
					compression = -1;
				}
			}
		}
	}
}
