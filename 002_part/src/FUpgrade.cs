using System;

/// <summary>
/// Something the player buys for gold between levels, as read from Resources/Data/Upgrades.xml:
/// &lt;Upgrade Name="..." Cost="500" Prereq="..."/&gt; inside its &lt;Category&gt;. Its texts are
/// "Upgrade.&lt;Name&gt;.VisibleName" and "Upgrade.&lt;Name&gt;.Details".
/// </summary>
public class FUpgrade
{
	public string Name { get; protected set; }

	public FUpgradeCategory Category { get; protected set; }

	/// <summary>
	/// Its price in gold.
	/// </summary>
	public int Cost { get; protected set; }

	/// <summary>
	/// The name of the upgrade that must be owned first; empty when none.
	/// </summary>
	public string Prereq { get; protected set; }

	public string VisibleName
	{
		get { return FLoc.GetString("Upgrade." + Name + ".VisibleName"); }
	}

	public string Details
	{
		get { return FLoc.GetString("Upgrade." + Name + ".Details"); }
	}

	public FUpgrade(string name, FUpgradeCategory category, int cost, string prereq)
	{
		Name = name;
		Category = category;
		Cost = cost;
		Prereq = prereq ?? string.Empty;
	}
}
