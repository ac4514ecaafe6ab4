using System;
using System.Xml;

/// <summary>
/// A pack sold in the store, as read from a &lt;Pack&gt; element of Resources/Data/IAPPacks.xml:
/// &lt;Pack Name="lives" StoreID="com.example.game.lives" Price="$0.99" ItemCount="5"
/// SinglePurchase="false" Prereq="" Icon="PurchaseLives" Currency="Lives"/&gt;. Currency: what it gives
/// (FPlayerData.Currency; Consumable gives ItemCount of the consumable named by Consumable). Its texts are
/// "IAP.&lt;Name&gt;.VisibleName", "IAP.&lt;Name&gt;.Details" and "IAP.&lt;Name&gt;.PurchaseDetailName".
/// </summary>
public class FIAPPack
{
	public string Name { get; protected set; }

	/// <summary>
	/// The product's ID in the app store.
	/// </summary>
	public string StoreID { get; protected set; }

	/// <summary>
	/// The price as the store shows it.
	/// </summary>
	public string ExternalCostString { get; protected set; }

	/// <summary>
	/// How many of its goods one purchase gives (lives, gold...).
	/// </summary>
	public int ItemCount { get; protected set; }

	/// <summary>
	/// Bought once and owned for good (not a consumable purchase).
	/// </summary>
	public bool SinglePurchase { get; protected set; }

	/// <summary>
	/// The name of the pack that must be bought first; empty when none.
	/// </summary>
	public string Prereq { get; protected set; }

	/// <summary>
	/// The sprite shown for it; empty for the store's default.
	/// </summary>
	public string Icon { get; protected set; }

	/// <summary>
	/// What one purchase gives: ItemCount gold, lives or of the consumable ConsumableName; None
	/// for a pack that only is owned (e.g. the gold doubler, see FPlayerCiv).
	/// </summary>
	public FPlayerData.Currency Currency { get; protected set; }

	/// <summary>
	/// The consumable a Consumable pack gives.
	/// </summary>
	public string ConsumableName { get; protected set; }

	public string VisibleName
	{
		get { return FLoc.GetString("IAP." + Name + ".VisibleName"); }
	}

	public string Details
	{
		get { return FLoc.GetString("IAP." + Name + ".Details"); }
	}

	/// <summary>
	/// What the purchase question calls it ("Buy {0} for {1}?").
	/// </summary>
	public string PurchaseDetailName
	{
		get { return FLoc.GetString("IAP." + Name + ".PurchaseDetailName"); }
	}

	/// <summary>
	/// Reads the pack; false when it has no Name or no StoreID.
	/// </summary>
	public bool ReadXml(XmlElement element)
	{
		Name = element.GetAttrib("Name", string.Empty);
		StoreID = element.GetAttrib("StoreID", string.Empty);
		ExternalCostString = element.GetAttrib("Price", string.Empty);
		ItemCount = element.GetAttrib("ItemCount", 1);
		SinglePurchase = element.GetAttrib("SinglePurchase", false);
		Prereq = element.GetAttrib("Prereq", string.Empty);
		Icon = element.GetAttrib("Icon", string.Empty);
		ConsumableName = element.GetAttrib("Consumable", string.Empty);
		FPlayerData.Currency currency;
		Currency = Enum.TryParse(element.GetAttrib("Currency", string.Empty), out currency) ? currency : FPlayerData.Currency.None;
		return FUtil.Valid(Name) && FUtil.Valid(StoreID);
	}

	/// <summary>
	/// Gives the player the pack's goods, and records a single purchase as owned; save queues a
	/// save. Called only for a paid purchase (FIAPManager.PurchaseComplete) or a granted one.
	/// </summary>
	public void Apply(bool save)
	{
		FPlayerData data = FApp.PlayerData;
		switch (Currency)
		{
		case FPlayerData.Currency.Gold:
			data.EarnGold(ItemCount);
			break;
		case FPlayerData.Currency.Lives:
			data.AddLife(ItemCount);
			break;
		case FPlayerData.Currency.Consumable:
			data.AddConsumable(ConsumableName, ItemCount, true, false);
			break;
		}
		if (SinglePurchase)
		{
			data.AddNonConsumableIAP(Name);
		}
		if (save)
		{
			data.Save();
		}
	}
}
