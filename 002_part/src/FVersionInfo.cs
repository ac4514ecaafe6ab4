/// <summary>
/// The version and build number of the app, which the platform's side sends in on start.
/// </summary>
public static class FVersionInfo
{
	/// <summary>
	/// Until the platform sends the version in.
	/// </summary>
	private const string cUnknownVersion = "unknown";

	private static string sVersion = cUnknownVersion;
	private static string sBuildNumber = null;

	public static void SetVersionString(string version)
	{
		sVersion = string.IsNullOrEmpty(version) ? cUnknownVersion : version;
	}

	public static void SetBuildNumber(string buildNumber)
	{
		sBuildNumber = buildNumber;
	}

	/// <summary>
	/// The version, with the build number after it when there is one: "1.2 (345)".
	/// </summary>
	public static string GetVersionString()
	{
		if (string.IsNullOrEmpty(sBuildNumber))
		{
			return sVersion;
		}
		return sVersion + " (" + sBuildNumber + ")";
	}
}
