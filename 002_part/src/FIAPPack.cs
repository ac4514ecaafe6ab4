using System;
using System.Xml;

/// <summary>
/// A pack sold in the store, as read from a &lt;Pack&gt; element of Resources/Data/IAPPacks.xml:
/// &lt;Pack Name="lives" StoreID="com.example.game.lives" Price="$0.99" ItemCount="5"
/// SinglePurchase="false" Prereq="" Icon="PurchaseLives"/&gt;. Its texts are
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
		return FUtil.Valid(Name) && FUtil.Valid(StoreID);
	}
}
