using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// The game's text, looked up by key in the strings file Resources/Data/Strings.xml, loaded on
/// first use: &lt;String Key="..."&gt;text&lt;/String&gt; for texts (Format fills {0}, {1}...) and
/// &lt;FontColor Key="..." Hex="RRGGBB[AA]"/&gt; for the colours of text on the game's backgrounds.
/// A key that is missing shows as the key itself (and is logged once), so it is plain to see.
/// </summary>
public static class FLoc
{
	private const string cStringsAsset = "Data/Strings";

	/// <summary>
	/// The colour of text whose colour key is missing: plain to see.
	/// </summary>
	private static readonly Color cMissingFontColor = new Color(1f, 0f, 1f, 1f);

	private static Dictionary<string, string> sStrings = null;
	private static Dictionary<string, Color> sFontColors = null;
	private static HashSet<string> sReportedMissing = new HashSet<string>();

	public static string GetString(string key)
	{
		return GetString(key, false);
	}

	/// <summary>
	/// The text for key. When there is none: string.Empty if optional (the caller has a fallback
	/// of its own), else the key itself.
	/// </summary>
	public static string GetString(string key, bool optional)
	{
		Load();
		key = key ?? string.Empty;
		string text;
		if (sStrings.TryGetValue(key, out text))
		{
			return text;
		}
		if (optional)
		{
			return string.Empty;
		}
		ReportMissing(key);
		return key;
	}

	/// <summary>
	/// The text for key with {0}, {1}... replaced by args. A text whose placeholders don't match
	/// the arguments is returned unformatted.
	/// </summary>
	public static string Format(string key, params object[] args)
	{
		string text = GetString(key);
		try
		{
			return string.Format(text, args ?? new object[0]);
		}
		catch (FormatException)
		{
			FLog.LogWarning("FLoc: the text for " + key + " does not fit its " + (args == null ? 0 : args.Length) + " arguments");
			return text;
		}
	}

	public static Color GetFontColor(string key)
	{
		Load();
		Color color;
		if (key != null && sFontColors.TryGetValue(key, out color))
		{
			return color;
		}
		ReportMissing("font colour " + key);
		return cMissingFontColor;
	}

	private static void ReportMissing(string what)
	{
		if (what.Length > 0 && sReportedMissing.Add(what))
		{
			FLog.LogWarning("FLoc: missing " + what);
		}
	}

	private static void Load()
	{
		if (sStrings != null)
		{
			return;
		}
		sStrings = new Dictionary<string, string>();
		sFontColors = new Dictionary<string, Color>();

		XmlElement root = FUtil.LoadXmlAsset(cStringsAsset);
		if (root == null)
		{
			return;
		}
		foreach (XmlNode node in root.ChildNodes)
		{
			XmlElement element = node as XmlElement;
			if (element == null)
			{
				continue;
			}
			string key = element.GetAttrib("Key");
			if (key == null)
			{
				FLog.LogWarning("FLoc: an entry without a Key in " + cStringsAsset);
				continue;
			}
			if (element.Name == "String")
			{
				sStrings[key] = element.InnerText;
			}
			else if (element.Name == "FontColor")
			{
				sFontColors[key] = FUtil.FromHex(cMissingFontColor, element.GetAttrib("Hex"));
			}
		}
	}
}
