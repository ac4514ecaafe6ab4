using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The upgrades and their categories, read on first use from Resources/Data/Upgrades.xml:
/// &lt;Category Name="ChieftainUpgrades" ItemType="Chieftain"&gt;&lt;Upgrade Name="..." Cost="..."/&gt;...
/// </summary>
public static class FUpgradeManager
{
	private const string cAsset = "Data/Upgrades";

	private static List<FUpgradeCategory> sCategories = null;
	private static List<FUpgrade> sUpgrades = null;

	/// <summary>
	/// The upgrade named name, or null (also for a null or empty name).
	/// </summary>
	public static FUpgrade GetUpgrade(string name)
	{
		Load();
		return FUtil.Valid(name) ? sUpgrades.Find(u => u.Name == name) : null;
	}

	/// <summary>
	/// The category named name, or null.
	/// </summary>
	public static FUpgradeCategory GetUpgradeCategory(string name)
	{
		Load();
		return FUtil.Valid(name) ? sCategories.Find(c => c.Name == name) : null;
	}

	/// <summary>
	/// Every upgrade, in file order.
	/// </summary>
	public static List<FUpgrade> Upgrades
	{
		get
		{
			Load();
			return sUpgrades;
		}
	}

	/// <summary>
	/// How many upgrades (of the category named category; all when empty) the player could buy
	/// now with the gold they have; with onlyNew, only those not yet shown to the player.
	/// </summary>
	public static int GetAvailableAndAffordableUpgradeCount(string category, bool onlyNew = true)
	{
		return GetAvailableAndAffordable(category, onlyNew).Count;
	}

	/// <summary>
	/// One of the upgrades the player could buy now, at random; null when there is none.
	/// </summary>
	public static FUpgrade GetRandomAvailableAndAffordableUpgrade()
	{
		List<FUpgrade> upgrades = GetAvailableAndAffordable(string.Empty, false);
		return upgrades.Count == 0 ? null : upgrades[sRandom.Next(upgrades.Count)];
	}

	private static Random sRandom = new Random();

	private static List<FUpgrade> GetAvailableAndAffordable(string category, bool onlyNew)
	{
		Load();
		return sUpgrades.FindAll(u => (!FUtil.Valid(category) || u.Category.Name == category)
			&& u.AvailableForPurchase() && u.CanAfford() && !(onlyNew && FApp.PlayerData.IsUpgradeViewed(u.Name)));
	}

	private static void Load()
	{
		if (sUpgrades != null)
		{
			return;
		}
		sCategories = new List<FUpgradeCategory>();
		sUpgrades = new List<FUpgrade>();

		XmlElement root = FUtil.LoadXmlAsset(cAsset);
		if (root == null)
		{
			return;
		}
		foreach (XmlElement element in root.GetElementsByTagName("Category"))
		{
			string name = element.GetAttrib("Name");
			if (!FUtil.Valid(name) || GetUpgradeCategory(name) != null)
			{
				FLog.LogWarning("FUpgradeManager: skipped a category without a name or named twice: " + name);
				continue;
			}
			FUpgradeCategory category = new FUpgradeCategory(name, element.GetAttrib("ItemType"));
			category.VisualDefinition = FVisualDefinition.CreateFromXmlNode(element["Visual"]);
			sCategories.Add(category);

			foreach (XmlElement child in element.GetElementsByTagName("Upgrade"))
			{
				string upgradeName = child.GetAttrib("Name");
				if (!FUtil.Valid(upgradeName) || GetUpgrade(upgradeName) != null)
				{
					FLog.LogWarning("FUpgradeManager: skipped an upgrade without a name or named twice: " + upgradeName);
					continue;
				}
				sUpgrades.Add(new FUpgrade(upgradeName, category, child));
			}
		}
	}
}
