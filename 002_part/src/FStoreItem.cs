/*
 * Builds one store list cell with a panel, background, name, item picture, a cost button with a
 * currency icon, an info button and an owned checkmark, and routes taps on it into the purchase
 * flow. InitializeUpgrade, InitializeIAP or InitializeConsumable records the item kind and its
 * data, then calls the shared Initialize, which creates widgets once and re-applies their
 * constraints. Taps on the cost or info button reach GenericHandlePress, which, by kind, opens the
 * purchase page, shows a two-second failure popup or starts the external pay call.
 */
using UnityEngine;

public class FStoreItem : FUIScrollListItem
{
	public enum StoreItemTypes
    {
		None,
		IAP,
		Consumable,
		Upgrade
	}

	protected FNode mPanel;
	protected FSlicedSprite mBackground;
	protected FNode mItemVisual;
	protected FLabel mName;
	protected FUICollider mCollider;
	protected FStoreItemButton mCostButton;
	protected FSprite mOwnedCheckmark;
    protected FUIButton mInfoButton;

	/// <summary>
	/// Selects which of the three data fields below GenericHandlePress reads; each branch there
	/// also checks that field for null.
	/// </summary>
	protected StoreItemTypes mStoreItemType = StoreItemTypes.None;
	protected FConsumableProto mConsumable = null;
	protected FUpgrade mUpgrade = null;
	protected FIAPPack mIAPPack = null;
    protected Vector2 mPanelSize;
    /// <summary>
    /// Static and shared by both picture paths, so every store picture is 100x100, sitting 30 units
    /// above the panel bottom.
    /// </summary>
    protected static float mItemPicSize = 100f;
    /// <summary>
    /// The cost button takes 94% of the cell width and 22% of its height; a 200x300 cell gives
    /// 188x66. The .x value is also the width AddIcon centres across.
    /// </summary>
    protected static Vector2 mCostButtonSizeMultiplier = new Vector2(0.94f, 0.22f);

    
	/// <summary>
	/// Records mPanelSize first because the Initialize* callers read it right after this returns.
	/// </summary>
	protected void Initialize (Vector2 size)
	{
		base.Initialize();
		mPanelSize = size;
		if(mPanel == null)
		{
			mPanel = new FNode("StoreItemPanel");
		}
		mPanel.AddSimpleConstraintX(size.x * 0.9f, null, FNode.Sides.Center, FNode.Sides.Center);
		// The panel is 90% wide and 76% tall, 4 units below the cell top; the background below is
		// 77% tall, 1% more.
		mPanel.AddSimpleConstraintY(size.y * 0.76f, null, FNode.Sides.Top, FNode.Sides.Top, -4);
		AddChild(mPanel);
		
		if(mBackground == null)
		{
			mBackground = new FSlicedSprite("ButtonInternal.png");
		}
		mBackground.AddSimpleConstraintX(size.x * 0.9f, null, FNode.Sides.Center, FNode.Sides.Center);
		mBackground.AddSimpleConstraintY(size.y * 0.77f, null, FNode.Sides.Top, FNode.Sides.Top, -4);
		mPanel.AddChild(mBackground);
		
		if(mCollider == null)
		{
			mCollider = new FUICollider(Name, false);
			mCollider.SignalRelease += HandleRelease;
		}
		// The collider spans the whole cell size, not just the panel.
		mCollider.AddSimpleConstraintX(size.x, null, FNode.Sides.Center, FNode.Sides.Center);
		mCollider.AddSimpleConstraintY(size.y, null, FNode.Sides.Middle, FNode.Sides.Middle);
		AddChild(mCollider);

		float nameSize = size.x * 0.8f;
		float namePointSize = 32;

		if(mName == null)
		{
			mName = new FLabel("DimboBody", string.Empty);
			mName.Color = FLoc.GetFontColor("DialogBG01.DefaultTitle");
			mName.PointSize = namePointSize;
			mName.ShrinkToFitContainer(true, namePointSize, 14);
		}
		mName.AddSimpleConstraintX(nameSize, null, FNode.Sides.Center, FNode.Sides.Center);
		mName.AddSimpleConstraintY(namePointSize, null, FNode.Sides.Top, FNode.Sides.Top, -15);
		mPanel.AddChild(mName);
		
		if(mOwnedCheckmark == null)
		{
			mOwnedCheckmark = new FSprite("Checkmark.png");
		}
		// Pinned to the panel's bottom-right corner here, but added to the panel only by the
		// Initialize* methods when the item is shown as unavailable.
		mOwnedCheckmark.AddSimpleConstraintX(62, mPanel, FNode.Sides.Right, FNode.Sides.Right, 0);
		mOwnedCheckmark.AddSimpleConstraintY(62, mPanel, FNode.Sides.Bottom, FNode.Sides.Bottom, 0);
		
		if(mCostButton == null)
		{	
			mCostButton = new FStoreItemButton("StoreItemButton");
			mCostButton.SetBackground("ButtonConfirm.png");
            mCostButton.SetText(FLoc.GetString("YODO1.Store.Pay"), "DimboBodyStroke", 32f);
			mCostButton.HandleRelease += HandleButtonPress;
		}
		mCostButton.AddSimpleConstraintX(size.x * mCostButtonSizeMultiplier.x, null, FNode.Sides.Center, FNode.Sides.Center);
		mCostButton.AddSimpleConstraintY(size.y * mCostButtonSizeMultiplier.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom);
		AddChild(mCostButton);

        if (mInfoButton == null)
        {
            mInfoButton = new FUIButton("GOUnlockedItemHelp");
            mInfoButton.SetColliderSizeScale(3.5f,3.5f);
            mInfoButton.SetBackground("ButtonInternal.png",40,40);
            mInfoButton.SetText(FLoc.GetString("InfoButton"), "DimboBody", 32f);
			mInfoButton.JustifyText(FNode.Sides.Center, FNode.Sides.Middle);
			mInfoButton.HandleRelease += HandleInfoButton;
        }
        mInfoButton.AddSimpleConstraintX(40f, mCostButton, FNode.Sides.Right, FNode.Sides.Right, -10);
        // The info button is 40x40, 10 units in from the cost button's right edge and 150 up from
        // its middle; a 3.5x collider scale makes it easier to hit.
        mInfoButton.AddSimpleConstraintY(40f, mCostButton, FNode.Sides.Middle, FNode.Sides.Middle, 150);
	}
	
	public void InitializeUpgrade(FUpgrade upgrade, Vector2 itemSize)
	{
		// The type is set before Initialize, so it is in place before any tap can arrive.
		mStoreItemType = StoreItemTypes.Upgrade;
		
        Initialize(itemSize);
		SetVisual(upgrade.VisualDefinition);
		// Passes the same width the cost button is constrained to, so the icon and price label are
		// centred across the real button.
		mCostButton.AddIcon("IconCurrencyGold.png", 35, 5, mPanelSize.x * mCostButtonSizeMultiplier.x);
		mName.Text = upgrade.VisibleName;

		mUpgrade = upgrade;
		// The cost button is greyed and the checkmark shown whenever AvailableForPurchase is
		// false, whatever the reason.
		if(!mUpgrade.AvailableForPurchase())
		{
			mCostButton.Color = Color.gray;
			mPanel.AddChild(mOwnedCheckmark);
		}
		else
		{
			mCostButton.Color = Color.white;
			mPanel.RemoveChild(mOwnedCheckmark);
		}
	}
	
	public void InitializeIAP(FIAPPack pack, Vector2 itemSize)
	{
		mStoreItemType = StoreItemTypes.IAP;
		
		Initialize(itemSize);
        // A null or empty icon falls back to the default picture, and a missing extension is
        // appended; for example, "Gems" becomes "Gems.png", while "Gems.png" is unchanged.
        string packIcon = string.IsNullOrEmpty(pack.Icon) ? "PurchaseGold02.png" : pack.Icon;
        if (!packIcon.EndsWith(".png"))
            packIcon += ".png";
        // Releases the previous visual first, as SetVisual does.
        FVisualDefinition.ReleaseNode(mItemVisual);
        mItemVisual = new FSprite("StoreIAPVisual", packIcon);
        mItemVisual.AddSimpleConstraintX(FStoreItem.mItemPicSize, null, FNode.Sides.Center, FNode.Sides.Center);
        mItemVisual.AddSimpleConstraintY(FStoreItem.mItemPicSize, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 30f);
		mPanel.AddChild(mItemVisual);
		// Only gold-priced packs get the currency icon.
		if(pack.Currency == FPlayerData.Currency.Gold)
		{
			mCostButton.AddIcon("IconCurrencyGold.png", 35, 5, mPanelSize.x * mCostButtonSizeMultiplier.x);
		}
		mName.Text = pack.VisibleName;

		mIAPPack = pack;
		// There are three states. An owned single-purchase pack shows the checkmark and greys the
		// button. A pack with an unmet prerequisite greys the button without the checkmark.
		// Anything else is white. The IAP branch of GenericHandlePress uses the same two tests.
		if(pack.SinglePurchase && FApp.PlayerData.HasPurchasedNonConsumableIAP(pack.Name))
		{
			mPanel.AddChild(mOwnedCheckmark);
			mCostButton.Color = Color.gray;
		}
		else if(!string.IsNullOrEmpty(pack.Prereq) && !FApp.PlayerData.HasPurchasedNonConsumableIAP(pack.Prereq))
		{
			mPanel.RemoveChild(mOwnedCheckmark);
			mCostButton.Color = Color.gray;
		}
		else
		{
			mPanel.RemoveChild(mOwnedCheckmark);
			mCostButton.Color = Color.white;
		}
	}

	public void InitializeConsumable(FConsumableProto pc, Vector2 itemSize)
	{
		mStoreItemType = StoreItemTypes.Consumable;

		Initialize(itemSize);
		SetVisual(pc.VisualDefinition);
		mCostButton.AddIcon("IconCurrencyGold.png", 35, 5, mPanelSize.x * mCostButtonSizeMultiplier.x);
		mName.Text = pc.VisibleName;

		mConsumable = pc;
		// Consumables never show the checkmark and always stay buyable-looking.
		mPanel.RemoveChild(mOwnedCheckmark);
		mCostButton.Color = Color.white;
	}

	/// <summary>
	/// A null definition returns at once and keeps the current picture. Otherwise the old node is
	/// released before the new one is allocated, and a null allocation leaves mItemVisual null with
	/// nothing added. animSpeed defaults to 0.
	/// </summary>
	public void SetVisual(FVisualDefinition visualDef, float animSpeed = 0f)
	{
		if(visualDef == null)
		{
			return;
		}

		if(mItemVisual != null)
		{
			FVisualDefinition.ReleaseNode(mItemVisual);
			mItemVisual = null;
		}
		
		mItemVisual = visualDef.AllocateNode();
		if(mItemVisual == null)
		{
			return;
		}
        mItemVisual.AddSimpleConstraintX(FStoreItem.mItemPicSize, null, FNode.Sides.Center, FNode.Sides.Center);
        mItemVisual.AddSimpleConstraintY(FStoreItem.mItemPicSize, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 30f);

		if(FUtil.Valid(Name))
		{
			// For example, an item named "Potion" gets a visual named "PotionStoreItemVisual".
			mItemVisual.Name = Name + "StoreItemVisual";
		}
		
		mPanel.AddChild(mItemVisual);
		mItemVisual.SetAnimSpeed(animSpeed, true);
	}

    protected void HandleInfoButton(FUIButton button, FTouch touch)
	{
		GenericHandlePress(touch);
	}

	protected void HandleRelease(FUICollider collider, FTouch touch)
	{
	}
	
	protected void HandleButtonPress(FUIButton button, FTouch touch)
    {
		GenericHandlePress(touch);
	}

	protected void GenericHandlePress(FTouch touch)
	{
		// The button sound plays on every tap, including the failure paths, which then add the
		// fail sound.
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		FApp.HUD.PageStore.ClearPopups();
		
		if(mStoreItemType == StoreItemTypes.Consumable && mConsumable != null)
		{
			// PagePurchaseItem is handed a delegate that refreshes the store page when it is
			// invoked.
			FApp.HUD.PagePurchaseItem.SetStoreItemConsumable(mConsumable, delegate(){
				FApp.HUD.PageStore.Refresh();
			});
			FApp.HUD.PushPage(FApp.HUD.PagePurchaseItem);
		}
		else if(mStoreItemType == StoreItemTypes.Upgrade && mUpgrade != null)
		{
			// The popup text is picked by the first match in this order: locked, prerequisite not
			// owned, already owned, or a generic message.
			if(!mUpgrade.AvailableForPurchase())
			{
				FApp.SoundManager.PlaySoundSet("UIFail");
				
				// GetUpgrade's result is null-checked before use, so an upgrade without a
				// resolvable prerequisite skips that message.
				FUpgrade prereq = FUpgradeManager.GetUpgrade(mUpgrade.Prereq);
				FUIPopup popup = FApp.HUD.PageStore.StartPopup(null);

				if(mUpgrade.IsLocked())
				{
					popup.SetString(mCostButton, true, Vector2.zero, string.Empty, FLoc.GetString("PurchaseUpgradeFailLocked"), string.Empty, false, false);
				}
				else if(prereq != null && !prereq.IsOwned())
				{
					popup.SetString(mCostButton, true, Vector2.zero, string.Empty, FLoc.Format("PurchaseUpgradeFailPrereqDescription", prereq.VisibleName), string.Empty, false, false);
				}
				else if(mUpgrade.IsOwned())
				{
					popup.SetString(mCostButton, true, Vector2.zero, string.Empty, FLoc.Format("PurchaseUpgradeFailAlreadyOwned", mUpgrade.VisibleName), string.Empty, false, false);
				}
				else
				{
					popup.SetString(mCostButton, true, Vector2.zero, string.Empty, FLoc.GetString("PurchaseUpgradeFailPrereqDescriptionGeneric"), string.Empty, false, false);
				}
				
				// Both failure popups anchor at the cost button and close after 2 seconds.
				popup.Timeout = 2.0f;
				FApp.HUD.PageStore.FinishPopup(popup);
			
			}
			else
			{
				FApp.HUD.PagePurchaseItem.SetStoreItemUpgrade(mUpgrade);
				FApp.HUD.PushPage(FApp.HUD.PagePurchaseItem);
			}
		}
		else if(mStoreItemType == StoreItemTypes.IAP && mIAPPack != null)
		{
			// Locked packs the player has already bought
			bool hasFailure = false;
			string errorMessage = null;
			if(mIAPPack.SinglePurchase && FApp.PlayerData.HasPurchasedNonConsumableIAP(mIAPPack.Name))
			{
				errorMessage = FLoc.Format("IAP.Single.Owned", mIAPPack.VisibleName);
				hasFailure = true;
			}
			else if(!string.IsNullOrEmpty(mIAPPack.Prereq) && !FApp.PlayerData.HasPurchasedNonConsumableIAP(mIAPPack.Prereq))
			{
				FIAPPack prereqPack = FIAPManager.GetPack(mIAPPack.Prereq);
				// If the prerequisite pack cannot be found, hasFailure stays false and the
				// purchase proceeds.
				if(prereqPack != null)
				{
					errorMessage = FLoc.Format("IAP.MustBuyPrereq", prereqPack.VisibleName);
					hasFailure = true;
				}
			}
			
			if(hasFailure)
			{
				FUIPopup popup = FApp.HUD.PageStore.StartPopup(null);
				popup.SetString(mCostButton, true, Vector2.zero, string.Empty, errorMessage, string.Empty, false, false);
				popup.Timeout = 2.0f;
				FApp.HUD.PageStore.FinishPopup(popup);
				return;
			}

            if (mIAPPack.Name.Equals("Storelives"))
            {
                // For the lives pack, a player with lives left, for example 3, gets an information
                // dialog instead; payment starts only at 0 lives.
                if(FApp.PlayerData.Lives > 0)
                {
                    FApp.HUD.OpenOkDialog(FLoc.GetString("YODO1.NoPay.Lives.Title"),
                        FLoc.Format("YODO1.NoPay.Lives"),
                        null,
                        FPageOkDialog.Styles.Normal,
                        FUIPage.TransitionStyles.Fade,
                        FPageOkDialog.AndroidBackButtonType.Button0);
                }
                else
                {
                    // The pack's StoreID is passed as both arguments.
                    FYodo1PayCallback.Yodo1Pay(mIAPPack.StoreID, mIAPPack.StoreID);
                }
            }
            else
            {
                FYodo1PayCallback.Yodo1Pay(mIAPPack.StoreID, mIAPPack.StoreID);
            }
		}
    }
}
