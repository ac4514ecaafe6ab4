using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The news shown on the news page, read on first use from Resources/Data/News.xml:
/// &lt;NewsItem Name="Welcome" URL="..."/&gt;, with texts "News.&lt;Name&gt;.Title" and
/// "News.&lt;Name&gt;.Description".
/// </summary>
public static class FNewsManager
{
	private const string cAsset = "Data/News";

	private static List<FNewsItem> sItems = null;

	public static int GetNumNewsItems()
	{
		Load();
		return sItems.Count;
	}

	/// <summary>
	/// The item at index, or null when it is out of range.
	/// </summary>
	public static FNewsItem GetNewsItem(int index)
	{
		Load();
		return (index >= 0 && index < sItems.Count) ? sItems[index] : null;
	}

	private static void Load()
	{
		if (sItems != null)
		{
			return;
		}
		sItems = new List<FNewsItem>();
		XmlElement root = FUtil.LoadXmlAsset(cAsset);
		if (root == null)
		{
			return;
		}
		foreach (XmlElement element in root.GetElementsByTagName("NewsItem"))
		{
			string name = element.GetAttrib("Name", string.Empty);
			sItems.Add(new FNewsItem(FLoc.GetString("News." + name + ".Title"),
				FLoc.GetString("News." + name + ".Description"),
				element.GetAttrib("URL", string.Empty)));
		}
	}
}
