using System;
using LLCryptoLib.Shred;

namespace FolderCryptLib
{
	/// <summary>
	/// Description of ArchiveInfo.
	/// </summary>
	public class ArchiveInfo
	{
		private CryptFileInfo archiveMetadata;	
		private string archiveName;
		private string archiveTempName;
		private string archivePassword;
		private string archiveDestination;
		private bool isEncrypted;
		private bool isRecursive;
		private bool isOriginalDeleted;
		private AvailableShred shredMethod;
		
		/// <summary>
		/// Create an ArchiveInfo object.
		/// </summary>
		/// <param name="fileName">
		/// Name of encrypted file on which operates this instance.
		/// </param>
		public ArchiveInfo(string fileName, CryptFileInfo metadata)
		{
			if (fileName == null) {
				throw new ArgumentNullException("fileName");
			}
			
			// Only a name that already ends in .crypt is accepted here, whereas the other
			// constructor adds the extension.
			if (!fileName.EndsWith(".crypt")) {
				throw new ArgumentException(Strings.S00076);
			}
			
			Init(fileName);
			archiveMetadata = metadata;
			// By default the destination is the archive's own folder, so extraction lands next to
			// the .crypt file.
			archiveDestination = System.IO.Path.GetDirectoryName(archiveName);
		}
		
		/// <summary>
		/// Create an ArchiveInfo object.
		/// </summary>
		/// <param name="outputFile">
		/// Name of encrypted file on which operates this instance.
		/// </param>
		public ArchiveInfo(string initialDir, string outputFile, bool folder)
		{
			if (outputFile == null) {
				throw new ArgumentNullException("outputFile");
			}
			
			if (!outputFile.EndsWith(".crypt")) {
				outputFile += ".crypt";
			}
			
			Init(outputFile);
			archiveMetadata = new CryptFileInfo(initialDir, folder);
			archiveDestination = System.IO.Path.GetDirectoryName(archiveName);
		}
		
		public bool Encrypted {
			get {
				return isEncrypted;
			}

			set {
				isEncrypted = value;
			}
		}
		
		public string Password
		{
			get {
				return this.archivePassword;
			}
			set {
				this.archivePassword = value;
			}
		}

		public string TempFilename
		{
			get {
				return this.archiveTempName;
			}
			set {
				this.archiveTempName = value;
			}
		}
		
		/// <summary>
		/// The full path with extension but withouth 'crypt' suffix.
		/// </summary>
		public string BasePath
		{
			get {
				// The extension is removed from Name; for D:\out\docs.crypt this gives
				// D:\out\docs.
				return System.IO.Path.Combine(this.DestinationDir, 
				                              System.IO.Path.GetFileNameWithoutExtension(this.Name));			
			}
		}
		
		/// <summary>
		/// The archive name without path with the extension suffix.
		/// </summary>
		public string Name
		{
			get {
				return System.IO.Path.GetFileName(this.FullName);
			}
		}

		/// <summary>
		/// The Archive full path with extension suffix.
		/// </summary>
		public string FullName
		{
			get {
				return archiveName;
			}
			set {
				archiveName = value;
			}
		}
		
		public string DestinationDir
		{
			get {
				return archiveDestination;
			}
			set { archiveDestination = value; }
		}
		
		/// <summary>
		/// Original path of the original folder or file.
		/// </summary>
		public string SourcePath
		{
			get {
				// Needs Metadata with a non-null InitialDirectory, otherwise Path.Combine throws.
				string sourcePath = 
					System.IO.Path.Combine(this.Metadata.InitialDirectory, 
					                       System.IO.Path.GetFileNameWithoutExtension(this.Name));
				return sourcePath;
			}
		}
		
		public System.IO.DirectoryInfo SourceFolderInfo
		{
			get {
				System.IO.DirectoryInfo folderInfo = new System.IO.DirectoryInfo(this.SourcePath);
				return folderInfo;
			}
		}
		
		public bool Recurse
		{
			get {
				return isRecursive;
			}

			set {
				isRecursive = value;
			}
		}
		
		public bool DeleteOriginal {
			get {
				return isOriginalDeleted;
			}

			set {
				isOriginalDeleted = value;
			}
		}

		public AvailableShred Shredding
		{
			get {
				return this.shredMethod;
			}

			set {
				this.shredMethod = value;
			}
		}

		public CryptFileInfo Metadata
		{
			get {
				return this.archiveMetadata;
			}

			set {
				this.archiveMetadata = value;
			}
		}
		
		
		private void Init(string name)
		{
			this.archiveName = name;
			// The temp name starts out equal to the archive name; ExtractFromSolidArchive maps it
			// to a .tmp path.
			this.archiveTempName = name;
			this.isEncrypted = true;
			this.shredMethod = AvailableShred.NoShred;
		}
		
		public override string ToString()
		{
			return "ArchiveInfo: " + Name + 
				" [PWD=" + (Password == null ? "" : "*****") + 
				"] [RECURSE=" + Recurse + 
				"] [SHRED=" + shredMethod +
				"] [SOURCE=" + SourcePath +
				"]";
		}
	}
}
