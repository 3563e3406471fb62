/*
 * A dialog that asks the password and method for an existing archive at a given path; the method
 * list is preselected from the stored options, and both buttons close the form through their
 * DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CryptFolderLib;

namespace CryptFolder
{
	/// <summary>
	/// Asks the password and the method of an existing archive.
	/// </summary>
	public class OpenArchiveForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblArchive;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.Label lblMethod;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.ComboBox cmbMethod;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private string archivePath;

		public OpenArchiveForm(string archivePath)
		{
			InitializeComponent();
			this.archivePath = archivePath;
			lblArchive.Text = "Encrypted folder: " + archivePath;
			cmbMethod.Items.AddRange(EncryptionAlgos.GetAlgos());
			cmbMethod.SelectedIndex = FolderCryptLib.Options.Reference.EncryptionAlgo;
		}

		/// <summary>
		/// The archive with the password and method given, or null when cancelled.
		/// </summary>
		public ArchiveInfo Archive
		{
			// A new ArchiveInfo is built from the current fields on each read, so read it after
			// the dialog closes; unless OK was chosen, including on cancel, it is null.
			get
			{
				if (this.DialogResult != DialogResult.OK)
				{
					return null;
				}
				ArchiveInfo archive = new ArchiveInfo(archivePath, (IEncryptionAlgo)cmbMethod.SelectedItem);
				archive.Password = txtPassword.Text;
				return archive;
			}
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblArchive = new System.Windows.Forms.Label();
			this.lblPassword = new System.Windows.Forms.Label();
			this.lblMethod = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.cmbMethod = new System.Windows.Forms.ComboBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblArchive
			// 
			this.lblArchive.Location = new System.Drawing.Point(8, 8);
			this.lblArchive.Name = "lblArchive";
			this.lblArchive.Size = new System.Drawing.Size(384, 32);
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
			// lblMethod
			// 
			this.lblMethod.Location = new System.Drawing.Point(8, 76);
			this.lblMethod.Name = "lblMethod";
			this.lblMethod.Size = new System.Drawing.Size(112, 16);
			this.lblMethod.Text = "Encryption:";
			// 
			// cmbMethod
			// 
			this.cmbMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbMethod.Location = new System.Drawing.Point(128, 73);
			this.cmbMethod.Name = "cmbMethod";
			this.cmbMethod.Size = new System.Drawing.Size(264, 21);
			this.cmbMethod.TabIndex = 1;
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(236, 108);
			this.btnOk.Name = "btnOk";
			this.btnOk.TabIndex = 2;
			this.btnOk.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(317, 108);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// OpenArchiveForm
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(400, 140);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.lblArchive,
																		  this.lblPassword,
																		  this.txtPassword,
																		  this.lblMethod,
																		  this.cmbMethod,
																		  this.btnOk,
																		  this.btnCancel});
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OpenArchiveForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Open encrypted folder";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
