/*
 * Shows a modal dialog about lives: a title, an optional out-of-lives description, the current
 * lives count with a countdown to the next life, and a stack of action buttons above an OK button.
 * Initialize chooses which parts to build from the player's lives, the Facebook config flag and
 * whether a max-lives pack is returned. It sizes the dialog to fit them and chains each stacked
 * element below the previous one through lastNode. While the timer label exists, HandleUpdate
 * refreshes the count and the countdown every frame. The OK button, the Android back button and
 * the purchase callbacks all close the page with TransitionOut on the dialog.
 */
using UnityEngine;

public class FPageGetLives : FUIPage {
    /// <summary>
    /// OutofLives adds a description under the title and 32 units of dialog height; BuyLives
    /// differs only in its title string.
    /// </summary>
    public enum DialogType {
        BuyLives,
        OutofLives
    };
    
    protected DialogType mDialogType;
    
    protected FSprite mFade;
    protected FNode mDialog;
    
    protected FMapLevelGridTiledSprite mTopPattern;
    
    protected FSprite mLivesIcon;
    protected FLabel mLivesIconPlus;
    protected FLabel mLivesIconNum;
    
    protected FGetLivesButton mAskButton;
    protected FGetLivesButton mBuyButton;
    protected FGetLivesButton mMaxLivesButton;
    protected FUIButton mOKButton;
    
    protected FLabel mTitleLabel;
    protected string mBackgroundTexture = "DialogBG01.png";
    
    protected FSprite mSpinner;
    protected FLabel mNextLifeTimerLabel;

    public FPageGetLives(DialogType dialogType) : base("GetLives") {
        mDialogType = dialogType;
        Initialize();
    }
    
    // ===============================================================================
    // API
    // ===============================================================================
    public static bool HaveIAPAvailableToBuy() {
        // True only when GetNextMaxLivesPack returns a pack, the same test Initialize uses to add
        // the max-lives button.
        return GetNextMaxLivesPack() != null;
    }
    
    // ===============================================================================
    
    public override void Initialize() {
        // This is read once here and decides whether the timer label and buy button are built at
        // all, so a page opened at full lives keeps neither even if lives later drop.
        bool showLivesTimer = FApp.PlayerData.Lives < FApp.PlayerData.MaximumLives;
        FIAPPack maxLivesIapPack = GetNextMaxLivesPack();
        
        float dialogWidth = 620;
        float dialogHeight = 550;
        
        // The height starts at 550 and grows with the content: 120 more when both the timer and a
        // max-lives pack are present, and 32 more for OutofLives. An out-of-lives dialog with both
        // is therefore 702 tall.
        if(showLivesTimer && maxLivesIapPack != null) {
            dialogHeight += 120;
        }
        
        if(mDialogType == DialogType.OutofLives) {
            dialogHeight += 32;
        }
        
        DarkenLowerPages = true;
        
        base.Initialize();
        
        // A screen-sized collider centred on the page, added before mDialog so it comes earlier in
        // the child order than the dialog.
        FUICollider screenCollider = new FUICollider("GetLivesCollider", false);
        screenCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        screenCollider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        screenCollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        AddChild(screenCollider);
        
        mDialog = new FNode("GetLivesDialog");
        mDialog.AddSimpleConstraintX(dialogWidth, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        mDialog.AddSimpleConstraintY(dialogHeight, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        AddChild(mDialog);
        
        FSlicedSprite bg = new FSlicedSprite(mBackgroundTexture, -1);
        bg.AddSimpleConstraintX(dialogWidth, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        bg.AddSimpleConstraintY(dialogHeight, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        mDialog.AddChild(bg);
        
        // Pattern
        if (mTopPattern == null) {
            mTopPattern = new FMapLevelGridTiledSprite();
            mTopPattern.Color = FUtil.FromHex(Color, "FFD16C");
            mTopPattern.Angle = 90;
        }
        
        
        float bgMaxWidth = dialogWidth - 20;
        float patternRepeatWidth = 216;
        // Fits a whole number of pattern tiles into the 600-unit strip: 600 / 216 truncates to 2,
        // and each tile is stretched to 300. The strip must be at least 216 wide for the count to
        // be above zero.
        int numRepeats = (int)(bgMaxWidth / patternRepeatWidth);
        patternRepeatWidth = bgMaxWidth / numRepeats;
        
        // Clearing first means a reused mTopPattern gets only the background set on the next line.
        mTopPattern.ClearBackground();
        mTopPattern.SetBackground("DialogPattern.png", 65, patternRepeatWidth, new Vector2(1, numRepeats));
        // With the default width the centre moves by -300 + 150 = -150, which is half the strip
        // less half a tile.
        mTopPattern.AddSimpleConstraintX(bgMaxWidth, null, FNode.Sides.CenterX, FNode.Sides.CenterX, -bgMaxWidth * 0.5f + patternRepeatWidth * 0.5f, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        mTopPattern.AddSimpleConstraintY(65, null, FNode.Sides.Top, FNode.Sides.Top, -20, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        mDialog.AddChild(mTopPattern);
        
        if(mDialogType == DialogType.BuyLives) {
            mTitleLabel = new FLabel(FHUD.DefaultBodyFont, FLoc.GetString("GetLives.BuyLivesTitle"));
        }
        else {
            mTitleLabel = new FLabel(FHUD.DefaultBodyFont, FLoc.GetString("GetLives.OutOfLivesTitle"));
        }
        mTitleLabel.PointSize = 52f;
        mTitleLabel.ClipAndWrap(true);
        mTitleLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultTitle");
        mTitleLabel.AddConstraint(FNode.Sides.Left, mDialog, FNode.Sides.Left, 50, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        mTitleLabel.AddConstraint(FNode.Sides.Right, mDialog, FNode.Sides.Right, -50, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        mTitleLabel.AddSimpleConstraintY(65, null, FNode.Sides.Top, FNode.Sides.Top, -15, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        mDialog.AddChild(mTitleLabel);
        
        // lastNode is the element the next stacked item hangs under. Each block below constrains
        // its top to lastNode's bottom and then takes its place, so reordering the blocks reorders
        // the dialog.
        FNode lastNode = mTitleLabel;
        
        if(mDialogType == DialogType.OutofLives) {
            FLabel outOfLivesDescLabel = new FLabel(FHUD.DefaultBodyFont, FLoc.GetString("GetLives.OutOfLivesDesc"));
            outOfLivesDescLabel.PointSize = 36f;
            outOfLivesDescLabel.ClipAndWrap(true);
            outOfLivesDescLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultBody");
            outOfLivesDescLabel.AddConstraint(FNode.Sides.Left, mDialog, FNode.Sides.Left, 25, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            outOfLivesDescLabel.AddConstraint(FNode.Sides.Right, mDialog, FNode.Sides.Right, -25, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            outOfLivesDescLabel.AddSimpleConstraintY(40, mTitleLabel, FNode.Sides.Bottom, FNode.Sides.Top, 0, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            mDialog.AddChild(outOfLivesDescLabel);
            
            lastNode = outOfLivesDescLabel;
        }
        
        // Current lives icon
        mLivesIcon = new FSprite("IconCurrencyLife.png");

        if (showLivesTimer) {
            // With a timer, the icon shifts left by 620 * 0.18 = 111.6 units to leave room for the
            // countdown label on its right; without one it is centred.
            mLivesIcon.AddSimpleConstraintX(130, null, FNode.Sides.CenterX, FNode.Sides.CenterX, dialogWidth * -0.18f, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        } else {
            mLivesIcon.AddSimpleConstraintX(130, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        }
        mLivesIcon.AddSimpleConstraintY(130, lastNode, FNode.Sides.Bottom, FNode.Sides.Top, -5, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        mDialog.AddChild(mLivesIcon);
        
        mLivesIconPlus = new FLabel("DimboBodyStroke", FLoc.GetString("GetLives.PlusSign"));
        mLivesIconPlus.PointSize = 96f;
        mLivesIconPlus.AddSimpleConstraintX(50, null, FNode.Sides.Left, FNode.Sides.Left, 5, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        mLivesIconPlus.AddSimpleConstraintY(50, null, FNode.Sides.Top, FNode.Sides.Top, -5, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        // The plus sign and the count are children of the icon, so they move with it.
        mLivesIcon.AddChild(mLivesIconPlus);

        mLivesIconNum = new FLabel("DimboBodyStroke", FLoc.Format("GetLives.NumLives", FApp.PlayerData.Lives));
        mLivesIconNum.PointSize = 56f;
        mLivesIconNum.AddSimpleConstraintX(50, null, FNode.Sides.Right, FNode.Sides.Right, -10, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        mLivesIconNum.AddSimpleConstraintY(50, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 10, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        mLivesIcon.AddChild(mLivesIconNum);

        if (showLivesTimer) {
            float fontSize = 36f;
            mNextLifeTimerLabel = new FLabel(FHUD.DefaultBodyFont, string.Empty);
            mNextLifeTimerLabel.PointSize = fontSize;
            mNextLifeTimerLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultBody");
            mNextLifeTimerLabel.JustificationX = FNode.Sides.Left;
            mNextLifeTimerLabel.AddConstraint(FNode.Sides.Left, mLivesIcon, FNode.Sides.Right, 25, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            mNextLifeTimerLabel.AddConstraint(FNode.Sides.Right, mDialog, FNode.Sides.Right, -15, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            mNextLifeTimerLabel.AddSimpleConstraintY(42f, mLivesIcon, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            // Shrinks between 36 and 14 points so the text fits between the icon and the dialog's
            // right edge.
            mNextLifeTimerLabel.ShrinkToFitContainer(true, fontSize, 14);
            mDialog.AddChild(mNextLifeTimerLabel);
            // Filled immediately so the label shows a value from the start instead of the empty
            // string it was created with.
            UpdateNextLifeTimerText();
        } else {
            // UpdateNextLifeTimerText checks for null here, so neither the timer nor the lives
            // count is refreshed when the page opened at full lives.
            mNextLifeTimerLabel = null;
        }

        lastNode = mLivesIcon;
        
        // Buy button
        if(showLivesTimer) {
            mBuyButton = new FGetLivesButton("Button0");
            mBuyButton.SetBackground("ButtonConfirm.png");
            mBuyButton.HandleRelease += HandleBuyButton;
            
            mBuyButton.AddConstraint(FNode.Sides.Left, mDialog, FNode.Sides.Left, 35, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            mBuyButton.AddConstraint(FNode.Sides.Right, mDialog, FNode.Sides.Right, -35, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            mBuyButton.AddSimpleConstraintY(115, lastNode, FNode.Sides.Bottom, FNode.Sides.Top, -10, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            
            lastNode = mBuyButton;
            mDialog.AddChild(mBuyButton);
            
            // This call must come before goldIcon is attached, since Icon is null until then.
            mBuyButton.AddIconAndLabel("IconCurrencyLife.png", FLoc.GetString("GetLives.IAP"));
            // Gold icon
            FSprite goldIcon = new FSprite("IconCurrencyGold.png");
            goldIcon.AddSimpleConstraintX(45, null, FNode.Sides.Right, FNode.Sides.Right, 5, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            goldIcon.AddSimpleConstraintY(45, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 0, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            // The gold icon is parented to the button's life icon and pinned to its lower-right
            // corner.
            mBuyButton.Icon.AddChild(goldIcon);
        }
        
        // Ask
        if(!FConfig.DisableFacebook) {
            mAskButton = new FGetLivesButton("Button0");
            mAskButton.SetBackground("ButtonConfirm.png");
            mAskButton.HandleRelease += HandleAskButton;
            
            mAskButton.AddConstraint(FNode.Sides.Left, mDialog, FNode.Sides.Left, 35, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            mAskButton.AddConstraint(FNode.Sides.Right, mDialog, FNode.Sides.Right, -35, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            mAskButton.AddSimpleConstraintY(115, lastNode, FNode.Sides.Bottom, FNode.Sides.Top, -10, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            
            lastNode = mAskButton;
            mDialog.AddChild(mAskButton);
            
            mAskButton.AddIconAndLabel("Blankspace.png", FLoc.GetString("GetLives.Facebook"));
        }

        // max lives button
        if(maxLivesIapPack != null) {
            mMaxLivesButton = new FGetLivesButton("Button0");
            mMaxLivesButton.SetBackground("ButtonConfirm.png");
            mMaxLivesButton.HandleRelease += HandleMaxLivesButton;
            
            mMaxLivesButton.AddConstraint(FNode.Sides.Left, mDialog, FNode.Sides.Left, 35, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            mMaxLivesButton.AddConstraint(FNode.Sides.Right, mDialog, FNode.Sides.Right, -35, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            // As the last stacked item, this button does not update lastNode.
            mMaxLivesButton.AddSimpleConstraintY(115, lastNode, FNode.Sides.Bottom, FNode.Sides.Top, -10, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            
            mDialog.AddChild(mMaxLivesButton);
            
            // The label text and the corner badge both take the pack's ItemCount.
            mMaxLivesButton.AddIconAndLabel("IconCurrencyLife.png", FLoc.Format("GetLives.MaxLives", maxLivesIapPack.ItemCount));
            
            FLabel maxLivesCountLabel = new FLabel("DimboBodyStroke", FLoc.Format("GetLives.NumLives", maxLivesIapPack.ItemCount));
            maxLivesCountLabel.PointSize = 48f;
            maxLivesCountLabel.AddSimpleConstraintX(40, null, FNode.Sides.Right, FNode.Sides.Right, 0, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            maxLivesCountLabel.AddSimpleConstraintY(40, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 0, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            mMaxLivesButton.Icon.AddChild(maxLivesCountLabel);
        }
        
        mOKButton = new FUIButton("OKButton");
        mOKButton.SetBackground("ButtonConfirm.png");
        mOKButton.SetText(FLoc.GetString("OkButton"), "DimboBodyStroke", 48, float.MinValue);
        mOKButton.HandleRelease += HandleCancelButton;
        mOKButton.AddSimpleConstraintX(164, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        // This button is placed from the dialog's centre rather than from lastNode, so it does not
        // move with the stacked items.
        mOKButton.AddSimpleConstraintY(82, null, FNode.Sides.Bottom, FNode.Sides.Center, 16, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        mDialog.AddChild(mOKButton);
        
        TransitionStyle = TransitionStyles.Scale;
        
        // Runs only after every child and constraint is in place.
        HandleResize();
    }

    public override void HandleAddedToStage() {
        base.HandleAddedToStage();
        TransitionIn(mDialog, mFade);
    }
    
    protected override void HandleUpdate() {
        base.HandleUpdate();
        UpdateNextLifeTimerText();
    }
    
    protected void UpdateNextLifeTimerText() {
        if (mNextLifeTimerLabel != null) {
            // The count is updated here too, so it tracks lives regained while the page is open.
            mLivesIconNum.Text = FLoc.Format("GetLives.NumLives", FApp.PlayerData.Lives);
            
            // Lives can reach the maximum while the page is open; the timer then shows the at-max
            // text instead of a countdown.
            if (FApp.PlayerData.Lives >= FApp.PlayerData.MaximumLives) {
                mNextLifeTimerLabel.Text = FLoc.GetString("GetLives.AtMaxLives");
            } else {
                int total = FApp.PlayerData.SecondsToNextLife();
                // Splits the seconds into minutes and a remainder; for example, 125 gives 2 min 5
                // sec.
                int min = total / 60;
                int sec = total % 60;
                mNextLifeTimerLabel.Text = FLoc.Format("NextLifeInMinSec", min, sec);
            }
        }
    }

    protected void HandleCancelButton(FUIButton button, FTouch touch) {
        FApp.SoundManager.PlaySoundSet("UIButton");
        TransitionOut(mDialog, mFade);
    }

    /// <summary>
    /// Closes the dialog the same way as the OK button, but without the button sound.
    /// </summary>
    public override bool HandleAndroidBackButton () {
        TransitionOut(mDialog, mFade);
        return true;
    }

    protected void HandleAskButton(FUIButton button, FTouch touch) {
        FApp.SoundManager.PlaySoundSet("UIButton");
    }
    
    protected void PurchaseComplete() {
        TransitionOut(mDialog, mFade);
    }

    protected void HandleBuyButton(FUIButton button, FTouch touch) {
        FApp.SoundManager.PlaySoundSet("UIButton");

        FIAPPack pack = FIAPManager.GetPack("lives");
        // If no pack named "lives" is found, the press only plays the sound.
        if (pack != null)
        {
            FApp.HUD.PagePurchaseItem.SetStoreItemIAP(pack, PurchaseComplete, null);
            // The purchase page receives PurchaseComplete as its callback, which closes this
            // dialog, and is also set to close itself after the purchase.
            FApp.HUD.PagePurchaseItem.CloseAfterPurchase = true;
        }
    }

    protected static FIAPPack GetNextMaxLivesPack()
    {
        return null;
    }
    
    protected void HandleMaxLivesButton(FUIButton button, FTouch touch) {
        FApp.SoundManager.PlaySoundSet("UIButton");
        
        FIAPPack pack = GetNextMaxLivesPack();
        if (pack != null) {
            // On completion UpdateAfterMaxLivesPurchase closes this dialog; unlike
            // HandleBuyButton, CloseAfterPurchase is not set here.
            FApp.HUD.PagePurchaseItem.SetStoreItemIAP(pack, UpdateAfterMaxLivesPurchase, null);
            Debug.Log("===================== HandleMaxLivesButton ");
        }
    }
    
    protected void UpdateAfterMaxLivesPurchase() {
        TransitionOut(mDialog, mFade);
    }
}
