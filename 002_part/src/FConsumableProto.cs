using System;
using System.Xml;

/// <summary>
/// A kind of consumable the player keeps a stock of (the wildcard and the others used in play, the
/// boosters chosen before a level), as read from Resources/Data/Consumables.xml:
/// &lt;Consumable Name="BoostFood" BuyAmount="3" BoostAmount="1"/&gt;. One used in play may give
/// the player a resource (Gives, GiveAmount) or use a power as a unit does (a &lt;Power&gt; child,
/// see FPowerEntry). Its texts are
/// "Consumable.&lt;Name&gt;.VisibleName" and "Consumable.&lt;Name&gt;.Details".
/// </summary>
public class FConsumableProto
{
	/// <summary>
	/// Its position in the FConsumableManager.
	/// </summary>
	public int ID { get; protected set; }

	public string Name { get; protected set; }

	/// <summary>
	/// How many one purchase gives.
	/// </summary>
	public int BuyAmount { get; protected set; }

	/// <summary>
	/// What a booster adds to each match of its resource for the level.
	/// </summary>
	public int BoostAmount { get; protected set; }

	/// <summary>
	/// The gold one purchase (of BuyAmount) costs.
	/// </summary>
	public int Cost { get; protected set; }

	/// <summary>
	/// The resource a booster boosts ("Turns" gives turns); empty for a consumable used in play.
	/// </summary>
	public string Resource { get; protected set; }

	/// <summary>
	/// The resource of the player one used in play adds GiveAmount to (e.g. Power); empty for none.
	/// </summary>
	public string Gives { get; protected set; }

	public int GiveAmount { get; protected set; }

	/// <summary>
	/// The power one used in play applies, as a unit's does: its tool on the items its Target
	/// reaches; null for none.
	/// </summary>
	public FPowerEntry Power { get; protected set; }

	public string VisibleName
	{
		get { return FLoc.GetString("Consumable." + Name + ".VisibleName"); }
	}

	public string Details
	{
		get { return FLoc.GetString("Consumable." + Name + ".Details"); }
	}

	/// <summary>
	/// What stands for it on screen: its element's &lt;Visual .../&gt; child; null when it has none.
	/// </summary>
	public FVisualDefinition VisualDefinition { get; protected set; }

	public FConsumableProto(int id, XmlElement element)
	{
		ID = id;
		Name = element.GetAttrib("Name", string.Empty);
		BuyAmount = element.GetAttrib("BuyAmount", 1);
		BoostAmount = element.GetAttrib("BoostAmount", 0);
		Cost = element.GetAttrib("Cost", 0);
		Resource = element.GetAttrib("Resource", string.Empty);
		Gives = element.GetAttrib("Gives", string.Empty);
		GiveAmount = element.GetAttrib("GiveAmount", 1);
		Power = (element["Power"] != null) ? new FPowerEntry(element["Power"]) : null;
		VisualDefinition = FVisualDefinition.CreateFromXmlNode(element["Visual"]);
	}

	public bool CanAfford()
	{
		return FApp.PlayerData.Gold >= Cost;
	}

	/// <summary>
	/// Buys BuyAmount for Cost gold; false, nothing bought, when the player has too little gold.
	/// </summary>
	public bool Purchase()
	{
		if (!FApp.PlayerData.SpendGold(Cost))
		{
			return false;
		}
		FApp.PlayerData.AddConsumable(Name, BuyAmount, true, true);
		return true;
	}

	/// <summary>
	/// Gives amount free (e.g. to teach a booster).
	/// </summary>
	public void Gift(int amount)
	{
		FApp.PlayerData.AddConsumable(Name, amount, true, true);
	}
}
