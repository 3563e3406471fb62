/*
 * Holds the application's fixed settings and the helpers built from them: names and file
 * extensions, the thread culture, version strings read from an assembly's file version, and access
 * to the stored options. LiveRoutines joins the fixed product settings from Application with the
 * serial number and name kept in the stored options, and points the routine at a client library
 * beside this assembly. SetLanguage applies the stored language to the current thread, so
 * culture-dependent reads should follow it on that thread.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using LLCryptoLib;
using LiteActivate;
using CheckForUpdates;      // Check For Update
using System.Windows.Forms;

namespace FolderCryptLib
{
    public static class Config
    {
        /// <summary>
        /// Constants
        /// </summary>
        // GENERAL
        public const short MIN_PASSWORD_LEN = 5;
        /// <summary>
        /// Static fields initialise in textual order. This field must stay above
        /// DEFAULT_CLIENT_SIZE, or that field would copy an empty Size.
        /// </summary>
        private static Size DEFAULT_SIZE = new Size(630, 421);
        /// <summary>
        /// Size is a value type, so this holds its own copy taken at type initialisation, and later
        /// changes to DEFAULT_SIZE do not reach it.
        /// </summary>
        public static readonly Size DEFAULT_CLIENT_SIZE = Config.DEFAULT_SIZE;
        
        //
        public const string APPNAME = "Folder Crypt";
        public const string APPTAG = "FolderCrypt";
        public const string DEFAULT_EXT = ".crypt";
        public const string DEFAULT_TEMP_EXT = ".crypt.tmp";
        public const string REGISTRYKEY = @"GarreZa Software\Folder Crypt\Options";
        public const string URL = "http://www.vendor.example/FolderCrypt/";
        public const string APPURL = "http://www.vendor.example/FolderCrypt/";
        public const string BUY_LINK = "http://www.vendor.example/foldercrypt/buyfoldercrypt.html";
        public const string BUY_DL_LINK = "http://metro.esellerate.net/ws/s.aspx?skurefnum=YOUR_SKU_ID";
        public const string APPDOWNLOAD = "http://www.vendor.example/foldercrypt/download.html";

        /// <summary>
        /// Gets the null culture information
        /// </summary>
        public static CultureInfo CULTURE_INFO
        {
            get
            {
                // Returns the formatting culture of whichever thread reads it, so the result
                // depends on that thread and on whether SetLanguage ran there.
                return Thread.CurrentThread.CurrentCulture;
            }
        }

        /// <summary>
        /// Application Information for check for updates
        /// </summary>
        public static ApplicationInfo AppInfo
        {
             get
             {
                 // A new object is built on each read, using the version and build strings below.
                 return new ApplicationInfo(APPNAME, APPTAG, REGISTRYKEY, 
                     AppVersion, Build, APPDOWNLOAD);
            }
        }

        /// <summary>
        /// Gets the application version
        /// </summary>
        public static string AppVersion
        {
            get
            {
                Assembly ass = System.Reflection.Assembly.GetCallingAssembly();
                FileVersionInfo ver = System.Diagnostics.FileVersionInfo.GetVersionInfo(ass.Location);
                return string.Format("v{0}.{1}",
                    ver.ProductMajorPart, ver.ProductMinorPart);
            }
        }

        /// <summary>
        /// Gets the build number 
        /// </summary>
        public static string Build
        {
            get
            {
                Assembly ass = System.Reflection.Assembly.GetCallingAssembly();
                FileVersionInfo ver = System.Diagnostics.FileVersionInfo.GetVersionInfo(ass.Location);
                return Convert.ToString(ver.FileBuildPart);
            }
        }
    
        /// <summary>
        /// Centralize access to application options
        /// </summary>
        public static Options RegistryOptions
        {
            get {return Options.Reference;}
        }


        /// <summary>
        /// Liv a Live functionality
        /// </summary>
        public static LiveRoutine LiveRoutines
        {
            // Each read builds fresh settings and a new routine. The serial number and name come
            // from the stored options at that moment, so changes to them show up on the next read.
            get
            {
                // Set the initial settings
                // Specific to the product
                LiteSettings ls = Config.Application;

                // Set the activation signals
                Options Settings = Config.RegistryOptions;
                string liteActivateRegKey = Settings.SerialNumber;
                string liteActivateMessage = Settings.SerialNumberName;
                ls.SerialInfo = new ActivationInfo(liteActivateRegKey, liteActivateMessage);

                // Set the eWebClient
                string exeLocation = System.IO.Path.GetDirectoryName(System.Reflection.
                    Assembly.GetExecutingAssembly().Location);
                // Looked for in the folder of this library's assembly, not in the folder of the
                // calling executable.
                string mip = Path.Combine(exeLocation, "eWebClient.dll");

                // Start the routine
                LiveRoutine lr = new LiveRoutine(ls, mip);

                return lr;
            }
        }

       /// <summary>
        /// Sets the language to use with this session
        /// </summary>
        public static void SetLanguage()
        {
            Options ro = Config.RegistryOptions;
            string language = ro.Language;
            // Nothing changes when the stored language already matches the UI culture. Otherwise
            // both the UI and formatting cultures are set, but only on the current thread.
            if (language != Thread.CurrentThread.CurrentUICulture.Name)
            {
                try
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(language, true);
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(language, true);
                }
                catch (ArgumentException)
                {
                    // Can't recover from error, so set the default language
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("", false);
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("", false);
                }
            }
        }

		/// <summary>
		/// Returns new, fixed product settings on every read. SerialInfo is not set here;
		/// LiveRoutines adds it from the stored options.
		/// </summary>
		private static LiteSettings Application
		{
			get 
			{
				LiteSettings ls = new LiteSettings(GarreZaApplication.FOLDERCRYPT);

				// Set the settings
				// Web Store
				ls.WebStoreID = "YOUR_WEBSTORE_ID";
				ls.SKU = "YOUR_SKU_ID";

				// Live A Preview
				ls.PreviewCertificate = "";


                // Live A (Preview)
                ls.ActivationSet = "YOUR_ACTIVATION_SET";

                // Layout
                ls.LayoutCertificate = "";

				// Account Creation
				ls.BasedOnName = true;

				// Signal
				ls.SerialNumberInit = "FLCRYPT";

				// Publisher for Signal
				ls.PublisherKey = "YOUR_PUBLISHER_KEY";

				return ls;
			}
		}
   }
}
