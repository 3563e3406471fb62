// Stand-in for the maker's LiteLock licence library, which is not rebuilt here. The 14-day
// trial is real, counted from the first-run date kept in the current user's registry under
// Software\<key>; every registration key is refused, so no user is ever registered.
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace LiteLock
{
    public enum RegistrationState
    {
        FirstRun,
        InTrial,
        NeedKey,
        NoChance
    }

    public class LiteApplication
    {
        public LiteApplication(string name, string url, string key)
        {
            Name = name;
            Url = url;
            Key = key;
        }

        public string Name { get; private set; }
        public string Url { get; private set; }
        public string Key { get; private set; }
    }

    public class Lock
    {
        private const int TRIAL_DAYS = 14;
        private const string FIRST_RUN = "FirstRunDate";
        private const string DATE_FORMAT = "yyyy-MM-dd";
        private readonly string key;

        public Lock(string key)
        {
            this.key = @"Software\" + key;
        }

        public bool IsUserRegistered
        {
            get { return false; }
        }

        public RegistrationState RegState
        {
            get
            {
                string stored = StoredFirstRun;
                DateTime firstRun;
                if (stored == null)
                {
                    return RegistrationState.FirstRun;
                }
                if (!DateTime.TryParseExact(stored, DATE_FORMAT, CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out firstRun) || firstRun > DateTime.Today)
                {
                    return RegistrationState.NoChance;
                }
                return (DateTime.Today - firstRun).Days < TRIAL_DAYS ? RegistrationState.InTrial : RegistrationState.NeedKey;
            }
        }

        public void SaveFirstRunDate()
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(key))
            {
                rk.SetValue(FIRST_RUN, DateTime.Today.ToString(DATE_FORMAT, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// The day of the evaluation today is, the first-run day being day 1.
        /// </summary>
        public short TrialRemaining
        {
            get
            {
                DateTime firstRun = DateTime.ParseExact(StoredFirstRun, DATE_FORMAT, CultureInfo.InvariantCulture);
                return (short)((DateTime.Today - firstRun).Days + 1);
            }
        }

        private string StoredFirstRun
        {
            get
            {
                using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(key))
                {
                    object stored = rk.GetValue(FIRST_RUN);
                    return stored == null ? null : stored.ToString();
                }
            }
        }

        /// <summary>
        /// No key is valid.
        /// </summary>
        public bool Register(string name, string registrationKey)
        {
            return false;
        }
    }

    /// <summary>
    /// Shows the trial message with a button to register.
    /// </summary>
    public class RegistrationDialog : Form
    {
        private readonly LiteApplication app;

        public RegistrationDialog(LiteApplication app, string message)
        {
            this.app = app;
            Text = app.Name;
            ClientSize = new Size(420, 170);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Label label = new Label();
            label.Text = message;
            label.Location = new Point(12, 12);
            label.Size = new Size(396, 110);
            Button register = new Button();
            register.Text = "&Register...";
            register.Location = new Point(232, 135);
            register.TabIndex = 1;
            register.Click += new EventHandler(register_Click);
            Button ok = new Button();
            ok.Text = "OK";
            ok.Location = new Point(333, 135);
            ok.DialogResult = DialogResult.OK;
            ok.TabIndex = 0;
            AcceptButton = ok;
            Controls.AddRange(new Control[] { label, register, ok });
        }

        public bool UserRegisteredNow { get; private set; }

        private void register_Click(object sender, EventArgs e)
        {
            using (RegisterForm form = new RegisterForm(app))
            {
                UserRegisteredNow = form.ShowDialog(this) == DialogResult.OK;
            }
        }
    }

    /// <summary>
    /// Asks for a name and a registration key; answers OK only for a key that Lock accepts.
    /// </summary>
    public class RegisterForm : Form
    {
        private readonly LiteApplication app;
        private readonly TextBox txtName = new TextBox();
        private readonly TextBox txtKey = new TextBox();

        public RegisterForm(LiteApplication app)
        {
            this.app = app;
            Text = "Register " + app.Name;
            ClientSize = new Size(340, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Label lblName = new Label();
            lblName.Text = "Name:";
            lblName.Location = new Point(12, 15);
            Label lblKey = new Label();
            lblKey.Text = "Key:";
            lblKey.Location = new Point(12, 45);
            txtName.Location = new Point(110, 12);
            txtName.Width = 218;
            txtKey.Location = new Point(110, 42);
            txtKey.Width = 218;
            Button ok = new Button();
            ok.Text = "OK";
            ok.Location = new Point(172, 75);
            ok.Click += new EventHandler(ok_Click);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.Location = new Point(253, 75);
            cancel.DialogResult = DialogResult.Cancel;
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { lblName, txtName, lblKey, txtKey, ok, cancel });
        }

        private void ok_Click(object sender, EventArgs e)
        {
            if (new Lock(app.Key).Register(txtName.Text, txtKey.Text))
            {
                DialogResult = DialogResult.OK;
            }
            else
            {
                MessageBox.Show(this, "The registration key is not valid.", app.Name,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
