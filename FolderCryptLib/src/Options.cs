/*
 * Keeps user preferences as registry values under the base class's appKey. Each preference is a
 * RegistryOption built from a RegistrySpecs holding its type, value name and default. A single
 * shared instance is created on first use of Reference, and each typed property reads or writes
 * its option directly. Boolean options are returned through FromInt, while integer options are
 * unboxed with a cast. The language is stored as a code string and translated to a culture name on
 * read.
 */
using System.Text;
using LiteSerializer;

namespace FolderCryptLib
{
	/// <summary>
	/// Provide the deserialization and serialization functions with the
	/// Microsoft Windows Registry.
	/// </summary>
	public sealed class Options : RegistryOptionsBase
	{
		/// <summary>
		/// One option per preference; each is bound to its registry value name and default in the
		/// constructor.
		/// </summary>
		private RegistryOption _firstRun;
		private RegistryOption _startupTips;
		private RegistryOption _metadataEnabled;
		private RegistryOption _dontDelete;
		private RegistryOption _splashScreen;
		private RegistryOption _appLanguage;
		private RegistryOption _dataLossWarning;
		private RegistryOption _shreddingAlgo;
		private RegistryOption _encryptionAlgo;
		private RegistryOption _shredByDefault;
		private RegistryOption _preferredListView;
		private RegistryOption _shredOnExit;
		private RegistryOption _sendCriticalError;
		
		/// <summary>
		/// Created lazily by Reference; the private constructor leaves that getter as the only way
		/// to obtain an instance.
		/// </summary>
		private static Options instance = null;
		
		private Options()
			: base("GarreZa Software\\Folder Crypt\\Options")
		{	
			RegistrySpecs keyfirst = new RegistrySpecs(typeof(bool), appKey, 
				"FirstTimeRun", true);			
			RegistrySpecs keyTips = new RegistrySpecs(typeof(bool), appKey, 
				"StartupTips", true);
			RegistrySpecs keyMetadata = new RegistrySpecs(typeof(bool), appKey, 
				"MetadataEnabled", true);
			/* Use DontDelete instead of Delete while renaming for backward compability of registry key */
			RegistrySpecs keyDelete = new RegistrySpecs(typeof(bool), appKey, 
				"DoNotDeleteByDef", false);
			RegistrySpecs keySplash = new RegistrySpecs(typeof(bool), appKey,
				"SplashScreen", true);
			// Language defaults to the code "0", which GetLanguage reads as en-US.
			RegistrySpecs keyLang = new RegistrySpecs(typeof(string), appKey,
				"Lang", "0");
			RegistrySpecs keyDataloss = new RegistrySpecs(typeof(bool), appKey,
				"DataLossWarning", true);
			// The shredding method and encryption default to 1, and the file view defaults to 4,
			// which the PreferredListview summary lists as Details.
			RegistrySpecs keyShredAlgo = new RegistrySpecs(typeof(int), appKey,
				"ShreddingMethod", 1);
			RegistrySpecs keyEncryptAlgo = new RegistrySpecs(typeof(int), appKey,
				"Encryption", 1);
			RegistrySpecs keyShredbydefault = new RegistrySpecs(typeof(bool), appKey,
				"ShredByDef", false);
			RegistrySpecs keyFileView = new RegistrySpecs(typeof(int), appKey,
			    "FileView", 4);
			RegistrySpecs keyShredOnExit = new RegistrySpecs(typeof(bool), appKey,
				"ShredOnExit", true);
			RegistrySpecs keySendCritical = new RegistrySpecs(typeof(bool), appKey,
				"SendCritical", true);
			
			_firstRun = new RegistryOption(keyfirst);
			_startupTips = new RegistryOption(keyTips);
			_metadataEnabled = new RegistryOption(keyMetadata);
			_dontDelete = new RegistryOption(keyDelete);
			_splashScreen = new RegistryOption(keySplash);
			_appLanguage = new RegistryOption(keyLang);
			_dataLossWarning = new RegistryOption(keyDataloss);
			_shreddingAlgo = new RegistryOption(keyShredAlgo);
			_shredByDefault = new RegistryOption(keyShredbydefault);
			_encryptionAlgo = new RegistryOption(keyEncryptAlgo);	
			_preferredListView = new RegistryOption(keyFileView);
			_shredOnExit = new RegistryOption(keyShredOnExit);
			_sendCriticalError = new RegistryOption(keySendCritical);
		}
		
		public static Options Reference
		{
			get {
				if (instance == null)
					instance = new Options();
				return instance;
			}
		}
		
		/// <summary>
		/// Create a formatted string with user registry option.
		/// </summary>
		public string Report()
		{
			// Lists only part of the options, including the serial number and window location from
			// the base class. Several others, such as the language and the encryption algorithm,
			// are not listed.
			StringBuilder sb = new StringBuilder("Registry Options");
			sb.AppendLine().AppendLine();
			sb.AppendLine("Serial Number:    " + this.SerialNumber);
			sb.AppendLine("SerialNumberName: " + this.SerialNumberName);
			sb.AppendLine("Startup Tips:     " + this.ShowStartupTips);
			sb.AppendLine("Shred by default: " + this.ShredByDefault);
			sb.AppendLine("Shredding Algo:   " + this.ShreddingAlgo);
			sb.AppendLine("Shred on exit:    " + this.ShredOnExit);
			sb.AppendLine("Splash Screen:    " + this.SplashScreen);
			sb.AppendLine("Win Location:     " + this.WindowLocation);
			
			return sb.ToString();
		}

		public bool FirstRun
		{
			get {
				// Boolean getters go through FromInt from the base class rather than a direct
				// cast.
				return FromInt(_firstRun.RegistryValue);
			}
			set {
				_firstRun.RegistryValue = value;
			}
		}

		public bool ShowStartupTips
		{
			get {
				return FromInt(_startupTips.RegistryValue);
			}
			set {
				_startupTips.RegistryValue = value;
			}
		}

		public bool AreMetadataEnabled
		{
			get {
				return FromInt(_metadataEnabled.RegistryValue);
			}
			set {
				_metadataEnabled.RegistryValue = value;
			}
		}
		
		public bool SendCriticalError
		{
			get {
				return FromInt(_sendCriticalError.RegistryValue);
			}
			set {
				_sendCriticalError.RegistryValue = value;
			}
		}


		/// <summary>
		/// If true will be value TRUE as default otherwise 
		/// value FALSE as default.
		/// </summary>
		public bool DontDeleteByDefault
		{
			get {
				return FromInt(_dontDelete.RegistryValue);
			}
			set {
				_dontDelete.RegistryValue = value;
			}
		}

		public bool SplashScreen
		{
			get {
				return FromInt(_splashScreen.RegistryValue);
			}
			set {
				_splashScreen.RegistryValue = value;
			}
		}

		public string Language
		{
			get {
				return GetLanguage((string)_appLanguage.RegistryValue);
			}
			set {
				// Any value beginning with "it" stores code "1040" and every other value stores
				// "0". So "it-IT" round-trips, while "fr-FR" reads back as en-US. A null value
				// throws from StartsWith.
				if (value.StartsWith("it"))
				{
					_appLanguage.RegistryValue = "1040";
				}
				else
				{
					_appLanguage.RegistryValue = "0";
				}
			}
		}

		public bool DataLossWarning
		{
			get {
				return FromInt(_dataLossWarning.RegistryValue);
			}
			set {
				_dataLossWarning.RegistryValue = value;
			}
		}

		public int ShreddingAlgo
		{
			get {
				int algo;
				try {
					// A stored value that is not an int falls back to 1, the same as the registry
					// default.
					algo = (int)(_shreddingAlgo.RegistryValue);
				} catch (System.InvalidCastException) {
					algo = 1;
				}
				return algo;
			}
			set {
				_shreddingAlgo.RegistryValue = value;
			}
		}

		public int EncryptionAlgo
		{
			get {
				// Unlike ShreddingAlgo there is no fallback, so a stored value that is not an int
				// makes this getter throw InvalidCastException.
				return (int)_encryptionAlgo.RegistryValue;
			}
			set {
				_encryptionAlgo.RegistryValue = value;
			}
		}
		
		public bool ShredByDefault
		{
			get {
				return FromInt(_shredByDefault.RegistryValue);
			}
			set {
				_shredByDefault.RegistryValue = value;
			}
		}
		
		public bool ShredOnExit
		{
			get {
				return FromInt(_shredOnExit.RegistryValue);
			}
			set {
				_shredOnExit.RegistryValue = value;
			}
		}
		
		/// <summary>
		/// Preferred list view mode to open the searching window: 1=LargeIcon,
		/// 2=SmallIcon, 3=List, 4=Details, 5=Tile.
		/// </summary>
		public int PreferredListview
		{
			get {
				// The same direct cast applies as in EncryptionAlgo, without a fallback value.
				return (int)_preferredListView.RegistryValue;
			}
			set {
				_preferredListView.RegistryValue = value;
			}
		}
		
		private static string GetLanguage(string language)
		{
			string lang = "en-US";		/* default language for C# and Windows */
			// Only the exact code "1040" maps to it-IT; any other code, or null, gives en-US.
			if (language == "1040") {
				lang = "it-IT";
			}
			return lang;
		}
	}
}
