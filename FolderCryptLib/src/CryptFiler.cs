using System;
using System.IO;
using AxsUtils;
using LLCryptoLib;
using LLCryptoLib.Crypto;

namespace FolderCryptLib
{
	/// <summary>
	/// This class implement encryption and decryption logic and support 
	/// for file metadata.
	/// </summary>
	public class CryptFiler : Filer
	{
		/// <summary>
		/// Optional status sink; every use checks it for null first, so a filer can run without a
		/// form.
		/// </summary>
		protected IFormWithStatusBar userInterface;
		/// <summary>
		/// Initializes a new instance of the CryptFiler class.
		/// </summary>
		protected CryptFiler(IFormWithStatusBar parentForm) :
			base()
		{
			this.userInterface = parentForm;
			// Each filer owns its own Archiver, so ProcessedFiles reports the file count from this
			// instance's last archive operation.
			zip = new Archiver();
		}
		
		///<summary>
		///	Encrypt archive.
		///</summary>
		///<param name="archive">The archive to be encrypted.</param>
		/// <param name="cbp">
		/// Callback methods notified when progress has step forward.
		/// </param>
		public virtual bool EncryptFolder(ArchiveInfo archive, CallbackPoint cbp)
		{
			if (archive == null) {
				throw new ArgumentNullException("archive");
			}
			
			// Encrypt is inherited and sets errorMsg when it fails; that message is logged here
			// but only returned through ErrorMessage.
			bool success = Encrypt(archive, cbp);
			if (!success) {
				Log("Failure in EncryptFolder");
				Log(errorMsg);
			} else {
				Log(Strings.S00049 + Path.GetFileName(archive.FullName));
			}
			return success;
		}
		
		/// <summary>
		/// The base filer reads no metadata, so callers must treat a null result as "no metadata"
		/// and supply the algorithm themselves.
		/// </summary>
		public virtual CryptFileInfo GetMetadata(string filepath)
		{
			/* Default implementation doesn't use metadata */
			return null;
		}
		
		/// <summary>
		/// Decrypts the whole encrypted file into a temp file whose path comes from
		/// BuildTempDirPath; the caller must pass a non-null algorithm, since nothing here falls
		/// back to metadata.
		/// </summary>
		public virtual bool Decrypt(string encryptedPath, IStreamAlgorithm method, string password, CallbackPoint cbp)
		{
			bool success = true;
			string tempFileName = null;
			IStreamAlgorithm noMetadataAlgorithm = method;
			
			try {
				/* Create the temp filename for encrypted folder */
				tempFileName = BuildTempDirPath(encryptedPath);
				
				/* Check that enough disk space is available for decryption */
				if (!IsThereEnoughSpaceForFile(encryptedPath, tempFileName)) {
					errorMsg = Strings.S00061;
					return false;
				}
				
				// A leftover temp file from an earlier run is removed first; if it is locked, the
				// failure is only logged and decryption still tries to write over it.
				if (File.Exists(tempFileName)) {
					try {
						File.Delete(tempFileName);
						Log(Strings.S00050);
					} catch (IOException) {
						Log(Strings.S00051);
					}
				}
				
				Log(Strings.S00055 + noMetadataAlgorithm.ToString() + "...");
				
				StreamCrypter scrypter = new StreamCrypter(noMetadataAlgorithm);
				scrypter.GenerateKeys(password);
				scrypter.EncryptDecrypt(encryptedPath, tempFileName, false, cbp);
			} catch (Exception ex) {
				success = false;
				Log(Strings.S00002 + ex.Message);
				errorMsg = Strings.S00056;
			} finally {
				/* remove metadata codebase */
				try {
					// Runs on both success and failure, so the extracted metadata file never
					// outlives the call.
					File.Delete(encryptedPath + ".metabin");
				} catch (IOException) {
					Log(Strings.S00057 + encryptedPath + ".metabin");
				}
			}
			
			return success;
		}
		
		public string ErrorMessage
		{
			get {
				return this.errorMsg;
			}
		}

		public int ProcessedFiles
		{
			get {
				return this.zip.NumberOfFiles;
			}
		}

		
		/// <param name="externPath">
		/// The temporary path in which the above path has been replicated.
		/// </param>
		public static void RestoreItemsFromTempFolder(string externPath)
		{	
			// Files and folders are moved one level up from the temp folder, into its parent; the
			// temp folder must be empty afterwards or the final Delete throws.
			DirectoryInfo rootDir = new DirectoryInfo(externPath);
			try {
				if (rootDir.Exists) {
					/* Restore all files in the temporary folder */
					FileInfo[] files = rootDir.GetFiles();
					foreach (FileInfo fi in files) {
						/* !!! fi.Directory is tempdir/tempitem.crypt !!! */
						DirectoryInfo dest = fi.Directory.Parent;
						string destFile = Path.Combine(dest.FullName, fi.Name);
						// The copy overwrites an existing file of the same name, and the temp copy
						// is deleted only once the destination exists.
						fi.CopyTo(destFile, true);
						if (File.Exists(destFile)) {
							fi.Delete();
						}
					}
					/* Restore all folders in the temporary folder */
					DirectoryInfo[] dirs = rootDir.GetDirectories();
					foreach (DirectoryInfo di in dirs) {
						// di.Parent is the temp folder itself, so Parent.Parent is the same target
						// used for files above; MoveTo throws if that folder name already exists
						// there.
						DirectoryInfo dest = di.Parent.Parent;
						string destFolder = Path.Combine(dest.FullName, di.Name);
						di.MoveTo(destFolder);
					}
					
					/* When this method is called the temporary folder is empty because
					 * has been extracted from the encrypted archive */
					rootDir.Delete();
				}
			} catch (IOException ex) {
				Log(ex.Message);
			}
		}
		
		/// <summary>
		/// Decrypt folder and decrypt archive using the encrypted filename
		/// as the source to search the algorithm and the password.
		/// </summary>
		/// <param name="archive">
		/// The archive to be decrypted.
		/// </param>
		/// <param name="cbp">
		/// Callback methods notified when progress has step forward.
		/// </param>
		public string DecryptFolder(ArchiveInfo archive, CallbackPoint cbp)
		{
			if (archive == null) {
				throw new ArgumentNullException("archive");
			}
			
			string tempFilePath = null;
			/* encrypted size is always bigger then plain file size */
			ulong neededSpace = (ulong)(new FileInfo(archive.FullName).Length * 1.1);
			if (IsThereEnoughSpaceForFile(archive.FullName, neededSpace)) {
				string encryptedFile = archive.FullName;
				string password = archive.Password;
				// Metadata must be non-null here, although its Algorithm may be null; the metadata
				// filer then reads the algorithm from the file.
				IStreamAlgorithm noMetadataAlgorithm = archive.Metadata.Algorithm;
				Log(Strings.S00016 + encryptedFile);
				if (Decrypt(encryptedFile, noMetadataAlgorithm, password, cbp)) {
					Log(Strings.S00017);
					tempFilePath = BuildTempDirPath(encryptedFile);
					/* DecryptFolder return, but temp file with archive content 
					 * are already written */
				}
			} else {
				errorMsg = Strings.S00061;
			}
			
			// Null means failure and errorMsg holds the reason; a non-null path means the
			// decrypted temp archive is already on disk.
			return tempFilePath;
		}
		
		/// <summary>
		/// Extract files from the decrypted temporary archive.
		/// </summary>
		/// <param name="archive">
		/// The archive to be extracted.
		/// </param>
		/// <param name="cbp">
		/// Callback methods notified when progress has step forward.
		/// </param>
		public bool ExtractFromSolidArchive(ArchiveInfo archive, CallbackPoint cbp)
		{
			if (archive == null) {
				throw new ArgumentNullException("archive");
			}
			
			// A name without .tmp is taken to be the encrypted file name and is mapped to its temp
			// path, so both forms are accepted.
			if (!archive.TempFilename.EndsWith(".tmp")) {
				archive.TempFilename = BuildTempDirPath(archive.TempFilename);
			}
			
			bool success = true;
			Log(Strings.S00018);
			
			if (File.Exists(archive.TempFilename)) {
				string dir = archive.DestinationDir;
				if (dir != null)
				{
					// A null DestinationDir skips the read-only and space checks, and extraction
					// goes ahead anyway.
					if (IsReadOnly(dir)) {
						this.errorMsg = dir + Strings.S00019;
						Log(dir + Strings.S00019);
						return false;
					}
					if (!IsThereEnoughSpaceForFile(archive.TempFilename, dir)) {
						this.errorMsg = Strings.S00061;
						Log(Strings.S00061);
						return false;
					}
				}
				
				success = zip.ExtractFiles(archive, cbp);
				if (!success) {
					this.errorMsg = zip.LastError;
				}
				// The decrypted temp archive is deleted even when extraction failed, so plaintext
				// is not left behind; a failed delete turns the result into false.
				try {
					File.Delete(archive.TempFilename);
				} catch (IOException ex) {
					success = false;
					this.errorMsg = ex.Message;
					Log(Strings.S00020 + archive.TempFilename + ": " + ex.Message);
				}
				
			} else {
				success = false;
				Log(Strings.S00002 + archive.TempFilename + Strings.S00021);
				errorMsg = Strings.S00022;
			}
			return success;
		}
		
		/// <summary>
		/// Extract a specific file from the decrypted archive in a temporary file.
		/// </summary>
		/// <param name="file">The archive item.</param>
		/// <param name="sourceArchive">The encrypted archive.</param>
		/// <param name="dir">The temporary folder in which the item is extracted.</param>
		public bool ExtractFileFromSolidArchive(string file, string sourceArchive, string dir)
		{
			bool success = false;
			Log(Strings.S00023 + file + Strings.S00024);
			// Works only on an archive that DecryptFolder has already decrypted to its temp path;
			// it never decrypts anything itself.
			string tempArchive = BuildTempDirPath(sourceArchive);
			
			if (File.Exists(tempArchive)) {
				if (IsThereEnoughSpaceForFile(tempArchive, dir)) {
					string tempFile = zip.ExtractFileFromArchive(tempArchive, file);
					string outputFile = Path.Combine(dir, Path.GetFileName(file));
					try {
						// File.Move throws if outputFile already exists; that IOException is
						// logged, the temp copy removed and the method returns false.
						File.Move(tempFile, outputFile);
						success = true;
					} catch (IOException ex) {
						Log(ex.Message);
						errorMsg = ex.Message;
						File.Delete(tempFile);
					}
				} else {
					errorMsg = Strings.S00061;
					Log(Strings.S00061);
					success = false;
				}
			} else {
				success = false;
				errorMsg = Strings.S00024;
				Log(Strings.S00002 + tempArchive + Strings.S00021);
			}
			
			return success;
		}
	}
	
	/// <summary>
	/// This class implement a metadata support for encryption and decryption
	/// of files and folders.
	/// </summary>
	public sealed class MetadataCryptFiler : CryptFiler
	{
		/// <summary>
		/// When false, the algorithm is left out of the saved metadata, so decryption needs it to
		/// be supplied by the caller.
		/// </summary>
		private bool enableAlgorithm;
		
		public MetadataCryptFiler(bool withAlgorithm, IFormWithStatusBar parent) :
			base(parent)
		{
			enableAlgorithm = withAlgorithm;
		}
		
		public override bool EncryptFolder(ArchiveInfo archive, CallbackPoint cbp)
		{
			if (archive == null) {
				throw new ArgumentNullException("archive");
			}
			
			bool success = false;
			
			if (Encrypt(archive, cbp)) {
				Log("Encryption successful.");
				// The overall result depends on saving the metadata, so a successful encryption
				// whose metadata could not be written still returns false.
				success = SaveMetadata(archive);
				Log(Strings.S00049 + Path.GetFileName(archive.FullName));
			} else {
				Log(errorMsg);
				// On failure any partial archive is removed, so a broken .crypt file is not left
				// in place.
				File.Delete(archive.FullName);
			}
			
			return success;
		}
		
		
		/// <summary>
		/// Any error while reading or parsing yields null, so callers cannot tell a missing metabin
		/// from an unreadable one.
		/// </summary>
		public override CryptFileInfo GetMetadata(string filepath)
		{
			CryptFileInfo metadata = null;
			try {
				MetaBinary metaBin = new MetaBinary(filepath);
				string metabinData = metaBin.Metadata;
				/* If MetaBinary.Metadata returns the metabin is valid */
				metadata = new CryptFileInfo(metabinData);
			} catch (Exception) {
			}
			return metadata;
		}
		
		
		/// <summary>
		/// Retrieve metadata from encrypted file and uncompress original file.
		/// </summary>
		public override bool Decrypt(string encryptedPath, IStreamAlgorithm method, string password, CallbackPoint cbp)
		{
			bool success = true;
			string tempFileName = null;
			IStreamAlgorithm noMetadataAlgorithm = method;
			
			// Created outside the try, so a failure in the MetaBinary constructor escapes as an
			// exception instead of returning false.
			MetaBinary metaBin = new MetaBinary(encryptedPath);
			
			try {
				/* Create the temp filename for encrypted folder */
				tempFileName = BuildTempDirPath(encryptedPath);
				
				if (File.Exists(tempFileName)) {
					try {
						File.Delete(tempFileName);
						Log(Strings.S00050);
					} catch (IOException) {
						Log(Strings.S00051);
					}
				}

				/* Retrieve metadata to see if available algorithm */
				if (noMetadataAlgorithm == null) {
					string metaData = metaBin.Metadata;
					if (metaData == null) {
						Log(Strings.S00053);
						throw new FolderCryptException(Strings.S00054);
					} else {
						Log(Strings.S00052);
					}
					
					CryptFileInfo info = new CryptFileInfo(metaData);
					noMetadataAlgorithm = info.Algorithm;
				}
				


				if (userInterface != null) {
					userInterface.PrintStatus(Strings.S00078);				
				}
				/* Extract the codebase and retrieve original filepath */
				string filepath = metaBin.RestoreOriginal(TempDir, "metabin");
				
				if (userInterface != null) {
					userInterface.PrintStatus(userInterface.DecryptionMessage);
				}
				Log(Strings.S00055 + noMetadataAlgorithm.ToString() + "...");
				
				StreamCrypter scrypter = new StreamCrypter(noMetadataAlgorithm);
				scrypter.GenerateKeys(password);
				scrypter.EncryptDecrypt(filepath, tempFileName, false, cbp);
			} catch (Exception ex) {
				success = false;
				Log(Strings.S00002 + ex.Message);
				errorMsg = Strings.S00056;
			} finally {
				/* remove metadata codebase */
				try {
					// Cleanup path built as TempDir plus the file name plus ".metabin"; for
					// C:\x\a.crypt this is TempDir\a.crypt.metabin.
					string extFile = System.IO.Path.Combine(TempDir, Path.GetFileName(
					                                                      encryptedPath));
					extFile += ".metabin";
					File.Delete(extFile);
				} catch (IOException) {
					Log(Strings.S00057 + encryptedPath + ".metabin");
				}
			}
			
			return success;
		}
		
		private bool SaveMetadata(ArchiveInfo archive)
		{
			bool success = true;
			/* Save mandatory information into metadata table as assembly */
			if (File.Exists(archive.FullName)) {
				MetaBinary metaBin = new MetaBinary(archive.FullName);
				string meta = null;
				/* Save meta string in MetaBinary*/
				if (enableAlgorithm) {
					// ToString needs a non-null Algorithm in the metadata, otherwise it throws.
					meta = archive.Metadata.ToString();
				} else {
					meta = archive.Metadata.ToStringWOAlgorithm();
				}
				metaBin.AddMetaBinary(meta);
			} else {
				success = false;
			}
			return success;
		}
	}
}
