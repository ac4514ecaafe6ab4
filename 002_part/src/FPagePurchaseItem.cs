/*
 * Shows a confirmation dialog for buying one store item, which may be a consumable, an upgrade or
 * an in-app purchase pack. Initialize runs Layout, which creates the dialog nodes the first time
 * and re-applies their constraints on every call. One of the SetStoreItem methods must run after
 * that, because they write into labels and the item tile that Layout creates. The confirm button
 * takes a separate purchase path for each item type: consumables and upgrades finish at once,
 * while an in-app purchase blocks the page with a spinner until outside code calls
 * ConfirmIAPPurchase or CancelIAPPurchase. Callbacks passed in with the item run after a
 * successful purchase or a cancellation.
 */
using System;
using UnityEngine;

/// <summary>
/// Page that asks the user to confirm the purchase of a store item.
/// </summary>

public class FPagePurchaseItem : FUIPage
{
	public bool CloseAfterPurchase { get; set; }
	
	protected FUICollider mBackground;
	
	protected FNode mDialog;
	protected FLabel mTitle;
	protected FLabel mDetails;
	protected FLabel mPurchaseQuestion;
	protected FSlicedSprite mDialogBackground;
	
	protected FUIButton mBackButton;
	
	protected FStoreItem mItem;
	
	protected Vector2 mItemBGSize = new Vector2(150, 180);
	protected FSlicedSprite mVisualBackground;
	protected FNode mItemVisual;
	protected FLabel mVisualTitle;
	
	protected Vector2 mDialogSize = new Vector2(668, 530);
	
	protected FUICollider mCollider;
	protected FUIButton mCostButton;
	
	/// <summary>
	/// Multiplies the dialog colour down to half brightness while an in-app purchase is pending;
	/// ConfirmIAPPurchase and CancelIAPPurchase set it back to white.
	/// </summary>
	protected static Color mDarkenColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
	
	// Store item type: IAP, Consumable, or Upgrade?
	public enum StoreItemTypes
	{
		None,
		IAP,
		Consumable,
		Upgrade,
	}
	
	/// <summary>
	/// Selects the branch taken in HandlePurchaseButtonPress; with None, pressing the confirm
	/// button only plays the click sound.
	/// </summary>
	protected StoreItemTypes mStoreItemType;

	protected FConsumableProto mConsumable;
	protected FUpgrade mUpgrade;
	protected FIAPPack mIAPPack;
	
	/// <summary>
	/// SetStoreItemConsumable adds to this with +=, so every call that passes an action adds one
	/// more handler, and all of them run after a successful consumable purchase.
	/// </summary>
	protected event Action mPurchaseAction;
	/// <summary>
	/// Unlike mPurchaseAction, SetStoreItemIAP assigns these two outright, so each call replaces
	/// the earlier handlers, null included.
	/// </summary>
	protected event Action mIAPPurchaseCompleteAction;
	protected event Action mIAPPurchaseCanceledAction;
	
	protected static float mItemPicSize = 100;
	
	protected FSprite mSpinner;
	/// <summary>
	/// Full-screen collider that holds the spinner; it is a child of the page only while an in-app
	/// purchase is pending, and while there it covers the dialog so its buttons cannot be pressed.
	/// </summary>
	protected FUICollider mSpinnerCollider;
	
	protected FMapLevelGridTiledSprite mTopPattern;
	
	protected static Vector2 cCharacterSize = new Vector2(180, 180);
	protected Vector2 mSize;
	protected FNode mCharacter;
	
	public FPagePurchaseItem(string name) : base(name)
	{
		// Change these too, since these forms get opened a LOT, and we want to minimize open/close hiccups
		TransitionDialogInEaseType = GoEaseType.ExpoOut;
		TransitionDialogOutEaseType = GoEaseType.SineIn;
		TransitionDialogInTime = 0.50f;
		TransitionDialogOutTime = 0.35f;
		TransitionFadeInTime = 0.25f;
		TransitionFadeOutTime = 0.20f;
		
		DarkenLowerPages = true;
		
		CloseAfterPurchase = false;
	}
	
	#region Properties
	public FStoreItem StoreItem { get { return mItem; } set { mItem = value; } }
	#endregion
	
	// Initialize
	public override void Initialize()
	{
		base.Initialize();
		
		DarkenLowerPages = true;
		
		TransitionStyle = TransitionStyles.Bottom;
		
		Layout(LayoutStyles.Full);
		
		CloseAfterPurchase = false;
	}
	
	// Layout
	public override void Layout(FNode.LayoutStyles style)
	{
		// Each child below is created only while its field is null, so a second Layout call reuses
		// the same nodes and only re-applies their size and position constraints; the random
		// character is the one exception and is rebuilt on every call.
		base.Layout(style);
		
		// Create background collider
		if(mBackground == null)
		{
			mBackground = new FUICollider("PurchaseItem");
		}
		
		// The collider covers the whole screen, sized to the screen width and height rounded down
		// to whole units.
		mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
		AddChild(mBackground);
		
		if(mDialog == null)
		{
			mDialog = new FNode("DialogPurchaseItem");
		}
		
		mDialog.AddSimpleConstraintX(mDialogSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		mDialog.AddSimpleConstraintY(mDialogSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
		AddChild(mDialog);
		
		if(mDialogBackground == null)
		{
			mDialogBackground = new FSlicedSprite("DialogBG02.png");
		}
		
		mDialogBackground.AddSimpleConstraintX(mDialogSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		mDialogBackground.AddSimpleConstraintY(mDialogSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
		mDialog.AddChild(mDialogBackground);
		
		if(mTopPattern == null)
		{
			mTopPattern = new FMapLevelGridTiledSprite();
			mTopPattern.Color = FUtil.FromHex(Color, "266DA84D");
			mTopPattern.Angle = 90.0f;
		}
		
		// Fits a whole number of pattern bars across the dialog: with the 668 dialog width,
		// patternWidth is 648, barCount is (int)(648 / 216) = 3, and patternHeight becomes 648 / 3
		// = 216.
		float patternHeight = 216.0f;
		float patternWidth = mDialogSize.x - 20.0f;
		int barCount = (int)(patternWidth / patternHeight);
		patternHeight = patternWidth / barCount;
		mTopPattern.ClearBackground();
		mTopPattern.SetBackground("DialogPattern.png",  70.0f, patternHeight, new Vector2(1, barCount));
		// The strip is rotated 90 degrees, so its X offset is minus half the width plus half a
		// bar, which is -324 + 108 = -216 with the current sizes.
		mTopPattern.AddSimpleConstraintX(patternWidth, null, FNode.Sides.Center, FNode.Sides.Center, (-0.5f * patternWidth) + (0.5f * patternHeight));
		mTopPattern.AddSimpleConstraintY(70.0f, null, FNode.Sides.Top, FNode.Sides.Top, -25.0f);
		mDialog.AddChild(mTopPattern);
		
		float textMargin = 10.0f;
		
		// Title
		float titleSize = 64.0f;
		if(mTitle == null)
		{
			mTitle = new FLabel("DimboBodyStroke", string.Empty);
			mTitle.PointSize = titleSize;
			mTitle.Color = Color.white;
			mTitle.ShrinkToFitContainer(true, titleSize, 14.0f);
		}
		
		// Title width is 668 - 120 = 548.
		float titleWidth = mDialogSize.x - 120.0f;
		mTitle.AddSimpleConstraintX(titleWidth, null, FNode.Sides.Center, FNode.Sides.Center, 0);
		mTitle.AddSimpleConstraintY(titleSize, null, FNode.Sides.Top, FNode.Sides.Top, -25.0f);
		mDialog.AddChild(mTitle);
		
		// Details
		float detailsSize = 32.0f;
		if(mDetails == null)
		{
			mDetails = new FLabel("DimboBody", string.Empty);
			mDetails.Color = FUtil.FromHex(Color, "FFFFFF");
			mDetails.ClipAndWrap(true);
		}
		
		// Point size and shrink settings are re-applied on every layout, unlike the title's, which
		// are set only when that label is created.
		mDetails.PointSize = detailsSize;
		mDetails.ShrinkToFitContainer(true, detailsSize, 14.0f);
		// Details and the purchase question share a width of 93% of the dialog, 621.24 at the
		// current size; the details are placed relative to the title with the 10-unit text margin.
		mDetails.AddSimpleConstraintX(mDialogSize.x * 0.93f, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		mDetails.AddSimpleConstraintY(72.0f, mTitle, FNode.Sides.Bottom, FNode.Sides.Top, -textMargin);
		mDialog.AddChild(mDetails);

		// Purchase question.
		if(mPurchaseQuestion == null)
		{
			mPurchaseQuestion = new FLabel("DimboBody", string.Empty);
			mPurchaseQuestion.PointSize = 32.0f;
			mPurchaseQuestion.Color = FUtil.FromHex(Color, "FFFFFF");
			// Default question text; RefreshStoreItemIAP replaces it with text that names the pack
			// and its price.
			mPurchaseQuestion.Text = FLoc.GetString("PurchaseQuestion");
			mPurchaseQuestion.ShrinkToFitContainer(true, 32.0f, 12.0f);
			mPurchaseQuestion.ClipAndWrap(true);
		}

		mPurchaseQuestion.AddSimpleConstraintX(mDialogSize.x * 0.93f, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		mPurchaseQuestion.AddSimpleConstraintY(92.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 60.0f);
		mDialog.AddChild(mPurchaseQuestion);

		// Visual background
		if(mVisualBackground == null)
		{
			mVisualBackground = new FSlicedSprite("ButtonInternal.png");
		}
		
		mVisualBackground.AddSimpleConstraintX(mItemBGSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0);
		// The item tile is 150 wide and 162 tall (180 * 0.9) and is placed relative to the details
		// with the text margin; the item visual, its amount label and both buttons are children of
		// this tile.
		mVisualBackground.AddSimpleConstraintY(mItemBGSize.y * 0.9f, mDetails, FNode.Sides.Bottom, FNode.Sides.Top, -textMargin);
		mDialog.AddChild(mVisualBackground);
		
		// Visual pic text
		float titleWidthV = mItemBGSize.x * 0.9f;
		float titleSizeV = 48.0f;
		if(mVisualTitle == null)
		{
			mVisualTitle = new FLabel("DimboBodyStroke", string.Empty);
			mVisualTitle.Color = Color.white;
			mVisualTitle.PointSize = titleSizeV;
			mVisualTitle.ShrinkToFitContainer(true, titleSizeV, 14.0f);
		}

		// Positioned against mItemVisual, the node that SetVisual or SetStoreItemIAP assigns.
		mVisualTitle.AddSimpleConstraintX(titleWidthV, mItemVisual, FNode.Sides.Right, FNode.Sides.Center, -10.0f);
		mVisualTitle.AddSimpleConstraintY(titleSizeV, mItemVisual, FNode.Sides.Bottom, FNode.Sides.Bottom, 0.0f);
		mVisualBackground.AddChild(mVisualTitle);

		// Cost button
		float buttonBottom = 110.0f;
		float buttonXOffset = -buttonBottom;
		if(mCostButton == null)
		{
			mCostButton = new FUIButton("StoreItemButton");
			mCostButton.SetBackground("ButtonConfirm.png");
			mCostButton.SetText(FLoc.GetString("OkButton"), "DimboBodyStroke", 32, float.MinValue);
			// The handler is attached only when the button is created, so repeated Layout calls do
			// not subscribe it twice.
			mCostButton.HandleRelease += HandlePurchaseButtonPress;
		}

		mCostButton.AddSimpleConstraintX(mItemBGSize.x * 1.02f, null, FNode.Sides.Center, FNode.Sides.Center, buttonXOffset);
		mCostButton.AddSimpleConstraintY(mItemBGSize.y * 0.32f, null, FNode.Sides.Bottom, FNode.Sides.Top, -buttonBottom);
		mVisualBackground.AddChild(mCostButton);

		// Back button
		if(mBackButton == null)
		{
			mBackButton = new FUIButton("StoreItemButton");
			mBackButton.SetBackground("ButtonConfirm.png");
			mBackButton.SetText(FLoc.GetString("CancelButton"), "DimboBodyStroke", 32, float.MinValue);
			mBackButton.HandleRelease += HandleBackButton;
		}

		mBackButton.AddSimpleConstraintX(mItemBGSize.x * 1.02f, null, FNode.Sides.Center, FNode.Sides.Center, -buttonXOffset);
		mBackButton.AddSimpleConstraintY(mItemBGSize.y * 0.32f, null, FNode.Sides.Bottom, FNode.Sides.Top, -buttonBottom);
		mVisualBackground.AddChild(mBackButton);

		//////////////////////////////////////////////
		// IAP Spinner
		//////////////////////////////////////////////
		// Create background collider
		if(mSpinnerCollider == null)
		{
			// Sized and centred like mBackground but not added to the page here;
			// HandlePurchaseButtonPress adds it when an in-app purchase starts.
			mSpinnerCollider = new FUICollider("PurchaseItemSpinnerCollider");
		}
		
		mSpinnerCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		mSpinnerCollider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		mSpinnerCollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
			
		if(mSpinner == null)
		{
			mSpinner = new FSprite("UIGear.png");
			// Turns the gear by 360 degrees over 1.5 seconds at linear speed, repeated with a
			// count of -1; the action is added once, when the sprite is created.
			mSpinner.AddAction(new FNodeActionRepeat(-1,new FNodeActionTweenPropertyByFloat(1.5f, "Rotation", 360,GoEaseType.Linear)));
		}
			
		mSpinner.AddSimpleConstraintX(64.0f, null, FNode.Sides.Center, FNode.Sides.Center, 0);
		mSpinner.AddSimpleConstraintY(64.0f, null, FNode.Sides.Middle, FNode.Sides.Middle, 0);
			
		mSpinnerCollider.AddChild(mSpinner);
		//////////////////////////////////////////////
		// End Spinner
		//////////////////////////////////////////////

		
		// Character before the text
		if(mCharacter != null)
		{
			mCharacter.StopAllActions();
			FVisualDefinition.ReleaseNode(mCharacter);
			mCharacter = null;
		}
		
		if(mCharacter == null)
		{
			string typeName = string.Empty;
			// Draws 0 through 5, since the upper bound 6 is excluded, and each value names one of
			// six character types; if the type manager has no default type for that name,
			// mCharacter stays null and no character is shown.
			int rand = FRandom.Generic.RangeIntExclusive(0, 6);
			switch(rand)
			{
			case 0:		typeName = "Chieftain";			break;
			case 1:		typeName = "Warrior";			break;
			case 2:		typeName = "Villager";			break;
			case 3:		typeName = "Priest";			break;
			case 4:		typeName = "Archer";			break;
			case 5: 	typeName = "Hunter";			break;
			}
			
			FItemType itemType = FApp.ItemTypeManager.GetDefaultType(typeName);
			if(itemType != null)
			{
				mCharacter = itemType.CreateVisual(null, FWorld.cDefaultTileSize);
			}
		}
		
		if(mCharacter != null)
		{
			mCharacter.AddSimpleConstraintX(cCharacterSize.x, null, FNode.Sides.Left, FNode.Sides.Left, 36);
			mCharacter.AddSimpleConstraintY(cCharacterSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, -30);
			mDialog.AddChild(mCharacter);
			
			// If character is animated, give them an animation.
			FGameObjectNode gameObjectNode = mCharacter as FGameObjectNode;
			if(gameObjectNode != null)
			{
				// The victory animation is looped only for characters built as FGameObjectNode
				// whose animation definition contains it; other visuals get no animation action
				// here.
				int animTypeID = FAnimDefManager.GetAnimTypeID("Victory");
				if(gameObjectNode.AnimDef.HasAnim(animTypeID))
				{
					// Victory animation!
					FNodeActionRepeat victoryAnim = new FNodeActionRepeat(-1, new FNodeActionPlayAnimType(animTypeID, true, null));
					mCharacter.AddAction(victoryAnim);
				}
			}
		}
		
		ResizeChildren();
	}
	
	// Set store item info.
	public void SetStoreItemConsumable(FConsumableProto pc, Action purchaseAction = null)
	{
		mStoreItemType = StoreItemTypes.Consumable;
		
		SetVisual(pc.VisualDefinition);
		
		mTitle.Text = pc.VisibleName;
		mVisualTitle.Text = pc.BuyAmount.ToString();
		mDetails.Text = pc.Details;
		
		mConsumable = pc;
		
		if(purchaseAction != null)
		{
			mPurchaseAction += purchaseAction;
		}
		
		RefreshStoreItemConsumable();
	}
	
	/// <summary>
	/// Fills the dialog for an upgrade; the tile label is cleared, and this path takes no callback.
	/// </summary>
	public void SetStoreItemUpgrade(FUpgrade upgrade)
	{
		mStoreItemType = StoreItemTypes.Upgrade;
		
		SetVisual(upgrade.VisualDefinition);
		
		mTitle.Text = upgrade.VisibleName;
		mVisualTitle.Text =string.Empty;
		mDetails.Text = upgrade.Details;
		
		mUpgrade = upgrade;
		
		RefreshStoreItemUpgrade();
	}
	
	/// <summary>
	/// Fills the dialog for an in-app pack. The icon falls back to "PurchaseGold02.png" when the
	/// pack has none, and ".png" is appended when it is missing, so an icon "Gold03" loads
	/// "Gold03.png". The visual here is a plain sprite instead of a node allocated from a visual
	/// definition.
	/// </summary>
	public void SetStoreItemIAP(FIAPPack pack, Action completeAction = null, Action canceledAction = null)
	{
		mStoreItemType = StoreItemTypes.IAP;
		
		string spriteName = string.IsNullOrEmpty(pack.Icon) ? "PurchaseGold02.png" : pack.Icon;
		if (spriteName.EndsWith(".png") == false)
			spriteName += ".png";
		if(mItemVisual != null)
		{
			FVisualDefinition.ReleaseNode(mItemVisual);
			mItemVisual = null;
		}
		
		mItemVisual = new FSprite("PurchaseItemIAPVisual", spriteName);
		SetItemVisualConstraints();
		
		mTitle.Text = pack.VisibleName;
		mVisualTitle.Text = string.Empty;
		// When a consumable prototype has the same name as the pack, the details use the localized
		// key "IAP.<name>.Details" formatted with that prototype's BoostAmount; otherwise the
		// pack's own Details text is shown.
		FConsumableProto consumableProto = FApp.ConsumableManager.GetConsumableProto(pack.Name);
		if (consumableProto != null)
		{
			mDetails.Text = FLoc.Format("IAP."+pack.Name + ".Details", consumableProto.BoostAmount);
		}
		else
		{
			mDetails.Text = pack.Details;
		}
		
		mIAPPack = pack;
		
		RefreshStoreItemIAP();
	
		mIAPPurchaseCompleteAction = completeAction;
		mIAPPurchaseCanceledAction = canceledAction;
	}
	
	/// <summary>
	/// Overrides the title or details after a SetStoreItem call; a null or empty argument leaves
	/// that label as it is, so SetAlternateText("", "x") changes only the details.
	/// </summary>
	public void SetAlternateText(string title = "", string details = "")
	{
		if(!string.IsNullOrEmpty(title))
		{		
			mTitle.Text = title;
		}
		
		if(!string.IsNullOrEmpty(details))
		{
			mDetails.Text = details;
		}
	}
	
	/// <summary>
	/// Runs after setup and after each consumable purchase, and does nothing until a consumable is
	/// set.
	/// </summary>
	protected void RefreshStoreItemConsumable()
	{
		if(mConsumable == null)
		{
			return;
		}
		
		int amount = FApp.PlayerData.GetConsumableAmount(mConsumable.Name);
	}
	
	protected void RefreshStoreItemUpgrade()
	{
		if(mUpgrade == null)
		{
			return;
		}
	}
	
	/// <summary>
	/// Writes the pack's purchase name and external price into the purchase question; runs at setup
	/// and again when the purchase starts.
	/// </summary>
	protected void RefreshStoreItemIAP()
	{
		if(mIAPPack == null)
		{
			return;
		}

		mPurchaseQuestion.Text = FLoc.Format("PurchaseQuestion.IAP", mIAPPack.PurchaseDetailName, mIAPPack.ExternalCostString);
	}

	/// <summary>
	/// Replaces the item visual with a node allocated from visualDef. A null definition returns
	/// before anything changes, so the earlier visual stays. A null allocation returns after the
	/// earlier visual has already been released, which leaves the tile empty. The node is named
	/// after the page when the page name is valid, and animSpeed defaults to 0.
	/// </summary>
	public void SetVisual(FVisualDefinition visualDef, float animSpeed = 0)
	{
		if (visualDef == null) return;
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
		
		SetItemVisualConstraints();
		
		if(Name.Valid())
		{
			mItemVisual.Name = Name + "StoreItemVisual";
		}
		
		mItemVisual.SetAnimSpeed(animSpeed);
	}
	
	/// <summary>
	/// Sizes the item visual to 100 by 100, centred, with a bottom offset of 20, and makes it a
	/// child of the tile; mItemVisual and mVisualBackground must both be set before this runs.
	/// </summary>
	protected void SetItemVisualConstraints()
	{
		mItemVisual.AddSimpleConstraintX(mItemPicSize, null, FNode.Sides.Center, FNode.Sides.Center);
		mItemVisual.AddSimpleConstraintY(mItemPicSize, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 20);
		mVisualBackground.AddChild(mItemVisual);
	}
	
	/// <summary>
	/// The dialog animates in when the page reaches the stage, using the Bottom style set in
	/// Initialize and the ease types and times set in the constructor.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		TransitionIn(mDialog);
	}
	
	// Handle back button
	protected void HandleBackButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		ClearPopups();
		
		TransitionOut(mDialog);
	}
	
	public override bool HandleAndroidBackButton()
	{
		CancelIAPPurchase();
		ClearPopups();
		
		TransitionOut(mDialog);
		
		return true;
	}

	// Handle purchase button.
	protected void HandlePurchaseButtonPress(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		if(mStoreItemType == StoreItemTypes.Consumable && mConsumable != null)
		{
			if(mConsumable.CanAfford() == false)
			{
				FApp.SoundManager.PlaySoundSet("UIConsumablePurchaseFail");
				FUIPopup popup = StartPopup();
				popup.SetString(mCostButton, false, touch.Position, string.Empty, FLoc.GetString("InsufficientFunds"), string.Empty, false, false);
				popup.Timeout = 1.0f;
				FinishPopup(popup);
				return;
			}
			
			if(mConsumable.Purchase() == false)
			{
				FApp.SoundManager.PlaySoundSet("UIConsumablePurchaseFail");
				return;
			}
			FApp.SoundManager.PlaySoundSet("UIConsumablePurchaseSuccess");

			RefreshStoreItemConsumable();
			
			PlayFanfare();
			
			// Do purchase action if applicable.
			if(mPurchaseAction != null)
			{
				mPurchaseAction();
			}
		}
		else if(mStoreItemType == StoreItemTypes.Upgrade && mUpgrade != null)
		{
			if(mUpgrade.CanAfford() == false)
			{
				FApp.SoundManager.PlaySoundSet("UIConsumablePurchaseFail");
				FUIPopup popup = StartPopup();
				popup.SetString(mCostButton, false, touch.Position, string.Empty, FLoc.GetString("InsufficientFunds"), string.Empty, false, false);
				popup.Timeout = 1.0f;
				FinishPopup(popup);
				return;
			}
			
			ConfirmUpgradePurchase();
			
			RefreshStoreItemUpgrade();
		}
		else if(mStoreItemType == StoreItemTypes.IAP && mIAPPack != null)
		{
			// Starts the external store purchase and passes the pack's StoreID for both arguments;
			// the result comes back later through ConfirmIAPPurchase or CancelIAPPurchase.
			FYodo1PayCallback.Yodo1Pay(mIAPPack.StoreID, mIAPPack.StoreID);

			RefreshStoreItemIAP();

			// Disable other interaction while we're attempting to purchase
			AddChild(mSpinnerCollider);
			mDialog.Color = mDarkenColor;
		}
	}

	/// <summary>
	/// On success it plays the fanfare and the success sound, then clears popups and closes the
	/// dialog after a 0.4-second delay. The delay runs as an action attached to the cost button.
	/// HUD pages are refreshed at once, before the dialog closes.
	/// </summary>
	protected void ConfirmUpgradePurchase()
	{		
		if(mUpgrade == null)
		{
			return;
		}
		
		if(mUpgrade.Purchase() == false)
		{
			FApp.SoundManager.PlaySoundSet("UIUpgradePurchaseFail");
			return;
		}
		
		PlayFanfare();
		
		FApp.SoundManager.PlaySoundSet("UIUpgradePurchaseSuccess");
		
		FNodeActionSequence dismissPurchaseSequence = new FNodeActionSequence(
			new FNodeActionDelay(0.4f),
			new FNodeActionCallMethod( () => {
				ClearPopups();
				TransitionOut(mDialog);
			})
			);
		mCostButton.AddAction(dismissPurchaseSequence);

		FApp.HUD.RefreshPages();
	}

	/// <summary>
	/// Called from outside when the store reports success. The spinner is removed and the colour
	/// restored before the null check, so the page is unblocked even when no pack is set. The
	/// dialog then closes after 0.4 seconds, as it does for an upgrade, and the completion callback
	/// runs right away, before the close.
	/// </summary>
	public void ConfirmIAPPurchase()
	{
		RemoveChild(mSpinnerCollider);
		mDialog.Color = Color.white;
		
		if(mIAPPack == null)
		{
			return;
		}

		PlayFanfare();
		FApp.SoundManager.PlaySoundSet("UIUpgradePurchaseSuccess");
		
		// Auto-close the entire page to show that we've made our purchase.
		FNodeActionSequence dismissPurchaseSequence = new FNodeActionSequence(
			new FNodeActionDelay(0.4f),
			new FNodeActionCallMethod( () => {
				ClearPopups();
				TransitionOut(mDialog);
			})
			);
		
		mCostButton.AddAction(dismissPurchaseSequence);

		if(mIAPPurchaseCompleteAction != null)
		{
			mIAPPurchaseCompleteAction();
		}
		
		FApp.HUD.RefreshPages();
	}
	
	/// <summary>
	/// Called from outside when the store purchase fails or is cancelled, and by the Android back
	/// handler; it unblocks the page but does not close it.
	/// </summary>
	public void CancelIAPPurchase()
	{
		RemoveChild(mSpinnerCollider);
		mDialog.Color = Color.white;
		
		if(mIAPPurchaseCanceledAction != null)
		{
			mIAPPurchaseCanceledAction();
		}
	}
	
	// Reward fanfare
	protected void PlayFanfare()
	{
		// The two gift effects sit half the cost button's width on either side of its origin, for
		// example ±76.5 for a 153-wide button. They are rotated -30 and 30 degrees, drawn at sortZ
		// 1000, and ended after 1.5 seconds.
		float startDiff = mCostButton.Width * 0.5f;
		
		// Play gift box fanfare
		FNode leftGiftFX = new FGameObjectNode("Prefabs/FX/FXGiftBoxGold");
		leftGiftFX.sortZ = 1000.0f;
		leftGiftFX.BeginLifespan(1.5f);
		leftGiftFX.Position = new Vector2(-startDiff, 0);
		leftGiftFX.Rotation = -30;
		
		FNode rightGiftFX = new FGameObjectNode("Prefabs/FX/FXGiftBoxGold");
		rightGiftFX.sortZ = 1000.0f;
		rightGiftFX.BeginLifespan(1.5f);
		rightGiftFX.Position = new Vector2(startDiff, 0);
		rightGiftFX.Rotation = 30;
		
		mCostButton.AddChild(leftGiftFX);
		mCostButton.AddChild(rightGiftFX);
	}
}
