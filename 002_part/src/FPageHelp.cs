using System.Text.RegularExpressions;
using System.Xml;
using UnityEngine;

/// <summary>
/// The help dialog: the Help entries of Data/TextNuggets (a title and a text each) in a scroll list.
/// </summary>
public class FPageHelp : FPageScrollListDialog
{
	protected const string cCategory = "Help";
	protected float mBetweenItemSpacing = 60.0f;

	public FPageHelp() : base("Help", "YODO1.Main.Help")
	{
	}

	protected override void FillList()
	{
		XmlElement root = FUtil.LoadXmlAsset("Data/TextNuggets");
		if (root == null) return;
		foreach (XmlNode node in root.ChildNodes)
		{
			XmlElement child = node as XmlElement;
			if (child == null || child.GetAttrib("Category") != cCategory) continue;

			FHelpListItem item = new FHelpListItem();
			item.Initialize();
			item.SetData(mScrollListItemSize, Text(child, "Title"), Regex.Unescape(Text(child, "Text")), mBetweenItemSpacing);
			mScrollList.AddItem(item);
		}
	}

	/// <summary>The attribute's text, or the string of its Loc key (LocTitle, LocText) when it has none.</summary>
	protected static string Text(XmlElement element, string attribute)
	{
		string text = element.GetAttrib(attribute);
		string key = element.GetAttrib("Loc" + attribute);
		return !text.Valid() && key.Valid() ? FLoc.GetString(key) : text;
	}
}
