using System;
using System.Globalization;
using System.Xml;

/// <summary>
/// Typed reading and writing of attributes and child values on the game's XML data and save files.
/// Values are written and read in the invariant culture; a value that is missing or does not parse
/// gives the caller's default.
/// </summary>
public static class XmlElementExtensions
{
	/// <summary>
	/// The attribute's text, or null when the element has no such attribute.
	/// </summary>
	public static string GetAttrib(this XmlElement element, string name)
	{
		XmlAttribute attribute = element.GetAttributeNode(name);
		return attribute == null ? null : attribute.Value;
	}

	/// <summary>
	/// The attribute's text, or defaultValue when it is missing or empty.
	/// </summary>
	public static string GetAttrib(this XmlElement element, string name, string defaultValue)
	{
		string value = element.GetAttrib(name);
		return string.IsNullOrEmpty(value) ? defaultValue : value;
	}

	public static int GetAttrib(this XmlElement element, string name, int defaultValue)
	{
		return ParseInt(element.GetAttrib(name), defaultValue);
	}

	public static float GetAttrib(this XmlElement element, string name, float defaultValue)
	{
		float result;
		string value = element.GetAttrib(name);
		if (value != null && float.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
		{
			return result;
		}
		return defaultValue;
	}

	/// <summary>
	/// "true"/"false" in any case, or 1/0.
	/// </summary>
	public static bool GetAttrib(this XmlElement element, string name, bool defaultValue)
	{
		string value = element.GetAttrib(name);
		if (value == null)
		{
			return defaultValue;
		}
		value = value.Trim();
		bool result;
		if (bool.TryParse(value, out result))
		{
			return result;
		}
		if (value == "1")
		{
			return true;
		}
		if (value == "0")
		{
			return false;
		}
		return defaultValue;
	}

	public static void AddAttribute(this XmlElement element, string name, string value)
	{
		element.SetAttribute(name, value ?? string.Empty);
	}

	/// <summary>
	/// Appends a child element named name holding value as its text, and returns it.
	/// </summary>
	public static XmlElement AddChild(this XmlElement element, string name, string value)
	{
		XmlElement child = element.OwnerDocument.CreateElement(name);
		child.InnerText = value ?? string.Empty;
		element.AppendChild(child);
		return child;
	}

	public static XmlElement AddChild(this XmlElement element, string name, int value)
	{
		return element.AddChild(name, value.ToString(CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// The text of the first child element named name, or defaultValue when there is none.
	/// </summary>
	public static string GetChildValue(this XmlElement element, string name, string defaultValue)
	{
		XmlElement child = element[name];
		return child == null ? defaultValue : child.InnerText;
	}

	public static int GetChildValue(this XmlElement element, string name, int defaultValue)
	{
		XmlElement child = element[name];
		return child == null ? defaultValue : ParseInt(child.InnerText, defaultValue);
	}

	private static int ParseInt(string value, int defaultValue)
	{
		int result;
		if (value != null && int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
		{
			return result;
		}
		return defaultValue;
	}
}
