using UnityEngine;

/// <summary>
/// The store: the packs for real money and the consumables for gold, one FStoreItem each (a tap on
/// one opens the purchase page or a popup of this page).
/// </summary>
public class FPageStore : FPageScrollListDialog
{
	public FPageStore(string name) : base(name, "StoreButton")
	{
		mScrollListItemSize = new Vector2(640.0f, 260.0f);
	}

	protected override void FillList()
	{
		foreach (FIAPPack pack in FIAPManager.Packs)
		{
			FStoreItem item = new FStoreItem();
			item.InitializeIAP(pack, mScrollListItemSize);
			mScrollList.AddItem(item);
		}
		for (int id = 0; id < FApp.ConsumableManager.NumberConsumableProtos; id++)
		{
			FStoreItem item = new FStoreItem();
			item.InitializeConsumable(FApp.ConsumableManager.GetConsumableProto(id), mScrollListItemSize);
			mScrollList.AddItem(item);
		}
	}
}
