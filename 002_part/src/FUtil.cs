using System;
using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// Small helpers shared by the game: string checks, colours from hex, and XML documents.
/// </summary>
public static class FUtil
{
	/// <summary>
	/// Below this, a float is taken as zero.
	/// </summary>
	public const float Epsilon = 0.0001f;

	public static readonly Color TransparentBlack = new Color(0f, 0f, 0f, 0f);

	/// <summary>
	/// True when the string holds at least one character.
	/// </summary>
	public static bool Valid(string str)
	{
		return !string.IsNullOrEmpty(str);
	}

	/// <summary>
	/// The colour written as hex RRGGBB or RRGGBBAA (an optional leading '#'); without AA it is
	/// opaque. A malformed string gives back baseColor unchanged.
	/// </summary>
	public static Color FromHex(Color baseColor, string hex)
	{
		if (hex == null)
		{
			return baseColor;
		}
		hex = hex.Trim().TrimStart('#');
		uint value;
		if ((hex.Length != 6 && hex.Length != 8) ||
			!uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
		{
			return baseColor;
		}
		if (hex.Length == 6)
		{
			value = (value << 8) | 0xFF;
		}
		return new Color(
			((value >> 24) & 0xFF) / 255f,
			((value >> 16) & 0xFF) / 255f,
			((value >> 8) & 0xFF) / 255f,
			(value & 0xFF) / 255f);
	}

	/// <summary>
	/// The root element of the XML file at path under Resources (without extension); null when the
	/// file is missing or is not well-formed XML.
	/// </summary>
	public static XmlElement LoadXmlAsset(string path)
	{
		TextAsset asset = Resources.Load<TextAsset>(path);
		if (asset == null)
		{
			FLog.LogWarning("FUtil.LoadXmlAsset: no asset " + path);
			return null;
		}
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		try
		{
			doc.LoadXml(asset.text.TrimStart('\uFEFF'));
		}
		catch (XmlException e)
		{
			FLog.LogWarning("FUtil.LoadXmlAsset: " + path + ": " + e.Message);
			return null;
		}
		return doc.DocumentElement;
	}

	/// <summary>
	/// A new document with a root element named rootName carrying one attribute; returns the root.
	/// </summary>
	public static XmlElement CreateXmlDoc(string rootName, string attributeName, string attributeValue)
	{
		XmlDocument doc = new XmlDocument();
		doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
		XmlElement root = doc.CreateElement(rootName);
		doc.AppendChild(root);
		root.SetAttribute(attributeName, attributeValue ?? string.Empty);
		return root;
	}
}
