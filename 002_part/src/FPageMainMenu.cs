/*
 * Builds and runs the main menu page: a full-screen dialog node holding a tiled background, logo,
 * a randomly chosen animated character, the wide play/continue and more-games buttons with leaf
 * accents, and a row of four square buttons. Layout creates each node only while its field is null
 * and re-applies size and position constraints on every call, branching on the layout style, then
 * hands placement of the wide buttons to UpdateMoregameButton. HandleAddedToStage refreshes button
 * text, animates the dialog in and subscribes to level-unlock changes; HandleRemovedFromStage
 * drops that subscription and releases the character so the next layout picks a new one. Button
 * handlers play a click sound and then push another HUD page, start a level, request a purchase or
 * open the quit confirmation.
 */
using UnityEngine;

public class FPageMainMenu
    :
    FUIPage
{
    /// <summary>
    /// Screen-sized collider added straight to the page rather than to mDialog, so it is not part
    /// of the node that TransitionIn and TransitionOut animate.
    /// </summary>
    protected FUICollider mBackgroundCollider;
    /// <summary>
    /// Container for the visible menu content; it is the node passed to TransitionIn and
    /// TransitionOut, and every sprite and button below is added to it.
    /// </summary>
    protected FNode mDialog;
    protected FSlicedSprite mBackground;
    protected FSprite mLogo;
    protected FSprite mBonusLogo;
    protected FMapLevelGridTiledSprite mLeftPattern;
    protected FMapLevelGridTiledSprite mRightPattern;
    protected FSprite mContinueLeafLeft;
    protected FSprite mContinueLeafRight;
    protected FUIButton mContinueButton;
    protected FUIButton mHackLevelButton;
    protected FUIButton mLevelButton;
    protected FUIButton mLevelButton2;
    protected FSprite mMoregameLeafLeft;
    protected FSprite mMoregameLeafRight;
    protected FUIButton mMoregameButton;
    /// <summary>
    /// Label placed over the more-games button with the same width and Y constraint; it carries the
    /// localized more-games caption in red.
    /// </summary>
    protected FLabel MoregameText;
    protected FUIButton mOptionsButton;
    protected FUIButton mHelpButton;
    protected FUIButton mAboutButton;
    /// <summary>
    /// Animated visual for a random character type; null until Layout finds an item type, and set
    /// back to null when the page leaves the stage.
    /// </summary>
    protected FNode mCharacter;
    protected FUIButton mExitButton;
    /// <summary>
    /// Level index stepped by the next and previous handlers and passed to StartLevel by
    /// HandlePlayButton; it wraps around at both ends of the campaign.
    /// </summary>
    protected int mLevelIndex;

    /// <summary>
    /// Caption size for the wide play/continue and more-games buttons; the square buttons use 28
    /// instead.
    /// </summary>
    protected float cButtonPtSize = 48;
    /// <summary>
    /// Width and height in world points of each square button in the bottom row; also used as a
    /// spacing term when that row is anchored to the continue button.
    /// </summary>
    protected static float cSquareButtonSize = 72;

    public FPageMainMenu(string name)
        : base(name)
    {

    }

    public override void Initialize()
    {
        base.Initialize();

        // The dialog animates in over a quarter second and out over half a second.
        TransitionDialogInTime = 0.25f;
        TransitionDialogOutTime = 0.5f;

        FullScreen = true;

        // call layout to set the anchors incase there isn't going to be a resize event
        Layout(LayoutStyles.PortraitWide);


    }

    /// <summary>
    /// Every node is created only when its field is null, so later calls from resizes, Initialize
    /// or OnGooglePlayAuthenticated reuse the same objects and only re-apply their constraints;
    /// ResizeChildren runs at the end.
    /// </summary>
    public override void Layout(LayoutStyles style)
    {
        base.Layout(style);

        // Background
        if (mBackgroundCollider == null)
        {
            mBackgroundCollider = new FUICollider(
                "MainMenu",
                false);
        }

        // Sizes are floored to whole points, so a screen 1136.6 wide gives a collider 1136 wide.
        mBackgroundCollider.SetSize(
            Mathf.FloorToInt(Futile.Screen.Width),
            Mathf.FloorToInt(Futile.Screen.Height));

        mBackgroundCollider.AddSimpleConstraintX(
            Futile.Screen.Width, null,
            FNode.Sides.CenterX, FNode.Sides.CenterX, 0,
            FNode.ScaleControls.WorldPoints);

        mBackgroundCollider.AddSimpleConstraintY(
            Futile.Screen.Height, null,
            FNode.Sides.CenterY, FNode.Sides.CenterY, 0,
            FNode.ScaleControls.WorldPoints);

        AddChild(mBackgroundCollider);

        // Dialog
        if (mDialog == null)
        {
            mDialog = new FNode("MainMenu");
        }

        mDialog.AddSimpleConstraintX(
            Futile.Screen.Width, null,
            FNode.Sides.CenterX, FNode.Sides.CenterX, 0,
            FNode.ScaleControls.WorldPoints);

        mDialog.AddSimpleConstraintY(
            Futile.Screen.Height, null,
            FNode.Sides.CenterY, FNode.Sides.CenterY, 0,
            FNode.ScaleControls.WorldPoints);

        AddChild(mDialog);

        if (mBackground == null)
        {
            mBackground = new FSlicedSprite("MainMenuBackground", "DialogBG01.png");
        }

        // The background is a tenth wider than the screen and centred, so it overhangs each side
        // by 5% of the screen width: a 1280-wide screen gives 1408, 64 past each edge. Its height
        // adds the same tenth of the screen width.
        mBackground.AddSimpleConstraintX(
            Futile.Screen.Width + 0.1f*Futile.Screen.Width, null,
            FNode.Sides.CenterX, FNode.Sides.CenterX, 0,
            FNode.ScaleControls.WorldPoints);

        mBackground.AddSimpleConstraintY(
            Futile.Screen.Height + 0.1f*Futile.Screen.Width, null,
            FNode.Sides.CenterY, FNode.Sides.CenterY, 0,
            FNode.ScaleControls.WorldPoints);

        mDialog.AddChild(mBackground);

        // Tint, alpha and texture are set only at creation; the 80x216 pattern is shared with the
        // right strip.
        if (mLeftPattern == null)
        {
            mLeftPattern = new FMapLevelGridTiledSprite();
            mLeftPattern.Color = FUtil.FromHex(
                Color,
                "FFD16C");
            mLeftPattern.Angle = 0.0f;
            mLeftPattern.SetBackground("DialogPattern.png", 80, 216, new Vector2(1, 7));
            mLeftPattern.Alpha = 0.6f;
        }

        // The 80-wide strip sits 8 points in from the left side, its vertical centre offset by
        // minus half the screen height, mirroring the right strip which uses plus half.
        mLeftPattern.AddSimpleConstraintX(
            80, null,
            FNode.Sides.Left, FNode.Sides.Left, 8,
            FNode.ScaleControls.WorldPoints);

        mLeftPattern.AddSimpleConstraintY(
            Futile.Screen.Height, null,
            FNode.Sides.CenterY, FNode.Sides.CenterY, -Futile.Screen.Height / 2,
            FNode.ScaleControls.WorldPoints);

        mDialog.AddChild(mLeftPattern);

        // Same tint, texture and alpha as the left strip, but turned 180 degrees so the pattern
        // mirrors it.
        if (mRightPattern == null)
        {
            mRightPattern = new FMapLevelGridTiledSprite();
            mRightPattern.Color = FUtil.FromHex(
                Color,
                "FFD16C");
            mRightPattern.Angle = 180.0f;
            mRightPattern.SetBackground("DialogPattern.png", 80, 216, new Vector2(1, 7));
            mRightPattern.Alpha = 0.6f;
        }

        mRightPattern.AddSimpleConstraintX(
            80, null,
            FNode.Sides.Right, FNode.Sides.Right, -8,
            FNode.ScaleControls.WorldPoints);

        mRightPattern.AddSimpleConstraintY(
            Futile.Screen.Height, null,
            FNode.Sides.CenterY, FNode.Sides.CenterY, Futile.Screen.Height / 2,
            FNode.ScaleControls.WorldPoints);

        mDialog.AddChild(mRightPattern);

        if (mLogo == null)
        {
            mLogo = new FSprite("Logo.png");
        }

        // PortraitWide pins the 640x290 logo 48 points below the top; every other style puts its
        // centre 180 points above the screen centre.
        if (style == LayoutStyles.PortraitWide)
        {
            mLogo.AddSimpleConstraintX(
                640f, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0f,
                FNode.ScaleControls.WorldPoints);

            mLogo.AddSimpleConstraintY(
                290f, null,
                FNode.Sides.Top, FNode.Sides.Top, -48f,
                FNode.ScaleControls.WorldPoints);
        }
        else
        {
            mLogo.AddSimpleConstraintX(
                640f, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0f,
                FNode.ScaleControls.WorldPoints);

            mLogo.AddSimpleConstraintY(
                290f, null,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 180f,
                FNode.ScaleControls.WorldPoints);
        }

		mDialog.AddChild(mLogo);

		if (mBonusLogo == null)
		{
			// Secondary 128x64 logo in the bottom-left corner, 35 in from the left and 8 up from
			// the bottom, the same in every layout style.
			mBonusLogo = new FSprite("IXTENOR_LOGO", "IXTENOR_Logo.png");
		}

		mBonusLogo.AddSimpleConstraintX(
			128, null,
			FNode.Sides.Left, FNode.Sides.Left, 35,
			FNode.ScaleControls.WorldPoints);

		mBonusLogo.AddSimpleConstraintY(
			64, null,
			FNode.Sides.Bottom, FNode.Sides.Bottom, 8,
			FNode.ScaleControls.WorldPoints);

		mDialog.AddChild(mBonusLogo);

        // The four square buttons share the confirm background at 96x96 and a 28-point caption;
        // each handler is attached only inside the creation branch, so repeated layouts never
        // subscribe it twice.
        if (mExitButton == null)
        {
            mExitButton = new FUIButton("Yodo1Exit");
            mExitButton.SetBackground("ButtonConfirm.png", 96, 96);
			mExitButton.SetText(FLoc.GetString("YODO1.Main.Exit"), "DimboBodyStroke", 28);
            mExitButton.HandleRelease += HandleExitButton;
        }

        if (mOptionsButton == null)
        {
            mOptionsButton = new FUIButton("Options");
            mOptionsButton.SetBackground("ButtonConfirm.png", 96, 96);
			mOptionsButton.SetText(FLoc.GetString("YODO1.Main.Options"), "DimboBodyStroke", 28);
            mOptionsButton.HandleRelease += HandleOptionButton;
        }

        float buttonOffset = 0;
        // First placement of the options button: 32 points above the bottom in PortraitWide and 48
        // otherwise. Its X constraint is applied again further down, anchored to the continue
        // button, while this Y constraint is the one the whole row keeps.
        if (style == LayoutStyles.PortraitWide)
        {
            float paddingY = 32;

            mOptionsButton.AddSimpleConstraintX(
                cSquareButtonSize, null,
                FNode.Sides.CenterX, FNode.Sides.Right, -44 + buttonOffset,
                FNode.ScaleControls.WorldPoints);

            mOptionsButton.AddSimpleConstraintY(
                cSquareButtonSize, null,
                FNode.Sides.Bottom, FNode.Sides.Bottom, paddingY,
                FNode.ScaleControls.WorldPoints);
        }
        else
        {
            float paddingY = 48;

            mOptionsButton.AddSimpleConstraintX(
                cSquareButtonSize, null,
                FNode.Sides.Right, FNode.Sides.Right, -340 + buttonOffset,
                FNode.ScaleControls.WorldPoints);

            mOptionsButton.AddSimpleConstraintY(
                cSquareButtonSize, null,
                FNode.Sides.Bottom, FNode.Sides.Bottom, paddingY,
                FNode.ScaleControls.WorldPoints);
        }

        if (mHelpButton == null)
        {
            mHelpButton = new FUIButton("Help");
            mHelpButton.SetBackground("ButtonConfirm.png", 96, 96);
			mHelpButton.SetText(FLoc.GetString("YODO1.Main.Help"), "DimboBodyStroke", 28);
            mHelpButton.HandleRelease += HandleHelpButton;
        }

        // Help is chained to the options button's sides with an 8-point offset and shares its
        // bottom; about then repeats the same chain off help through previousButton.
        mHelpButton.AddSimpleConstraintX(
            cSquareButtonSize, mOptionsButton,
            FNode.Sides.Right, FNode.Sides.Left, 8,
            FNode.ScaleControls.WorldPoints);

        mHelpButton.AddSimpleConstraintY(
            cSquareButtonSize, mOptionsButton,
            FNode.Sides.Bottom, FNode.Sides.Bottom, 0,
            FNode.ScaleControls.WorldPoints);

        FUIButton previousButton = mHelpButton;
        if (mAboutButton == null)
        {
            mAboutButton = new FUIButton("About");
            mAboutButton.SetBackground("ButtonConfirm.png", 96, 96);
			mAboutButton.SetText(FLoc.GetString("YODO1.Main.About"), "DimboBodyStroke", 28);
            mAboutButton.HandleRelease += HandleAboutButton;
        }

        mAboutButton.AddSimpleConstraintX(
            cSquareButtonSize, previousButton,
            FNode.Sides.Right, FNode.Sides.Left, 8,
            FNode.ScaleControls.WorldPoints);

        mAboutButton.AddSimpleConstraintY(
            cSquareButtonSize, previousButton,
            FNode.Sides.Bottom, FNode.Sides.Bottom, 0,
            FNode.ScaleControls.WorldPoints);

        // Created as an FGetLivesButton but kept in an FUIButton field, so only the base button
        // members are used here.
        if (mMoregameButton == null)
        {
            mMoregameButton = new FGetLivesButton( "Moregame");
            mMoregameButton.SetBackground("ButtonConfirm.png");
			mMoregameButton.SetText(FLoc.GetString(""), "DimboBodyStroke", cButtonPtSize);
            mMoregameButton.HandleRelease += HandleMoregameButton;
        }

        if( MoregameText == null)
        {
            MoregameText = new FLabel( "DimboBodyStroke", FLoc.GetString("YODO1.Main.Moregame"));
            MoregameText.Color = FUtil.FromHex(
                Color,
                "FF0000");
            MoregameText.PointSize = cButtonPtSize;
        }

        // Each leaf pair is built the same way: the left copy is rotated -90 and flipped on X, the
        // right rotated +90, so the two mirror each other on either side of a wide button.
        if (mMoregameLeafLeft == null)
        {
            mMoregameLeafLeft = new FSprite("LeafAccent01.png");
            mMoregameLeafLeft.Rotation = -90;
            mMoregameLeafLeft.ScaleX = -1.0f;
        }

        if (mMoregameLeafRight == null)
        {
            mMoregameLeafRight = new FSprite("LeafAccent01.png");
            mMoregameLeafRight.Rotation = 90.0f;
        }
       
        mDialog.AddChild(mMoregameLeafLeft);
        mDialog.AddChild(mMoregameLeafRight);
        mDialog.AddChild(mMoregameButton);
        mDialog.AddChild(MoregameText);

        // UpdateCampaignButton has no null check of its own, so it runs only after the continue
        // button exists.
        if (mContinueButton == null)
        {
            mContinueButton = new FUIButton("Campaign");
            mContinueButton.SetBackground("ButtonConfirm.png");
            UpdateCampaignButton();
            mContinueButton.HandleRelease += HandleCampaignButton;
        }

        if (mContinueLeafLeft == null)
        {
            mContinueLeafLeft = new FSprite("LeafAccent01.png");
            mContinueLeafLeft.Rotation = -90;
            mContinueLeafLeft.ScaleX = -1.0f;
        }

        if (mContinueLeafRight == null)
        {
            mContinueLeafRight = new FSprite("LeafAccent01.png");
            mContinueLeafRight.Rotation = 90.0f;
        }

        mDialog.AddChild(mContinueLeafLeft);
        mDialog.AddChild(mContinueLeafRight);
        mDialog.AddChild(mContinueButton);

        // Places the more-games and continue groups before the square row is re-anchored to the
        // continue button below, so that button already carries its constraints.
        UpdateMoregameButton(false);

        float paddingX = 8;

        // With paddingX 8 and 72-point buttons, options is offset -(24+72) = -96 and help -8 from
        // the continue button's right side, about +8 and exit +96 from its left side. For a
        // 400-wide continue button centred at 0 that gives centres of 104, 192, -192 and -104.
        mOptionsButton.AddSimpleConstraintX(
            cSquareButtonSize, mContinueButton,
            FNode.Sides.CenterX, FNode.Sides.Right, -(paddingX * 3 + cSquareButtonSize),
            FNode.ScaleControls.WorldPoints);        

        mHelpButton.AddSimpleConstraintX(
            cSquareButtonSize, mContinueButton,
            FNode.Sides.CenterX, FNode.Sides.Right, -(paddingX + 0),
            FNode.ScaleControls.WorldPoints);

        mAboutButton.AddSimpleConstraintX(
            cSquareButtonSize, mContinueButton,
            FNode.Sides.CenterX, FNode.Sides.Left, paddingX,
            FNode.ScaleControls.WorldPoints);

        mExitButton.AddSimpleConstraintX(
            cSquareButtonSize, mContinueButton,
            FNode.Sides.CenterX, FNode.Sides.Left, paddingX * 3 + cSquareButtonSize,
            FNode.ScaleControls.WorldPoints);

        // Exit takes no Y constraint anywhere else; it shares the options button's vertical
        // centre.
        mExitButton.AddSimpleConstraintY(
            cSquareButtonSize, mOptionsButton,
            FNode.Sides.CenterY, FNode.Sides.CenterY, 0,
            FNode.ScaleControls.WorldPoints);


        mDialog.AddChild(mExitButton);
        mDialog.AddChild(mOptionsButton);
        mDialog.AddChild(mHelpButton);
        mDialog.AddChild(mAboutButton);

        // Chosen once per stay on stage: HandleRemovedFromStage nulls the field, so the next
        // Layout rolls a new character.
        if (mCharacter == null)
        {
            string visualdef = string.Empty;

            // The switch maps 0 to 10 onto eleven character types; any other value falls to
            // default and leaves visualdef as it was.
            int i = FRandom.Generic.RangeIntExclusive(0, 11);
            switch (i)
            {
                case 0: visualdef = "Chieftain"; break;
                case 1: visualdef = "Warrior"; break;
                case 2: visualdef = "Villager"; break;
                case 3: visualdef = "Priest"; break;
                case 4: visualdef = "Archer"; break;
                case 5: visualdef = "Hunter"; break;
                case 6: visualdef = "TRex"; break;
                case 7: visualdef = "Dilo"; break;
                case 8: visualdef = "Ptero"; break;
                case 9: visualdef = "Sabertooth"; break;
                case 10: visualdef = "Mammoth"; break;
                default: break;
            }

            // When no item type comes back, mCharacter stays null and the placement here and the
            // animation in Refresh are both skipped.
            FItemType itemtype = FApp.ItemTypeManager.GetDefaultType(visualdef);
            if (itemtype != null)
            {
                // The visual is built at the world's default tile size with no owner passed in.
                mCharacter = itemtype.CreateVisual(null, FWorld.cDefaultTileSize);
            }
        }

        if(mCharacter != null)
        {
            // PortraitWide centres the 300x300 character on screen; every other style puts it 96
            // in from the left and 72 up from the bottom.
            if (style == LayoutStyles.PortraitWide)
            {
                mCharacter.AddSimpleConstraintX(
                    300f, null,
                    FNode.Sides.CenterX, FNode.Sides.CenterX, 0f,
                    FNode.ScaleControls.WorldPoints);

                mCharacter.AddSimpleConstraintY(
                    300f, null,
                    FNode.Sides.CenterY, FNode.Sides.CenterY, 0,
                    FNode.ScaleControls.WorldPoints);
            }
            else
            {
                mCharacter.AddSimpleConstraintX(
                    300f, null,
                    FNode.Sides.Left, FNode.Sides.Left, 96,
                    FNode.ScaleControls.WorldPoints);

                mCharacter.AddSimpleConstraintY(
                    300f, null,
                    FNode.Sides.Bottom, FNode.Sides.Bottom, 72,
                    FNode.ScaleControls.WorldPoints);
            }

            mDialog.AddChild(mCharacter);
        }

        ResizeChildren();
    }

    /// <summary>
    /// Button text is refreshed before the dialog starts its transition in, and the Refresh at the
    /// end starts the character's looping animation.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        UpdateButtonText();

        TransitionIn(mDialog);

        // Subscribed here and removed in HandleRemovedFromStage, so the continue caption only
        // follows unlock changes while the menu is on stage.
        FApp.PlayerData.LevelsUnlockedChangedEvent
            += UpdateCampaignButton;

		// An ad check and a promo call run every time the menu reaches the stage, followed by the
		// menu music.
		FAdManager.PossiblyShowAd();

		FApp.IddictionPromoHack();

		FApp.SoundManager.PlayMusic("MenuTheme", 1.0f, 0.25f);

        Refresh();
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        FApp.PlayerData.LevelsUnlockedChangedEvent
            -= UpdateCampaignButton;

        // StopAllActions cancels the loop action added by Refresh before the node is released;
        // nulling the field makes the next Layout create a fresh random character.
        if(mCharacter != null)
        {
            mCharacter.StopAllActions();

            FVisualDefinition.ReleaseNode(mCharacter);
            mCharacter = null;
        }
    }

    /// <summary>
    /// Once the dialog has finished animating in, the pages beneath the menu are removed and any
    /// running world is destroyed, so the menu is left as the base page with no level loaded.
    /// </summary>
    protected override void OnCompleteTransitionIn(AbstractGoTween tween)
    {
        FApp.HUD.RemovePagesUnder(this);

        if(FApp.World != null)
        {
            FApp.DestroyWorld();
        }
    }

    /// <summary>
    /// Adds a looping animation action to the character each time Refresh runs, when a character
    /// exists.
    /// </summary>
    public override void Refresh()
    {
        base.Refresh();

        if(mCharacter != null)
        {
            mCharacter.AddAction(new FNodeActionPlayAnimType(AnimTypes.Loop));
        }
    }

    /// <summary>
    /// Re-runs the full layout in the current style, then calls ResizeChildren again after Layout's
    /// own call.
    /// </summary>
    public void OnGooglePlayAuthenticated()
    {
        Layout(LayoutStyle);
        ResizeChildren();
    }
                
    // UI Button handlers

    protected void HandlePlayButton(FUIButton button, FTouch touch)
    {
        // Starts whatever level the next and previous handlers last selected.
        FApp.SoundManager.PlaySoundSet("UIButton");
        StartLevel(mLevelIndex);
    }

    protected void HandleMoregameButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");        
        // Only plays the click sound and calls the more-games entry point of the payment callback
        // class; the menu itself stays where it is.
        FYodo1PayCallback.Yodo1ShowMoreGames();
    }

	/// <summary>
	/// Defaults to the male pumpkin-head upgrade and switches to the female one when the chieftain
	/// category's Gender choice is Female; if the category is missing, the male default stays. The
	/// upgrades page is pushed first, then popups are cleared, then its list and tab are set to
	/// that upgrade.
	/// </summary>
	protected void HandleNewItemsButton(FUIButton button, FTouch touch)
	{
		FUpgrade upgrade = FUpgradeManager.GetUpgrade("HeadMalePumpkinHead");
		FUpgradeCategory chieftainUpgradeCategory = FUpgradeManager.GetUpgradeCategory("ChieftainUpgrades");

		if (chieftainUpgradeCategory != null)
		{
			string gender = FCustomizationManager.GetCustomizationChoice(chieftainUpgradeCategory.ItemType, "Gender", true);
			if (gender == "Female")
			{
				upgrade = FUpgradeManager.GetUpgrade("HeadFemalePumpkinHead");
			}
		}

		FApp.SoundManager.PlaySoundSet("UIButton");

		FApp.HUD.PushPage(FApp.HUD.PageUpgrades);
        ClearPopups();
		FApp.HUD.PageUpgrades.SetListAndTabForItem(upgrade, true);
	}

	protected void HandleNextLevelButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// Wraps forward: with 20 levels, index 19 becomes 20, which is not below 20, so it resets
		// to 0.
		mLevelIndex++;
        if (mLevelIndex >= FApp.CampaignManager.NumberLevels)
        {
			mLevelIndex = 0;
		}
		UpdateButtonText();
	}

	protected void HandlePrevLevelButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// Wraps backward: index 0 becomes -1 and resets to NumberLevels - 1, which is 19 for 20
		// levels.
		mLevelIndex--;
		if (mLevelIndex < 0)
        {
            mLevelIndex = FApp.CampaignManager.NumberLevels - 1;
		}
		UpdateButtonText();
	}

    protected void HandleCampaignButton(FUIButton button, FTouch touch)
    {
        // When Production_Unlock is false and Production_Unlock1 is true, the press sends a
        // purchase request for the unlock product instead of opening the map, and no click sound
        // plays.
        if (!FApp.PlayerData.Production_Unlock && FApp.PlayerData.Production_Unlock1 == true)
        {
			FYodo1PayCallback.Yodo1Pay("product_unlock", "com.example.game.unlock");
        }
        else
        {
            FApp.SoundManager.PlaySoundSet("UIButton");

            FApp.HUD.PushPage(FApp.HUD.PageMetaMap);
            FApp.HUD.PageMetaMap.CheckForEpisodeRequests = true;

            // FocusOnLevel reports whether it could focus the player's current level; when it
            // cannot, the map is centred on the origin.
            if (!FApp.HUD.PageMetaMap.FocusOnLevel(FApp.CampaignManager.GetLevel(FApp.PlayerData.CurrentLevel)))
            {
                FApp.HUD.PageMetaMap.FocusOnPosition(Vector2.zero);
            }
        }
    }

    /// <summary>
    /// Advances the saved current level by one and saves, but only while the new value is at most
    /// NumberLevels: with 20 levels, 19 goes to 20 and 20 stays at 20.
    /// </summary>
    public void CheatIncrementCampaignLevel()
    {
        int newLevel = FApp.PlayerData.CurrentLevel + 1;

        if(newLevel <= FApp.CampaignManager.NumberLevels)
        {
            FApp.PlayerData.CurrentLevel = newLevel;
            FApp.PlayerData.Save();

            UpdateButtonText();
        }
    }

    protected void StartLevel(int levelID)
    {
        // Only a successful start pushes the game page beneath this one and animates the dialog
        // out; if it fails, the menu stays as it is.
        bool started = FApp.StartLevel(levelID);

        if (started)
        {
            FApp.HUD.PushPageUnder(FApp.HUD.PageGame, this);

            // Animate dialog off
            TransitionOut(mDialog);
        }
    }

    /// <summary>
    /// Options, help and about each push their own HUD page over the menu without changing anything
    /// on this page.
    /// </summary>
    protected void HandleOptionButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageOptions);
    }

    protected void HandleHelpButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageHelp);
    }

    protected void HandleAboutButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageAbout);
    }

    protected void HandleExitButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        // Shares the back-button path, so the exit button and the device back key show the same
        // confirmation.
        HandleAndroidBackButton();
    }

    /// <summary>
    /// Opens a yes/no dialog whose yes action quits the application, while no passes a null action.
    /// It returns true at once, before the player has answered.
    /// </summary>
    public override bool HandleAndroidBackButton()
    {
        FApp.HUD.OpenYesNoDialog(
               FLoc.GetString("ExitAppTitle"),
               FLoc.GetString("ExitAppDescription"),
               FLoc.GetString("YesButton"), () =>
            {
                Application.Quit();
            },
               FLoc.GetString("NoButton"), null);
            return true;
    }

    /// <summary>
    /// Returns early if Layout has not created the continue button yet. The level label is set only
    /// when both the level at mLevelIndex and the level button exist. A current level of 1 shows
    /// the play caption, and 2 or more shows continue.
    /// </summary>
    public void UpdateButtonText()
    {
        if(mContinueButton == null)
        {
            // No ContinueButton, thus no Hack level button either.
            return;
        }

        FCampaignLevel level = FApp.CampaignManager.GetLevel(mLevelIndex);
        if (level != null && mHackLevelButton != null)
        {
            mHackLevelButton.SetText(FLoc.Format("HackLevelButton", level.Name));
        }

        if (FApp.PlayerData.CurrentLevel > 1)
        {
            mContinueButton.SetText(FLoc.GetString("ContinueGameButton"));
        }
        else
        {
            mContinueButton.SetText(FLoc.GetString("PlayGameButton"));
        }
    }

    /// <summary>
    /// Stacks two rows: the more-games button bottom sits at 138 with its leaves at 154, and the
    /// continue row is raised by offsetMG of 106, putting its bottom at 244 and its leaves at 260.
    /// Each pair of leaves sits 200 either side of its row's centre line, at the edges of the
    /// 400-wide buttons. The more-games group is also added to mDialog here.
    /// </summary>
    public void UpdateMoregameButton(bool doHandleResize = true)
    {
        float offsetMG = 0.0f;

        {
            float yMoreGameOffset = 106.0f;
            // Move Campaign down
            mDialog.AddChild(mMoregameLeafLeft);
            mDialog.AddChild(mMoregameLeafRight);
            mDialog.AddChild(mMoregameButton);
            mDialog.AddChild(MoregameText);

            offsetMG = yMoreGameOffset;
        }

        float YPosMGText = 138.0f;
        float YPosMGLeaf = 138.0f + 16.0f;
        float xMGBtnSz = 400.0f;
        float xMGPanelSz = xMGBtnSz;

        float paddingX = 4;

        // LandscapeSplit shifts both groups left: offsets are measured from the parent's centre
        // less 300, so the buttons' right sides sit at -300 and the leaves at -500 and -100.
        if (LayoutStyle == LayoutStyles.LandscapeSplit)
        {
            //mContinueButton & related are at X=300 for landscape split
            float offsetPlayLH = 300.0f;

            mMoregameButton.AddSimpleConstraintX(
                xMGBtnSz, null,
                FNode.Sides.Right, FNode.Sides.CenterX, -offsetPlayLH,
                FNode.ScaleControls.WorldPoints);

            mMoregameButton.AddSimpleConstraintY(
                96f, null,
                FNode.Sides.Bottom, FNode.Sides.Bottom, YPosMGText,
                FNode.ScaleControls.WorldPoints);

            MoregameText.AddSimpleConstraintX(
                xMGBtnSz, null,
                FNode.Sides.Right, FNode.Sides.CenterX, -offsetPlayLH,
                FNode.ScaleControls.WorldPoints);

            MoregameText.AddSimpleConstraintY(
                96f, null,
                FNode.Sides.Bottom, FNode.Sides.Bottom, YPosMGText,
                FNode.ScaleControls.WorldPoints);

            mMoregameLeafLeft.AddSimpleConstraintX(
                64, null,
                FNode.Sides.Right, FNode.Sides.CenterX, -(xMGPanelSz * 0.5f + offsetPlayLH),
            FNode.ScaleControls.WorldPoints);

            mMoregameLeafLeft.AddSimpleConstraintY(
                64, null,
                FNode.Sides.Bottom, FNode.Sides.Bottom, YPosMGLeaf,
                FNode.ScaleControls.WorldPoints);

            mMoregameLeafRight.AddSimpleConstraintX(
                64, null,
                FNode.Sides.Right, FNode.Sides.CenterX, xMGPanelSz * 0.5f - offsetPlayLH,
            FNode.ScaleControls.WorldPoints);

            mMoregameLeafRight.AddSimpleConstraintY(
                64, null,
                FNode.Sides.Bottom, FNode.Sides.Bottom, YPosMGLeaf,
                FNode.ScaleControls.WorldPoints);

            mContinueButton.AddSimpleConstraintX(
                400, null,
                FNode.Sides.Right, FNode.Sides.CenterX, -offsetPlayLH,
            FNode.ScaleControls.WorldPoints);

            mContinueButton.AddSimpleConstraintY(
                96f, null,
                FNode.Sides.Bottom, FNode.Sides.Bottom, YPosMGText + offsetMG,
                FNode.ScaleControls.WorldPoints);

            mContinueLeafLeft.AddSimpleConstraintX(
                64, null,
                FNode.Sides.Right, FNode.Sides.CenterX, -200 - offsetPlayLH,
                FNode.ScaleControls.WorldPoints);

            mContinueLeafLeft.AddSimpleConstraintY(
                64, null,
                FNode.Sides.Bottom, FNode.Sides.Bottom, YPosMGLeaf + offsetMG,
            FNode.ScaleControls.WorldPoints);

            mContinueLeafRight.AddSimpleConstraintX(
                64, null,
                FNode.Sides.Right, FNode.Sides.CenterX, 200 - offsetPlayLH,
                FNode.ScaleControls.WorldPoints);

            mContinueLeafRight.AddSimpleConstraintY(
                64, null,
                FNode.Sides.Bottom, FNode.Sides.Bottom, YPosMGLeaf + offsetMG,
                FNode.ScaleControls.WorldPoints);
        }
        else
        {
            // Every other style centres both rows horizontally, with the leaves at -200 and +200.
            mMoregameButton.AddSimpleConstraintX(
                xMGBtnSz, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0,
                FNode.ScaleControls.WorldPoints);

            mMoregameButton.AddSimpleConstraintY(
                96f, null,
                FNode.Sides.Bottom, FNode.Sides.Bottom, YPosMGText,
                FNode.ScaleControls.WorldPoints);

            MoregameText.AddSimpleConstraintX(
                xMGBtnSz, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0,
                FNode.ScaleControls.WorldPoints);

            MoregameText.AddSimpleConstraintY(
                96f, null,
                FNode.Sides.Bottom, FNode.Sides.Bottom, YPosMGText,
                FNode.ScaleControls.WorldPoints);

            mMoregameLeafLeft.AddSimpleConstraintX(
                64, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, -(xMGPanelSz * 0.5f),
            FNode.ScaleControls.WorldPoints);

            mMoregameLeafLeft.AddSimpleConstraintY(
                64, null,
                FNode.Sides.Bottom, FNode.Sides.Bottom, YPosMGLeaf,
                FNode.ScaleControls.WorldPoints);

            mMoregameLeafRight.AddSimpleConstraintX(
                64, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, xMGPanelSz * 0.5f,
                FNode.ScaleControls.WorldPoints);

            mMoregameLeafRight.AddSimpleConstraintY(
                64, null,
                FNode.Sides.Bottom, FNode.Sides.Bottom, YPosMGLeaf,
                FNode.ScaleControls.WorldPoints);

            mContinueButton.AddSimpleConstraintX(
                400, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0,
                FNode.ScaleControls.WorldPoints);

            mContinueButton.AddSimpleConstraintY(
                96f, null,
                FNode.Sides.Bottom, FNode.Sides.Bottom, YPosMGText + offsetMG,
                FNode.ScaleControls.WorldPoints);

            mContinueLeafLeft.AddSimpleConstraintX(
                64, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, -200,
                FNode.ScaleControls.WorldPoints);

            mContinueLeafLeft.AddSimpleConstraintY(
                64, null,
                FNode.Sides.Bottom, FNode.Sides.Bottom, YPosMGLeaf + offsetMG,
                FNode.ScaleControls.WorldPoints);

            mContinueLeafRight.AddSimpleConstraintX(
                64, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 200,
                FNode.ScaleControls.WorldPoints);

            mContinueLeafRight.AddSimpleConstraintY(
                64, null,
                FNode.Sides.Bottom, FNode.Sides.Bottom, YPosMGLeaf + offsetMG,
                FNode.ScaleControls.WorldPoints);
        }
    }

    /// <summary>
    /// Same caption rule as UpdateButtonText but also sets the font and 48-point size; it reads
    /// mContinueButton without a check, so it depends on Layout having created that button.
    /// </summary>
    public void UpdateCampaignButton()
    {
        if (FApp.PlayerData.CurrentLevel > 1)
        {
			mContinueButton.SetText(FLoc.GetString("ContinueGameButton"), "DimboBodyStroke", cButtonPtSize);
        }
        else
        {
			mContinueButton.SetText(FLoc.GetString("PlayGameButton"), "DimboBodyStroke", cButtonPtSize);
        }
    }
}
