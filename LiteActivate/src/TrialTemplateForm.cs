/*
 * Shows an evaluation welcome dialog with the application name, a purchase note, the remaining
 * trial days, a vendor link and three buttons: Try, Buy Now and Enter S/N. Each button records a
 * ReturnAction in retAction and hides the form. The caller reads that choice from WhatNow.
 * retAction starts as TRY, so hiding or closing the dialog in any other way reports TRY.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;

namespace LiteActivate
{
    public class TrialTemplateForm : System.Windows.Forms.Form
    {
        #region UI Controls

        private LinkLabel linkLblGarreZa;
        protected PictureBox pictureBox;
        protected Label lblThankYou;
        protected Label lblYouCan;
        protected Label lblYouHave;
        protected Button btnTry;
        protected Button btnBuy;
        protected Label lblAppName;
        protected Button btnEnterSN;
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is only ever null in the code shown, so only base.Dispose releases the
            // controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// AcceptButton is set to btnBuy, so pressing Enter chooses Buy Now rather than Try.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBox = new PictureBox();
            this.btnTry = new Button();
            this.btnBuy = new Button();
            this.linkLblGarreZa = new LinkLabel();
            this.lblAppName = new Label();
            this.lblThankYou = new Label();
            this.lblYouCan = new Label();
            this.lblYouHave = new Label();
            this.btnEnterSN = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox
            // 
            this.pictureBox.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this.pictureBox.Location = new System.Drawing.Point(16, 54);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(137, 173);
            this.pictureBox.TabIndex = 0;
            this.pictureBox.TabStop = false;
            //
            // btnTry
            //
            this.btnTry.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnTry.Location = new System.Drawing.Point(332, 204);
            this.btnTry.Name = "btnTry";
            this.btnTry.Size = new System.Drawing.Size(60, 23);
            this.btnTry.TabIndex = 1;
            this.btnTry.Text = "Try";
            this.btnTry.UseVisualStyleBackColor = true;
            this.btnTry.Click += new System.EventHandler(this.btnTry_Click);
            // 
            // btnBuy
            // 
            this.btnBuy.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnBuy.Location = new System.Drawing.Point(251, 204);
            this.btnBuy.Name = "btnBuy";
            this.btnBuy.Size = new System.Drawing.Size(75, 23);
            this.btnBuy.TabIndex = 2;
            this.btnBuy.Text = "Buy Now";
            this.btnBuy.UseVisualStyleBackColor = true;
            this.btnBuy.Click += new System.EventHandler(this.btnBuy_Click);
            // 
            // linkLblGarreZa
            // 
            this.linkLblGarreZa.AutoSize = true;
            this.linkLblGarreZa.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkLblGarreZa.Location = new System.Drawing.Point(16, 9);
            this.linkLblGarreZa.Name = "linkLblGarreZa";
            this.linkLblGarreZa.Size = new System.Drawing.Size(101, 15);
            this.linkLblGarreZa.TabIndex = 3;
            this.linkLblGarreZa.TabStop = true;
            this.linkLblGarreZa.Text = "GarreZa Software";
            this.linkLblGarreZa.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLblGarreZa_LinkClicked);
            // 
            // lblAppName
            // 
            this.lblAppName.AutoSize = true;
            this.lblAppName.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAppName.ForeColor = System.Drawing.Color.Green;
            this.lblAppName.Location = new System.Drawing.Point(16, 28);
            this.lblAppName.Name = "lblAppName";
            this.lblAppName.Size = new System.Drawing.Size(62, 15);
            this.lblAppName.TabIndex = 4;
            this.lblAppName.Text = "AppName";
            // 
            // lblThankYou
            // 
            this.lblThankYou.AutoSize = true;
            this.lblThankYou.Location = new System.Drawing.Point(168, 28);
            this.lblThankYou.Name = "lblThankYou";
            this.lblThankYou.Size = new System.Drawing.Size(167, 13);
            this.lblThankYou.TabIndex = 5;
            this.lblThankYou.Text = "Thank you for trying AppName!";
            // 
            // lblYouCan
            // 
            this.lblYouCan.Location = new System.Drawing.Point(168, 54);
            this.lblYouCan.Name = "lblYouCan";
            this.lblYouCan.Size = new System.Drawing.Size(211, 122);
            this.lblYouCan.TabIndex = 7;
            this.lblYouCan.Text = "You can purchase the full version of AppName";
            // 
            // lblYouHave
            // 
            this.lblYouHave.AutoSize = true;
            this.lblYouHave.Location = new System.Drawing.Point(168, 176);
            this.lblYouHave.Name = "lblYouHave";
            this.lblYouHave.Size = new System.Drawing.Size(172, 13);
            this.lblYouHave.TabIndex = 8;
            this.lblYouHave.Text = "You have xx evaluation days left.";
            // 
            // btnEnterSN
            // 
            this.btnEnterSN.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnEnterSN.Location = new System.Drawing.Point(171, 204);
            this.btnEnterSN.Name = "btnEnterSN";
            this.btnEnterSN.Size = new System.Drawing.Size(74, 23);
            this.btnEnterSN.TabIndex = 9;
            this.btnEnterSN.Text = "Enter S/N";
            this.btnEnterSN.UseVisualStyleBackColor = true;
            this.btnEnterSN.Click += new System.EventHandler(this.btnEnterSN_Click);
            // 
            // TrialTemplateForm
            // 
            this.AcceptButton = this.btnBuy;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(410, 245);
            this.Controls.Add(this.btnEnterSN);
            this.Controls.Add(this.lblYouHave);
            this.Controls.Add(this.lblYouCan);
            this.Controls.Add(this.lblThankYou);
            this.Controls.Add(this.lblAppName);
            this.Controls.Add(this.linkLblGarreZa);
            this.Controls.Add(this.btnBuy);
            this.Controls.Add(this.btnTry);
            this.Controls.Add(this.pictureBox);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TrialTemplateForm";
            this.Padding = new System.Windows.Forms.Padding(9);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Welcome";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region Internal Settings

        private System.ComponentModel.IContainer components = null;
        private ReturnAction retAction;
        #endregion


        #region Constructors

        public TrialTemplateForm()
        {
            InitializeComponent();
            Init("AppName");
            retAction = ReturnAction.TRY;
        }

        /// <summary>
        /// Init rewrites every label except lblYouHave, so its "xx" placeholder is still present
        /// when the day count is substituted below.
        /// </summary>
        public TrialTemplateForm(string appName, int remainingDays)
        {
            InitializeComponent();
            Init(appName);

            // repair font
            foreach (Control cntrl in Controls)
            {
                Font oldFont = cntrl.Font;
                cntrl.Font = new Font(SystemFonts.MessageBoxFont.FontFamily.Name, oldFont.Size, oldFont.Style);
            }

            // For example, 12 gives "You have 12 evaluation days left." Zero or a negative value,
            // such as -1 or -123 from RxD, switches both the label and the Try button to texts
            // from Strings.
            if (remainingDays > 0)
            {
                lblYouHave.Text = lblYouHave.Text.Replace("xx", string.Format("{0}", remainingDays));
            }
            else
            {
                lblYouHave.Text = Strings.String3;
                btnTry.Text = Strings.String4;
            }
            retAction = ReturnAction.TRY;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Valid once the dialog has been hidden. Before that it holds TRY.
        /// </summary>
        public ReturnAction WhatNow
        {
            get { return retAction; }
        }
        #endregion

        #region Event Handlers

        protected void linkLblGarreZa_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string target = "http://www.vendor.example/";
            // Any failure to open the link is ignored, and the dialog stays open.
            try
            {
                System.Diagnostics.Process.Start(target);
            }
            catch (Exception) { }
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Sets the title and the three name-bearing labels. Both constructors call it after
        /// InitializeComponent, which creates the labels.
        /// </summary>
        protected void Init(string appName)
        {
            this.Text = string.Format("Welcome to {0} evaluation", appName);
            lblAppName.Text = appName;
            lblThankYou.Text = string.Format("Thank you for trying {0}!", appName);
            lblYouCan.Text = string.Format("You can purchase the full version of {0} at any time through our secure online store. All customers are eligible for lifetime free updates and e-Mail support.", appName);
        }
        #endregion


        private void btnTry_Click(object sender, EventArgs e)
        {
            retAction = ReturnAction.TRY;
           // The form is hidden, not closed or disposed, so the caller can still read WhatNow
           // afterwards.
           this.Visible = false;
        }
        private void btnBuy_Click(object sender, EventArgs e)
        {
            retAction = ReturnAction.BUY_NOW;
            this.Visible = false;
        }

        private void btnEnterSN_Click(object sender, EventArgs e)
        {
            retAction = ReturnAction.ENTER_SN;
            this.Visible = false;
        }    
    }
}
