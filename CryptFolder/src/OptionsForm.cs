/*
 * A dialog listing the encryption methods with the stored default preselected by index; OK writes
 * the selected index back to the shared options and closes, while Cancel closes without writing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CryptFolderLib;

namespace CryptFolder
{
	/// <summary>
	/// Sets the default encryption method, kept in the registry through FolderCryptLib's Options.
	/// </summary>
	public class OptionsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblMethod;
		private System.Windows.Forms.ComboBox cmbMethod;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;

		public OptionsForm()
		{
			InitializeComponent();
			cmbMethod.Items.AddRange(EncryptionAlgos.GetAlgos());
			cmbMethod.SelectedIndex = FolderCryptLib.Options.Reference.EncryptionAlgo;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblMethod = new System.Windows.Forms.Label();
			this.cmbMethod = new System.Windows.Forms.ComboBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblMethod
			// 
			this.lblMethod.Location = new System.Drawing.Point(8, 12);
			this.lblMethod.Name = "lblMethod";
			this.lblMethod.Size = new System.Drawing.Size(112, 16);
			this.lblMethod.Text = "Default encryption:";
			// 
			// cmbMethod
			// 
			this.cmbMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbMethod.Location = new System.Drawing.Point(128, 9);
			this.cmbMethod.Name = "cmbMethod";
			this.cmbMethod.Size = new System.Drawing.Size(184, 21);
			this.cmbMethod.TabIndex = 0;
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(156, 44);
			this.btnOk.Name = "btnOk";
			this.btnOk.TabIndex = 1;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(237, 44);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			// 
			// OptionsForm
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(320, 76);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.lblMethod,
																		  this.cmbMethod,
																		  this.btnOk,
																		  this.btnCancel});
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OptionsForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Options";
			this.ResumeLayout(false);
		}
		#endregion

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// Only the index is stored, so its meaning depends on GetAlgos keeping the same order.
			FolderCryptLib.Options.Reference.EncryptionAlgo = cmbMethod.SelectedIndex;
			this.DialogResult = DialogResult.OK;
			Close();
		}
	}
}
