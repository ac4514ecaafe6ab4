using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

/// <summary>
/// Something the player buys for gold between levels, as read from Resources/Data/Upgrades.xml:
/// &lt;Upgrade Name="..." Cost="500" Prereq="..." Locked="true" ExtraTurns="1"/&gt; inside its
/// &lt;Category&gt;. Locked: it can be bought only once a won level (or the forced upgrade flow)
/// unlocks it. Its other attributes are its effects (see FPlayerCiv). Its texts are
/// "Upgrade.&lt;Name&gt;.VisibleName" and "Upgrade.&lt;Name&gt;.Details".
/// </summary>
public class FUpgrade
{
	protected bool mLocked;
	protected Dictionary<string, float> mEffects = new Dictionary<string, float>();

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

	/// <summary>
	/// What stands for it on screen: its element's &lt;Visual .../&gt; child; null when it has none.
	/// </summary>
	public FVisualDefinition VisualDefinition { get; protected set; }

	public FUpgrade(string name, FUpgradeCategory category, XmlElement element)
	{
		Name = name;
		Category = category;
		Cost = element.GetAttrib("Cost", 0);
		Prereq = element.GetAttrib("Prereq", string.Empty);
		VisualDefinition = FVisualDefinition.CreateFromXmlNode(element["Visual"]);
		mLocked = element.GetAttrib("Locked", false);
		foreach (XmlAttribute attribute in element.Attributes)
		{
			float value;
			if (float.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
				&& attribute.Name != "Cost")
			{
				mEffects[attribute.Name] = value;
			}
		}
	}

	/// <summary>
	/// What the upgrade adds to the effect (an attribute of its element); 0 when none.
	/// </summary>
	public float GetEffect(string effect)
	{
		float value;
		return mEffects.TryGetValue(effect, out value) ? value : 0.0f;
	}

	public bool IsOwned()
	{
		return FApp.PlayerData.IsUpgradeOwned(Name);
	}

	/// <summary>
	/// A Locked upgrade that nothing has unlocked yet.
	/// </summary>
	public bool IsLocked()
	{
		return mLocked && !FApp.PlayerData.IsUpgradeUnlocked(Name);
	}

	/// <summary>
	/// Unlocked, not owned, and its prereq (if any) owned.
	/// </summary>
	public bool AvailableForPurchase()
	{
		if (IsLocked() || IsOwned())
		{
			return false;
		}
		FUpgrade prereq = FUpgradeManager.GetUpgrade(Prereq);
		return prereq == null || prereq.IsOwned();
	}

	public bool CanAfford()
	{
		return FApp.PlayerData.Gold >= Cost;
	}

	/// <summary>
	/// Buys it for Cost gold; false, nothing changed, when it is not available or too dear.
	/// </summary>
	public bool Purchase()
	{
		if (!AvailableForPurchase() || !FApp.PlayerData.SpendGold(Cost))
		{
			return false;
		}
		FApp.PlayerData.OwnUpgrade(Name);
		FApp.PlayerData.Save();
		return true;
	}

	/// <summary>
	/// Makes it available to buy.
	/// </summary>
	public void Unlock()
	{
		FApp.PlayerData.UnlockUpgrade(Name);
		FApp.PlayerData.Save();
	}
}
