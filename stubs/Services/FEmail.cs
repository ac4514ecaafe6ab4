using UnityEngine;

/// <summary>
/// Stand-in of the device's mail composer: the mail is not sent; what it would hold is logged.
/// </summary>
public static class FEmail
{
	public static void SendWithImageAndFiles(string to, string subject, string body, string imagePath, float imageQuality, string[] files)
	{
		Debug.Log("FEmail: to " + to + ", \"" + subject + "\", image " + imagePath + ", " + files.Length + " files (no mail composer in this build)");
	}
}
