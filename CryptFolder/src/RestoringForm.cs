/*
 * A dialog with no control box that runs the restore when first shown. It extracts the archive by
 * name through Proxy, moving the bar through SetProgressBar. It then closes with OK, or with Abort
 * after showing the error.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CryptFolderLib;

namespace CryptFolder
{
	/// <summary>
	/// Restores the folder of an opened archive from its decrypted temp file, with a progress bar,
	/// and closes when done.
	/// </summary>
	public class RestoringForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblRestoring;
		private System.Windows.Forms.ProgressBar progressBar;
		private ArchiveInfo archive;

		public RestoringForm(ArchiveInfo archive)
		{
			InitializeComponent();
			this.archive = archive;
			lblRestoring.Text = "Restoring " + archive.FolderPath + "...";
			progressBar.Maximum = Math.Max(1, archive.Files);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblRestoring = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// lblRestoring
			// 
			this.lblRestoring.Location = new System.Drawing.Point(8, 8);
			this.lblRestoring.Name = "lblRestoring";
			this.lblRestoring.Size = new System.Drawing.Size(384, 32);
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(8, 48);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(384, 16);
			// 
			// RestoringForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(400, 76);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.lblRestoring,
																		  this.progressBar});
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "RestoringForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Unlock folder";
			this.Shown += new System.EventHandler(this.RestoringForm_Shown);
			this.ResumeLayout(false);
		}
		#endregion

		private void RestoringForm_Shown(object sender, System.EventArgs e)
		{
			// DoEvents lets the newly shown window paint before the extraction takes over the UI
			// thread.
			Application.DoEvents();
			Proxy proxy = new Proxy();
			if (proxy.ExtractFromSolidArchive(archive.Name, new CallBackPoint(SetProgressBar)))
			{
				this.DialogResult = DialogResult.OK;
			}
			else
			{
				MessageBox.Show(this, "Cannot restore " + archive.FolderPath + ": " + proxy.ErrorMessage,
					"Folder Crypt Standard Edition", MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.DialogResult = DialogResult.Abort;
			}
			Close();
		}

		private void SetProgressBar(Int32 i)
		{
			// Values above the maximum, which was set from the archive's file count, are clamped
			// to it.
			progressBar.Value = Math.Min(i, progressBar.Maximum);
			progressBar.Refresh();
		}
	}
}
