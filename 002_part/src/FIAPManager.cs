using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The store's packs of Resources/Data/IAPPacks.xml (see FIAPPack), read on first use. A pack's
/// goods are given only by PurchaseComplete with the billing's paid answer (or a server's grant,
/// FPluginRelay's item links).
/// </summary>
public static class FIAPManager
{
	/// <summary>
	/// The pack FPlayerData.CheckForStarterPack offers once.
	/// </summary>
	public const string cStarterPackName = "starterpack";

	private const string cAsset = "Data/IAPPacks";

	private static List<FIAPPack> sPacks = null;

	/// <summary>
	/// Every pack on sale, in the data's order.
	/// </summary>
	public static List<FIAPPack> Packs
	{
		get { Load(); return sPacks; }
	}

	/// <summary>
	/// The pack named name, or null.
	/// </summary>
	public static FIAPPack GetPack(string name)
	{
		Load();
		return FUtil.Valid(name) ? sPacks.Find(p => p.Name == name) : null;
	}

	/// <summary>
	/// The pack sold as the store's product storeID, or null.
	/// </summary>
	public static FIAPPack GetPackByStoreID(string storeID)
	{
		Load();
		return FUtil.Valid(storeID) ? sPacks.Find(p => p.StoreID == storeID) : null;
	}

	/// <summary>
	/// The billing has answered for product storeID: when paid, its pack's goods are given and
	/// saved. False when unpaid or no pack is sold as storeID (nothing is given).
	/// </summary>
	public static bool PurchaseComplete(string storeID, bool paid)
	{
		FIAPPack pack = GetPackByStoreID(storeID);
		if (!paid || pack == null)
		{
			return false;
		}
		pack.Apply(true);
		return true;
	}

	private static void Load()
	{
		if (sPacks != null)
		{
			return;
		}
		sPacks = new List<FIAPPack>();
		XmlElement root = FUtil.LoadXmlAsset(cAsset);
		if (root == null)
		{
			return;
		}
		foreach (XmlElement element in root.GetElementsByTagName("Pack"))
		{
			FIAPPack pack = new FIAPPack();
			if (!pack.ReadXml(element) || GetPack(pack.Name) != null)
			{
				FLog.LogWarning("FIAPManager: skipped a pack without a name or store ID, or named twice: " + pack.Name);
				continue;
			}
			sPacks.Add(pack);
		}
	}
}
