using System.IO;
using System.Xml;
using UnityEngine;

/// <summary>
/// Switches from the user's config file, an XML file under Application.persistentDataPath that the
/// debug options let the user edit, e.g. &lt;Config DontAutoPopTips="true"/&gt;. A switch that is not
/// in the file, or a file that is missing or not well-formed, leaves the switch off.
/// </summary>
public static class FConfig
{
	/// <summary>
	/// Hides what goes through Facebook (asking friends for lives).
	/// </summary>
	public static bool DisableFacebook { get; private set; }

	/// <summary>
	/// The meta map does not open the requests page by itself.
	/// </summary>
	public static bool DontAutoPopRequests { get; private set; }

	/// <summary>
	/// A level in play does not show a tip by itself.
	/// </summary>
	public static bool DontAutoPopTips { get; private set; }

	/// <summary>
	/// Reads the switches from the config file (relative to Application.persistentDataPath); called
	/// on start and each time the file has been saved.
	/// </summary>
	public static void Load(string filename)
	{
		DisableFacebook = false;
		DontAutoPopRequests = false;
		DontAutoPopTips = false;

		string path = Path.Combine(Application.persistentDataPath, filename);
		if (!File.Exists(path))
		{
			return;
		}
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		try
		{
			doc.Load(path);
		}
		catch (XmlException e)
		{
			FLog.LogWarning("FConfig: " + filename + " is not read: " + e.Message);
			return;
		}
		XmlElement root = doc.DocumentElement;
		DisableFacebook = root.GetAttrib("DisableFacebook", false);
		DontAutoPopRequests = root.GetAttrib("DontAutoPopRequests", false);
		DontAutoPopTips = root.GetAttrib("DontAutoPopTips", false);
	}
}
