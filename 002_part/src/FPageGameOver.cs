/*
 * Shows the end-of-level results page for both wins and losses. Layout builds each node once and
 * reuses it, re-applies constraints for the current orientation, and picks texts, tints and
 * attached children from the world's finish state. HandleAddedToStage lays the page out again and
 * works out the star count and loss reason. It then starts music or a defeat effect, and
 * HandleAnimationSetup records each laid-out position as a tween end point, moves the node off
 * that point and queues delayed actions back. Button handlers stop the rain effect and leave for
 * the meta map, store, upgrades or a reload of the last level, while Refresh adds or removes
 * purchase-dependent children and the upgrade badge.
 */
using System;
using UnityEngine;

public class FPageGameOver : FUIPage
{
	/// <summary>
	/// Duration in seconds of the elastic scale-in tween for the next-level, upgrade and store
	/// buttons in HandleAnimationSetup.
	/// </summary>
	protected const float cTimeScaler = 1.5f;
	
	/// <summary>
	/// Full-screen collider added before the dialog, so it sits under all other content; it is
	/// resized to the screen on every Layout.
	/// </summary>
	protected FUICollider mBackground;
	
	/// <summary>
	/// Visual of the "Chieftain" default item type. Layout releases and recreates it each time, and
	/// AddCharacter places it and loops a victory or defeat animation on it.
	/// </summary>
	protected FNode mCharacter;
	/// <summary>
	/// Root container for most of the page and the node passed to TransitionIn and TransitionOut;
	/// the score box is added to the page itself instead.
	/// </summary>
	protected FNode mGODialog;
	protected FSlicedSprite mGOBackground;
	
	protected FLabel mScoreBoxTitle;
	
	/// <summary>
	/// Counts up from zero to the player's score through SetNumber, driven by the action sequence
	/// queued in HandleAnimationSetup.
	/// </summary>
	protected FUIPinballText mScoreLabel;
	/// <summary>
	/// Looping sound handle stored by StartScoreCounter and faded out by StopScoreCounter.
	/// </summary>
	protected FAudioHelper mScoreSound;
	
	protected FSlicedSprite mScoreBox;
	protected FSlicedSprite mGoldBox;
	
	protected FSprite mLevelStarsIcon;
	
	protected FLabel mLevelNameShadow;
	protected FLabel mLevelName;
	
	/// <summary>
	/// Three copies of the same gold icon, placed with staggered offsets so they overlap as a small
	/// pile.
	/// </summary>
	protected FSprite mGOBonusGoldSprite;
	protected FSprite mGOBonusGoldSprite2;
	protected FSprite mGOBonusGoldSprite3;
	
	protected FUIPinballText mGOBonusGoldAmount;
	protected FAudioHelper mBonusGoldSound;
	
	/// <summary>
	/// Pulsing, spinning backdrop behind the unlocked item; its tweens are restarted in
	/// HandleAnimationSetup.
	/// </summary>
	protected FSprite mGOUnlockedBG;
	protected FNode mGOUnlockedItem;
	/// <summary>
	/// The unlock is either an item type or an upgrade. Layout tries the item type first, and the
	/// help handler checks these two fields in the same order.
	/// </summary>
	protected FItemType mGOUnlockedItemType;
	protected FUpgrade mGOUnlockedUpgrade;
	protected FLabel mGOUnlockedLabel;
	
	protected FLabel mGOReason;
	protected FUIButton mGOGoldInfoButton;
	protected FUIButton mGOUnlockedItemHelpButton;
	
	protected FUIButton mDoublesGoldButton;
	
	/// <summary>
	/// Placement node for the multi-use dialog, which lays itself out inside it;
	/// HandleAnimationSetup slides this parent into place.
	/// </summary>
	protected FNode mMultiUseBoxParent;
	protected FMultiUseInfoDialog mMultiUseBox;
	
	protected FUIButton mGOMainMenuButton;
	protected FUIButton mGOPlayAgainButton;
	protected FUIButton mGONextLevelButton;
	protected FUIButton mUpgradeButton;
	protected FUIButton mStoreButton;
	
	protected FSlicedSprite mUpgradeCountBackground;
	protected FLabel mUpgradeCount;
	
	/// <summary>
	/// Stars shown for this result: 0 on a loss or when the level is unknown, otherwise derived
	/// from the score in HandleAddedToStage.
	/// </summary>
	protected int mStarCount;
	
	/// <summary>
	/// Animation type ID looked up in AddCharacter; -1 until then.
	/// </summary>
	protected int mAnimationType = -1;
	
	/// <summary>
	/// Defeat effect created at most once per stay on the page and torn down only by StopRain.
	/// </summary>
	protected FGameObjectNode mRainFX;
	
	public FMultiUseInfoDialog MultiUseBox { get { return mMultiUseBox; } }
	
	public FPageGameOver(string name) : base(name){}
	
	/// <summary>
	/// Box sizes in layout units. Widths go to AddSimpleConstraintX and heights to
	/// AddSimpleConstraintY, and the score box height also offsets the gold box and the score box.
	/// </summary>
	protected static Vector2 cGoldBoxSizeLandscape = new Vector2(470, 400); 
    protected static Vector2 cGoldBoxSizePortrait = new Vector2(530, 400); 

	protected static Vector2 cScoreBoxSize = new Vector2(430, 250);
	
	protected static Vector2 cMultiUseBoxSize = new Vector2(470, 330);
	
    /// <summary>
    /// Sets page behaviour and performs a first portrait layout, so every node field is non-null
    /// before Refresh, the handlers or HandleAnimationSetup read them.
    /// </summary>
    public override void Initialize()
    {
		base.Initialize();
		
		DarkenLowerPages = true;
		
		FullScreen = true;
		
		TransitionStyle = TransitionStyles.Top;
		
		// HandleAddedToStage lays the page out again with the current LayoutStyle, so this first
		// call only ensures the nodes exist.
		Layout(LayoutStyles.Portrait);

		TransitionDialogInTime = 0.4f;
    }
	
	/// <summary>
	/// Rebuilds the page for the given orientation on every call. Nodes are created only when null,
	/// and most are reused with their constraints re-applied. The world's finish state picks texts
	/// and tints, and result-dependent children are added or removed explicitly. The method ends
	/// with Refresh and ResizeChildren, so positions are final when it returns.
	/// </summary>
	public override void Layout(LayoutStyles style)
	{
		base.Layout(style);
		
		if(mBackground == null)
		{
			mBackground = new FUICollider("BackgroundGame");
		}
		mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.SetGraphicWidth);
		mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.SetGraphicWidth);
		AddChild(mBackground);
		
		// The character is always released and recreated, so its running actions are stopped
		// before the node goes back through FVisualDefinition.ReleaseNode.
		if(mCharacter != null)
		{
			mCharacter.StopAllActions();
			FVisualDefinition.ReleaseNode(mCharacter);
			mCharacter = null;
		}
		if(mCharacter == null)
		{
			FItemType type = FApp.ItemTypeManager.GetDefaultType("Chieftain");
			if(type != null)
			{
				mCharacter = type.CreateVisual(null, FWorld.cDefaultTileSize);
			}
		}
		if(mCharacter != null)
		{
			// AddCharacter later applies its own 200-unit constraints for the current LayoutStyle.
			mCharacter.AddSimpleConstraintX(300, null, Sides.Left, Sides.Left, 15, ScaleControls.SetGraphicWidth);
			mCharacter.AddSimpleConstraintY(300, null, Sides.Bottom, Sides.Bottom, 30, ScaleControls.SetGraphicWidth);
		}
		
		float offset_x = 10;
		
		// The level stays null when there is no campaign manager, no world, or the world name is
		// not a campaign level, and every later use of level checks for null.
		FCampaignLevel level = null;
		if(FApp.CampaignManager != null && FApp.World != null)
			level = FApp.CampaignManager.GetLevel(FApp.World.Name);
		bool won_level = false;
		if(FApp.World != null && FApp.World.GameFinishState == FWorld.OverStates.Win)
		{
			won_level = true;
		}
		
		if(mGODialog == null)
		{
			mGODialog = new FNode("DialogGameOver");
		}
		mGODialog.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.SetGraphicWidth);
		mGODialog.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.SetGraphicWidth);
		AddChild(mGODialog);

         // The background is a square that uses the screen width in landscape and the screen
         // height in portrait, anchored to the bottom and centred horizontally.
         float bgSize = Futile.Screen.Width; //Landscape
		
		if(style == LayoutStyles.Portrait)
		{
			bgSize = Futile.Screen.Height;
		}
		
		// The sprite is created once, falling back to the summer background without a world. Later
		// layouts swap the sprite only when a world exists and otherwise keep the previous one.
		if(mGOBackground == null)
		{
			if(FApp.World != null)
				mGOBackground = new FSlicedSprite("Backgrounds/" + FApp.World.Background);
			else
				mGOBackground = new FSlicedSprite("Backgrounds/BackgroundSummer");
			mGOBackground.SlicedUVs = false;
		}
		else
		{
			if(FApp.World != null)
				mGOBackground.SetSprite("Backgrounds/" + FApp.World.Background);
		}
		mGOBackground.AddSimpleConstraintX(bgSize, null, Sides.Center, Sides.Center, 0, ScaleControls.SetGraphicWidth);
		mGOBackground.AddSimpleConstraintY(bgSize, null, Sides.Bottom, Sides.Bottom, 0, ScaleControls.SetGraphicWidth);
		mGODialog.AddChild(mGOBackground);
		
		// A white tint shows the background as-is on a win, and gray dims it on a loss.
		if(won_level)
		{
			mGOBackground.Color = Color.white;
		}
		else
		{
			mGOBackground.Color = Color.gray;
		}
		
		// Gold Box
		if(mGoldBox == null)
		{
			mGoldBox = new FSlicedSprite("GoldBox", "DialogBG03.png");
		}
		// Portrait places the gold box centred on widescreen screens and 20 units in from the
		// right otherwise. Its top is pushed down by 20 plus a third of the score box height: 20 +
		// 250 × 0.3333 ≈ 103.3.
		if(style == LayoutStyles.Portrait)
		{
			if(Futile.Screen.IsWidescreen())
			{
				mGoldBox.AddSimpleConstraintX(cGoldBoxSizePortrait.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.SetGraphicWidth);
			}
			else
			{
				mGoldBox.AddSimpleConstraintX(cGoldBoxSizePortrait.x, null, Sides.Right, Sides.Right, -20.0f, ScaleControls.SetGraphicWidth);
			}
			mGoldBox.AddSimpleConstraintY(cGoldBoxSizePortrait.y, null, Sides.Top, Sides.Top, -20 - cScoreBoxSize.y * 0.3333f, ScaleControls.SetGraphicWidth);
		}
		else
		{
			// Landscape anchors the box's centre to the screen's right side, pulled in by offset_x
			// (10), and raises it 100 above the middle.
			mGoldBox.AddSimpleConstraintX(cGoldBoxSizeLandscape.x, null, Sides.Center, Sides.Right, -offset_x, ScaleControls.SetGraphicWidth);
			mGoldBox.AddSimpleConstraintY(cGoldBoxSizeLandscape.y, null, Sides.Middle, Sides.Middle, 100, ScaleControls.SetGraphicWidth);
		}
		mGODialog.AddChild(mGoldBox);

		// Score Box
		if(mScoreBox == null)
		{
			mScoreBox = new FSlicedSprite("ScoreBox", "DialogBGStone.png");	
		}
        // The score box is centred on the gold box, with its top raised a quarter of its height
        // (250 × 0.25 = 62.5) above the gold box top so the two overlap. It is a page child, not a
        // child of mGODialog.
        mScoreBox.AddSimpleConstraintX(cScoreBoxSize.x, mGoldBox, Sides.Center, Sides.Center, 0.0f, ScaleControls.SetGraphicWidth);
        mScoreBox.AddSimpleConstraintY(cScoreBoxSize.y, mGoldBox, Sides.Top, Sides.Top, cScoreBoxSize.y*0.25f, ScaleControls.SetGraphicWidth);
		AddChild(mScoreBox);

		if(mScoreBoxTitle == null)
		{
			mScoreBoxTitle = new FLabel("DimboBodyStroke", FLoc.GetString("GameOver"));
			mScoreBoxTitle.Color = Color.white;
		}
		
		// The title is 72 in portrait and 64 in landscape. The same value sets the label's
		// constraint height, so the box it fills matches the font size.
		float score_box_title_font_size = 64f;
		
		if(style == LayoutStyles.Portrait)
		{
			score_box_title_font_size = 72f;
		}
		
		mScoreBoxTitle.PointSize = score_box_title_font_size;
		mScoreBoxTitle.AddSimpleConstraintX(cScoreBoxSize.x*0.9f, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.SetGraphicWidth);
		mScoreBoxTitle.AddSimpleConstraintY(score_box_title_font_size, null, Sides.Top, Sides.Top, -10, ScaleControls.SetGraphicWidth);
		mScoreBox.AddChild(mScoreBoxTitle);
		
		// The title node keeps whichever text the last layout chose, so it is set on every call
		// from the current finish state.
		if(won_level)
		{
			mScoreBoxTitle.Text = FLoc.GetString("Victory");
		}
		else
		{
			mScoreBoxTitle.Text = FLoc.GetString("GameOver");
		}

		if(mScoreLabel == null)
		{
			mScoreLabel = new FUIPinballText("DimboBodyStroke", "######");
            mScoreLabel.Color = Color.white;
		}
		
		float score_number_font_size = 72f;
		
		mScoreLabel.PointSize = score_number_font_size;
		mScoreLabel.AddSimpleConstraintX(300, null, Sides.Right, Sides.Right, -20, ScaleControls.SetGraphicWidth);
		// On a win the score is anchored 5 units against the title. On a loss it is pinned 60
		// units above the score box bottom.
		if(won_level)
        	mScoreLabel.AddSimpleConstraintY(100f, mScoreBoxTitle, Sides.Bottom, Sides.Top, -5, ScaleControls.SetGraphicWidth);
		else
			mScoreLabel.AddSimpleConstraintY(100f, null, Sides.Bottom, Sides.Bottom, 60, ScaleControls.SetGraphicWidth);
		mScoreBox.AddChild(mScoreLabel);
		
		// Star Icon
		if(mLevelStarsIcon == null)
		{
			mLevelStarsIcon = new FSprite("LevelStars", "ScoreStar3.png");
		}
		// The 192-unit star icon hangs a third of its width (64 units) past the score box's left
		// edge. It is attached only on a win, in HandleAddedToStage.
		float star_icon_size = 192f; 
		mLevelStarsIcon.AddSimpleConstraintX(star_icon_size, null, Sides.Left, Sides.Left, -star_icon_size*0.3333f , ScaleControls.SetGraphicWidth);
		mLevelStarsIcon.AddSimpleConstraintY(star_icon_size, null, Sides.Middle, Sides.Middle, 0 , ScaleControls.SetGraphicWidth);
		
		float double_box_font_size = 32;
			
		// The doubler button is built and attached here, but Refresh removes it again unless
		// production is unlocked.
		if(mDoublesGoldButton == null)
		{
			mDoublesGoldButton = new FUIButton("DoublesGold");
			mDoublesGoldButton.SetBackground("ButtonConfirm.png");
			mDoublesGoldButton.SetText(FLoc.GetString("Upgrade.DoubleGold.VisibleName"), "DimboBodyStroke", double_box_font_size, float.MinValue);
			mDoublesGoldButton.HandleRelease += HandleDoublesGoldButton;
		}
		mDoublesGoldButton.AddSimpleConstraintX(250f, mScoreBox, Sides.Right, Sides.Right, -50f, ScaleControls.SetGraphicWidth);
		mDoublesGoldButton.AddSimpleConstraintY(60f, null, Sides.Bottom, Sides.Bottom, 6f, ScaleControls.SetGraphicWidth);
		mScoreBox.AddChild(mDoublesGoldButton);

		// Level Name
		float level_name_shadow_offset = 2f;
		
		float level_name_font_size = 48f;
		
		if(mLevelNameShadow == null)
		{
			mLevelNameShadow = new FLabel("DimboBody", FLoc.GetString("GameOverNew"));
			mLevelNameShadow.Color = FUtil.FromHex(this.Color, "0000009A");
			mLevelNameShadow.ShrinkToFitContainer(true, level_name_font_size, 14.0f);
		}
		mLevelNameShadow.PointSize = level_name_font_size;
		// In portrait the level name sits against the gold box top, with an extra 25-unit margin
		// on widescreen. In landscape it sits near the screen's top left.
		if(style == LayoutStyles.Portrait)
		{
			float margin = 0.0f;
			if(Futile.Screen.IsWidescreen())
			{
				mLevelNameShadow.AddSimpleConstraintX(520, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.SetGraphicWidth);
				margin = 25.0f;
			}
			else
			{
				mLevelNameShadow.AddSimpleConstraintX(520, null, Sides.Right, Sides.Right, -20.0f, ScaleControls.SetGraphicWidth);
			}
			mLevelNameShadow.AddSimpleConstraintY(50, mGoldBox, Sides.Bottom, Sides.Top, -5.0f - margin, ScaleControls.SetGraphicWidth);
		}
		else
		{
        	mLevelNameShadow.AddSimpleConstraintX(520, null, Sides.Center, Sides.Left, level_name_shadow_offset, ScaleControls.SetGraphicWidth);
			mLevelNameShadow.AddSimpleConstraintY(50, null, Sides.Top, Sides.Top, -20 - level_name_shadow_offset, ScaleControls.SetGraphicWidth);
		}

		if(mLevelName == null)
		{
			mLevelName = new FLabel("DimboBody", FLoc.GetString("GameOverNew"));
			mLevelName.Color = Color.white;
			mLevelName.ShrinkToFitContainer(true, level_name_font_size, 14.0f);
		}
		mLevelName.PointSize = level_name_font_size;
		mLevelName.AddSimpleConstraintX(520f, mLevelNameShadow, Sides.Center, Sides.Center, -level_name_shadow_offset, ScaleControls.SetGraphicWidth);
		mLevelName.AddSimpleConstraintY(50f, mLevelNameShadow, Sides.Middle, Sides.Middle, level_name_shadow_offset, ScaleControls.SetGraphicWidth);
		
		// Both labels get the same formatted title with the displayed number ID + 1, so a level
		// with ID 4 shows as 5. Without a level they keep their previous text.
		if(level != null)
		{
			mLevelNameShadow.Text = FLoc.Format("MetaMap.LevelTitle", level.ID+1, level.VisibleName);
			mLevelName.Text = FLoc.Format("MetaMap.LevelTitle", level.ID+1, level.VisibleName);
		}
		mGODialog.AddChild(mLevelNameShadow);
		mGODialog.AddChild(mLevelName);
		
		// Gold Info Text
		Color multiUseInfoColor = FLoc.GetFontColor("InfoButton");
		Color levelColor= Color.white;
		
		int gold_info_font_size = 48;
		float gold_info_height = 120.0f;
		float gold_box_x_adjust = 0.0f;
		float unlocked_label_y_adjust = 75.0f;
		
		// On a loss the gold icons and amount move 30 units left, leaving room for the loss reason
		// text that is attached only then.
		if(!won_level)
		{
			gold_box_x_adjust = 30.0f;
		}

		// Gold Icon
		if(mGOBonusGoldSprite2 == null)
		{
			mGOBonusGoldSprite2 = new FSprite("IconCurrencyGold.png");
		}
		// With gold_info_height 120, the three icons sit at x offsets 50, 80 and 100 and y offsets
		// 104, 96 and 120 (20, 50 and 70 on a loss).
		mGOBonusGoldSprite2.AddSimpleConstraintX(90, null, Sides.Left, Sides.Left, 50-gold_box_x_adjust, ScaleControls.SetGraphicWidth);
		mGOBonusGoldSprite2.AddSimpleConstraintY(90, null, Sides.Bottom, Sides.Bottom, gold_info_height-16, ScaleControls.SetGraphicWidth);
		mGoldBox.AddChild(mGOBonusGoldSprite2);
		
		// Gold Icon
		if(mGOBonusGoldSprite3 == null)
		{
			mGOBonusGoldSprite3 = new FSprite("IconCurrencyGold.png");
		}
		mGOBonusGoldSprite3.AddSimpleConstraintX(90, null, Sides.Left, Sides.Left, 100-gold_box_x_adjust, ScaleControls.SetGraphicWidth);
		mGOBonusGoldSprite3.AddSimpleConstraintY(90, null, Sides.Bottom, Sides.Bottom, gold_info_height, ScaleControls.SetGraphicWidth);
		mGoldBox.AddChild(mGOBonusGoldSprite3);
		
		// Gold Icon
		if(mGOBonusGoldSprite == null)
		{
			mGOBonusGoldSprite = new FSprite("IconCurrencyGold.png");
		}
		mGOBonusGoldSprite.AddSimpleConstraintX(90, null, Sides.Left, Sides.Left, 80-gold_box_x_adjust, ScaleControls.SetGraphicWidth);
		mGOBonusGoldSprite.AddSimpleConstraintY(90, null, Sides.Bottom, Sides.Bottom, gold_info_height-24, ScaleControls.SetGraphicWidth);
		mGoldBox.AddChild(mGOBonusGoldSprite);
		
		// "500" is only the starting text; SetNumber then sets the value to 0 before any counting.
		if(mGOBonusGoldAmount == null)
		{
			mGOBonusGoldAmount = new FUIPinballText("DimboBodyStroke", "500");
			mGOBonusGoldAmount.PointSize = gold_info_font_size;
			mGOBonusGoldAmount.Color = levelColor;
			mGOBonusGoldAmount.SetNumber(0, 0.0f, true, string.Empty);
		}
		mGOBonusGoldAmount.AddSimpleConstraintX(120, null, Sides.Left, Sides.Left, 72-gold_box_x_adjust, ScaleControls.SetGraphicWidth);
		mGOBonusGoldAmount.AddSimpleConstraintY(50, null, Sides.Bottom, Sides.Bottom, gold_info_height-75, ScaleControls.SetGraphicWidth);
		mGoldBox.AddChild(mGOBonusGoldAmount);
		
		// Info button opening the bonus-gold explanation. Its collider is scaled 3.5 times so the
		// 40-unit button is easier to hit.
		if(mGOGoldInfoButton == null)
		{
			mGOGoldInfoButton = new FUIButton("GOHelp");
			mGOGoldInfoButton.SetColliderSizeScale(3.5f, 3.5f);
			mGOGoldInfoButton.SetBackground("ButtonInternal.png", 40, 40, string.Empty);
			mGOGoldInfoButton.ForegroundColorNormal = multiUseInfoColor;
			mGOGoldInfoButton.SetText(FLoc.GetString("InfoButton"), "DimboBody", 32, float.MinValue);
			mGOGoldInfoButton.JustifyText(Sides.Center, Sides.Middle);
			mGOGoldInfoButton.HandleRelease += HandleGOGoldInfoButton;
		}
		mGOGoldInfoButton.AddSimpleConstraintX(40, mGOBonusGoldAmount, Sides.Right, Sides.Right, 0, ScaleControls.SetGraphicWidth);
		mGOGoldInfoButton.AddSimpleConstraintY(40, mGOBonusGoldAmount, Sides.Top, Sides.Bottom , 0, ScaleControls.SetGraphicWidth);
		mGoldBox.AddChild(mGOGoldInfoButton);
		
		// Unlocked Item
		if(mGOUnlockedItem != null)
		{
			FVisualDefinition.ReleaseNode(mGOUnlockedItem);
			mGOUnlockedItem = null;
		}
		// mGOUnlockedItemType is reassigned each time this branch runs, while mGOUnlockedUpgrade
		// is assigned only when no item type is found. A visual is built only when the upgrade has
		// a VisualDefinition.
		if(won_level && mGOUnlockedItem == null && level != null && level.ID > 2) //The first few worlds are too easy, they don't really offer much in terms of unlocks
		{
			mGOUnlockedItemType = level.GetUnlockItemType();
			if(mGOUnlockedItemType != null)
			{
				mGOUnlockedItem = mGOUnlockedItemType.CreateVisual(null, FWorld.cDefaultTileSize);
			}
			else
			{
				mGOUnlockedUpgrade = level.GetUnlockUpgrade();
				if(mGOUnlockedUpgrade != null && mGOUnlockedUpgrade.VisualDefinition != null)
				{
					mGOUnlockedItem = mGOUnlockedUpgrade.VisualDefinition.AllocateNode();
				}
			}
		}
		// The help button, godray and label are created even when nothing is unlocked, so the
		// RemoveChild calls in the else branch always receive existing nodes.
		if(mGOUnlockedItemHelpButton == null)
		{
			mGOUnlockedItemHelpButton = new FUIButton("GOUnlockedItemHelp");
			mGOUnlockedItemHelpButton.SetColliderSizeScale(3.5f, 3.5f);
			mGOUnlockedItemHelpButton.SetBackground("ButtonInternal.png", 40, 40, string.Empty);
			mGOUnlockedItemHelpButton.ForegroundColorNormal = multiUseInfoColor;
			mGOUnlockedItemHelpButton.SetText(FLoc.GetString("InfoButton"), "DimboBody", 32, float.MinValue);
			mGOUnlockedItemHelpButton.JustifyText(Sides.Center, Sides.Middle);
			mGOUnlockedItemHelpButton.HandleRelease += HandleGOUnlockedItemHelpButton;
		}
		
		if(mGOUnlockedBG == null)
		{
			mGOUnlockedBG = new FSprite("Godray.png");
		}
		if(mGOUnlockedLabel == null)
		{
			mGOUnlockedLabel = new FLabel("DimboBodyStroke", FLoc.GetString("GameOverNew"));
			mGOUnlockedLabel.PointSize = gold_info_font_size;
			mGOUnlockedLabel.Color = levelColor;
		}
		
		// The godray (120 units) sits 35 in from the gold box's right edge. The item is centred on
		// it, the label sits 120 − 75 = 45 above the box bottom, and the help button is pinned to
		// the item's lower right.
		if(won_level && mGOUnlockedItem != null)
		{
			mGOUnlockedBG.AddSimpleConstraintX(120, null, Sides.Right, Sides.Right, -35, ScaleControls.SetGraphicWidth);
			mGOUnlockedBG.AddSimpleConstraintY(120, null, Sides.Bottom, Sides.Bottom, gold_info_height-24, ScaleControls.SetGraphicWidth);
			mGoldBox.AddChild(mGOUnlockedBG);
			mGOUnlockedItem.AddSimpleConstraintX(90, mGOUnlockedBG, Sides.Center, Sides.Center, 0, ScaleControls.SetGraphicWidth);
			mGOUnlockedItem.AddSimpleConstraintY(90, mGOUnlockedBG, Sides.Middle, Sides.Middle, 0, ScaleControls.SetGraphicWidth);
			mGoldBox.AddChild(mGOUnlockedItem);
			mGOUnlockedLabel.AddSimpleConstraintX(120, mGOUnlockedItem, Sides.Center, Sides.Center, 0, ScaleControls.SetGraphicWidth);
			mGOUnlockedLabel.AddSimpleConstraintY(50, null, Sides.Bottom, Sides.Bottom, gold_info_height-unlocked_label_y_adjust, ScaleControls.SetGraphicWidth);
			mGoldBox.AddChild(mGOUnlockedLabel);
			mGOUnlockedItemHelpButton.AddSimpleConstraintX(40, mGOUnlockedItem, Sides.Right, Sides.Right, 16, ScaleControls.SetGraphicWidth);
			mGOUnlockedItemHelpButton.AddSimpleConstraintY(40, mGOUnlockedItem, Sides.Bottom, Sides.Bottom, 0, ScaleControls.SetGraphicWidth);
			mGoldBox.AddChild(mGOUnlockedItemHelpButton);
		}
		else
		{
			mGoldBox.RemoveChild(mGOUnlockedBG);
			mGoldBox.RemoveChild(mGOUnlockedLabel);
			if(mGOUnlockedItem != null) 
			{
				mGoldBox.RemoveChild(mGOUnlockedItem);
			}
			mGoldBox.RemoveChild(mGOUnlockedItemHelpButton);
		}
		
		
		// Go Reason
		float go_reason_font_size = 56f;
		
		if(mGOReason == null)
		{
			mGOReason = new FLabel("DimboBody", FLoc.GetString("GameOverTurns"));
            mGOReason.Color = FLoc.GetFontColor ("DialogBG01.DefaultBody");
            mGOReason.ShrinkToFitContainer(true, go_reason_font_size, 14.0f);
			mGOReason.ClipAndWrap(true);
		}
		mGOReason.PointSize = go_reason_font_size;
		mGOReason.AddSimpleConstraintX(300, null, Sides.Right, Sides.Right, -10, ScaleControls.SetGraphicWidth);
		mGOReason.AddSimpleConstraintY(go_reason_font_size*2.5f, mGOBonusGoldSprite, Sides.Top, Sides.Top, 0, ScaleControls.SetGraphicWidth);
		if(!won_level)
		{
			mGoldBox.AddChild(mGOReason);
		}
		
		// Multi-Use Box
		if(mMultiUseBoxParent == null)
		{
			mMultiUseBoxParent = new FNode("GOMultiUseBoxParent");
		}
		// In portrait the multi-use box sits against the level name and is aligned to the gold
		// box, centred on widescreen with a 25-unit margin and right-aligned otherwise. In
		// landscape its centre is offset_x from the screen's left side and its top is level with
		// the gold box.
		if(style == LayoutStyles.Portrait)
		{
			float margin = 0.0f;
			if(Futile.Screen.IsWidescreen())
			{
				mMultiUseBoxParent.AddSimpleConstraintX(cMultiUseBoxSize.x, mGoldBox, Sides.Center, Sides.Center, 0.0f, ScaleControls.SetGraphicWidth);
				margin = 25.0f;
			}
			else
			{
				mMultiUseBoxParent.AddSimpleConstraintX(cMultiUseBoxSize.x, mGoldBox, Sides.Right, Sides.Right, 0.0f, ScaleControls.SetGraphicWidth);
			}
			mMultiUseBoxParent.AddSimpleConstraintY(cMultiUseBoxSize.y, mLevelName, Sides.Bottom, Sides.Top, -5.0f - margin, ScaleControls.SetGraphicWidth);
		}
		else
		{
        	mMultiUseBoxParent.AddSimpleConstraintX(cMultiUseBoxSize.x, null, Sides.Center, Sides.Left, offset_x, ScaleControls.SetGraphicWidth);
			mMultiUseBoxParent.AddSimpleConstraintY(cMultiUseBoxSize.y, mGoldBox, Sides.Top, Sides.Top, 0, ScaleControls.SetGraphicWidth);
		}
		mGODialog.AddChild(mMultiUseBoxParent);
		
		if(mMultiUseBox == null)
		{
			mMultiUseBox = new FMultiUseInfoDialog("GOMultiUseBox");
		}
		// The multi-use dialog lays itself out inside the parent node for the given style.
		// SetState fills its content later, in HandleAddedToStage.
		mMultiUseBox.Layout(style, mMultiUseBoxParent);

		// Buttons
		float button_offset_x = 15;
		float button_offset_y = 24.0f;
        float nextlevel_button_size_x = 332f;
		
        float mid_button_font_size = 48f;
		
		// One button serves both outcomes. It reads Next Level on a win and Replay on a loss, and
		// HandleNextLevelButton sends a loss to HandlePlayAgainButton.
		if(mGONextLevelButton == null)
		{
			mGONextLevelButton = new FUIButton("NextLevel");
			mGONextLevelButton.SetBackground("ButtonConfirm.png");
			mGONextLevelButton.HandleRelease += HandleNextLevelButton;
		}
		
		if(won_level)
		{
			mGONextLevelButton.SetText(FLoc.GetString("NextLevelButton"), "DimboBodyStroke", mid_button_font_size, float.MinValue);
		}
		else
		{
			mGONextLevelButton.SetText(FLoc.GetString("ReplayLevelButton"), "DimboBodyStroke", mid_button_font_size, float.MinValue);
		}
        mGONextLevelButton.TextShrinkToFitContainer(true, mid_button_font_size);
		mGONextLevelButton.AddSimpleConstraintX(nextlevel_button_size_x, null, Sides.Right, Sides.Right, -20f, ScaleControls.SetGraphicWidth);
        mGONextLevelButton.AddSimpleConstraintY(96f, null, Sides.Bottom, Sides.Bottom, button_offset_y, ScaleControls.SetGraphicWidth);

		// The button is always shown on a loss. On a win it is shown only when ShowNextLevelButton
		// finds an unlocked next level.
		if(ShowNextLevelButton() || !won_level)
		{
			mGODialog.AddChild(mGONextLevelButton);
		}
		else
		{
			mGODialog.RemoveChild(mGONextLevelButton);
		}
		
		float main_menu_hexagon_size = 96;
		
		// Upgrades button. In portrait it sits in a row 100 units above the bottom buttons; in
		// landscape it is chained to the left of the next-level button.
		if(mUpgradeButton == null)
		{
			mUpgradeButton = new FUIButton("NextLevel");
			mUpgradeButton.SetBackground("ButtonConfirm.png");
			mUpgradeButton.HandleRelease += HandleUpgradesButton;
		}
		mUpgradeButton.SetText(FLoc.GetString("UpgradesButton"), "DimboBodyStroke", mid_button_font_size, float.MinValue);
		mUpgradeButton.TextShrinkToFitContainer(true, mid_button_font_size);
		if(style == LayoutStyles.Portrait)
		{
			mUpgradeButton.AddSimpleConstraintX(200f, mGONextLevelButton, Sides.Right, Sides.Right, -button_offset_x, ScaleControls.SetGraphicWidth);
			mUpgradeButton.AddSimpleConstraintY(main_menu_hexagon_size, null, Sides.Bottom, Sides.Bottom, button_offset_y + 100f, ScaleControls.SetGraphicWidth);
		}
		else
		{
        	mUpgradeButton.AddSimpleConstraintX(150f, mGONextLevelButton, Sides.Left, Sides.Right, -button_offset_x, ScaleControls.SetGraphicWidth);
        	mUpgradeButton.AddSimpleConstraintY(main_menu_hexagon_size, null, Sides.Bottom, Sides.Bottom, button_offset_y, ScaleControls.SetGraphicWidth);
		}
		mGODialog.AddChild(mUpgradeButton);
		
		// Red badge showing how many upgrades can be bought. Its "1" text and size are
		// placeholders that Refresh replaces or hides.
		if(mUpgradeCountBackground == null)
		{
			mUpgradeCountBackground = new FSlicedSprite("ButtonInternal.png");
             mUpgradeCountBackground.Color = FUtil.FromHex(this.Color, "C61C32");
		}
		mUpgradeCountBackground.AddSimpleConstraintX(54, null, Sides.Right, Sides.Center, -18, ScaleControls.SetGraphicWidth);
		mUpgradeCountBackground.AddSimpleConstraintY(54, null, Sides.Top, Sides.Middle , -8, ScaleControls.SetGraphicWidth);
		mUpgradeButton.AddChild(mUpgradeCountBackground);
		
		if(mUpgradeCount == null)
		{
			mUpgradeCount = new FLabel("DimboBodyStroke", "##");
			mUpgradeCount.PointSize = 48f;
		}
		mUpgradeCount.AddSimpleConstraintX(64, mUpgradeCountBackground, Sides.Center, Sides.Center, 0, ScaleControls.SetGraphicWidth);
		mUpgradeCount.AddSimpleConstraintY(64, mUpgradeCountBackground, Sides.Middle, Sides.Middle, 0, ScaleControls.SetGraphicWidth);
		mUpgradeCount.Text = "1";
		mUpgradeButton.AddChild(mUpgradeCount);

		// In portrait the store button is chained to the left of the upgrade button in the upper
		// row. Refresh decides whether it stays attached.
		if(mStoreButton == null)
		{
			mStoreButton = new FUIButton("NextLevel");
			mStoreButton.SetBackground("ButtonConfirm.png");
			mStoreButton.HandleRelease += HandleStoreButton;
		}
		mStoreButton.SetText(FLoc.GetString("StoreButton"), "DimboBodyStroke", mid_button_font_size, float.MinValue);
		mStoreButton.TextShrinkToFitContainer(true, mid_button_font_size);
		if(style == LayoutStyles.Portrait)
		{
			mStoreButton.AddSimpleConstraintX(200f, mUpgradeButton, Sides.Left, Sides.Right, -button_offset_x, ScaleControls.SetGraphicWidth);
			mStoreButton.AddSimpleConstraintY(main_menu_hexagon_size, null, Sides.Bottom, Sides.Bottom, button_offset_y + 100f, ScaleControls.SetGraphicWidth);
		}
		else
		{
       	 	mStoreButton.AddSimpleConstraintX(150f, mUpgradeButton, Sides.Left, Sides.Right, -button_offset_x, ScaleControls.SetGraphicWidth);
        	mStoreButton.AddSimpleConstraintY(main_menu_hexagon_size, null, Sides.Bottom, Sides.Bottom, button_offset_y, ScaleControls.SetGraphicWidth);
		}
		mGODialog.AddChild(mStoreButton);
		
		// Main Menu Button
		if(mGOMainMenuButton == null)
		{
			mGOMainMenuButton = new FUIButton("MainMenu");
			mGOMainMenuButton.SetBackground("ButtonConfirm.png", main_menu_hexagon_size, main_menu_hexagon_size, string.Empty);
			mGOMainMenuButton.SetForeground("UIHome.png", 50.0f, 1.0f);
			mGOMainMenuButton.HandleRelease += HandleMainMenuButton;
		}
		// In landscape the home button is chained to the left of the store button, or to the
		// upgrade button when production is not unlocked, because Refresh removes the store button
		// in that case.
		if(style == LayoutStyles.Portrait)
		{
			mGOMainMenuButton.AddSimpleConstraintX(main_menu_hexagon_size, mGONextLevelButton, Sides.Left, Sides.Right, -button_offset_x, ScaleControls.SetGraphicWidth);
			mGOMainMenuButton.AddSimpleConstraintY(main_menu_hexagon_size, null, Sides.Bottom, Sides.Bottom, button_offset_y, ScaleControls.SetGraphicWidth);
		}
		else if(!FApp.PlayerData.Production_Unlock)
		{
			mGOMainMenuButton.AddSimpleConstraintX(main_menu_hexagon_size, mUpgradeButton, Sides.Left, Sides.Right, -button_offset_x, ScaleControls.SetGraphicWidth);
			mGOMainMenuButton.AddSimpleConstraintY(main_menu_hexagon_size, null, Sides.Bottom, Sides.Bottom, button_offset_y, ScaleControls.SetGraphicWidth);
		}
		else
		{
			mGOMainMenuButton.AddSimpleConstraintX(main_menu_hexagon_size, mStoreButton, Sides.Left, Sides.Right, -button_offset_x, ScaleControls.SetGraphicWidth);
			mGOMainMenuButton.AddSimpleConstraintY(main_menu_hexagon_size, null, Sides.Bottom, Sides.Bottom, button_offset_y, ScaleControls.SetGraphicWidth);
		}
		mGODialog.AddChild(mGOMainMenuButton);

		// Play Again Button
		if(mGOPlayAgainButton == null)
		{
			mGOPlayAgainButton = new FUIButton("PlayAgain");
			mGOPlayAgainButton.SetBackground("ButtonConfirm.png", main_menu_hexagon_size, main_menu_hexagon_size, string.Empty);
			mGOPlayAgainButton.SetForeground("UIReplay.png", 50.0f, 1.0f);
			mGOPlayAgainButton.HandleRelease += HandlePlayAgainButton;
		}
        // The replay icon button is shown only on a win; on a loss the next-level button already
        // replays.
        mGOPlayAgainButton.AddSimpleConstraintX(main_menu_hexagon_size, mGOMainMenuButton, Sides.Left, Sides.Right, -button_offset_x, ScaleControls.SetGraphicWidth);
        mGOPlayAgainButton.AddSimpleConstraintY(main_menu_hexagon_size, null, Sides.Bottom, Sides.Bottom, button_offset_y, ScaleControls.SetGraphicWidth);
		if(won_level)
		{
			mGODialog.AddChild(mGOPlayAgainButton);
		}
		else
		{
			mGODialog.RemoveChild(mGOPlayAgainButton);
		}
		
		
		// The character is taken out of its container and re-added to mGODialog by AddCharacter,
		// with the win or loss animation.
		if(mCharacter != null)
		{
			mCharacter.RemoveFromContainer();
		}
		AddCharacter(won_level);
		
		// After winning the level with ID 3 without the production unlock, a purchase for the
		// unlock product starts through the payment callback.
		if(!FApp.PlayerData.Production_Unlock)
		{
			if(level != null && level.ID == 3 && won_level)
			{
				FYodo1PayCallback.Yodo1Pay ("product_unlock", "com.example.game.unlock");
			}
		}
		
		// Refresh runs after all nodes exist because it adds and removes the store and doubler
		// buttons and resizes the badge. ResizeChildren then applies the collected constraints.
		Refresh();
		
		ResizeChildren();
	}
	
	/// <summary>
	/// The page is laid out again before anything else so the positions are final when
	/// HandleAnimationSetup records them as tween end points. The orientation signal subscribed
	/// here is removed in HandleRemovedFromStage.
	/// </summary>
	public override void HandleAddedToStage()
	{
        Yodo1Manage.Yodo1_Pause_Other = true;
		Layout(LayoutStyle);
		base.HandleAddedToStage();
		Futile.Screen.SignalOrientationChange += HandleOrientationChange;
		bool inWinState = false;
		if(FApp.World != null && FApp.World.GameFinishState == FWorld.OverStates.Win)
		{
			inWinState = true;
		}
		FCampaignLevel level = null;
		if(FApp.World != null)
		{
			level = FApp.CampaignManager.GetLevel(FApp.World.Name);
		}
		// Stars are 0 on a loss. On a win, matching or beating the stored score keeps the larger
		// of old and new stars. For example, stored 3 stars at 1000 and a new 1100 worth 2 stars
		// gives 3, while a new 900 worth 2 stars gives 2.
		if(level == null || !inWinState)
		{
			mStarCount = 0;
		}
		else
		{
			int thisStarCount = level.ComputeStarCountForScore(FApp.World.ControlPlayer.Score);
			
			if(FApp.World.ControlPlayer.Score >= FApp.PlayerData.GetLevelScore(level.Name) ) //If you score over your high score
			{
				mStarCount = Math.Max(FApp.PlayerData.GetLevelStars(level.Name), thisStarCount); //Set the star count to the maximum of your previous stars or new stars
			}
			else
			{
				mStarCount = thisStarCount; //If you don't surpass your high score, just use the new amount of stars
			}
		}
		
		// The reason is cleared first, so a win or any other finish state leaves it empty.
		mGOReason.Text = string.Empty;
		if(FApp.World != null)
		{
			if(FApp.World.GameFinishState == FWorld.OverStates.LoseTurns)
			{
				mGOReason.Text = FLoc.GetString("GameOverTurns");
			}
			else if(FApp.World.GameFinishState == FWorld.OverStates.LoseBoardLock)
			{
				mGOReason.Text = FLoc.GetString("GameOverBoardLock");
			}
			else if(FApp.World.GameFinishState == FWorld.OverStates.LoseObjective)
			{
				mGOReason.Text = FLoc.GetString("GameOverFailedObjective");
			}
		}

		if(mMultiUseBox != null)
		{
			// Without a world the multi-use dialog gets OverStates.None along with a possibly null
			// level.
			mMultiUseBox.SetState(level, FApp.World != null ? FApp.World.GameFinishState : FWorld.OverStates.None);
		}
		
		// Animations are set up after Layout and before the music and effect so every captured end
		// position is final.
		HandleAnimationSetup(inWinState, false);
		if(inWinState)
		{
			FApp.SoundManager.PlayMusic("WinTheme", 1.0f, 0.25f, false, 1.0f);
		}
		else
		{
			// The defeat effect is created only if none exists. It has a 120-second lifespan, is
			// sorted above other content at sortZ 1000, sits half the screen height up, and is
			// added to the stage rather than to this page.
			if(mRainFX == null)
			{
				mRainFX = new FGameObjectNode("Prefabs/FX/FXDefeat");
				mRainFX.sortZ = 1000.0f;
				mRainFX.Position = new Vector2(0.0f, Futile.Screen.HalfHeight);
				mRainFX.BeginLifespan(120.0f);
				mStage.AddChild(mRainFX);
			}
		}
		// Star counts 1 to 3 pick the matching sprite, and any other count keeps the current
		// sprite. The icon is added to or removed from the score box depending on the result.
		if(inWinState)
		{
			if(mStarCount == 1)
			{
				mLevelStarsIcon.SetSprite("ScoreStar1.png");
			}
			else if(mStarCount == 2)
			{
				mLevelStarsIcon.SetSprite("ScoreStar2.png");
			}
			else if(mStarCount == 3)
			{
				mLevelStarsIcon.SetSprite("ScoreStar3.png");
			}
			mScoreBox.AddChild(mLevelStarsIcon);
			mScoreBox.ResizeChildren();
		}
		else
		{
			mScoreBox.RemoveChild(mLevelStarsIcon);
		}
		

		// The dialog transitions in only after content, music and animations are queued.
		TransitionIn(mGODialog, null);
	}
	/// <summary>
	/// Places the character bottom left (20 units in portrait, 80 in landscape) at 200 units and
	/// adds it to the dialog. It looks up the Victory or Defeat animation ID, and only a
	/// game-object visual whose AnimDef has that animation gets it, wrapped in a repeat action with
	/// count -1. Other visuals are shown static.
	/// </summary>
	protected void AddCharacter(bool inWinState)
	{
		if(mCharacter == null)
		{
			return;
		}
		mCharacter.StopAllActions();
		
		float character_height = 200;
		//Hack: Only Landscape && Portrait presently exist
		if(LayoutStyle == LayoutStyles.Portrait)
		{
			mCharacter.AddSimpleConstraintX(character_height, null, Sides.Left, Sides.Left, 20, ScaleControls.SetGraphicWidth);
			mCharacter.AddSimpleConstraintY(character_height, null, Sides.Bottom, Sides.Bottom, 30, ScaleControls.SetGraphicWidth);
		}
		else
		{
			mCharacter.AddSimpleConstraintX(character_height, null, Sides.Left, Sides.Left, 80, ScaleControls.SetGraphicWidth);
			mCharacter.AddSimpleConstraintY(character_height, null, Sides.Bottom, Sides.Bottom, 30, ScaleControls.SetGraphicWidth);
		}
		mGODialog.AddChild(mCharacter);
		if(inWinState)
		{
			mAnimationType = FAnimDefManager.GetAnimTypeID("Victory");
		}
		else
		{
			mAnimationType = FAnimDefManager.GetAnimTypeID("Defeat");
		}
		FGameObjectNode go = mCharacter as FGameObjectNode;
		if(go != null && go.AnimDef.HasAnim(mAnimationType))
		{
			FNodeActionRepeat repeatAction = new FNodeActionRepeat(-1, new FNodeActionPlayAnimType(mAnimationType, true));
			mCharacter.AddAction(repeatAction);
		}
	}
	/// <summary>
	/// Runs only with a world and a positive score. With score 0 the label stays at the 0 set in
	/// HandleAnimationSetup and no sound starts.
	/// </summary>
	protected void StartScoreCounter(float duration)
	{
		if(FApp.World != null && FApp.World.ControlPlayer.Score > 0)
		{
			mScoreLabel.SetNumber(FApp.World.ControlPlayer.Score, duration, false, string.Empty);
			mScoreSound = FApp.SoundManager.PlaySoundSet("ScoreCounter", 1.0f, 1.0f, true);
		}
	}
	/// <summary>
	/// Fades whatever handle was last stored in mScoreSound, with a fade time of 0.
	/// </summary>
	protected void StopScoreCounter()
	{
		if(mScoreSound != null)
		{
			mScoreSound.FadeOut(0.0f, true);
		}
	}
	/// <summary>
	/// The counted total is the player's Gold resource plus the world's BonusGold, for example 40 +
	/// 25 = 65. Without a control player only the bonus counts, and without a world the amount is
	/// 0.
	/// </summary>
	protected void StartBGoldCounter(float duration)
	{
		int goldAmount = 0;
		if(FApp.World != null)
		{
			if(FApp.World.ControlPlayer != null)
			{
				goldAmount += FApp.World.ControlPlayer.Resources.GetAmount("Gold");
			}
			goldAmount += FApp.World.BonusGold;
		}
		mGOBonusGoldAmount.SetNumber(goldAmount, duration, false, string.Empty);
		mBonusGoldSound = FApp.SoundManager.PlaySoundSet("CoinCounter", 1.0f, 1.0f, true);
	}
	protected void StopBGoldCounter()
	{
		if(mBonusGoldSound != null)
		{
			mBonusGoldSound.FadeOut(0.0f, true);
		}
	}
	/// <summary>
	/// Removes the orientation handler that HandleAddedToStage subscribed, so the handler is not
	/// left attached after removal.
	/// </summary>
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		Futile.Screen.SignalOrientationChange -= HandleOrientationChange;
	}
	/// <summary>
	/// Orientation changes are passed only to the multi-use dialog; the page itself is not laid out
	/// again here.
	/// </summary>
	public virtual void HandleOrientationChange()
	{
		if(mMultiUseBox != null)
		{
			mMultiUseBox.HandleOrientationChange();
		}
	}

	/// <summary>
	/// Queues the entrance animation on a shared timeline. start_offset_t accumulates: 0.2 + 0.15 =
	/// 0.35 for the score box, 0.6 for the gold box, 0.85 for the gold counter and level names,
	/// 1.35 for the multi-use box, 1.8 for the home button and 2.05 for the replay button. The
	/// three middle buttons scale in at 0.5 for cTimeScaler seconds, and the score counts from 0.7
	/// for 1 second.
	/// </summary>
	protected void HandleAnimationSetup(bool inWinState, bool skipAnimation = false)
	{
		if(skipAnimation == true)
		{
			return;
		}
		
		float start_offset_t = 0.2f;
		float button_animation_time = cTimeScaler;
		float offset_t = 0.15f;
		float delay_t = 0.45f;
		
		// End positions are read before any node is moved, so this relies on Layout having already
		// resized the children.
		Vector2 multi_use_end = mMultiUseBoxParent.Position;
		
		// Existing actions are stopped and scale forced to 0 so a repeated setup restarts the
		// pop-in instead of stacking on a running one.
		mGONextLevelButton.StopAllActions();
		mGONextLevelButton.Scale = 0;
        FNodeActionSequence next_level_button_anim = new FNodeActionSequence(new FNodeActionDelay(0.5f), new FNodeActionTweenPropertyToFloat(button_animation_time, "Scale", 1.0f, GoEaseType.ElasticOut));
		mGONextLevelButton.AddAction(next_level_button_anim);
		
		mUpgradeButton.StopAllActions();
		mUpgradeButton.Scale = 0;
        FNodeActionSequence upgrade_button_anim = new FNodeActionSequence(new FNodeActionDelay(0.5f), new FNodeActionTweenPropertyToFloat(button_animation_time, "Scale", 1.0f, GoEaseType.ElasticOut));
		mUpgradeButton.AddAction(upgrade_button_anim);

		mStoreButton.StopAllActions();
		mStoreButton.Scale = 0;
        FNodeActionSequence store_button_anim = new FNodeActionSequence(new FNodeActionDelay(0.5f), new FNodeActionTweenPropertyToFloat(button_animation_time, "Scale", 1.0f, GoEaseType.ElasticOut));
		mStoreButton.AddAction(store_button_anim);
		
		// The score resets to 0 immediately so each showing counts up from zero.
		mScoreLabel.SetNumber(0, 0.0f, true, string.Empty);
		if(FApp.World != null)
		{
			float duration = 1.0f;
			// The counter starts at 0.7 seconds, runs for duration, then its looping sound is
			// stopped by the final call.
			FNodeActionSequence score_seq = new FNodeActionSequence(new FNodeActionDelay(0.7f),
			                                                            new FNodeActionCallMethod(()=>{this.StartScoreCounter(duration);}, true),
			                                                            new FNodeActionDelay(duration),
			                                                            new FNodeActionCallMethod(()=>{this.StopScoreCounter();}, true));
			mScoreLabel.AddAction(score_seq);
		}
		start_offset_t += offset_t;
		
		Vector2 score_box_end = mScoreBox.Position;
		// The score box starts 600 units above its end point and drops back over 0.25 seconds.
		mScoreBox.Position = new Vector2(mScoreBox.Position.x, mScoreBox.Position.y + 600);
		float score_time = 1.0f;
		FNodeActionSequence score_box_seq = new FNodeActionSequence(new FNodeActionDelay(start_offset_t),
		                                                            new FNodeActionTweenPropertyToVector2(score_time * 0.25f, "Position", score_box_end, GoEaseType.BackIn));
		mScoreBox.AddAction(score_box_seq);
		start_offset_t += score_time * 0.25f;
		
		Vector2 gold_box_end = mGoldBox.Position;
		// The gold box starts 100 units up at scale 0, then moves into place over 0.25 seconds
		// while scaling to 1 over a full second, both at once.
		mGoldBox.Position = new Vector2(mGoldBox.Position.x, mGoldBox.Position.y + 100);
		mGoldBox.Scale = 0;
		FNodeActionSpawn gold_box_anim = new FNodeActionSpawn(new FNodeActionTweenPropertyToVector2(score_time * 0.25f, "Position", gold_box_end, GoEaseType.BackIn), new FNodeActionTweenPropertyToFloat(score_time, "Scale", 1.0f, GoEaseType.ElasticOut));
		FNodeActionSequence gold_box_seq = new FNodeActionSequence(new FNodeActionDelay(start_offset_t),
		                                                            gold_box_anim);
		mGoldBox.AddAction(gold_box_seq);
		start_offset_t += score_time * 0.25f;
		
		if(FApp.World != null)
		{
			mGOBonusGoldAmount.SetNumber(0, 0.0f, true, string.Empty);
			float duration = 0.5f;
			FNodeActionSequence gold_bonus_seq = new FNodeActionSequence(new FNodeActionDelay(start_offset_t),
			                                                            new FNodeActionCallMethod(()=>{this.StartBGoldCounter(duration);}, true),
			                                                            new FNodeActionDelay(duration),
			                                                            new FNodeActionCallMethod(()=>{this.StopBGoldCounter();}, true));
			mGOBonusGoldAmount.AddAction(gold_bonus_seq);
		}
		
		
		// Earlier tweens on the godray are killed, and rotation and scale reset, so repeated
		// setups do not stack spins. The spin loops a full turn every 2 seconds, and the pulse
		// ping-pongs scale between 1 and 1.3.
		if(mGOUnlockedBG != null)
		{
			Go.killAllTweensWithTarget(mGOUnlockedBG);
			mGOUnlockedBG.Rotation = 0;
			mGOUnlockedBG.Scale = 1;
            var spin_tween = new GoTween(mGOUnlockedBG, 2.0f, new GoTweenConfig()
				.floatProp("Rotation", 360.0f)
				.setIterations(-1, GoLoopType.RestartFromBeginning)
				.setEaseType(GoEaseType.Linear));
			Go.addTween(spin_tween);

            var pulse_tween = new GoTween(mGOUnlockedBG, 1.0f, new GoTweenConfig()
				.floatProp("Scale", 1.3f)
				.setIterations(-1, GoLoopType.PingPong)
				.setEaseType(GoEaseType.SineInOut));
			Go.addTween(pulse_tween);
		}
		
		float level_name_time = 0.5f;
		Vector2 level_shadow_end = mLevelNameShadow.Position;
		Vector2 level_end = mLevelName.Position;
		// Both name labels start 1000 units to the right and slide back together, so the shadow
		// and text stay aligned.
		mLevelNameShadow.Position = new Vector2(mLevelNameShadow.Position.x + 1000.0f, mLevelNameShadow.Position.y);
		mLevelName.Position = new Vector2(mLevelName.Position.x + 1000.0f, mLevelName.Position.y);
		FNodeActionSequence level_shadow_seq = new FNodeActionSequence(new FNodeActionDelay(start_offset_t),
		                                                            new FNodeActionTweenPropertyToVector2(level_name_time, "Position", level_shadow_end, GoEaseType.BackIn));
		mLevelNameShadow.AddAction(level_shadow_seq);
		FNodeActionSequence level_name_seq = new FNodeActionSequence(new FNodeActionDelay(start_offset_t),
		                                                            new FNodeActionTweenPropertyToVector2(level_name_time, "Position", level_end, GoEaseType.BackIn));
		mLevelName.AddAction(level_name_seq);
		start_offset_t += level_name_time;
		
		// The multi-use box starts 700 units to the right and slides to the end point captured at
		// the top over delay_t (0.45 seconds).
		mMultiUseBoxParent.Position = new Vector2(mMultiUseBoxParent.Position.x+700.0f, mMultiUseBoxParent.Position.y);
		FNodeActionSequence multi_use_seq = new FNodeActionSequence(new FNodeActionDelay(start_offset_t),
		                                                            new FNodeActionTweenPropertyToVector2(delay_t, "Position", multi_use_end, GoEaseType.BackIn));
		mMultiUseBoxParent.AddAction(multi_use_seq);
		start_offset_t += delay_t;

		
        float bottom_button_time = 0.25f;

		Vector2 main_menu_end = mGOMainMenuButton.Position;
		Vector2 play_again_end = mGOPlayAgainButton.Position;
		// The home and replay buttons start 300 units below and invisible. Alpha snaps to 1 over
		// 0.01 seconds, three frames pass, then they slide up; the replay button starts 0.25
		// seconds after the home button.
		mGOMainMenuButton.Position = new Vector2(mGOMainMenuButton.Position.x, mGOMainMenuButton.Position.y - 300.0f);
		mGOPlayAgainButton.Position = new Vector2(mGOPlayAgainButton.Position.x, mGOPlayAgainButton.Position.y - 300.0f);
		mGOMainMenuButton.Alpha = 0;
		mGOPlayAgainButton.Alpha = 0;
		FNodeActionSequence main_menu_seq = new FNodeActionSequence(new FNodeActionDelay(start_offset_t), 
		                                                        new FNodeActionTweenPropertyToFloat(0.01f, "Alpha", 1.0f, GoEaseType.Linear), 
                                                                new FNodeActionDelayFrame(3),
		                                                        new FNodeActionTweenPropertyToVector2(bottom_button_time, "Position", main_menu_end, GoEaseType.BackIn));
		mGOMainMenuButton.AddAction(main_menu_seq);
		start_offset_t += bottom_button_time;
		FNodeActionSequence play_again_seq = new FNodeActionSequence(new FNodeActionDelay(start_offset_t), 
		                                                        new FNodeActionTweenPropertyToFloat(0.01f, "Alpha", 1.0f, GoEaseType.Linear), 
                                                                new FNodeActionDelayFrame(3),
		                                                        new FNodeActionTweenPropertyToVector2(bottom_button_time, "Position", play_again_end, GoEaseType.BackIn));
		mGOPlayAgainButton.AddAction(play_again_seq);
	}

	/// <summary>
	/// Returns true without a world and false when the level is unknown. Otherwise the next index
	/// is ID + 1: with 20 levels, ID 19 gives 20 and returns false as the last level. ID 5 gives 6,
	/// which shows the button only if PlayerData.CurrentLevel is at least 6.
	/// </summary>
	protected bool ShowNextLevelButton()
	{
		if(FApp.World == null)
		{
			return true;
		}
		FCampaignLevel level = FApp.CampaignManager.GetLevel(FApp.World.Name);
		if(level == null)
		{
			return false;
		}
		
		int level_index = level.ID + 1;
		
		if(level_index == FApp.CampaignManager.NumberLevels)
		{
			return false;
		}
		else if(level_index <= FApp.PlayerData.CurrentLevel)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	/// <summary>
	/// Does nothing without a world; otherwise opens an OK dialog with the world's BonusGoldReason
	/// text.
	/// </summary>
	protected void HandleGOGoldInfoButton(FUIButton button, FTouch touch)
	{
		if(FApp.World == null)
		{
			return;
		}
		
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		FApp.HUD.OpenOkDialog(FLoc.GetString("GameOverBonusGold"), 
		                          FApp.World.BonusGoldReason, null, 
		                          FPageOkDialog.Styles.Normal, 
		                          FUIPage.TransitionStyles.Bottom,
		                          FPageOkDialog.AndroidBackButtonType.Button0);
	}
	/// <summary>
	/// Does nothing when neither unlock is set. An item type takes precedence: its description
	/// tries the UnlockDetails key, with the flag true, and falls back to DetailText when the
	/// result is not valid. For an upgrade it builds a dialog showing details with cost, a button
	/// that opens the upgrades page and a plain OK button.
	/// </summary>
	protected void HandleGOUnlockedItemHelpButton(FUIButton button, FTouch touch)
	{
		if(mGOUnlockedItemType == null && mGOUnlockedUpgrade == null)
		{
			return;
		}
		
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		if(mGOUnlockedItemType != null)
		{
			string description = FLoc.GetString("ItemType." + mGOUnlockedItemType.Name + ".UnlockDetails", true);
			if(!FUtil.Valid(description))
			{
				description = FLoc.GetString("ItemType." + mGOUnlockedItemType.Name + ".DetailText");
			}
			FVisualDefinition def = new FVisualDefinition();
			def.SetData(string.Empty, mGOUnlockedItemType.Name, string.Empty);
			FApp.HUD.OpenVisualOKDialog(def, 
			                          string.Empty,
			                          FLoc.Format("GameOverUnlockedItem", mGOUnlockedItemType.VisibleName), 
			                          description,
			                          null,
			                          FUIPage.TransitionStyles.Bottom,
			                          FPageOkDialog.AndroidBackButtonType.Button0,
			                          false);
		}
		else
		{
			string description = FLoc.GetString("Upgrade." + mGOUnlockedUpgrade.Name + ".UnlockDetails", true);
			if(!FUtil.Valid(description))
			{
				description = mGOUnlockedUpgrade.Details;
			}
			// The upgrade description falls back to the upgrade's own Details, and the text shown
			// is that description formatted together with its Cost.
			string data = FLoc.Format("UpgradeDetailsWithCost", description, mGOUnlockedUpgrade.Cost);
			
			GenericButtonInfo primaryInfo = new GenericButtonInfo();
			primaryInfo.buttonText = FLoc.GetString("ForcedUpgradePurchaseTitle");
			primaryInfo.pointSize = 48;
			primaryInfo.press = HandleGoToUpgrades;
			primaryInfo.size = new Vector2(300, 82);
			
			GenericButtonInfo secondaryInfo = new GenericButtonInfo();
			secondaryInfo.buttonText = FLoc.GetString("OkButton");
			secondaryInfo.pointSize = 48;
			secondaryInfo.press = null;
			secondaryInfo.size = new Vector2(200, 82);
			
			// The model shown is the upgrade category's visual definition, not the upgrade's own.
			FVisualDefinition visDef = mGOUnlockedUpgrade.Category.VisualDefinition;
			
			FPageOkDialog dialog = new FPageOkDialog("CharacterDialog");
			dialog.SetupText(FLoc.Format("GameOverUnlockedUpgrade", mGOUnlockedUpgrade.VisibleName), 
			                 data, false);
			dialog.SetupModel(visDef, string.Empty, false);
			dialog.SetupDoubleGenericButton(primaryInfo, secondaryInfo, 0);
			dialog.SetupFinalize();
			FApp.HUD.PushPage(dialog);
		}
	}
	
	/// <summary>
	/// Pre-selects the unlocked upgrade's list and tab before pushing the upgrades page, so it
	/// opens on that upgrade.
	/// </summary>
	protected void HandleGoToUpgrades()
	{
		FApp.HUD.PageUpgrades.SetListAndTabForItem(mGOUnlockedUpgrade, true);
		FApp.HUD.PushPage(FApp.HUD.PageUpgrades);
	}
	
	/// <summary>
	/// For a single-purchase doubler pack the player already owns, a one-second popup anchored to
	/// the doubler button is shown instead of a purchase. Otherwise a doubler purchase starts
	/// through the payment callback.
	/// </summary>
	protected void HandleDoublesGoldButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");

		FIAPPack pack = FIAPManager.GetPack("golddoubler");
		
		bool launch_store = false;
		string msg = null;
		
		if(pack.SinglePurchase == true && FApp.PlayerData.HasPurchasedNonConsumableIAP(pack.Name))
		{
			msg = FLoc.Format("IAP.Single.Owned", pack.VisibleName);
			launch_store = true;
		}
		else
		{
			FYodo1PayCallback.Yodo1Pay("golddoubler", "com.example.game.golddoubler");
		}

		if(launch_store)
		{
			FUIPopup popup = StartPopup(null);
			popup.SetString(mDoublesGoldButton, true, Vector2.zero, string.Empty, FLoc.GetString("YODO1.IAP.Single.Owned") , string.Empty, false, false);
			popup.Timeout = 1.0f;
			FinishPopup(popup);
			return;
		}
	}
	
	/// <summary>
	/// Plays the click sound and, only when no world exists, opens an OK dialog with fixed share
	/// text.
	/// </summary>
	protected void HandleGOFacebookButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		if(FApp.World == null)
		{
			FApp.HUD.OpenOkDialog("Share", "Share great stuff on Facebook", null, FPageOkDialog.Styles.Normal, TransitionStyles.Bottom, FPageOkDialog.AndroidBackButtonType.Button0);
		}
	}
	
	/// <summary>
	/// Removes and disposes this page's defeat effect, clears the field so a later loss can create
	/// a new one, and asks the HUD to stop its own rain.
	/// </summary>
	public void StopRain()
	{
		if(mRainFX != null)
		{
			mRainFX.RemoveFromContainer();
			mRainFX.Dispose();
			mRainFX = null;
		}
		
		FApp.HUD.StopRain();
	}
		

	
	/// <summary>
	/// Stops the rain first. If the level needs a life and UseLife(true) fails, it shows a no-lives
	/// dialog, or starts a lives purchase when production is unlocked, and returns without
	/// reloading. Otherwise the world is destroyed before the last level loads and the dialog
	/// transitions out.
	/// </summary>
	protected void HandlePlayAgainButton(FUIButton button, FTouch touch)
	{
		StopRain();

		FApp.SoundManager.PlaySoundSet("UIButton");
		
		if(FApp.World != null)
		{
			FCampaignLevel level = FApp.CampaignManager.GetLevel(FApp.World.Name);
			if(level != null && level.RequiresLife == true && !FApp.PlayerData.UseLife(true))
			{
				if (!FApp.PlayerData.Production_Unlock)
				{
					FApp.HUD.OpenOkDialog(FLoc.GetString("YODO1.NoPay.Lives.Title"), FLoc.Format ("YODO1.NoPay"), null, FPageOkDialog.Styles.Normal, TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
                }
				else
				{
					FYodo1PayCallback.Yodo1Pay("storelives", "com.example.game.storelives");
				}
				return;
			}
		}
		
		if(FApp.World != null)
		{
			FApp.DestroyWorld();
		}
		
		FApp.HUD.LoadLevel(FApp.LastLevelName);
		TransitionOut(mGODialog, null);
	}
	/// <summary>
	/// The meta map checks for the starter pack only after a win. The map is pushed before focusing
	/// on the finished level, and ambient music replaces the win theme.
	/// </summary>
	protected void HandleMainMenuButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		StopRain();
		if(FApp.World != null && FApp.World.GameFinishState == FWorld.OverStates.Win)
		{
			FApp.HUD.PageMetaMap.CheckForStarterPack = true;
		}
		else
		{
			FApp.HUD.PageMetaMap.CheckForStarterPack = false;
		}
		
		FApp.HUD.PushPage(FApp.HUD.PageMetaMap);
		if(FApp.World != null)
		{
			FApp.HUD.PageMetaMap.FocusOnLevel(FApp.CampaignManager.GetLevel(FApp.World.Name));
		}
		FApp.SoundManager.PlayMusic("AmbientTheme", 1.0f, 0.25f, false, 1.0f);
	}
	/// <summary>
	/// Does the same steps as the home button, without the click sound or the starter-pack flag,
	/// and returns true.
	/// </summary>
	public override bool HandleAndroidBackButton()
	{
		FApp.HUD.PushPage(FApp.HUD.PageMetaMap);
		if(FApp.World != null)
		{
			FApp.HUD.PageMetaMap.FocusOnLevel(FApp.CampaignManager.GetLevel(FApp.World.Name));
		}
		StopRain();
		FApp.SoundManager.PlayMusic("AmbientTheme", 1.0f, 0.25f, false, 1.0f);
		return true;
	}

	/// <summary>
	/// Stops the rain first, and any non-win sends the player to HandlePlayAgainButton. The target
	/// is the level with ID + 1, falling back to PlayerData.CurrentLevel; with no target it returns
	/// before leaving the page. With a known current level the map animates between the two,
	/// otherwise it just focuses the target.
	/// </summary>
	protected void HandleNextLevelButton(FUIButton button, FTouch touch)
	{
		StopRain();
		
		if(FApp.World != null && FApp.World.GameFinishState != FWorld.OverStates.Win)
		{
			HandlePlayAgainButton(button, touch);
			return;
		}
		
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		FCampaignLevel currentLevel = null;
		FCampaignLevel nextLevel = null;

		if(FApp.World != null)
		{
			currentLevel = FApp.CampaignManager.GetLevel(FApp.World.Name);
			if(currentLevel != null)
			{
				nextLevel = FApp.CampaignManager.GetLevel(currentLevel.ID + 1);
			}
		}
		
		if(nextLevel == null)
		{
			nextLevel = FApp.CampaignManager.GetLevel(FApp.PlayerData.CurrentLevel);
		}
		
		if(nextLevel == null)
		{
			return;
		}
		FApp.HUD.PushPage(FApp.HUD.PageMetaMap);
		if(currentLevel != null)
		{
			FApp.HUD.PageMetaMap.AnimateFromLevelToLevel(currentLevel, nextLevel, true, 1.0f);
		}
		else
		{
			FApp.HUD.PageMetaMap.FocusOnLevel(nextLevel);
		}
		FApp.SoundManager.PlayMusic("AmbientTheme", 1.0f, 0.25f, false, 1.0f);
	}
	
	/// <summary>
	/// Pushes the store, then refreshes this page so the doubler tint, purchase-dependent children
	/// and badge match the player's current state.
	/// </summary>
	protected void HandleStoreButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(FApp.HUD.PageStore);
		Refresh();
	}

	protected void HandleUpgradesButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(FApp.HUD.PageUpgrades);
		Refresh();
	}
	
	/// <summary>
	/// Runs the same steps as HandleMainMenuButton without button arguments, so it can be called
	/// directly.
	/// </summary>
	public void CallBack()
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		StopRain();
		if(FApp.World != null && FApp.World.GameFinishState == FWorld.OverStates.Win)
		{
			FApp.HUD.PageMetaMap.CheckForStarterPack = true;
		}
		else
		{
			FApp.HUD.PageMetaMap.CheckForStarterPack = false;
		}
		
		FApp.HUD.PushPage(FApp.HUD.PageMetaMap);
		if(FApp.World != null)
		{
			FApp.HUD.PageMetaMap.FocusOnLevel(FApp.CampaignManager.GetLevel(FApp.World.Name));
		}
		FApp.SoundManager.PlayMusic("AmbientTheme", 1.0f, 0.25f, false, 1.0f);
	}
	/// <summary>
	/// Updates purchase-dependent parts of the page and can run on its own after Layout has built
	/// the nodes. An owned single-purchase doubler is tinted gray; this method only sets that tint
	/// and never resets it.
	/// </summary>
	public void Refresh()
	{
		FIAPPack pack = FIAPManager.GetPack("golddoubler");
		
		bool launch_store = false;
		string msg = null;
		if(pack.SinglePurchase == true && FApp.PlayerData.HasPurchasedNonConsumableIAP(pack.Name))
		{
			mDoublesGoldButton.Color = Color.gray;
		}
		
		// Without the production unlock the store and doubler buttons are detached. With it they
		// are attached again, so repeated calls keep both in step with the flag.
		if (!FApp.PlayerData.Production_Unlock)
		{
			mGODialog.RemoveChild(mStoreButton);
			mScoreBox.RemoveChild(mDoublesGoldButton);
		}
		else
		{
			mGODialog.AddChild(mStoreButton);
			mScoreBox.AddChild(mDoublesGoldButton);
		}
		
		if(mUpgradeCountBackground != null && mUpgradeCount != null)
		{
			// A count of 0 or less hides the badge. Counts above 99 get a 74-unit badge 20 units
			// in, so 120 is wider than 12, which uses 64 units 18 in; the label is then re-pinned
			// and the button resized.
			int available_upgrade_count = FUpgradeManager.GetAvailableAndAffordableUpgradeCount(string.Empty, false);
			if(available_upgrade_count <= 0)
			{
				mUpgradeCountBackground.Visible = false;
				mUpgradeCount.Visible = false;
			}
			else
			{
				if(available_upgrade_count > 99)
				{
				    mUpgradeCountBackground.AddSimpleConstraintX(74, null, Sides.Right, Sides.Center, -20, ScaleControls.SetGraphicWidth);	
				}
				else
				{
					mUpgradeCountBackground.AddSimpleConstraintX(64, null, Sides.Right, Sides.Center, -18, ScaleControls.SetGraphicWidth);
				}
                mUpgradeCountBackground.AddSimpleConstraintY(64, null, Sides.Top, Sides.Middle, -10, ScaleControls.SetGraphicWidth);
        		mUpgradeCount.AddSimpleConstraintX(64, mUpgradeCountBackground, Sides.Center, Sides.Center, 0, ScaleControls.SetGraphicWidth);
        		mUpgradeCount.AddSimpleConstraintY(64, mUpgradeCountBackground, Sides.Middle, Sides.Middle, 0, ScaleControls.SetGraphicWidth);
			
				mUpgradeCountBackground.Visible = true;
				mUpgradeCount.Visible = true;
				mUpgradeCount.Text = available_upgrade_count.ToString();
				mUpgradeButton.ResizeChildren();
			}
		}
	}
}
