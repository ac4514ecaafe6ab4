using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The fail tips a level can name, read on first use from Resources/Data/Tips.xml:
/// &lt;FailTip Name="UseBoosters" FailAttempts="3"/&gt;, their texts being "Tips.Tip.&lt;Name&gt;".
/// </summary>
public static class FTipManager
{
	private const string cAsset = "Data/Tips";
	private const string cTextPrefix = "Tips";

	private static List<XmlElement> sFailTips = null;

	/// <summary>
	/// A new tip made from the fail tip named name, so a level may change its threshold without
	/// touching other levels'; null when there is none.
	/// </summary>
	public static FTip GetFailTip(string name)
	{
		Load();
		int index = FUtil.Valid(name) ? sFailTips.FindIndex(e => e.GetAttrib("Name") == name) : -1;
		if (index < 0)
		{
			return null;
		}
		FTip tip = new FTip(index);
		tip.ReadXml(sFailTips[index], cTextPrefix);
		return tip;
	}

	private static void Load()
	{
		if (sFailTips != null)
		{
			return;
		}
		sFailTips = new List<XmlElement>();
		XmlElement root = FUtil.LoadXmlAsset(cAsset);
		if (root == null)
		{
			return;
		}
		foreach (XmlElement element in root.GetElementsByTagName("FailTip"))
		{
			sFailTips.Add(element);
		}
	}
}
