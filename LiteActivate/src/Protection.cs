using System;
using System.Globalization;
using Microsoft.Win32;

namespace LiteActivate
{
    /// <summary>
    /// Keeps the installation date of a product in the current user's registry, together with a
    /// mark that the product has run, so a removed date can be told from a first run.
    /// </summary>
    internal class Protection
    {
        private const string DATE_FORMAT = "yyyy-MM-dd";
        private readonly string _regKey;
        private readonly string _installationDate;
        private readonly bool _hasRun;

        internal Protection(GarreZaApplication application, string sku)
        {
            _regKey = @"Software\GarreZa Software\LiteActivate\" + application + "\\" + sku;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(_regKey))
            {
                if (key != null)
                {
                    _installationDate = key.GetValue("InstallationDate") as string;
                    _hasRun = key.GetValue("HasRun") != null;
                }
            }
        }

        internal bool IsInstallationDateOnReg
        {
            get { return _installationDate != null; }
        }

        internal bool IsFirstTimeRun()
        {
            return !_hasRun;
        }

        internal void SaveInstallationDate()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(_regKey))
            {
                key.SetValue("InstallationDate", DateTime.Today.ToString(DATE_FORMAT, CultureInfo.InvariantCulture));
                key.SetValue("HasRun", "1");
            }
        }

        /// <summary>
        /// Whole days from the installation date to today; negative when the clock is earlier.
        /// </summary>
        internal int DaysSpentOnTrial
        {
            get
            {
                DateTime installed = DateTime.ParseExact(_installationDate, DATE_FORMAT, CultureInfo.InvariantCulture);
                return (DateTime.Today - installed).Days;
            }
        }
    }
}
