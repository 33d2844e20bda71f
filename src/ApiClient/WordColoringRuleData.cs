namespace ApiClient
{
	/// <summary>
	/// The outcome of an update check: whether a newer or a required version is out, and where
	/// to get it.
	/// </summary>
	public sealed class WordColoringRuleData
	{
		/// <summary>
		/// Only this assembly can create instances, and the properties cannot be changed
		/// afterwards.
		/// </summary>
		internal WordColoringRuleData(bool hasUpdate, bool forceUpdate, string latestVersion, string minimumVersion, string downloadUrl, string sha256, string releaseNotes)
		{
			HasUpdate = hasUpdate;
			ForceUpdate = forceUpdate;
			// Null inputs become empty strings, so none of the string properties is ever null.
			LatestVersion = latestVersion ?? string.Empty;
			MinimumVersion = minimumVersion ?? string.Empty;
			DownloadUrl = downloadUrl ?? string.Empty;
			Sha256 = sha256 ?? string.Empty;
			ReleaseNotes = releaseNotes ?? string.Empty;
		}

		public bool HasUpdate { get; private set; }

		public bool ForceUpdate { get; private set; }

		public string LatestVersion { get; private set; }

		public string MinimumVersion { get; private set; }

		public string DownloadUrl { get; private set; }

		public string Sha256 { get; private set; }

		public string ReleaseNotes { get; private set; }
	}
}
