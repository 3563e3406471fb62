using System;
using System.IO;
using LLCryptoLib;
using LLCryptoLib.Shred;

namespace FolderCryptLib
{
	/// <summary>
	/// Description of Deleter.
	/// </summary>
	public sealed class Deleter
	{
		private Shredder shredObj;
		private IShredMethod method;
		private int deletedSoFar;
		
		/// <summary>
		/// Initialize instances
		/// </summary>
		/// <param name="shredding">The shredding method from the list supported.</param>
		public Deleter(AvailableShred shredding)
		{
			// One shredder per Deleter is used for every wipe it performs.
			this.shredObj = new Shredder(new System.Random());
			this.method = ShredMethods.Get(shredding);
			
			// The chosen method is logged only when real shredding will happen.
			if (this.method.Id != AvailableShred.NoShred) {
				string str = string.Format(Strings.S00059, this.method.Name);
				Filer.Log(str);
			}
		}
		
		#region Methods
		/// <param name="cbp">
		/// Call all clients which have negotiated for this event (if any)
		/// </param>
		public void DeleteFolderNoRecurse(DirectoryInfo di, CallbackPoint cbp)
		{
			if (di == null) {
				throw new ArgumentNullException("di");
			}
			
			foreach (FileInfo file in di.GetFiles()) {
				this.DeleteFile(file);			
				if (cbp != null) {
					// The counter is passed to the callback before each reset, so every call
					// reports progress starting from 1.
					cbp(++deletedSoFar, null);
				}
			}
			this.deletedSoFar = 0;
			
			try {
				di.Delete();
			} catch (IOException ex) {
				try {
					// A plain Delete fails on a non-empty folder. Subfolders are not in a
					// non-recursive archive, so a recursive delete is tried only without them.
					di.Delete(di.GetDirectories().Length == 0);
				} catch {
					Filer.Log("Cannot delete original folder: " + ex.Message);
				}
			} catch (System.Security.SecurityException ex) {
				Filer.Log("Cannot delete original folder: " + ex.Message);
			}
		}
		
		public void DeleteAll(string[] fileOrFolderPaths)
		{
			foreach (string path in fileOrFolderPaths) {
				if (Directory.Exists(path)) {
					this.DeleteFolderRecurse(new DirectoryInfo(path), null);
				} else if (File.Exists(path)) {
					this.DeleteFile(new FileInfo(path));
				}
			}
			this.deletedSoFar = 0;
		}
		
		public void DeleteFiles(string[] filesPath, CallbackPoint cbp)
		{
			foreach (string path in filesPath) {
				this.DeleteFile(new FileInfo(path));
				if (cbp != null) {
					cbp(++deletedSoFar, null);
				}
			}
			this.deletedSoFar = 0;
		}
		
		/// <summary>
		/// Delete a whole folder and all files and subfolder inside.
		/// </summary>
		/// <param name="di">
		/// A DirectoryInfo class instance that contains a valid path which is the folder 
		/// deleted.
		/// </param>
		/// <returns>
		/// False if has been some errors or if at least one error occurred.
		/// True if no error is detected while deleting.
		/// </returns>
		/// <param name="cbp">
		/// Call all clients which have negotiated for this event (if any).
		/// </param>
		public bool DeleteFolderRecurse(DirectoryInfo di, CallbackPoint cbp)
		{
			if (di == null) {
				throw new ArgumentNullException("di");
			}
			
			bool success = true;
			
			try {
				/* Delete subfolders */
				DirectoryInfo[] dirs = di.GetDirectories();
				foreach (DirectoryInfo dir in dirs) {
					// A failure deep in the tree marks this call as failed too.
					if (!this.DeleteFolderRecurse(dir, cbp)) {
						success = false;
					}
				}
				
				/* Delete files */
				FileInfo[] files = di.GetFiles();
				foreach (FileInfo file in files) {
					this.DeleteFile(file);
					if (cbp != null) {
						cbp(++deletedSoFar, null);
					}
				}
				
				// Runs after all children have been processed, because the folder must be empty to
				// be deleted.
				this.DeleteEmptyDirectory(di);
				
			} catch (Exception) {
				/* Cough errors in mid-level and continue deleting which is
				 * also equal to ignore them */
				success = false;
			}
			
			return success;
		}
		
		/// <summary>
		/// Delete a file.
		/// </summary>
		/// <param name="file">
		/// A FileInfo class instance that contains a valid path file which is the file 
		/// deleted.
		/// </param>
		public void DeleteFile(FileInfo file)
		{
			System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
			strBuilder.Append(Strings.S00026);
			strBuilder.Append(file.FullName);
			
			if (this.method.Id != AvailableShred.NoShred) {
				try {
					/* Wipe file only to detect and restore readonly property */
					this.shredObj.WipeFile(file, method, true);
					strBuilder.Append(Strings.S00027);
				} catch (Exception ex) {
					strBuilder.Append(Strings.S00028);
					strBuilder.Append(ex.Message);
					strBuilder.Append(")");
				}
			} else {
				try {
					/* Restore readonly to make delete action possible */
					if (AxsUtils.FileManager.IsReadOnly(file.FullName)) {
						AxsUtils.FileManager fm = AxsUtils.FileManager.Reference;
						fm.SetReadOnly(file.FullName, false);
					}
					file.Delete();
					strBuilder.Append(Strings.S00029);
				} catch (IOException ex) {
					strBuilder.Append(Strings.S00030 + ex.Message);
				}
			}
			
			Filer.Log(strBuilder.ToString());
		}
		#endregion
		
		
		/// <param name="directory">
		/// The directory which is deleted and then overwritten with NULL characters.
		/// </param>
		private void DeleteEmptyDirectory(DirectoryInfo directory)
		{
			System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
			strBuilder.Append(Strings.S00031);
			strBuilder.Append(directory.FullName);
			
			if (this.method.Id != AvailableShred.NoShred) {
				try {
					// A non-null result is logged as restored and the folder deletion is reported
					// no further.
					string restored = this.shredObj.WipeEmptyDir(directory);
					if (restored != null) {
						strBuilder.Append(Strings.S00032);
						strBuilder.Append(restored.Trim());
						strBuilder.Append(Strings.S00033);
					}
				} catch (Exception ex) {
					strBuilder.Append(Strings.S00028);
					strBuilder.Append(ex.Message);
					strBuilder.Append(")");
				}
			} else {
				/* This will cause an exception if some sub-structure is still found */
				directory.Delete();
				strBuilder.Append(Strings.S00029);
			}
			
			Filer.Log(strBuilder.ToString());
		}
	}
}
