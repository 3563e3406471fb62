/*
 * A fixed dialog that runs the update check as soon as it is built. The constructor fills the
 * application line from the ApplicationInfo, hides the download link and calls Check. Check reads
 * the update address from the registry, downloads the newest version string and compares it with
 * the current version and build. The outcome goes into lblResult, which Result hands back to the
 * caller. The link is shown only when a newer version is found, and clicking it opens the download
 * address.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using Microsoft.Win32;

namespace CheckForUpdates
{
	/// <summary>
	/// Reads the newest version from the update address kept in the registry as "UpdateUrl" under
	/// the application's key, and says whether a newer one can be downloaded.
	/// </summary>
	public class CheckUpdatesForm : Form
	{
		public const string UPDATE_URL_VALUE = "UpdateUrl";
		private Label lblApp;
		private Label lblResult;
		private LinkLabel linkDownload;
		private Button btnOk;
		private ApplicationInfo appInfo;

		public CheckUpdatesForm(ApplicationInfo appInfo)
		{
			this.appInfo = appInfo;
			InitializeComponent();
			lblApp.Text = string.Format("{0} {1} (build {2})", appInfo.Name, appInfo.Version, appInfo.Build);
			linkDownload.Text = appInfo.DownloadUrl;
			linkDownload.Visible = false;
			Check();
		}

		/// <summary>
		/// What the check found, as shown to the user.
		/// </summary>
		public string Result
		{
			get { return lblResult.Text; }
		}

		private void Check()
		{
			string url = null;
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\" + appInfo.RegistryKey))
			{
				if (key != null)
					url = key.GetValue(UPDATE_URL_VALUE) as string;
			}
			if (String.IsNullOrEmpty(url))
			{
				lblResult.Text = "Cannot check for updates: no update address is set.";
				return;
			}
			try
			{
				string newest;
				using (WebClient client = new WebClient())
				{
					newest = client.DownloadString(url).Trim();
				}
				// The build becomes the third component: version "v1.2" with build "345" gives
				// Version 1.2.345, so a published "v1.2.346" counts as newer.
				Version current = new Version(appInfo.Version.TrimStart('v') + "." + appInfo.Build);
				if (new Version(newest.TrimStart('v')) > current)
				{
					lblResult.Text = string.Format("A newer version ({0}) is available from:", newest);
					linkDownload.Visible = true;
				}
				else
				{
					lblResult.Text = "You have the newest version.";
				}
			}
			catch (Exception e)
			{
				lblResult.Text = "Cannot check for updates: " + e.Message;
			}
		}

		private void InitializeComponent()
		{
			this.lblApp = new Label();
			this.lblResult = new Label();
			this.linkDownload = new LinkLabel();
			this.btnOk = new Button();
			this.SuspendLayout();
			// 
			// lblApp
			// 
			this.lblApp.Location = new Point(12, 12);
			this.lblApp.Size = new Size(376, 20);
			// 
			// lblResult
			// 
			this.lblResult.Location = new Point(12, 40);
			this.lblResult.Size = new Size(376, 40);
			// 
			// linkDownload
			// 
			this.linkDownload.Location = new Point(12, 84);
			this.linkDownload.Size = new Size(376, 20);
			this.linkDownload.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkDownload_LinkClicked);
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = DialogResult.OK;
			this.btnOk.Location = new Point(313, 112);
			this.btnOk.Text = "OK";
			// 
			// CheckUpdatesForm
			// 
			this.AcceptButton = this.btnOk;
			this.ClientSize = new Size(400, 147);
			this.Controls.AddRange(new Control[] { this.lblApp, this.lblResult, this.linkDownload, this.btnOk });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Check for updates";
			this.ResumeLayout(false);
		}

		private void linkDownload_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start(appInfo.DownloadUrl);
			}
			catch (Exception) { }
		}
	}
}
