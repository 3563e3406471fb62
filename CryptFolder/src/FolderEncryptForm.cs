/*
 * A dialog that locks a folder into an archive beside it, named as the folder with ".crypt"
 * appended. The constructor trims trailing separators from the path and preselects the method
 * stored in the options. btnLock_Click checks the password length and confirmation, and counts the
 * files to size the progress bar. It then hands the archive to Proxy.EncryptFolder, with
 * SetProgressBar as the progress callback. On success the archive is kept for the Archive property
 * and the form closes with OK; on failure the error is shown and the form stays open for another
 * try.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CryptFolderLib;

namespace CryptFolder
{
	/// <summary>
	/// Asks the password and the method, then locks a folder into folder.crypt beside it.
	/// </summary>
	public class FolderEncryptForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblFolder;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.Label lblConfirm;
		private System.Windows.Forms.Label lblMethod;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.TextBox txtConfirm;
		private System.Windows.Forms.ComboBox cmbMethod;
		private System.Windows.Forms.CheckBox chkSubfolders;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Button btnLock;
		private System.Windows.Forms.Button btnCancel;
		private string folderPath;
		private bool isMainWindow;
		private ArchiveInfo archive = null;

		public FolderEncryptForm(string folderPath) : this(folderPath, false)
		{
		}

		/// <summary>
		/// With isMainWindow the form is the application's window: it tells the result itself and
		/// closes after a lock.
		/// </summary>
		public FolderEncryptForm(string folderPath, bool isMainWindow)
		{
			InitializeComponent();
			// Trimming the trailing separator keeps "C:\Data\" from becoming "C:\Data\.crypt";
			// instead it gives "C:\Data.crypt".
			this.folderPath = folderPath.TrimEnd(Path.DirectorySeparatorChar, '\\');
			this.isMainWindow = isMainWindow;
			lblFolder.Text = "Folder: " + this.folderPath;
			cmbMethod.Items.AddRange(EncryptionAlgos.GetAlgos());
			// The stored option is an index into the list just filled, so its meaning depends on
			// the order in which GetAlgos returns the methods.
			cmbMethod.SelectedIndex = FolderCryptLib.Options.Reference.EncryptionAlgo;
		}

		/// <summary>
		/// The archive made by the last successful lock, or null.
		/// </summary>
		public ArchiveInfo Archive
		{
			get { return archive; }
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblFolder = new System.Windows.Forms.Label();
			this.lblPassword = new System.Windows.Forms.Label();
			this.lblConfirm = new System.Windows.Forms.Label();
			this.lblMethod = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.txtConfirm = new System.Windows.Forms.TextBox();
			this.cmbMethod = new System.Windows.Forms.ComboBox();
			this.chkSubfolders = new System.Windows.Forms.CheckBox();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.btnLock = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblFolder
			// 
			this.lblFolder.Location = new System.Drawing.Point(8, 8);
			this.lblFolder.Name = "lblFolder";
			this.lblFolder.Size = new System.Drawing.Size(384, 32);
			// 
			// lblPassword
			// 
			this.lblPassword.Location = new System.Drawing.Point(8, 48);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(112, 16);
			this.lblPassword.Text = "Password:";
			// 
			// txtPassword
			// 
			this.txtPassword.Location = new System.Drawing.Point(128, 45);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(264, 21);
			this.txtPassword.TabIndex = 0;
			// 
			// lblConfirm
			// 
			this.lblConfirm.Location = new System.Drawing.Point(8, 76);
			this.lblConfirm.Name = "lblConfirm";
			this.lblConfirm.Size = new System.Drawing.Size(112, 16);
			this.lblConfirm.Text = "Confirm password:";
			// 
			// txtConfirm
			// 
			this.txtConfirm.Location = new System.Drawing.Point(128, 73);
			this.txtConfirm.Name = "txtConfirm";
			this.txtConfirm.PasswordChar = '*';
			this.txtConfirm.Size = new System.Drawing.Size(264, 21);
			this.txtConfirm.TabIndex = 1;
			// 
			// lblMethod
			// 
			this.lblMethod.Location = new System.Drawing.Point(8, 104);
			this.lblMethod.Name = "lblMethod";
			this.lblMethod.Size = new System.Drawing.Size(112, 16);
			this.lblMethod.Text = "Encryption:";
			// 
			// cmbMethod
			// 
			this.cmbMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbMethod.Location = new System.Drawing.Point(128, 101);
			this.cmbMethod.Name = "cmbMethod";
			this.cmbMethod.Size = new System.Drawing.Size(264, 21);
			this.cmbMethod.TabIndex = 2;
			// 
			// chkSubfolders
			// 
			this.chkSubfolders.Checked = true;
			this.chkSubfolders.Location = new System.Drawing.Point(128, 128);
			this.chkSubfolders.Name = "chkSubfolders";
			this.chkSubfolders.Size = new System.Drawing.Size(264, 20);
			this.chkSubfolders.TabIndex = 3;
			this.chkSubfolders.Text = "Include subfolders";
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(8, 156);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(384, 12);
			this.progressBar.Visible = false;
			// 
			// btnLock
			// 
			this.btnLock.Location = new System.Drawing.Point(236, 176);
			this.btnLock.Name = "btnLock";
			this.btnLock.TabIndex = 4;
			this.btnLock.Text = "&Lock";
			this.btnLock.Click += new System.EventHandler(this.btnLock_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(317, 176);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			// 
			// FolderEncryptForm
			// 
			this.AcceptButton = this.btnLock;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(400, 208);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.lblFolder,
																		  this.lblPassword,
																		  this.txtPassword,
																		  this.lblConfirm,
																		  this.txtConfirm,
																		  this.lblMethod,
																		  this.cmbMethod,
																		  this.chkSubfolders,
																		  this.progressBar,
																		  this.btnLock,
																		  this.btnCancel});
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FolderEncryptForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Lock folder";
			this.ResumeLayout(false);
		}
		#endregion

		private void btnLock_Click(object sender, System.EventArgs e)
		{
			if (txtPassword.Text.Length < FolderCryptLib.Config.MIN_PASSWORD_LEN)
			{
				MessageBox.Show(this, "The password must be at least " + FolderCryptLib.Config.MIN_PASSWORD_LEN +
					" characters long.", "Folder Crypt Standard Edition", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			if (txtPassword.Text != txtConfirm.Text)
			{
				MessageBox.Show(this, "The passwords do not match.", "Folder Crypt Standard Edition",
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			ArchiveInfo locked = new ArchiveInfo(folderPath + ".crypt", (IEncryptionAlgo)cmbMethod.SelectedItem);
			locked.Password = txtPassword.Text;
			Proxy proxy = new Proxy();
			Cursor oldCursor = this.Cursor;
			try
			{
				this.Cursor = Cursors.WaitCursor;
				btnLock.Enabled = false;
				progressBar.Value = 0;
				// Math.Max keeps the maximum at 1 or more, so an empty folder still gives a valid
				// bar.
				progressBar.Maximum = Math.Max(1, proxy.FolderFileCount(new DirectoryInfo(folderPath), chkSubfolders.Checked));
				progressBar.Visible = true;
				// The archive is passed by ref, so the lock may replace it with another instance;
				// only the instance that comes back is kept.
				if (proxy.EncryptFolder(ref locked, new CallBackPoint(SetProgressBar), chkSubfolders.Checked))
				{
					archive = locked;
					if (isMainWindow)
					{
						MessageBox.Show(this, folderPath + " is locked into " + archive.Name + ".",
							"Folder Crypt Standard Edition", MessageBoxButtons.OK, MessageBoxIcon.Information);
					}
					this.DialogResult = DialogResult.OK;
					Close();
				}
				else
				{
					MessageBox.Show(this, proxy.ErrorMessage, "Folder Crypt Standard Edition",
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, "Folder Crypt Standard Edition",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				this.Cursor = oldCursor;
				btnLock.Enabled = true;
				progressBar.Visible = false;
			}
		}

		/// <summary>
		/// A positive value is the new position; zero or a negative one sets the maximum to its
		/// magnitude and restarts at 0.
		/// </summary>
		private void SetProgressBar(Int32 i)
		{
			if (i > 0)
			{
				progressBar.Value = Math.Min(i, progressBar.Maximum);
			}
			else
			{
				progressBar.Maximum = -i;
				progressBar.Value = 0;
			}
			progressBar.Refresh();
			// DoEvents lets the window repaint during the lock, which runs on the UI thread.
			Application.DoEvents();
		}
	}
}
