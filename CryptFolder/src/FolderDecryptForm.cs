/*
 * A Windows Forms window and the program entry point for viewing, locking, unlocking and partly
 * extracting encrypted folder archives. Main reads the command line and starts this form, the
 * encrypt form, or a warning. Opening an archive goes through a password dialog, Proxy decrypts it
 * to a temp file, and ArchiveViewer reads that file to fill the list. The open archive is kept in
 * openArchive and its path in the address box. Most actions check one of these first, and closing
 * the archive or the form deletes the temp file.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.IO;
using System.Resources;
using CryptFolderLib;
using ICSharpCode.SharpZipLib.Zip;

using LiteLock;

namespace CryptFolder
{
	/// <summary>
	/// Main window. It holds at most one open archive at a time, and while one is open the Lock and
	/// Open toolbar buttons are disabled.
	/// </summary>
	public class FolderDecryptForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.Windows.Forms.StatusBar statusBar;
		/// <summary>
		/// Buttons are added in the order separator, Lock, Open, Unlock, separator, Options, so
		/// Buttons[1] and Buttons[2] used below are Lock and Open.
		/// </summary>
		private System.Windows.Forms.ToolBar toolBar;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.ToolBarButton toolBarSeparator;
		private System.Windows.Forms.ToolBarButton toolBarSep2;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtAddress;
		private System.Windows.Forms.MenuItem menuFile;
		private System.Windows.Forms.MenuItem menuView;
		private System.Windows.Forms.MenuItem menuHelp;
		private System.Windows.Forms.MenuItem menuFileExit;
		private System.Windows.Forms.ToolBarButton toolBarBtnCreate;
		private System.Windows.Forms.MenuItem menuHelpAbout;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.ToolBarButton toolBarBtnOpen;
		private System.Windows.Forms.ToolBarButton toolBarBtnExtract;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem menuFileOpen;
		private System.Windows.Forms.MenuItem menuFileLock;
		private System.Windows.Forms.MenuItem menuFileUnlock;
		private System.Windows.Forms.MenuItem menuFileClose;
		private System.Windows.Forms.ListView listView;
		private System.Windows.Forms.ImageList smallIconImageList;
		private System.Windows.Forms.ImageList iconImageList;
		private System.Windows.Forms.MenuItem menuViewTiles;
		private System.Windows.Forms.MenuItem menuViewIcons;
		private System.Windows.Forms.MenuItem menuViewList;
		private System.Windows.Forms.MenuItem menuViewDetails;
		private System.Windows.Forms.MenuItem menuContextExtract;
		private System.Windows.Forms.MenuItem menuContextExtractCurrent;
		private System.Windows.Forms.ToolBarButton toolBarOptions;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuViewOptions;
		private System.Windows.Forms.MenuItem menuHelpHelp;
		/// <summary>
		/// Hidden until decryption starts; its range is set from the archive size and then from the
		/// decryptor's callback.
		/// </summary>
		private System.Windows.Forms.ProgressBar progressBarDecrypt;
        /// <summary>
        /// The archive currently shown, or null when none is open; ResetFormControls and
        /// CloseEncrypted set it back to null.
        /// </summary>
        private ArchiveInfo openArchive = null;
        /// <summary>
        /// Passed to the registration dialogs in PCheck and menuHelpRegister_Click.
        /// </summary>
        private LiteApplication app = new LiteApplication("Folder Crypt Standard Edition",
            "http://www.garreza.net/FolderCrypt/", @"GarreZa Software\Folder Crypt");
        private System.Windows.Forms.MenuItem menuHelpRegister;
        private System.Windows.Forms.HelpProvider helpProvider;

		public FolderDecryptForm()
		{
			InitializeComponent();
			this.Text = "Folder Crypt Standard Edition";
            SetOpenDialog();
			// Adds the list columns; without this call the Details view has no headers.
			InitListView();
		}
        public FolderDecryptForm(string archivePath)
        {
            InitializeComponent();
            this.Text = "Folder Crypt Standard Edition";
            SetOpenDialog();
            // Runs the password dialog and decryption before Load fires, so it happens before the
            // registration check in PCheck.
            OpenEncrypted(archivePath);
            // Columns are added after the items, which the list view accepts.
            InitListView();
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Managed components are released only on an explicit dispose, not from the finalizer.
			if (disposing)
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FolderDecryptForm));
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.toolBar = new System.Windows.Forms.ToolBar();
			this.toolBarSeparator = new System.Windows.Forms.ToolBarButton();
			this.toolBarBtnCreate = new System.Windows.Forms.ToolBarButton();
			this.toolBarBtnOpen = new System.Windows.Forms.ToolBarButton();
			this.toolBarBtnExtract = new System.Windows.Forms.ToolBarButton();
			this.toolBarSep2 = new System.Windows.Forms.ToolBarButton();
			this.toolBarOptions = new System.Windows.Forms.ToolBarButton();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuFile = new System.Windows.Forms.MenuItem();
			this.menuFileOpen = new System.Windows.Forms.MenuItem();
			this.menuFileLock = new System.Windows.Forms.MenuItem();
			this.menuFileUnlock = new System.Windows.Forms.MenuItem();
			this.menuFileClose = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.menuFileExit = new System.Windows.Forms.MenuItem();
			this.menuView = new System.Windows.Forms.MenuItem();
			this.menuViewTiles = new System.Windows.Forms.MenuItem();
			this.menuViewIcons = new System.Windows.Forms.MenuItem();
			this.menuViewList = new System.Windows.Forms.MenuItem();
			this.menuViewDetails = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuViewOptions = new System.Windows.Forms.MenuItem();
			this.menuHelp = new System.Windows.Forms.MenuItem();
			this.menuHelpHelp = new System.Windows.Forms.MenuItem();
			this.menuHelpRegister = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuHelpAbout = new System.Windows.Forms.MenuItem();
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.menuContextExtract = new System.Windows.Forms.MenuItem();
			this.menuContextExtractCurrent = new System.Windows.Forms.MenuItem();
			this.txtAddress = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.listView = new System.Windows.Forms.ListView();
			this.smallIconImageList = new System.Windows.Forms.ImageList(this.components);
			this.iconImageList = new System.Windows.Forms.ImageList(this.components);
			this.progressBarDecrypt = new System.Windows.Forms.ProgressBar();
			this.helpProvider = new System.Windows.Forms.HelpProvider();
			this.SuspendLayout();
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 407);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(728, 22);
			this.statusBar.TabIndex = 0;
			this.statusBar.Text = "Ready";
			// 
			// toolBar
			// 
			this.toolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																					   this.toolBarSeparator,
																					   this.toolBarBtnCreate,
																					   this.toolBarBtnOpen,
																					   this.toolBarBtnExtract,
																					   this.toolBarSep2,
																					   this.toolBarOptions});
			this.toolBar.DropDownArrows = true;
			this.toolBar.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.toolBar.ImageList = this.imageList;
			this.toolBar.Location = new System.Drawing.Point(0, 0);
			this.toolBar.Name = "toolBar";
			this.toolBar.ShowToolTips = true;
			this.toolBar.Size = new System.Drawing.Size(728, 58);
			this.toolBar.TabIndex = 1;
			this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
			// 
			// toolBarSeparator
			// 
			this.toolBarSeparator.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolBarBtnCreate
			// 
			this.toolBarBtnCreate.ImageIndex = 2;
			this.toolBarBtnCreate.Text = "Lock";
			this.toolBarBtnCreate.ToolTipText = "Lock folder";
			// 
			// toolBarBtnOpen
			// 
			this.toolBarBtnOpen.ImageIndex = 3;
			this.toolBarBtnOpen.Text = "Open";
			this.toolBarBtnOpen.ToolTipText = "View Contents";
			// 
			// toolBarBtnExtract
			// 
			this.toolBarBtnExtract.ImageIndex = 0;
			this.toolBarBtnExtract.Text = "Unlock";
			this.toolBarBtnExtract.ToolTipText = "Restore folder";
			// 
			// toolBarSep2
			// 
			this.toolBarSep2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolBarOptions
			// 
			this.toolBarOptions.ImageIndex = 1;
			this.toolBarOptions.Text = "Options";
			this.toolBarOptions.ToolTipText = "Options";
			// 
			// imageList
			// 
			this.imageList.ImageSize = new System.Drawing.Size(32, 32);
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuFile,
																					 this.menuView,
																					 this.menuHelp});
			// 
			// menuFile
			// 
			this.menuFile.Index = 0;
			this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuFileOpen,
																					 this.menuFileLock,
																					 this.menuFileUnlock,
																					 this.menuFileClose,
																					 this.menuItem9,
																					 this.menuFileExit});
			this.menuFile.Text = "&Folder";
			// 
			// menuFileOpen
			// 
			this.menuFileOpen.Index = 0;
			this.menuFileOpen.Text = "&Open Encrypted";
			this.menuFileOpen.Click += new System.EventHandler(this.menuFileOpen_Click);
			// 
			// menuFileLock
			// 
			this.menuFileLock.Index = 1;
			this.menuFileLock.Text = "&Lock...";
			this.menuFileLock.Click += new System.EventHandler(this.menuFileLock_Click);
			// 
			// menuFileUnlock
			// 
			this.menuFileUnlock.Index = 2;
			this.menuFileUnlock.Text = "&Unlock...";
			this.menuFileUnlock.Click += new System.EventHandler(this.menuFileUnlock_Click);
			// 
			// menuFileClose
			// 
			this.menuFileClose.Index = 3;
			this.menuFileClose.Text = "&Close Encrypted";
			this.menuFileClose.Click += new System.EventHandler(this.menuFileClose_Click);
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 4;
			this.menuItem9.Text = "-";
			// 
			// menuFileExit
			// 
			this.menuFileExit.Index = 5;
			this.menuFileExit.Text = "E&xit";
			this.menuFileExit.Click += new System.EventHandler(this.menuFileExit_Click);
			// 
			// menuView
			// 
			this.menuView.Index = 1;
			this.menuView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuViewTiles,
																					 this.menuViewIcons,
																					 this.menuViewList,
																					 this.menuViewDetails,
																					 this.menuItem4,
																					 this.menuViewOptions});
			this.menuView.Text = "&View";
			// 
			// menuViewTiles
			// 
			this.menuViewTiles.Index = 0;
			this.menuViewTiles.Text = "Tile&s";
			this.menuViewTiles.Click += new System.EventHandler(this.menuViewTiles_Click);
			// 
			// menuViewIcons
			// 
			this.menuViewIcons.Index = 1;
			this.menuViewIcons.Text = "Ico&ns";
			this.menuViewIcons.Click += new System.EventHandler(this.menuViewIcons_Click);
			// 
			// menuViewList
			// 
			this.menuViewList.Index = 2;
			this.menuViewList.Text = "L&ist";
			this.menuViewList.Click += new System.EventHandler(this.menuViewList_Click);
			// 
			// menuViewDetails
			// 
			this.menuViewDetails.Index = 3;
			this.menuViewDetails.Text = "&Details";
			this.menuViewDetails.Click += new System.EventHandler(this.menuViewDetails_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 4;
			this.menuItem4.Text = "-";
			// 
			// menuViewOptions
			// 
			this.menuViewOptions.Index = 5;
			this.menuViewOptions.Text = "&Options";
			this.menuViewOptions.Click += new System.EventHandler(this.menuViewOptions_Click);
			// 
			// menuHelp
			// 
			this.menuHelp.Index = 2;
			this.menuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuHelpHelp,
																					 this.menuHelpRegister,
																					 this.menuItem3,
																					 this.menuHelpAbout});
			this.menuHelp.Text = "&Help";
			// 
			// menuHelpHelp
			// 
			this.menuHelpHelp.Index = 0;
			this.menuHelpHelp.Text = "&Help";
			this.menuHelpHelp.Click += new System.EventHandler(this.menuHelpHelp_Click);
			// 
			// menuHelpRegister
			// 
			this.menuHelpRegister.Index = 1;
			this.menuHelpRegister.Text = "&Register...";
			this.menuHelpRegister.Click += new System.EventHandler(this.menuHelpRegister_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 2;
			this.menuItem3.Text = "-";
			// 
			// menuHelpAbout
			// 
			this.menuHelpAbout.Index = 3;
			this.menuHelpAbout.Text = "&About";
			this.menuHelpAbout.Click += new System.EventHandler(this.menuHelpAbout_Click);
			// 
			// contextMenu
			// 
			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.menuContextExtract,
																						this.menuContextExtractCurrent});
			// 
			// menuContextExtract
			// 
			this.menuContextExtract.Index = 0;
			this.menuContextExtract.Text = "Extract...";
			this.menuContextExtract.Click += new System.EventHandler(this.menuContextExtract_Click);
			// 
			// menuContextExtractCurrent
			// 
			this.menuContextExtractCurrent.Index = 1;
			this.menuContextExtractCurrent.Text = "Extract to desktop";
			this.menuContextExtractCurrent.Click += new System.EventHandler(this.menuContextExtractCurrent_Click);
			// 
			// txtAddress
			// 
			this.txtAddress.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.txtAddress.BackColor = System.Drawing.SystemColors.Control;
			this.txtAddress.Location = new System.Drawing.Point(52, 64);
			this.txtAddress.Name = "txtAddress";
			this.txtAddress.ReadOnly = true;
			this.txtAddress.Size = new System.Drawing.Size(672, 21);
			this.txtAddress.TabIndex = 100;
			this.txtAddress.TabStop = false;
			this.txtAddress.Text = "";
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(8, 68);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(52, 16);
			this.label1.TabIndex = 4;
			this.label1.Text = "Folder:";
			// 
			// folderBrowserDialog
			// 
			this.folderBrowserDialog.ShowNewFolderButton = false;
			// 
			// listView
			// 
			this.listView.AllowColumnReorder = true;
			this.listView.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.listView.ContextMenu = this.contextMenu;
			this.listView.Location = new System.Drawing.Point(0, 88);
			this.listView.Name = "listView";
			this.listView.Size = new System.Drawing.Size(728, 316);
			this.listView.TabIndex = 101;
			// 
			// smallIconImageList
			// 
			this.smallIconImageList.ImageSize = new System.Drawing.Size(16, 16);
			this.smallIconImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("smallIconImageList.ImageStream")));
			this.smallIconImageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// iconImageList
			// 
			this.iconImageList.ImageSize = new System.Drawing.Size(32, 32);
			this.iconImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iconImageList.ImageStream")));
			this.iconImageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// progressBarDecrypt
			// 
			this.progressBarDecrypt.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.progressBarDecrypt.Location = new System.Drawing.Point(488, 412);
			this.progressBarDecrypt.Name = "progressBarDecrypt";
			this.progressBarDecrypt.Size = new System.Drawing.Size(220, 12);
			this.progressBarDecrypt.Step = 1;
			this.progressBarDecrypt.TabIndex = 102;
			this.progressBarDecrypt.Value = 50;
			this.progressBarDecrypt.Visible = false;
			// 
			// helpProvider
			// 
			this.helpProvider.HelpNamespace = "help\\FolderCrypt.chm";
			// 
			// FolderDecryptForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(728, 429);
			this.Controls.Add(this.progressBarDecrypt);
			this.Controls.Add(this.listView);
			this.Controls.Add(this.txtAddress);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.toolBar);
			this.Controls.Add(this.statusBar);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu;
			this.Name = "FolderDecryptForm";
			this.Text = "Secure Folder Advanced Edition";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FolderDecryptForm_Closing);
			this.Load += new System.EventHandler(this.FolderDecryptForm_Load);
			this.ResumeLayout(false);
		}
		#endregion

        #region main entry
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args) 
		{
			// create app data folder if not exist
            string dataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // The local application data folder is created if it does not yet exist, before any
            // form starts.
            if (!Directory.Exists(dataFolderPath))
			{
				Directory.CreateDirectory(dataFolderPath);
			}

			// check argument
			if (args.Length == 0)
			{
				// normal startup
				Application.Run(new FolderDecryptForm());
			}
			else
			{
				// A first argument equal to this marker means lock mode, with the folder path in
				// the second argument; any other first argument is treated as an archive path.
				if (args[0] == "Lock021")
				{
					// lock folder
                    string folderPath = args[1];
					// check existing and lock
                    if (Directory.Exists(folderPath))
					{
						FolderEncryptForm frmCreate = 
                            new FolderEncryptForm(folderPath, true);
						// In lock mode the encrypt form becomes the main window and this form is
						// never created.
						Application.Run(frmCreate);
					}
					else
					{
						MessageBox.Show(null, 
                            folderPath + " does not exist.", 
                            "Folder Crypt Standard Edition", 
                            MessageBoxButtons.OK, 
                            MessageBoxIcon.Warning);
					}
				}
				else
				{
					// open encrypted which passed via Explorer or accosiated file
					string archivePath = args[0];
					// check existing and open
                    if (File.Exists(archivePath))
					{
						FolderDecryptForm frmDecrypt = 
                            new FolderDecryptForm(archivePath);
						// Opens straight into the given archive, for a file passed from the shell
						// or a file association.
						Application.Run(frmDecrypt);
					}
					else
					{
						MessageBox.Show(null, 
                            archivePath + " does not exist.", 
                            "Folder Crypt Standard Edition", 
                            MessageBoxButtons.OK, 
                            MessageBoxIcon.Warning);
					}
				}
			}
		}
#endregion

		private void menuFileOpen_Click(object sender, System.EventArgs e)
		{
			OpenEncrypted();
		}

		private void menuFileLock_Click(object sender, System.EventArgs e)
		{
			CreateNew();
		}

		private void menuFileUnlock_Click(object sender, System.EventArgs e)
		{
			ExtractAll();
		}

		private void menuFileClose_Click(object sender, System.EventArgs e)
		{
			CloseEncrypted();
		}

		private void menuFileExit_Click(object sender, System.EventArgs e)
		{
			// The form is closed before Exit so that its Closing handler removes the decrypted temp.
			Close();
			Application.Exit();
		}

		private void toolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Dispatch goes by the button's image index, not its position: 0 Unlock, 1 Options, 2
			// Lock, 3 Open. Separators fall to default.
			switch (e.Button.ImageIndex)
			{
				case 0:
					ExtractAll();
					break;
				case 1:
					ShowOptions();
					break;
				case 2:
					CreateNew();
					break;
				case 3:
					OpenEncrypted();
					break;
				default:
					break;
			}
		}

		private void menuHelpAbout_Click(object sender, System.EventArgs e)
		{
			AboutForm frmAbout = new AboutForm();
			frmAbout.ShowDialog(this);
		}

		private void menuViewTiles_Click(object sender, System.EventArgs e)
		{
			listView.View = View.LargeIcon;
		}

		private void menuViewIcons_Click(object sender, System.EventArgs e)
		{
			listView.View = View.SmallIcon;
		}

		private void menuViewList_Click(object sender, System.EventArgs e)
		{
			listView.View = View.List;
		}

		private void menuViewDetails_Click(object sender, System.EventArgs e)
		{
			listView.View = View.Details;
		}

		private void menuContextExtract_Click(object sender, System.EventArgs e)
		{
			// The address box holds the open archive's path, so an empty box means there is
			// nothing to extract from.
			if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK &&
				txtAddress.Text.Length > 0)
			{
                ExtractFiles(txtAddress.Text, folderBrowserDialog.SelectedPath);
			}
		}

		private void menuContextExtractCurrent_Click(object sender, System.EventArgs e)
		{
			if (txtAddress.Text.Length > 0)
			{
				// Same as Extract but the target is the current user's desktop, with no folder
				// prompt.
				ExtractFiles(txtAddress.Text, Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
			}
		}

		/// <summary>
		/// Decryption leaves a temp file named after the open archive; it is removed when the form
		/// closes or the archive is closed. Nothing is removed if no archive is open.
		/// </summary>
		private void FolderDecryptForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The temp path is derived from the archive name by Proxy, so it needs openArchive and
			// must run before that field is cleared. The event args are not used, so
			// CloseEncrypted can call this with null.
			if (openArchive != null)
			{
				Proxy proxy = new Proxy();
				string tempPath = proxy.TempDirPath(openArchive.Name);
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
			}
		}
        /// <summary>
        /// Asks for a folder, locks it through the encrypt dialog, then opens the resulting archive
        /// as if the user had opened it.
        /// </summary>
        protected void CreateNew()
        {
            folderBrowserDialog.Description = "Choose the folder to lock:";
            if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
            {
                Cursor oldCursor = this.Cursor;
                try
                {
                    FolderEncryptForm dlgCreate =
                        new FolderEncryptForm(folderBrowserDialog.SelectedPath);
                    if (dlgCreate.ShowDialog(this) == DialogResult.OK)
                    {
                        // Any archive already shown is closed first so its temp file is removed
                        // before openArchive is replaced.
                        CloseEncrypted();
                        openArchive = dlgCreate.Archive;
                        this.Cursor = Cursors.WaitCursor;
                        txtAddress.Text = openArchive.Name;
                        // decrypt and read content
                        if (ViewEncryptedFolder(openArchive) > 0)
                        {
                            statusBar.Text = "Ready.";
                            toolBar.Buttons[1].Enabled = false;
                            toolBar.Buttons[2].Enabled = false;
                        }
                        else
                        {
                            statusBar.Text = "Cannot open " + openArchive.Name;
                            ResetFormControls();
                        }
                    }
                    else
                    {
                        statusBar.Text = "Lock folder failed.";
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, "Folder Crypt Standard Edition", 
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    statusBar.Text = "Cannot lock folder";
                    ResetFormControls();
                }
                finally
                {
                    // The cursor is restored on every path, including after an exception from the
                    // dialog or decryption.
                    this.Cursor = oldCursor;
                }
            }
        }

        protected void OpenEncrypted()
        {
            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                OpenEncrypted(openFileDialog.FileName);
            }
        }

        /// <summary>
        /// Opens a given archive. The password dialog runs first, and the current archive is closed
        /// only after the user confirms a new one.
        /// </summary>
        protected void OpenEncrypted(string archivePath)
        {
            Cursor oldCursor = this.Cursor;
            try
            {
                // get password and descriptions
                ArchiveInfo archive = GetArchiveInfo(archivePath);
                if (archive != null)
                {
                    CloseEncrypted();
                    this.Cursor = Cursors.WaitCursor;
                    this.listView.Enabled = false;
                    this.listView.Cursor = Cursors.WaitCursor;

                    txtAddress.Text = archive.Name;
                    openArchive = archive;
                    // decrypt and read content
                    openArchive.Files = ViewEncryptedFolder(archive);
                    
                    statusBar.Text = "Ready.";
                    if (openArchive.Files > 0)
                    {
                        toolBar.Buttons[1].Enabled = false;
                        toolBar.Buttons[2].Enabled = false;
                    }
                    else
                    {
                        ResetFormControls();
                    }
                }
                else
                {
                    // user has canceled
                    ResetFormControls();
                    // Returning here still runs the finally block, which re-enables the list.
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Folder Crypt Standard Edition", 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                statusBar.Text = "Cannot open encrypted folder";
                ResetFormControls();
            }
            finally
            {
                this.Cursor = oldCursor;
                this.listView.Enabled = true;
                this.listView.Cursor = oldCursor;
            }
        }

        /// <summary>
        /// Returns the form to the no-archive state: progress hidden, Lock and Open enabled,
        /// address cleared and openArchive dropped. It does not clear the list or delete the temp
        /// file.
        /// </summary>
        protected void ResetFormControls()
        {
            progressBarDecrypt.Visible = false;
            toolBar.Buttons[1].Enabled = true;
            toolBar.Buttons[2].Enabled = true;
            txtAddress.Text = "";
            openArchive = null;
        }

        /// <summary>
        /// Restores the whole folder from the open archive. If the target folder exists the user
        /// must confirm the overwrite; after a successful restore the archive file itself is
        /// deleted, and the view is closed.
        /// </summary>
        protected void ExtractAll()
        {
            // The address box, not openArchive, decides whether an archive counts as open. If the
            // box has text but openArchive is null, nothing happens.
            if (txtAddress.Text.Length > 0)
            {
                if (openArchive != null)
                {
                    bool decrypt = true;
                    try
                    {
                        // check for exisiting and overwriting
                        if (Directory.Exists(openArchive.FolderPath))
                        {
                            // Answering No only skips the restore and leaves the archive open.
                            if (MessageBox.Show(this, "Folder " + openArchive.FolderPath + 
                                " exists. Overwrite?", "Folder Crypt Standard Edition", 
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                            {
                                decrypt = false;
                            }
                        }
                        if (decrypt)
                        {
                            // restore encrpted folder
                            statusBar.Text = "Restoring encrypted folder...";
                            RestoringForm dlgRestore = new RestoringForm(openArchive);
                            DialogResult restored = dlgRestore.ShowDialog(this);
                            statusBar.Text = "Ready.";
                            // delete archive once the folder is restored
                            if (restored == DialogResult.OK)
                                File.Delete(openArchive.Name);
                            // The view is closed whatever the restore result, which also removes
                            // the temp file.
                            CloseEncrypted();
                            toolBar.Buttons[1].Enabled = true;
                            toolBar.Buttons[2].Enabled = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, ex.Message, "Folder Crypt Standard Edition", 
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        statusBar.Text = "Cannot unlock folder";
                        ResetFormControls();
                    }
                }
            }
            else
            {
                MessageBox.Show(this, "Open encrypted folder first.", "Folder Crypt Standard Edition", 
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                ResetFormControls();
            }
        }

        /// <summary>
        /// Clears the list and removes the decrypted temp only when an archive path is shown;
        /// ResetFormControls runs in every case to re-enable the buttons and drop openArchive.
        /// </summary>
        protected void CloseEncrypted()
        {
            if (txtAddress.Text.Length > 0)
            {
                txtAddress.Text = "";
                // Clear removes the columns as well as the items, so InitListView must run again
                // to restore them.
                listView.Clear();
                InitListView();
                // Runs the form's close handler to delete the temp file while openArchive still
                // names it.
                FolderDecryptForm_Closing(this, null);
                openArchive = null;
            }
            ResetFormControls();
        }

        /// <summary>
        /// Extracts the selected list items from the archive at archivepath into the folder path,
        /// one at a time, asking before overwriting.
        /// </summary>
        protected void ExtractFiles(string archivepath, string path)
        {
            //ZipEntry extracting not in folder name
            StringCollection selectedFiles = new StringCollection();
            // With no selection the collection stays empty and nothing is extracted.
            foreach (ListViewItem item in listView.SelectedItems)
            {
                string name = item.Text;
                // Sub-item 5 is the Path column filled by EntryToItem. Sub-item 0 is the name
                // itself, followed by date 1, time 2, size 3, crc 4 and path 5.
                string folderPath = item.SubItems[5].Text;
                // The archive path is rebuilt from folder and name. For an entry "docs/a.txt" the
                // row holds "a.txt" and "docs", giving "docs\a.txt".
                selectedFiles.Add(Path.Combine(folderPath, name));
            }
            Cursor oldCursor = this.Cursor;
            try
            {
                this.Cursor = Cursors.WaitCursor;
                foreach (string pathIn in selectedFiles)
                {
                    Proxy proxy = new Proxy();
                    // Only the file name is kept, so "docs\a.txt" extracted to C:\Out is checked
                    // as C:\Out\a.txt.
                    string pathOut = path + @"\" + Path.GetFileName(pathIn);
                    bool decrypt = true;
                    if (File.Exists(pathOut))
                    {
                        if (MessageBox.Show(this, "File " + pathOut + 
                            " exists. Overwrite?", "Folder Crypt Standard Edition", 
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                        {
                            decrypt = false;
                        }
                    }
                    // Skipped files are not extracted. A false result from the extractor shows an
                    // error and moves on to the next file.
                    if (decrypt && proxy.ExtractFileFromSolidArchive(pathIn, archivepath, path) == false)
                    {
                        //only when exits
                        if (decrypt)
                        {
                            MessageBox.Show(this, "Cannot extract " + pathIn, 
                                "Folder Crypt Standard Edition", 
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }                    
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop, so files after the failing one are not extracted.
                MessageBox.Show(this, ex.Message, 
                    "Folder Crypt Standard Edition", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.Cursor = oldCursor;
            }
        }
        /// <summary>
        /// Builds one list row from a zip entry. The sub-item order must match the columns added in
        /// InitListView.
        /// </summary>
        protected ListViewItem EntryToItem(ZipEntry entry)
        {
            string name = Path.GetFileName(entry.Name);
            // For an entry at the archive root this is an empty string, so ExtractFiles looks up
            // the bare name.
            string folderPath = Path.GetDirectoryName(entry.Name);
            // Every row uses image 0 from both image lists.
            ListViewItem item = new ListViewItem(name, 0);
            item.SubItems.Add(entry.DateTime.ToShortDateString());
            item.SubItems.Add(entry.DateTime.ToLongTimeString());
            item.SubItems.Add(entry.Size.ToString());
            item.SubItems.Add(entry.Crc.ToString());
            item.SubItems.Add(folderPath);

            return item;
        }
        /// <summary>
        /// Adds the six columns each time it runs. Callers clear the list first so the columns are
        /// not doubled.
        /// </summary>
        protected void InitListView()
        {
            listView.LargeImageList = iconImageList;
            listView.SmallImageList = smallIconImageList;

            // add columns
            listView.Columns.Add("Name", 150, HorizontalAlignment.Left);
            listView.Columns.Add("Date", 100, HorizontalAlignment.Left);
            listView.Columns.Add("Time", 100, HorizontalAlignment.Left);
            listView.Columns.Add("Size", 80, HorizontalAlignment.Left);
            listView.Columns.Add("Crc", 80, HorizontalAlignment.Left);
            listView.Columns.Add("Path", 200, HorizontalAlignment.Left);

            listView.View = View.Details;
        }
        /// <summary>
        /// Decrypts the archive to a temp file with progress, lists its entries, and returns the
        /// number listed. It returns -1 if decryption fails.
        /// </summary>
        protected int ViewEncryptedFolder(ArchiveInfo archive)
        {
            Proxy proxy = new Proxy();
            // show hide progress bar
            statusBar.Text = "Decrypting archive...";
            progressBarDecrypt.Value = 0;
            progressBarDecrypt.Minimum = 0;
            FileInfo fileInfo = new FileInfo(archive.Name);
            // The starting range is the archive size in KiB. For a 5,000,000 byte file that is
            // 5,000,000 / 1024 = 4882, integer division.
            progressBarDecrypt.Maximum = (int)(fileInfo.Length / 1024);
            progressBarDecrypt.Visible = true;
            // Progress comes back through SetProgressBar while DecryptFolder runs on this thread.
            CallBackPoint callBack = new CallBackPoint(SetProgressBar);
            // A null temp path means decryption failed, and Proxy.ErrorMessage holds the reason.
            string tempPath = proxy.DecryptFolder(archive, callBack);
            progressBarDecrypt.Value = progressBarDecrypt.Maximum;
            int fileCount = -1;
            if (tempPath != null)
            {
                statusBar.Text = "Reading archive contents...";
                // read the decrypted archive structure
			    ArchiveViewer viewer = new ArchiveViewer(tempPath);
			    ZipEntry[] entries = viewer.GetArchiveEntries;
                ListViewItem[] itemsarray = new ListViewItem[entries.Length];
                // allow visuals to update once
			    listView.BeginUpdate();
			    // add files to the list
			    foreach (ZipEntry entry in entries)
			    {
				    // fileCount starts at -1 and is pre-incremented, so three entries fill slots
				    // 0, 1 and 2 and leave it at 2.
				    itemsarray[++fileCount] = 
                        EntryToItem(entry);
			    }
			    // add the others
			    listView.Items.AddRange(itemsarray);
			    listView.EndUpdate();
            }
            else
            {
                MessageBox.Show(this, proxy.ErrorMessage, 
                    "Folder Crypt Standard Edition", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // On failure the method returns before the progress bar is hidden.
                return -1;
            }
            progressBarDecrypt.Visible = false;
            // For the three-entry case this returns 2 + 1 = 3. An empty archive gives -1 + 1 = 0.
            return (fileCount + 1);
        }
        protected void SetOpenDialog()
        {
            openFileDialog.Multiselect = false;
            // The dialog allows one file and shows only the .crypt extension by default.
            openFileDialog.DefaultExt = ".crypt";
            openFileDialog.Title = "Select encrypted folder";
            openFileDialog.Filter = "Encrypted folders (*.crypt)|*.crypt";
        }
        /// <summary>
        /// Shows the password dialog for the archive and returns its ArchiveInfo, or null if the
        /// dialog is not closed with OK.
        /// </summary>
        protected ArchiveInfo GetArchiveInfo(string archivePath)
        {
            ArchiveInfo archive = null;
            OpenArchiveForm dlgOpen = new OpenArchiveForm(archivePath);
            if (dlgOpen.ShowDialog(this) == DialogResult.OK)
            {
                archive = dlgOpen.Archive;
            }
            return archive;
        }
        protected void ShowOptions()
        {
            OptionsForm dlgOptions = new OptionsForm();
            dlgOptions.ShowDialog(this);
        }
		private void menuViewOptions_Click(object sender, System.EventArgs e)
		{
			ShowOptions();
		}
		/// <summary>
		/// Registration check run on Load. A registered user only has Register disabled; otherwise
		/// a message is built for the state and shown in the registration dialog.
		/// </summary>
		private void PCheck()
		{
			Lock lock1 = new Lock(@"GarreZa Software\Folder Crypt");
			if(lock1.IsUserRegistered)
			{
				menuHelpRegister.Enabled=false;
                return;
			}
			string msgStr;
            // Stays true only for the key-needed and expired states, where the program exits
            // unless the user registers in the dialog.
            bool retVal = true;
			RegistrationState regState = lock1.RegState;
			switch(regState)
			{
				case RegistrationState.FirstRun:
                    retVal = false;
                    // trial only to restore
					lock1.SaveFirstRunDate();
					msgStr=string.Format("This is the first day of a 14 days evaluation period." + 
						"\r\n  This program will run with all options as a trial." + 
                        "\r\n  Please note that the unregistered version cannot " +
                        "restore encrypted folders AFTER the trial period." + 
						"\r\n  You may get the registration key from {0}. Thank you.", 
						"http://www.garreza.net/FolderCrypt/"); 
					break;
				case RegistrationState.NeedKey:
					msgStr = string.Format("Registration key is needed after evaluation period." + 
						"\r\nYou may get a registration key from {0}.\r\n", 
                        "http://www.garreza.net/FolderCrypt/");
					break;
				case RegistrationState.NoChance:
					msgStr = string.Format("Evaluation period is expired." + 
						"\r\nYou may get a registration key from {0}." +
						"\r\nThank you.", "http://www.garreza.net/FolderCrypt/");
					break;
				case RegistrationState.InTrial:
                    retVal = false;
					short trialRemaining = lock1.TrialRemaining;
                    // trial only to restore
                    msgStr = string.Format("You are on day {0} of evaluation period." + 
						"\r\nThis program will run with all options as a trial for remaining {1} days." + 
                        "\r\n Please note that the unregistered version cannot " +
                        "restore encrypted folders AFTER the trial period." + 
						"\r\n You may get the registration key from {2}." + 
                        "\r\n Thank you.", trialRemaining, 
                        (14 - trialRemaining), 
                        "http://www.garreza.net/FolderCrypt/"); 
                    break;
                default:
                    // Any registration state not listed here stops the Load handler with an
                    // exception.
                    throw new Exception("Unknown registration state");
			}
			RegistrationDialog regDialog = new RegistrationDialog(app, msgStr);
			regDialog.ShowDialog();
            if (retVal && regDialog.UserRegisteredNow==false)
            {
                // Disposes the form and ends the message loop when registration is required and
                // was not completed.
                base.Dispose();
                Application.Exit();
            }    
		}
		private void FolderDecryptForm_Load(object sender, System.EventArgs e)
		{
            // validity check
            PCheck();
		}
        /// <summary>
        /// Progress callback. A positive value sets the position, and a value of zero or less sets
        /// the range to its negation and resets the position. For example -2048 makes the range 0
        /// to 2048.
        /// </summary>
        private void SetProgressBar(Int32 i)
        {
            if (i > 0)
            {
                progressBarDecrypt.Value = i;
            }
            else
            {
                progressBarDecrypt.Maximum = -i;
                progressBarDecrypt.Value = 0;
            }
            progressBarDecrypt.Refresh();
            // Pumps pending messages so the bar repaints while decryption holds the UI thread.
            Application.DoEvents();
        }
        private void menuHelpRegister_Click(object sender, System.EventArgs e)
        {
            LiteLock.RegisterForm regForm = new LiteLock.RegisterForm(app);
			regForm.ShowDialog(this);
        }

        private void menuHelpHelp_Click(object sender, System.EventArgs e)
        {
		    // The help file is found under the folder the program started from, not the current
		    // directory.
		    string helpPath = Application.StartupPath + 
                @"\help\FolderCrypt.chm";
		    Help.ShowHelp(this,helpPath);
        }
    }
}
