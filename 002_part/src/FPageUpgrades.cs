using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The upgrades for gold: a tab per upgrade category over a list of that category's upgrades (one
/// FStoreItem each; a tap opens the purchase page). A page can point it at one upgrade
/// (SetListAndTabForItem); the forced flow also points a popup at it.
/// </summary>
public class FPageUpgrades : FPageScrollListDialog
{
	protected const float cTabHeight = 72.0f;

	protected List<FUpgradeCategory> mCategories = new List<FUpgradeCategory>();
	protected List<FUIButton> mTabs = new List<FUIButton>();
	protected FUpgradeCategory mCategory;
	protected FUpgrade mFocusItem;

	public FPageUpgrades(string name) : base(name, "UpgradesButton")
	{
		mScrollListSize = new Vector2(660.0f, 560.0f);
		mScrollListItemSize = new Vector2(640.0f, 260.0f);
	}

	/// <summary>The upgrade the map's forced upgrade flow leads the player to buy.</summary>
	public FUpgrade ForcedFlowUpgradeItem { get; set; }

	public override void Initialize()
	{
		base.Initialize();

		foreach (FUpgrade upgrade in FUpgradeManager.Upgrades)
		{
			if (upgrade.Category != null && !mCategories.Contains(upgrade.Category)) mCategories.Add(upgrade.Category);
		}
		float tabWidth = mScrollListSize.x / Mathf.Max(1, mCategories.Count);
		for (int i = 0; i < mCategories.Count; i++)
		{
			FUIButton tab = new FUIButton(Name + "Tab" + mCategories[i].Name);
			tab.Data = i;
			tab.SetBackground("ButtonInternal.png");
			tab.SetText(mCategories[i].VisibleName, FLabel.Fonts.DimboBodyStroke, 36.0f);
			tab.HandleRelease += HandleTab;
			tab.AddSimpleConstraintX(tabWidth, mScrollList, Sides.Left, Sides.Left, tabWidth * i);
			tab.AddSimpleConstraintY(cTabHeight, mScrollList, Sides.Top, Sides.Bottom, 8.0f);
			mDialog.AddChild(tab);
			mTabs.Add(tab);
		}
		if (mCategory == null && mCategories.Count > 0) mCategory = mCategories[0];
		HandleResize();
	}

	/// <summary>Shows the upgrade's category; with scrollTo the list is scrolled to the upgrade.</summary>
	public void SetListAndTabForItem(FUpgrade upgrade, bool scrollTo)
	{
		if (upgrade == null) return;
		mCategory = upgrade.Category;
		mFocusItem = scrollTo ? upgrade : null;
		if (OnStage) Refresh();
	}

	/// <summary>The forced flow: the list shows its upgrade and a popup over that upgrade tells the player to buy it.</summary>
	public void TriggerForcedFlow()
	{
		if (ForcedFlowUpgradeItem == null) return;
		SetListAndTabForItem(ForcedFlowUpgradeItem, true);
		FStoreItem item = FindItem(ForcedFlowUpgradeItem);
		FUIPopup popup = item != null ? StartPopup(mDialog) : null;
		if (popup == null) return;
		popup.FlashNode = true;
		popup.SetString(item, true, Vector2.zero, FLoc.GetString("ForcedUpgradePopupTitle"),
			FLoc.Format("ForcedUpgradePopupBody", ForcedFlowUpgradeItem.VisibleName), string.Empty, true, false);
		FinishPopup(popup);
	}

	public override void Refresh()
	{
		base.Refresh();
		for (int i = 0; i < mTabs.Count; i++)
		{
			mTabs[i].Enable(mCategories[i] != mCategory, false);
		}
		if (mFocusItem == null) return;
		float offset = 0.0f;
		foreach (FUIScrollListItem item in mScrollList.ListItems)
		{
			if (item == FindItem(mFocusItem)) break;
			offset += item.ItemSize.y;
		}
		mScrollList.SetScrollPosition(new Vector2(0.0f, Mathf.Clamp(offset, mScrollList.MinScrollY, mScrollList.MaxScrollY)));
	}

	protected override void FillList()
	{
		foreach (FUpgrade upgrade in FUpgradeManager.Upgrades)
		{
			if (upgrade.Category != mCategory) continue;
			FStoreItem item = new FStoreItem();
			item.InitializeUpgrade(upgrade, mScrollListItemSize);
			item.Name = upgrade.Name;
			mScrollList.AddItem(item);
		}
	}

	protected FStoreItem FindItem(FUpgrade upgrade)
	{
		foreach (FUIScrollListItem item in mScrollList.ListItems)
		{
			if (item.Name == upgrade.Name) return item as FStoreItem;
		}
		return null;
	}

	protected void HandleTab(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		mCategory = mCategories[button.Data];
		mFocusItem = null;
		Refresh();
	}

	protected override void HandleCloseButton(FUIButton button, FTouch touch)
	{
		ClearPopups(null, true);
		base.HandleCloseButton(button, touch);
	}
}
