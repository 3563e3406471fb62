namespace CheckForUpdates
{
	/// <summary>
	/// What the update check needs to know of an application.
	/// </summary>
	public class ApplicationInfo
	{
		public ApplicationInfo(string name, string tag, string registryKey,
			string version, string build, string downloadUrl)
		{
			Name = name;
			Tag = tag;
			RegistryKey = registryKey;
			Version = version;
			Build = build;
			DownloadUrl = downloadUrl;
		}

		public string Name { get; private set; }
		public string Tag { get; private set; }
		/// <summary>
		/// Key under the current user's Software key that holds the update address.
		/// </summary>
		public string RegistryKey { get; private set; }
		/// <summary>
		/// Such as "v1.2".
		/// </summary>
		public string Version { get; private set; }
		public string Build { get; private set; }
		public string DownloadUrl { get; private set; }
	}
}
