using System;

/// <summary>
/// A group of upgrades in Resources/Data/Upgrades.xml, with the item type its upgrades dress or
/// improve (e.g. the chieftain's heads). Its name on screen is "UpgradeCategory.&lt;Name&gt;.VisibleName".
/// </summary>
public class FUpgradeCategory
{
	public string Name { get; protected set; }

	/// <summary>
	/// The name of the item type the category's upgrades belong to; empty when none.
	/// </summary>
	public string ItemType { get; protected set; }

	public string VisibleName
	{
		get { return FLoc.GetString("UpgradeCategory." + Name + ".VisibleName"); }
	}

	/// <summary>
	/// What stands for it on screen (its data's &lt;Visual .../&gt; child, set by its manager); null when none.
	/// </summary>
	public FVisualDefinition VisualDefinition { get; set; }

	public FUpgradeCategory(string name, string itemType)
	{
		Name = name;
		ItemType = itemType ?? string.Empty;
	}
}
