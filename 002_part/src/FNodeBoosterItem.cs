/*
 * Shows one consumable booster as a button with its owned count, and lets the player switch it on
 * or off for the coming play. Initialize wires the background, the button and a small toggle icon
 * to the given consumable. UpdateInventory redraws the count, and Refresh swaps sprites and shows
 * or hides the toggle from the amount and the Activated flag. When the amount is zero, tapping
 * starts a purchase flow instead of switching the booster. While active, an idle effect stays
 * attached to the background.
 */
using UnityEngine;

public class FNodeBoosterItem : FNode
{
	
	#region Protected Variables
	
	protected FSlicedSprite mBackground;
	protected FUIVisualText mButton;
	protected Vector2 mButtonSize;
	protected FUIButton mToggle;

	protected bool mActivated;
	
	protected FNode mIdleFX;
	
	#endregion
	
	public FNodeBoosterItem()
	{
		ConsumableProto = null;
	}
	
	#region Public Methods
	
	/// <summary>
	/// Setting this always calls Refresh, so the sprites and the toggle follow the new state at
	/// once.
	/// </summary>
	public bool Activated
	{
		get { return mActivated;}
		set {
			mActivated = value;
			
			Refresh();
		}
	}
	
	public FConsumableProto ConsumableProto{ get; set; }
	
	/// <summary>
	/// A null consumable returns at once and leaves any earlier setup in place. The visual button
	/// is 85% of size. For example, 100x100 gives 85x85.
	/// </summary>
	public void Initialize(Vector2 size, FConsumableProto consumableProto)
	{
		if (consumableProto == null)
			return;
		
		ConsumableProto = consumableProto;
		
		if (mBackground == null)
			mBackground = new FSlicedSprite("BoosterBackground", "ButtonBooster.png", -1);
		mBackground.AddSimpleConstraintX(size.x, null, Sides.Center, Sides.Center);
		mBackground.AddSimpleConstraintY(size.y, null, Sides.Middle, Sides.Middle);
		AddChild(mBackground);
		
		if (mButton == null)
		{
			mButton = new FUIVisualText("BoosterButton");
			mButton.HandleRelease += HandleBoosterButton;
		}
		mButton.SetVisual(ConsumableProto.VisualDefinition);
		float boosterButtonScale = 0.85F;
		mButtonSize = new Vector2(size.x, size.y);
		mButtonSize.Scale(new Vector2(boosterButtonScale, boosterButtonScale));
		mButton.AddCollider();
		mButton.AddSimpleConstraintX(mButtonSize.x, null, Sides.Center, Sides.Center);
		mButton.AddSimpleConstraintY(mButtonSize.y, null, Sides.Middle, Sides.Middle);
		mBackground.AddChild(mButton);
		
		if (mToggle == null)
		{
			mToggle = new FUIButton("ToggleBoost");
			mToggle.SetForeground("ButtonOn.png");
			mToggle.HandleRelease += HandleToggleButton;
		}
		float toggleButtonSize = 48;
		mToggle.AddSimpleConstraintX(toggleButtonSize, null, Sides.Right, Sides.Center, -10);
		mToggle.AddSimpleConstraintY(toggleButtonSize, mBackground, Sides.Bottom, Sides.Bottom);
		
		// Activated is cleared here, which also runs Refresh. Any idle effect left from an earlier
		// use is then detached.
		Activated = false;
		
		if (mIdleFX != null)
			mBackground.RemoveChild(mIdleFX);
			
		UpdateInventory();
	}
	
	#endregion
	#region Private Methods
	
	/// <summary>
	/// With none owned and the pack found, this only starts the purchase flow and returns without
	/// switching the booster. If the pack is missing, it falls through and switches anyway. The
	/// toggle handler calls this with a null button, which is not read here.
	/// </summary>
	protected void HandleBoosterButton(FUIVisualText button, FTouch touch)
	{	
		if (ConsumableProto == null)
			return;
		
		if (FApp.PlayerData.GetConsumableAmount(ConsumableProto.Name) <= 0)
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			FIAPPack hardCurrencyPack = FIAPManager.GetPack("Miniproduction");
			if (hardCurrencyPack != null)
			{
				FApp.HUD.PagePurchaseItem.SetStoreItemIAP(hardCurrencyPack);
				FApp.HUD.PagePurchaseItem.CloseAfterPurchase = true;

				// Without the production unlock, only a notice dialog opens. Otherwise the pack's
				// store ID goes to the payment call.
				if (!FApp.PlayerData.Production_Unlock)
					FApp.HUD.OpenOkDialog(FLoc.GetString("YODO1.NoPay.Lives.Title"), FLoc.Format("YODO1.NoPay"), null, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
				else
					FYodo1PayCallback.Yodo1Pay("miniproduction", hardCurrencyPack.StoreID);

				return;
			}
				
		}
		
		Activated = !Activated;
		
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		if (Activated)
		{
			FNode boosterBurstFX = new FGameObjectNode("Prefabs/FX/FXBoosterPickStart");
			boosterBurstFX.sortZ = 1000;
			// The burst removes itself after 1.5 seconds. The idle effect is kept and reused
			// across activations.
			boosterBurstFX.BeginLifespan(1.5f);
			boosterBurstFX.Position = new Vector2(0,0);
			
			if (mIdleFX == null)
			{
				mIdleFX = new FGameObjectNode("Prefabs/FX/FXBoosterPickIdle");
				mIdleFX.sortZ = 1000;
				mIdleFX.Position = new Vector2(0,0);
			}
			
			mBackground.AddChild(mIdleFX);
			// The button is raised after the idle effect is added so it is not drawn beneath it.
			// The burst is added last.
			mButton.MoveToTop();
			mBackground.AddChild(boosterBurstFX);
		}
		else if (mIdleFX != null)
		{
			mBackground.RemoveChild(mIdleFX);
		}
		
		UpdateInventory();
		
		// The objectives page refreshes its OK button here, since a booster choice has just
		// changed.
		FApp.HUD.PageObjectives.RefreshOKButton();
	}
	
	protected void HandleToggleButton (FUIButton button, FTouch touch)
	{
		HandleBoosterButton(null, touch);
	}
	
	/// <summary>
	/// Purchase sounds and the redraw follow the boolean result of Purchase. On success, the game
	/// page is flagged to update its resources.
	/// </summary>
	protected void PurchaseConsumable()
	{
		if (ConsumableProto == null)
			return;
		
		if (!ConsumableProto.Purchase())
		{	
			FApp.SoundManager.PlaySoundSet("UIConsumablePurchaseFail");
		}
		else
		{
			FApp.SoundManager.PlaySoundSet("UIConsumablePurchaseSuccess");
			
			UpdateInventory();
			FApp.HUD.PageGame.UpdateResources = true;
			
			Refresh();
		}
	}
	
	/// <summary>
	/// The count shown drops by one while the booster is active. For example, 3 owned and active
	/// shows 2. Counts above 99 show a localized label at a larger point size.
	/// </summary>
	public void UpdateInventory()
	{	
		if (ConsumableProto == null)
			return;
		
		int buttonValue = FApp.PlayerData.GetConsumableAmount(ConsumableProto.Name);
		
		if (Activated)
			buttonValue--;
		
		if (buttonValue > 99)
		{
			mButton.SetText(FLoc.GetString("AmountOneHundredOrMore"), "DimboBodyStroke", 36);
		}
		else
		{
			mButton.SetText(buttonValue.ToString(), "DimboBodyStroke", 28);
		}
		
		float boosterButtonPadding = 5;
		mButton.JustifyText(mButtonSize.x, mButtonSize.y, Sides.Right, Sides.Right,	-boosterButtonPadding,	Sides.Bottom, Sides.Bottom, boosterButtonPadding);
		
		Refresh();
	}
	
	/// <summary>
	/// The button exists only after Initialize has set ConsumableProto, so the name lookup here has
	/// a consumable. The toggle shows while active, or as an add icon when none are owned.
	/// </summary>
	public override void Refresh()
	{		
		base.Refresh();
		
		if (mButton != null)
		{
			int buttonValue = FApp.PlayerData.GetConsumableAmount(ConsumableProto.Name);
			
			if (buttonValue == 0)
			{
				mBackground.SetSprite("ButtonEmpty.png");
				mToggle.SetForeground("AddButton.png");
			}
			else
			{
				mBackground.SetSprite("ButtonBooster.png");
				mToggle.SetForeground("ButtonOn.png");
			}
			
			if (Activated || buttonValue == 0)
				mButton.AddChild(mToggle);
			else
				mButton.RemoveChild(mToggle);
			
			mButton.ResizeChildren();
		}
		
		if (mBackground != null && !Activated && mIdleFX != null)
		{
			mBackground.RemoveChild(mIdleFX);
		}
	}
	

	#endregion
}
