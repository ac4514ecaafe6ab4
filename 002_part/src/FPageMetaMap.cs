/*
 * Runs the scrollable level map page: it builds the map with a bottom HUD bar (home, upgrades,
 * store and request buttons) and a top panel for lives, gold and stars, then keeps those readouts
 * current. Layout creates each widget once, re-applies its constraints on every call and ends with
 * Refresh. Adding the page to the stage subscribes to player-data events and restores the saved
 * scroll position; removing it unsubscribes and saves the position again. The level-to-level and
 * episode-unlock animations tween the scroll position and then hand off to CheckForcedFlow. That
 * method either starts the forced upgrade flow, which darkens the HUD until the upgrade button is
 * pressed, or opens the level popup.
 */
using System;

using UnityEngine;

public class FPageMetaMap : FUIPage
{
    /// <summary>
    /// With None, CheckForcedFlow just opens the level popup. With FirstForcedFlow,
    /// StartForcedUpgradeFlow grants gold equal to the item's cost and unlocks it before its
    /// dialog, and the upgrade button starts the upgrades page's own forced flow. With NormalFlow,
    /// the upgrade button opens the upgrades list at ForcedFlowUpgradeItem.
    /// </summary>
    public enum ForcedFlowStates
    {
        None,
        FirstForcedFlow,
        NormalFlow
    };
    
    /// <summary>
    /// A full-screen collider that is attached only from TransitionOut until
    /// OnCompleteTransitionOut. Layout sizes it but detaches it again, so it covers the screen only
    /// while the page animates out.
    /// </summary>
    protected FUICollider mLoadingCollider;
    
    /// <summary>
    /// The root of the map, HUD bar, life panel and star count. It is the node that TransitionIn
    /// and TransitionOut animate, so anything added outside it does not move with the page
    /// transition.
    /// </summary>
    protected FNode mDialog;
    
    protected FScrollNode mMapScroll;
    
    protected FNodeMap mMap;
    
    protected FNode mHUDBar;
    
    protected FSprite mHUDBarBackground;
    
    protected FUIButton mBackButton;

    protected FUIButton mUpgradeButton;
    
    protected FUIButton mStoreButton;

    protected FSprite mUpgradeLeaf1;
    
    protected FSprite mUpgradeLeaf2;
    
    protected FSprite mUpgradeIcon;
    
    protected FSlicedSprite mUpgradeCountBackground;
    
    protected FLabel mUpgradeCount;
    
    protected FUIButton mRequestButton;
    
    protected FLabel mRequestCount;

    protected FUIButton mFBButton;
    
    protected FNode mLifePanel;
    
    protected FLabel mLivesText;
    
    protected FLabel mAddLivesText;
    
    protected FLabel mNextLifeText;

    protected FUIButton mRefillLivesButton;
    
    protected FUIButton mGoldIcon;

    protected FUIPinballText mGoldText;
    /// <summary>
    /// Set by Refresh, or by UpdateGold when the gold label does not exist yet. HandleUpdate polls
    /// this flag, so the gold number is pushed to the label on the next frame instead of inside
    /// Refresh.
    /// </summary>
    protected bool mNeedToUpdateGold;

    protected FUIButton mSpecialOfferButton;
    protected FLabel mSpecialOfferText;
    
    protected FSprite mStarCountSprite;
    
    protected FLabel mStarCountText;

    /// <summary>
    /// -1 means no level has been focused. AnimateToNextLevel returns false until FocusOnLevel,
    /// AnimateFromLevelToLevel or EpisodeAnimation stores a level ID here.
    /// </summary>
    protected int mCurrentLevelID = -1;
    
    /// <summary>
    /// OnCompleteTransitionIn turns this on only when the player has zero stars. HandleUpdate then
    /// shows a tap hint on the mShowTapForLevel button every cTimeBetweenTaps seconds.
    /// </summary>
    protected bool DoShowTap;
    protected string mShowTapForLevel = "Map001";
    /// <summary>
    /// This is static, so every instance of the page shares the same interval.
    /// </summary>
    protected static float cTimeBetweenTaps = 3.0f;
    /// <summary>
    /// A countdown in seconds. OnCompleteTransitionIn resets it to 0, so the first hint appears on
    /// the very next frame and later ones follow 3 seconds apart.
    /// </summary>
    protected float mShowTapTimer;

    // Helper class for saving our modal display state
    protected class DisplayState
    {
        public DisplayState(Vector2 scrollPosition)
        {
            ScrollPosition = scrollPosition;
        }

        public Vector2 ScrollPosition { get; set; }
    }

    /// <summary>
    /// HandleRemovedFromStage sets this and HandleAddedToStage consumes and clears it, so the map
    /// reopens at the scroll position the player left it at.
    /// </summary>
    protected DisplayState mSavedDisplayState = null;

    /// <summary>
    /// Raised at the end of every Refresh, after the stars, upgrade badge, requests and store
    /// button have been updated.
    /// </summary>
    public event Action RefreshEvent;

    public FPageMetaMap(string name)
        : base(name)
    {
    }

    /// <summary>
    /// Gates UpdateLives. Initialize and OnCompleteTransitionIn both set it to true.
    /// </summary>
    public bool AllowUpdates { get; set; }

    public FNode HUDBar
    {
        get { return mHUDBar; }
    }

    public FNode UpgradeButton
    {
        get { return mUpgradeButton; }
    }

    // Handling for forced upgrade flow
    public bool InForcedFlow { get; set; }
    
    /// <summary>
    /// Chooses what CheckForcedFlow and the upgrade button do. SetupForForcedUpgradeFlow sets
    /// FirstForcedFlow, TestForForcedUpgradeFlow sets NormalFlow and TriggerGenericFlow resets it
    /// to None.
    /// </summary>
    public FPageMetaMap.ForcedFlowStates TriggerForcedFlow { get; set; }

    /// <summary>
    /// Also copied onto the upgrades page by the setup methods. StartForcedUpgradeFlow and
    /// TriggerGenericFlow read its Category directly, so one of the setup methods must have
    /// assigned it before either is called.
    /// </summary>
    public FUpgrade ForcedFlowUpgradeItem { get; set; }

    public FUIPage mForcedUpgradeDialog;

    /// <summary>
    /// Passed to the forced popup's SetString as the popup's offset from the upgrade button, here
    /// 10 units on the Y axis.
    /// </summary>
    public Vector2 mForcedPopupOffset = new Vector2(0.0f, 10.0f);
    
    /// <summary>
    /// Holds the modal popup opened by TriggerForcedUpgradeFlow. ClearPopups drops this reference
    /// every time it runs.
    /// </summary>
    public FUIPopup mForcedUpgradePopup;

    // Handling for episode requests
    public bool CheckForEpisodeRequests { get; set; }

    // Handling for initial starter pack
    public bool CheckForStarterPack { get; set; }

    /// <summary>
    /// Sets the transition times, builds the whole layout in PortraitMid and resets the forced-flow
    /// and request/starter-pack flags, so a fresh page starts with no flow pending.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        
        TransitionDialogInTime = 0.5f;
        TransitionDialogOutTime = 0.75f;

        Layout(LayoutStyles.PortraitMid);
        
        AllowUpdates = true;

        InForcedFlow = false;
        TriggerForcedFlow = ForcedFlowStates.None;
        
        CheckForEpisodeRequests = false;
        
        CheckForStarterPack = false;
        
        FullScreen = true;
    }

    /// <summary>
    /// The grey tint that DarkenForUpgradeFlow applies; passing false there restores white, the
    /// untinted colour.
    /// </summary>
    private Color darkenColor = new Color(0.6f, 0.6f, 0.6f);

    /// <summary>
    /// Safe to call repeatedly: each widget is created only while its field is null, while
    /// constraints and parent links are re-applied on every call. Because Refresh runs at the end,
    /// visibility rules such as hiding the store or request buttons are re-applied after the
    /// widgets are re-added.
    /// </summary>
    public override void Layout(FNode.LayoutStyles style)
    {
        base.Layout(style);

        float screenWidth = Futile.Screen.Width;
        float screenHeight = Futile.Screen.Height;

        AddSimpleConstraintX(screenWidth, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Unbound);
        AddSimpleConstraintY(screenHeight, null, Sides.CenterY, Sides.CenterY, 0, ScaleControls.Unbound);

        if (mLoadingCollider == null)
        {
            mLoadingCollider = new FUICollider("MetaMapButtonOverlayCollider", false);
        }
        // SetSize takes whole numbers, so the screen size is floored; a width of 767.5, for
        // example, becomes 767.
        mLoadingCollider.SetSize(Mathf.FloorToInt(screenWidth), Mathf.FloorToInt(screenHeight));
        mLoadingCollider.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Unbound);
        mLoadingCollider.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.CenterY, Sides.CenterY, 0, ScaleControls.Unbound);
        // Detached right away because only TransitionOut should attach this collider.
        RemoveChild(mLoadingCollider);

        if (mDialog == null)
        {
            mDialog = new FNode("MapBackground");
        }
        mDialog.AddSimpleConstraintX(screenWidth, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Unbound);
        mDialog.AddSimpleConstraintY(screenHeight, null, Sides.CenterY, Sides.CenterY, 0, ScaleControls.Unbound);
        AddChild(mDialog);

        if (mMap == null)
        {
            // The map is loaded from XML only once and kept for later layouts, so
            // RefreshPathLayers runs once per page instance.
            mMap = FNode.CreateFromXmlFile(null, "Data/MetaMap") as FNodeMap;
            mMap.RefreshPathLayers();
        }
        if (mMapScroll == null)
        {
            mMapScroll = new FScrollNode("MetaMapScroll", mMap);
            // Presses on the scroll area go to HandleBackgroundPress, which decides whether open
            // popups should be dismissed.
            mMapScroll.Collider.SignalPress += HandleBackgroundPress;
            mMapScroll.ClipToExtents = true;
        }
        // The scroll area is pinned to all four sides of mDialog, so it always fills the page.
        mMapScroll.AddConstraint(Sides.Left, mDialog, Sides.Left, 0, ScaleControls.Unbound);
        mMapScroll.AddConstraint(Sides.Right, mDialog, Sides.Right, 0, ScaleControls.Unbound);
        mMapScroll.AddConstraint(Sides.Top, mDialog, Sides.Top, 0, ScaleControls.Unbound);
        mMapScroll.AddConstraint(Sides.Bottom, mDialog, Sides.Bottom, 0, ScaleControls.Unbound);
        mDialog.AddChild(mMapScroll);

        if (mHUDBar == null)
        {
            mHUDBar = new FNode("HUDBar");
        }

        float offsetX = -7;
        float offsetY = -7;
        float barHeight = 90.0f;
        
        // The bar takes 55% of the screen width, or 75% in PortraitMid; on a 1080-wide screen that
        // is 594 or 810 units.
        float barWidth = screenWidth * 0.55f;
        if (style == LayoutStyles.PortraitMid)
        {
            barWidth = screenWidth * 0.75f;
        }
        
        // The bar is anchored to the bottom-left of mDialog, with -7 offsets on both axes and a
        // fixed height of 90.
        mHUDBar.AddSimpleConstraintX(barWidth, mDialog, Sides.Left, Sides.Left, offsetX, ScaleControls.Unbound);
        mHUDBar.AddSimpleConstraintY(barHeight, mDialog, Sides.Bottom, Sides.Bottom, offsetY, ScaleControls.Unbound);
        mDialog.AddChild(mHUDBar);

        if (mHUDBarBackground == null)
        {
            mHUDBarBackground = new FSprite("HUDBarBackground", "MetaMapHUDBar.png");
        }
        mHUDBarBackground.AddSimpleConstraintX(barWidth, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Unbound);
        mHUDBarBackground.AddSimpleConstraintY(barHeight, null, Sides.CenterY, Sides.CenterY, 0, ScaleControls.Unbound);
        mHUDBar.AddChild(mHUDBarBackground);
        
        if (mBackButton == null)
        {
            mBackButton = new FUIButton("BackButton"); 
            mBackButton.SetColliderSizeScale(1.7f, 1.7f);
            mBackButton.SetBackground("UIHome.png");
            mBackButton.HandleRelease += HandleBackButton;
        }
        // A 54-unit square, inset by 3% of the bar width; at a bar width of 810 that is 24.3
        // units.
        mBackButton.AddSimpleConstraintX(54, mHUDBar, Sides.Left, Sides.Left, barWidth * 0.03f, ScaleControls.Unbound);
        mBackButton.AddSimpleConstraintY(54, mHUDBar, Sides.CenterY, Sides.CenterY, 0, ScaleControls.Unbound);
        mHUDBar.AddChild(mBackButton);
        
        // The leaf sprites are created in the same block as the upgrade button, so they exist
        // exactly when the button does. The constraint lines after this block rely on that.
        if (mUpgradeButton == null)
        {
            string upgradeLeafSprite = "LeafAccent01.png";
            
            mUpgradeLeaf1 = new FSprite(upgradeLeafSprite);
            mUpgradeLeaf1.Rotation = 65.0f;
            
            mUpgradeLeaf2 = new FSprite(upgradeLeafSprite);
            mUpgradeLeaf2.Rotation = 135.0f;

            float textSize = 32.0f;

            mUpgradeButton = new FUIButton("UpgradesButton"); 
            mUpgradeButton.SetBackground("ButtonConfirm.png");
            mUpgradeButton.SetText(FLoc.GetString("UpgradesButton"), "DimboBodyStroke", textSize, 10f);
            mUpgradeButton.TextShrinkToFitContainer(true, textSize);
            mUpgradeButton.HandleRelease += HandleUpgradesButton;
        }
        float upgradesButtonCenterOffset = 0;
        // The button is 210 units wide, 90 units from the bar's left and 75% of the bar height,
        // which is 67.5 units.
        mUpgradeButton.AddSimpleConstraintX(210, mHUDBar, Sides.Left, Sides.Left, 90, ScaleControls.Unbound);
        mUpgradeButton.AddSimpleConstraintY(barHeight * 0.75f, mHUDBar, Sides.CenterY, Sides.CenterY, upgradesButtonCenterOffset, ScaleControls.Unbound);
        mHUDBar.AddChild(mUpgradeButton);

        float leafSize = 38;
        float leafOffsetX = 12;
        float leafOffsetY = 2;
        
        // One leaf sits at the button's top-right corner and the other at its bottom-right, both
        // 12 units to the right; the second uses the negated Y offset so the two mirror each other
        // vertically.
        mUpgradeLeaf1.AddSimpleConstraintX(leafSize, mUpgradeButton, Sides.Right, Sides.Right, leafOffsetX, ScaleControls.Unbound);
        mUpgradeLeaf1.AddSimpleConstraintY(leafSize, mUpgradeButton, Sides.Top, Sides.Top, leafOffsetY, ScaleControls.Unbound);
        mHUDBar.AddChild(mUpgradeLeaf1);

        mUpgradeLeaf2.AddSimpleConstraintX(leafSize, mUpgradeButton, Sides.Right, Sides.Right, leafOffsetX, ScaleControls.Unbound);
        mUpgradeLeaf2.AddSimpleConstraintY(leafSize, mUpgradeButton, Sides.Bottom, Sides.Bottom, -leafOffsetY, ScaleControls.Unbound);
        mHUDBar.AddChild(mUpgradeLeaf2);

        mHUDBar.AddChild(mUpgradeButton);
        
        if (mUpgradeCountBackground == null)
        {
            mUpgradeCountBackground = new FSlicedSprite("ButtonInternal.png", -1);
            mUpgradeCountBackground.Color = FUtil.FromHex(Color, "C61C32");
        }
        // These are only the starting constraints: whenever Refresh shows the badge it re-applies
        // them at 64 or 74 units.
        mUpgradeCountBackground.AddSimpleConstraintX(54, null, Sides.Right, Sides.CenterX, -18, ScaleControls.Unbound);
        mUpgradeCountBackground.AddSimpleConstraintY(54, null, Sides.Top, Sides.CenterY, -8, ScaleControls.Unbound);
        mUpgradeButton.AddChild(mUpgradeCountBackground);
        
        if (mUpgradeCount == null)
        {
            mUpgradeCount = new FLabel("DimboBodyStroke", "##");
            mUpgradeCount.PointSize = 48;
        }
        mUpgradeCount.AddSimpleConstraintX(64, mUpgradeCountBackground, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Unbound);
        mUpgradeCount.AddSimpleConstraintY(64, mUpgradeCountBackground, Sides.CenterY, Sides.CenterY, 0, ScaleControls.Unbound);
        // A placeholder value; Refresh either replaces it with the real count or hides the badge.
        mUpgradeCount.Text = "1";
        mUpgradeButton.AddChild(mUpgradeCount);

        float storeButtonTextSize = 32;
        
        if (mStoreButton == null)
        {
            mStoreButton = new FUIButton("StoreButton"); 
            mStoreButton.SetBackground("ButtonConfirm.png");
            mStoreButton.SetText(FLoc.GetString("StoreButton"), "DimboBodyStroke", storeButtonTextSize);
            mStoreButton.HandleRelease += HandleStoreButton;
        }
        // Shrink-to-fit is re-applied on every layout here, while the upgrade button's is set only
        // when that button is created.
        mStoreButton.TextShrinkToFitContainer(true, storeButtonTextSize);

        // The store button is constrained against the upgrade button with a 10-unit offset rather
        // than against the bar, so moving or resizing the upgrade button also moves it.
        mStoreButton.AddSimpleConstraintX(120, mUpgradeButton, Sides.Right, Sides.Left, 10, ScaleControls.Unbound);
        mStoreButton.AddSimpleConstraintY(barHeight * 0.75f, mHUDBar, Sides.CenterY, Sides.CenterY, upgradesButtonCenterOffset, ScaleControls.Unbound);
        mHUDBar.AddChild(mStoreButton);

        if (mRequestButton == null)
        {
            mRequestButton = new FUIButton("RequestButton");
            // The touch area is enlarged more in height (2x) than in width (1.2x) around the 70×50
            // mail icon.
            mRequestButton.SetColliderSizeScale(1.2f, 2.0f);
            mRequestButton.SetBackground("MailButton.png");
            mRequestButton.HandleRelease += HandleRequestButton;
        }
        // Placed 10% of the bar width in from its right side; the FB button below uses the same
        // inset plus 5 more units.
        mRequestButton.AddSimpleConstraintX(70, null, Sides.Right, Sides.Right, -barWidth * 0.1f, ScaleControls.Unbound);
        mRequestButton.AddSimpleConstraintY(50, null, Sides.Top, Sides.Top, 5, ScaleControls.Unbound);
        mHUDBar.AddChild(mRequestButton);

        if (mRequestCount == null)
        {
            mRequestCount = new FLabel("DimboBodyStroke", string.Empty);
            mRequestCount.PointSize = 22;
            mRequestCount.Text = string.Empty;
        }
        mRequestCount.AddSimpleConstraintX(24, null, Sides.Right, Sides.Right, -7, ScaleControls.Unbound);
        mRequestCount.AddSimpleConstraintY(24, null, Sides.Bottom, Sides.Bottom, 6, ScaleControls.Unbound);
        mRequestButton.AddChild(mRequestCount);

        if (mFBButton == null)
        {
            mFBButton = new FUIButton("HUDBarFBButton");
            mFBButton.SetBackground("Blankspace.png");
        }
        mFBButton.AddSimpleConstraintX(60, mHUDBar, Sides.Right, Sides.Right, -barWidth * 0.1f-5, ScaleControls.Unbound);
        mFBButton.AddSimpleConstraintY(60, mHUDBar, Sides.Top, Sides.Top, 20, ScaleControls.Unbound);
        mHUDBar.AddChild(mFBButton);

        // Runs after every HUD child has been added, so the bar resolves all of its children's
        // constraints in one pass.
        mHUDBar.HandleResize();

        // The zoom that fits the map's height to the screen, reduced to 80% in PortraitMid. For
        // example, a 1920-high screen and a 1600-high map give 1.2, which becomes 0.96 in
        // PortraitMid.
        float zoomScale = Futile.Screen.Height / mMap.Height;
        if (style == LayoutStyles.PortraitMid)
        {
            zoomScale *= 0.8f;
            mMapScroll.HardMinZoomScale = 0.55f;
            mMapScroll.MinZoomScale = 0.7f;
        }
        else
        {
            mMapScroll.HardMinZoomScale = 0.5f;
            mMapScroll.MinZoomScale = 0.65f;
        }
        // The zoom limits are set before SetZoomScale is called.
        mMapScroll.MaxZoomScale = 3.0f;
        mMapScroll.SetZoomScale(zoomScale);
        
        if (mLifePanel == null)
        {
            mLifePanel = new FNode();
            mLifePanel.Name = "MetamapLifePanel";
            // Unlike most widgets, the life panel's constraints are applied only when it is
            // created, not on every layout.
            mLifePanel.AddSimpleConstraintX(400, null, Sides.Left, Sides.Left, 92, ScaleControls.Unbound);
            mLifePanel.AddSimpleConstraintY(96, null, Sides.Top, Sides.Top, 0, ScaleControls.Unbound);
        }
        mDialog.AddChild(mLifePanel);

        if (mRefillLivesButton == null)
        {
            mRefillLivesButton = new FUIButton("RefillLives");
            mRefillLivesButton.SetBackground("IconCurrencyLife.png");
            mRefillLivesButton.HandleRelease += HandleRefillLivesButton;
        }
        mRefillLivesButton.AddSimpleConstraintX(72, null, Sides.Left, Sides.Left, 0, ScaleControls.Unbound);
        mRefillLivesButton.AddSimpleConstraintY(72, null, Sides.Top, Sides.Top, 0, ScaleControls.Unbound);
        mLifePanel.AddChild(mRefillLivesButton);

        // Lives Icon Panel Plus sign
        if (mAddLivesText == null)
        {
            // UpdateLives adds this plus sign to the refill button while a life is still
            // regenerating and removes it when the countdown reaches zero.
            mAddLivesText = new FLabel("DimboBodyStroke", FLoc.GetString("GetLives.PlusSign"));
            mAddLivesText.PointSize = 56;
            mAddLivesText.Justify(Sides.Left, Sides.Top);
        }
        mAddLivesText.AddSimpleConstraintX(48, null, Sides.Left, Sides.Left, 0, ScaleControls.Unbound);
        mAddLivesText.AddSimpleConstraintY(48, null, Sides.Top, Sides.Top, 10, ScaleControls.Unbound);
        mRefillLivesButton.AddChild(mAddLivesText);
        
        // Lives Icon Panel Lives Available Text
        if (mLivesText == null)
        {
            mLivesText = new FLabel("DimboBodyStroke", string.Empty);
            mLivesText.PointSize = 42;
            mLivesText.Justify(Sides.Right, Sides.Bottom);
        }
        mLivesText.AddSimpleConstraintX(48, null, Sides.Right, Sides.Right, 0, ScaleControls.Unbound);
        mLivesText.AddSimpleConstraintY(48, null, Sides.Bottom, Sides.Bottom, 0, ScaleControls.Unbound);
        mRefillLivesButton.AddChild(mLivesText);
        
        // Lives Icon Panel Lives Seconds Till Text
        if (mNextLifeText == null)
        {
            mNextLifeText = new FLabel("DimboBody", string.Empty);
            mNextLifeText.Color = FLoc.GetFontColor("MetaMap.NextLifeText");
            mNextLifeText.Justify(Sides.CenterX, Sides.CenterY);
        }
        float nextLifePointSize = 24;
        mNextLifeText.PointSize = nextLifePointSize;
        mNextLifeText.ShrinkToFitContainer(true, nextLifePointSize, 14);        
        mNextLifeText.AddSimpleConstraintX(240, mRefillLivesButton, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Unbound);
        mNextLifeText.AddSimpleConstraintY(34, mRefillLivesButton, Sides.Bottom, Sides.Top, 0, ScaleControls.Unbound);
        mLifePanel.AddChild(mNextLifeText);
        
        if (mGoldIcon == null)
        {
            mGoldIcon = new FUIButton("Gold");
            mGoldIcon.SetBackground("IconCurrencyGold.png");
            mGoldIcon.HandleRelease += HandleGoldIconButton;
        }
        // The gold icon is placed relative to the refill button with a 12-unit offset and shares
        // its top edge, so it follows the lives icon.
        mGoldIcon.AddSimpleConstraintX(72, mRefillLivesButton, Sides.Right, Sides.Left, 12, ScaleControls.Unbound);
        mGoldIcon.AddSimpleConstraintY(72, mRefillLivesButton, Sides.Top, Sides.Top, 0, ScaleControls.Unbound);
        mLifePanel.AddChild(mGoldIcon);

        // Gold Icon Panel Gold Available Text
        if (mGoldText == null)
        {
            // SetNumber in UpdateGold animates this label toward the target value over 0.2
            // seconds. The standard "n0" format adds group separators and drops decimals, so 12345
            // shows as "12,345" in an English culture.
            mGoldText = new FUIPinballText("DimboBodyStroke", "0");
            mGoldText.PointSize = 42;
            mGoldText.FormatString = "{0:n0}";
            mGoldText.Justify(Sides.Left, Sides.Bottom);
        }
        mGoldText.AddSimpleConstraintX(96, mGoldIcon, Sides.CenterX, Sides.Left, 0, ScaleControls.Unbound);
        mGoldText.AddSimpleConstraintY(48, mGoldIcon, Sides.Bottom, Sides.Bottom, 0, ScaleControls.Unbound);
        mGoldIcon.AddChild(mGoldText);

        if (mStarCountSprite == null)
        {
            mStarCountSprite = new FSprite("MetaMapStarCountSprite", "StarIcon.png");
        }
        mStarCountSprite.AddSimpleConstraintX(72, mLifePanel, Sides.Left, Sides.Right, -10, ScaleControls.Unbound);
        mStarCountSprite.AddSimpleConstraintY(72, null, Sides.Top, Sides.Top, 0, ScaleControls.Unbound);
        mDialog.AddChild(mStarCountSprite);

        if (mStarCountText == null)
        {
            // Only the starting value; Refresh rewrites the star count every time it runs.
            mStarCountText = new FLabel("MetaMapStarCountText", "DimboBodyStroke", FApp.PlayerData.Stars.ToString());
            mStarCountText.PointSize = 42;
            mStarCountText.ShrinkToFitContainer(true, 42, 14);
            mStarCountText.JustificationX = Sides.Right;
            mStarCountText.JustificationY = Sides.Bottom;
        }
        mStarCountText.AddSimpleConstraintX(80, mStarCountSprite, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Unbound);
        mStarCountText.AddSimpleConstraintY(48, mStarCountSprite, Sides.Bottom, Sides.Bottom, 0, ScaleControls.Unbound);
        mDialog.AddChild(mStarCountText);
        
        // Refresh changes visibility and parent links before ResizeChildren resolves the
        // constraints for this layout pass.
        Refresh();
        ResizeChildren();
    }
    
    /// <summary>
    /// Adds the given node to the HUD bar; the forced flow uses it to put the upgrade button there
    /// again.
    /// </summary>
    public void HUDBarForce(FNode node)
    {
        mHUDBar.AddChild(node);
    }
    
    /// <summary>
    /// Each of the five player-data subscriptions here has a matching unsubscribe in
    /// HandleRemovedFromStage, so repeated pushes of the page do not stack handlers.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        TransitionIn(mDialog);

        FApp.PlayerData.PlayerGoldChangedEvent += UpdateGold;
        FApp.PlayerData.PlayerLivesChangedEvent += UpdateLives;
        FApp.PlayerData.LevelsUnlockedChangedEvent += Refresh;
        FApp.PlayerData.UpgradesOwnedChangedEvent += Refresh;
        FApp.PlayerData.EpisodeUnlockedEvent += EpisodeUnlocked;

        FApp.SoundManager.PlayMusic("MapTheme");
        
        UpdateRequests();

        FAdManager.PossiblyShowAd();
        FApp.IddictionPromoHack();
        
        Refresh();
        
        // The saved scroll position is restored after Refresh and then cleared, so it is applied
        // only once per return to the page.
        if (mSavedDisplayState != null)
        {
            FocusOnPosition(mSavedDisplayState.ScrollPosition);
            mSavedDisplayState = null;
        }
    }
    
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        FApp.PlayerData.PlayerGoldChangedEvent -= UpdateGold;
        FApp.PlayerData.PlayerLivesChangedEvent -= UpdateLives;
        FApp.PlayerData.LevelsUnlockedChangedEvent -= Refresh;
        FApp.PlayerData.UpgradesOwnedChangedEvent -= Refresh;
        FApp.PlayerData.EpisodeUnlockedEvent -= EpisodeUnlocked;

        // mMapScroll already exists here because Layout runs in Initialize.
        mSavedDisplayState = new DisplayState(mMapScroll.ScrollPosition);
    }
    
    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        // Called every frame so the next-life countdown text stays current.
        UpdateLives();

        if (mNeedToUpdateGold)
        {
            UpdateGold();
        }

        if (DoShowTap)
        {
            // Time.deltaTime is the frame time in seconds, so the countdown is independent of
            // frame rate.
            mShowTapTimer -= Time.deltaTime;

            if (mShowTapTimer <= 0.0f)
            {
                // The timer is reset to the full interval instead of carrying over the overshoot,
                // so intervals may run slightly longer than 3 seconds.
                mShowTapTimer = cTimeBetweenTaps;
                ShowLevelTap(mShowTapForLevel);
            }
        }
    }

    protected void UpdateGold()
    {
        if (mGoldText != null)
        {
            // Also the PlayerGoldChangedEvent handler; it animates the label to the current gold
            // over 0.2 seconds.
            mGoldText.SetNumber(FApp.PlayerData.Gold, 0.2f);
            mNeedToUpdateGold = false;
        }
        else
        {
            mNeedToUpdateGold = true;
        }
    }

    protected void UpdateLives()
    {
        if (AllowUpdates)
        {
            mLivesText.Text = FApp.PlayerData.Lives.ToString();

            // For example, 125 seconds gives min = 2 and sec = 5, which are passed to the
            // localized NextLifeInMinSec format. A value of zero or less means no life is pending:
            // the text is cleared and the plus sign is removed.
            int secondsToNextLife = FApp.PlayerData.SecondsToNextLife();

            if (secondsToNextLife <= 0)
            {
                mNextLifeText.Text = string.Empty;
                mRefillLivesButton.RemoveChild(mAddLivesText);
            }
            else
            {
                mRefillLivesButton.AddChild(mAddLivesText);
                
                int min = secondsToNextLife / 60;
                int sec = secondsToNextLife % 60;
                
                mNextLifeText.Text = FLoc.Format("NextLifeInMinSec", min, sec);
            }
        }
    }
    
    protected void HandleBackButton(FUIButton button, FTouch touch)
    {
        // The home button pops this page and then pushes the main menu, so the map is left even
        // though the menu may already be lower in the stack.
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PopPage(this);

        FApp.HUD.PushPage(FApp.HUD.PageMainMenu);
    }
    
    public override bool HandleAndroidBackButton()
    {
        // Block this when in forced flow
        if (InForcedFlow)
        {
            // Both branches return true. During the forced flow nothing else happens, so the
            // player has to finish the flow through the upgrade button.
            return true;
        }
        
        FApp.HUD.PopPage(this);
        
        FApp.HUD.PushPage(FApp.HUD.PageMainMenu);
        return true;
    }
    
    protected override void OnCompleteTransitionIn(AbstractGoTween tween)
    {
        // Once the map is fully shown, the pages under it are removed and any game world still
        // alive is destroyed.
        FApp.HUD.RemovePagesUnder(this);
        
        AllowUpdates = true;
        
        if (FApp.World != null)
        {
            FApp.DestroyWorld();
        }

        AutoPopRequests();

        // Show the "tap on levels" object
        if (FApp.PlayerData != null && (FApp.PlayerData.Stars == 0))
        {
            // The hint timer starts at 0 so the first tap hint appears on the next frame.
            DoShowTap = true;
            mShowTapTimer = 0;
            mShowTapForLevel = "Map001";
        }
        else
        {
            DoShowTap = false;
        }

        // Check for starter pack
        if (CheckForStarterPack)
        {
            FApp.PlayerData.CheckForStarterPack();
        }
    }
    
    /// <summary>
    /// Does nothing when the map has no button with the given name.
    /// </summary>
    public void ShowLevelTap(string level = "Map001")
    {        
        FMapLevelGridButton gridButton = mMap.GetLevelButton(level);
        if (gridButton != null)
        {
            ShowTap(gridButton.Position, mMap, true);
        }
    }
    
    protected void AutoPopRequests()
    {
        // Don't auto pop requests to handle other flows better
        if (FConfig.DontAutoPopRequests)
        {
            // With the config switch on this returns at once; otherwise the only effect is
            // clearing CheckForEpisodeRequests.
            return;
        }
        
        if (CheckForEpisodeRequests)
        {
            CheckForEpisodeRequests = false;
        }
    }
    
    public override bool TransitionOut()
    {
        // The collider is attached before the out-animation starts, and OnCompleteTransitionOut
        // detaches it.
        AddChild(mLoadingCollider);
        TransitionOut(mDialog);
        return true;
    }
    
    protected override void OnCompleteTransitionOut(AbstractGoTween tween)
    {
        base.OnCompleteTransitionOut(tween);
        
        RemoveChild(mLoadingCollider);
    }
    
    public override int ClearPopups(FNode dismissingNode = null, bool force = false)
    {
        int closed = base.ClearPopups(dismissingNode, force);
        // The forced popup reference is cleared whenever popups are cleared, whether or not the
        // base call closed any.
        mForcedUpgradePopup = null;

        return closed;
    }
    
    protected void HandleUpgradesButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        // The upgrades page is pushed before the forced-flow branch, so PageUpgrades is already
        // pushed when it receives TriggerForcedFlow or SetListAndTabForItem.
        FApp.HUD.PushPage(FApp.HUD.PageUpgrades);
        ClearPopups();
        if (InForcedFlow)
        {
            if (TriggerForcedFlow == ForcedFlowStates.FirstForcedFlow)
            {
                FApp.HUD.PageUpgrades.TriggerForcedFlow();
            }
            else if (TriggerForcedFlow == ForcedFlowStates.NormalFlow)
            {
                FApp.HUD.PageUpgrades.SetListAndTabForItem(ForcedFlowUpgradeItem, true);
            }
            
            // Ending the flow here re-enables the Android back button, removes the grey tint and
            // stops the button flash started by the forced popup.
            InForcedFlow = false;
            
            DarkenForUpgradeFlow(false);
            mUpgradeButton.ClearFlash();
        }
    }

    protected void HandleStoreButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageStore);
        ClearPopups();
    }
    
    protected void HandleRequestButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.ShowRequests();
    }
    
    protected void HandleRefillLivesButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        bool doIAP = true;
        // The purchase path is skipped only when the player still has lives and no lives purchase
        // is available; with zero lives it is always taken.
        if (FApp.PlayerData.Lives > 0 && !FPageGetLives.HaveIAPAvailableToBuy())
        {
            doIAP = false;
        }
        
        if (doIAP)
        {
            // Purchases go through only when Production_Unlock is set; otherwise the player gets a
            // localized notice dialog instead. Refresh hides the store button under the same
            // condition.
            if (!FApp.PlayerData.Production_Unlock)
            {                                                                                                   
                FApp.HUD.OpenOkDialog(FLoc.GetString("YODO1.NoPay.Lives.Title"), FLoc.Format("YODO1.NoPay"), null, FPageOkDialog.Styles.Normal, TransitionStyles.Fade);
            }
            else
            {
                FYodo1PayCallback.Yodo1Pay("storelives", "com.example.game.storelives");
            }
        }
    }

    protected void HandleGoldIconButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        
        // Uses the same Production_Unlock gate and notice dialog as the refill-lives button, but
        // with the gold product identifiers.
        if (!FApp.PlayerData.Production_Unlock)
        {
            FApp.HUD.OpenOkDialog(FLoc.GetString("YODO1.NoPay.Lives.Title"), FLoc.Format("YODO1.NoPay"), null, FPageOkDialog.Styles.Normal, TransitionStyles.Fade);
        }
        else
        {
            FYodo1PayCallback.Yodo1Pay("miniproduction", "com.example.game.miniproduction");
        }
    }
    
    protected void HandleSpecialOfferButton(FUIButton button, FTouch touch)
    {
    }
    
    protected void HandleBackgroundPress(FUICollider button, FTouch touch)
    {
        // TouchStartChildNode is the map node under the start of the press. A press on empty map
        // with popups open plays the whoosh and clears them; a press on a node outside every popup
        // clears them silently. A press inside a popup, or on empty map with no popups, does
        // nothing.
        FNode child = mMapScroll.TouchStartChildNode;
        
        if (((child == null) && HasPopups()) || 
            ((child != null) && !HasPopupsThatContain(child)))
        {
            if (child == null)
            {
                FApp.SoundManager.PlaySoundSet("UIWhooshDown");
            }

            ClearPopups();
        }
    }
    
    public bool AnimateToNextLevel()
    {
        // Moves from the current level ID to ID + 1; for example, from 7 it animates to 8 and
        // opens that level's popup. It returns false if no level is focused or either level does
        // not exist.
        if (mCurrentLevelID < 0)
        {
            return false;
        }
        
        FCampaignLevel oldLevel = FApp.CampaignManager.GetLevel(mCurrentLevelID);
        if (oldLevel == null)
        {
            return false;
        }
        
        FCampaignLevel newLevel = FApp.CampaignManager.GetLevel(oldLevel.ID + 1);
        if (newLevel == null)
        {
            return false;
        }
        
        return AnimateFromLevelToLevel(oldLevel, newLevel, true, 1.0f);
    }

    public FMapLevelGridButton GetPrevLevelButton(FMapLevelGridButton button)
    {
        if (mMap == null)
        {
            return null;
        }
        return mMap.GetPrevLevelButton(button);
    }

    public FMapLevelGridButton GetLevelButton(string levelName)
    {
        if (mMap == null)
        {
            return null;
        }
        return mMap.GetLevelButton(levelName);
    }

    /// <summary>
    /// Snaps instantly to level a through FocusOnLevel and then tweens the scroll over time seconds
    /// to center level b. mCurrentLevelID becomes b's ID before the rate-app check, so it has
    /// already advanced even when the call returns false there.
    /// </summary>
    public bool AnimateFromLevelToLevel(FCampaignLevel a,
                                        FCampaignLevel b,
                                        bool popupLevelDialog,
                                        float time = 1.0f)
    {
        if (a == null || b == null)
        {
            return false;
        }

        if (FocusOnLevel(a) == false)
        {
            return false;
        }

        FMapLevelGridButton gridButton = mMap.GetLevelButton(b.Name);
        if (gridButton == null)
        {
            return false;
        }

        mCurrentLevelID = b.ID;

        // While the rate-app page is on stage, no scroll animation or popup is started.
        if (FApp.HUD.PageRateApp.OnStage != false)
        {
            return false;
        }
                
        // GoKit tweens the ScrollPosition property by name, with quadratic easing at both ends.
        Vector2 pos = mMapScroll.GetScrollPositionForCentering(gridButton.Position);
        GoTweenConfig scrollConfig = new GoTweenConfig()
                .vector2Prop("ScrollPosition", pos)
                .setEaseType(GoEaseType.QuadInOut);
        
        if (popupLevelDialog)
        {
            // The forced flow or level popup starts only once the scroll has finished, so the
            // popup opens over a settled map.
            scrollConfig.onComplete(delegate(AbstractGoTween tween)
            {
                CheckForcedFlow(tween, b);
            });
        }

        GoTween scrollTween = new GoTween(mMapScroll, time, scrollConfig);
        GoTweenChain moveAnim = new GoTweenChain();
        moveAnim.append(scrollTween);
        moveAnim.play();

        return true;
    }

    /// <summary>
    /// When an episode unlocks, this scrolls to the episode's button over one second and then runs
    /// its timeline: the win sound and a firework at 1.0s, more fireworks at 1.45s and 1.9s, the
    /// scroll to the new level at 3.4s and Refresh at 4.4s. The scroll action runs on mMapScroll
    /// while the sequence runs on the button, so the two run in parallel.
    /// </summary>
    public void EpisodeUnlocked()
    {
        FCampaignLevel newLevel = FApp.CampaignManager.GetLevel(FApp.PlayerData.CurrentLevel);
        
        if (newLevel == null)
        {
            return;
        }
        
        FCampaignEpisode episode = FApp.CampaignManager.GetEpisode(newLevel.EpisodeID);
        
        if (episode == null)
        {
            return;
        }
        
        FMapLevelGridButton node = mMap.GetLevelButton(episode.Name);
        
        // Nothing animates when no level exists at CurrentLevel - 1.
        FCampaignLevel oldLevel = FApp.CampaignManager.GetLevel(FApp.PlayerData.CurrentLevel - 1);
        
        if (oldLevel == null)
        {
            return;
        }
        
        Vector2 target = mMapScroll.GetScrollPositionForCentering(node.Position);

        float deadTime = 1.0f;
        float fanfareTime = 0.45f;

        FNodeActionTweenPropertyToVector2 moveScroll = new FNodeActionTweenPropertyToVector2(deadTime, "ScrollPosition", target, GoEaseType.QuadInOut);
        mMapScroll.AddAction(moveScroll);

        FNodeActionSequence seq = new FNodeActionSequence(
            new FNodeActionDelay(deadTime),
            new FNodeActionCallMethod(delegate()
            {
                FApp.SoundManager.PlaySoundSet("FinishWin");
            }),
            new FNodeActionCallMethod(delegate()
            {
                EpisodeFanfare(node);
            }),
            new FNodeActionDelay(fanfareTime),
            new FNodeActionCallMethod(delegate()
            {
                EpisodeFanfare(node);
            }),
            new FNodeActionDelay(fanfareTime),
            new FNodeActionCallMethod(delegate()
            {
                EpisodeFanfare(node);
            }),
            new FNodeActionDelay(1.5f), 
            new FNodeActionCallMethod(delegate()
            {
                EpisodeAnimation(newLevel);
            }),
            new FNodeActionDelay(1.0f), 
            new FNodeActionCallMethod(Refresh)
        );
        node.AddAction(seq);
    }
    
    /// <summary>
    /// Called three times, 0.45 seconds apart, by the sequence that EpisodeUnlocked builds.
    /// </summary>
    protected void EpisodeFanfare(FMapLevelGridButton episode)
    {
        // The firework goes up at the episode button's own point on the stage.
        FApp.HUD.CreateFirework(episode.LocalToStage(Vector2.zero), "Prefabs/FX/FXGiftBoxGeneric");
        FApp.SoundManager.PlaySoundSet("Firework");
    }

    protected void EpisodeAnimation(FCampaignLevel newLevel)
    {
        // Returns without scrolling or changing mCurrentLevelID when the level has no button on
        // the map.
        FMapLevelGridButton node = mMap.GetLevelButton(newLevel.Name);
        
        if (node == null)
        {
            return;
        }
        
        float time = 1.0f;

        Vector2 pos = mMapScroll.GetScrollPositionForCentering(node.Position);
        GoTweenConfig scrollConfig = new GoTweenConfig()
                .vector2Prop("ScrollPosition", pos)
                .setEaseType(GoEaseType.QuadInOut);

        GoTween scrollTween = new GoTween(mMapScroll, time, scrollConfig);
        GoTweenChain moveAnim = new GoTweenChain();
        moveAnim.append(scrollTween);
        moveAnim.play();

        // Unlike AnimateFromLevelToLevel, this opens no popup and skips the forced-flow check; it
        // only scrolls and records the new current level.
        mCurrentLevelID = newLevel.ID;
    }

    protected void OpenLevelPopup(AbstractGoTween tween, FCampaignLevel level)
    {
        if (level == null)
        {
            return;
        }
        
        FMapLevelGridButton node = null;
        
        FCampaignEpisode episode = FApp.CampaignManager.GetEpisodeForLevel(level.Name);
        
        // While a level's episode is still locked, the popup opens on the episode button instead
        // of the level button.
        if (episode != null &&
            !FApp.PlayerData.IsEpisodeUnlocked(episode.Name))
        {
            node = mMap.GetLevelButton(episode.Name);
        }
        else
        {        
            node = mMap.GetLevelButton(level.Name);
        }
        
        if (node == null)
        {
            return;
        }
        
        // The popup is shown with a zero offset from the button.
        node.ShowPopup(true, Vector2.zero, true);
    }

    public bool FocusOnLevel(FCampaignLevel level)
    {
        if (level == null || mMapScroll == null)
        {
            return false;
        }
        
        FMapLevelGridButton node = mMap.GetLevelButton(level.Name);

        if (node == null)
        {
            return false;
        }

        // The scroll snaps without a tween. When the level has no button, the method returns false
        // earlier and mCurrentLevelID is left unchanged.
        Vector2 newScrollPosition = mMapScroll.GetScrollPositionForCentering(node.Position);
        mMapScroll.SetScrollPosition(newScrollPosition);

        mCurrentLevelID = level.ID;
        return true;
    }

    public bool FocusOnPosition(Vector2 position)
    {
        if (mMapScroll == null)
        {
            return false;
        }

        mMapScroll.SetScrollPosition(position);
        return true;
    }

    public override void Refresh()
    {
        base.Refresh();

        // Gold is not written here; the flag makes HandleUpdate push it on the next frame.
        mNeedToUpdateGold = true;
        
        mStarCountText.Text = FApp.PlayerData.Stars.ToString();
               
        if (mUpgradeCountBackground != null && mUpgradeCount != null)
        {
            string noCategory = string.Empty;
            int count = FUpgradeManager.GetAvailableAndAffordableUpgradeCount(noCategory);
            // A count of zero or less hides the badge. Counts above 99 widen the badge to 74 units
            // (150 gets the wide badge, while 42 gets 64 units), because the number has three or
            // more digits.
            if (count <= 0)
            {
                mUpgradeCountBackground.Visible = false;
                mUpgradeCount.Visible = false;
            }
            else
            {
                if (count > 99)
                {
                    mUpgradeCountBackground.AddSimpleConstraintX(74, null, Sides.Right, Sides.CenterX, -20, ScaleControls.Unbound);
                }
                else
                {
                    mUpgradeCountBackground.AddSimpleConstraintX(64, null, Sides.Right, Sides.CenterX, -18, ScaleControls.Unbound);
                }
                mUpgradeCountBackground.AddSimpleConstraintY(64, null, Sides.Top, Sides.CenterY, -10, ScaleControls.Unbound);
                mUpgradeCount.AddSimpleConstraintX(64, mUpgradeCountBackground, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Unbound);
                mUpgradeCount.AddSimpleConstraintY(64, mUpgradeCountBackground, Sides.CenterY, Sides.CenterY, 0, ScaleControls.Unbound);
                mUpgradeCountBackground.Visible = true;
                mUpgradeCount.Visible = true;
                
                mUpgradeCount.Text = count.ToString();
                // The button re-resolves its children so the badge picks up its new constraints at
                // once.
                mUpgradeButton.ResizeChildren();
            }
        }
        
        UpdateRequests();
        
        if (!FApp.PlayerData.Production_Unlock)
        {
            // The store button is shown only when Production_Unlock is set, matching the gate in
            // the purchase handlers.
            mHUDBar.RemoveChild(mStoreButton);
        }
        else
        {
            mHUDBar.AddChild(mStoreButton);
        }

        if (RefreshEvent != null)
        {
            RefreshEvent();
        }
    }

    public void UpdateRequestsAction()
    {
        UpdateRequests();
        // AutoPopRequests clears this flag again unless FConfig.DontAutoPopRequests is set, so the
        // flag stays on only in that case.
        CheckForEpisodeRequests = true;
        AutoPopRequests ();
    }

    public void UpdateRequests()
    {
        // Layout re-adds the request and FB buttons on every call, and this branch removes them
        // again while not logged in. Because Refresh calls this method, the logged-out state holds
        // after every layout.
        if (!FComboServer.IsLoggedIn())
        {
            mHUDBar.RemoveChild(mRequestButton);
            mHUDBar.RemoveChild(mFBButton);
            mRequestCount.Visible = false;
            return;
        }

        if (mRequestCount == null)
        {
            return;
        }
        mHUDBar.ResizeChildren();
    }
    
    public void BounceMail()
    {
        // Animations requests bounce
        Vector2 point = new Vector2(mRequestButton.Position.x, mRequestButton.Position.y);
        Vector2 ptUp = new Vector2(mRequestButton.Position.x, mRequestButton.Position.y + 15);
        Vector2 ptHalfUp = new Vector2(mRequestButton.Position.x, mRequestButton.Position.y + 8);
        GoEaseType ease = GoEaseType.SineInOut;

        FNodeActionSequence bounceUp =
            new FNodeActionSequence(new FNodeActionTweenPropertyToVector2(0.2f, "Position", ptUp, ease),
                new FNodeActionTweenPropertyToVector2(0.2f, "Position", point, ease),
                new FNodeActionTweenPropertyToVector2(0.2f, "Position", ptHalfUp, ease),
                new FNodeActionTweenPropertyToVector2(0.3f, "Position", point, ease));

        mRequestButton.AddAction(bounceUp);
    }

    // Forced Upgrade Flow

    protected void TriggerForcedUpgradeFlow()
    {
        // Runs as the OK callback of the dialogs that StartForcedUpgradeFlow opens. Other popups
        // are cleared first so the forced popup is the only one on the map.
        ClearPopups();

        FApp.SoundManager.PlaySoundSet("UIMenuRise");

        DarkenForUpgradeFlow(true);
        
        // The popup is started with the HUD bar. If none is created, the method returns with the
        // map still darkened and InForcedFlow still false.
        mForcedUpgradePopup = StartPopup(mHUDBar);
        
        if (mForcedUpgradePopup == null)
        {
            return;
        }

        // No timeout and modal, so the popup stays until the upgrade button's ClearPopups call.
        // FlashNode below makes the upgrade button flash, and HandleUpgradesButton clears that
        // flash.
        mForcedUpgradePopup.DoTimeout = false;
        mForcedUpgradePopup.Modal = true;
        mForcedUpgradePopup.DoForcedFlowButtonLayout = true;
        HUDBarForce(UpgradeButton);

        // The popup text is attached to the upgrade button at mForcedPopupOffset, using localized
        // title and body strings.
        mForcedUpgradePopup.SetString(UpgradeButton, 
                                      true, 
                                      mForcedPopupOffset,
                                      FLoc.GetString("ForcedUpgradePopupTitle"), 
                                      FLoc.GetString("ForcedUpgradePopupBody"), 
                                      string.Empty, 
                                      true, 
                                      false);

        mForcedUpgradePopup.FlashNode = true;
        FinishPopup(mForcedUpgradePopup);
        
        // Setting this blocks the Android back button and makes the next upgrade-button press open
        // the upgrades page with the chosen item.
        InForcedFlow = true;
    }

    public void StartForcedUpgradeFlow(bool force = false)
    {
        // Does nothing when the item has no category, because the dialog needs the category's
        // visual.
        if (ForcedFlowUpgradeItem.Category == null)
        {
            return;
        }
        
        if (TriggerForcedFlow == ForcedFlowStates.FirstForcedFlow)
        {        
            // In the first flow the player receives gold equal to the item's cost and the item is
            // unlocked before the dialog opens; this branch does not increase
            // NumTimesInUpgradeFlow.
            FApp.PlayerData.EarnGold(ForcedFlowUpgradeItem.Cost);
            ForcedFlowUpgradeItem.Unlock();
            FApp.HUD.OpenVisualOKDialog(ForcedFlowUpgradeItem.Category.VisualDefinition,
                                        string.Empty,
                                        FLoc.GetString("ForcedUpgradeDialogTitle"),
                                        FLoc.Format("ForcedUpgradeDialogBody", ForcedFlowUpgradeItem.Cost.ToString()),
                                        TriggerForcedUpgradeFlow);
        }
        else if (force || (FApp.PlayerData.NumTimesInUpgradeFlow < FPlayerData.MaxNumTimesInFullUpgradeFlow))
        {
            FApp.HUD.OpenVisualOKDialog(ForcedFlowUpgradeItem.Category.VisualDefinition,
                                        string.Empty,
                                        FLoc.Format("GenericForcedUpgradeDialogTitle", ForcedFlowUpgradeItem.VisibleName),
                                        FLoc.Format("GenericForcedUpgradeDialogBody", ForcedFlowUpgradeItem.Category.VisibleName, ForcedFlowUpgradeItem.Details),
                                        TriggerForcedUpgradeFlow);

            FApp.PlayerData.NumTimesInUpgradeFlow += 1;
        }
    }

    public void SetupForForcedUpgradeFlow(FUpgrade upgrade)
    {
        // An upgrade the player already owns leaves the flow state unchanged.
        if (!upgrade.IsOwned())
        {
            TriggerForcedFlow = ForcedFlowStates.FirstForcedFlow;
            
            ForcedFlowUpgradeItem = upgrade;
            FApp.HUD.PageUpgrades.ForcedFlowUpgradeItem = upgrade;
        }
    }
    
    public FUpgrade TestForForcedUpgradeFlow()
    {
        // Returns null and changes nothing when no upgrade is both available and affordable.
        FUpgrade upgrade = FUpgradeManager.GetRandomAvailableAndAffordableUpgrade();
        if (upgrade != null)
        {
            TriggerForcedFlow = ForcedFlowStates.NormalFlow;
            
            ForcedFlowUpgradeItem = upgrade;
            FApp.HUD.PageUpgrades.ForcedFlowUpgradeItem = upgrade;
            
            // Make it as viewed here so the NEW tag doesn't appear in the upgrades pages
            FApp.PlayerData.MakeUpgradeViewed(upgrade.Name);
        }
        return upgrade;
    }
    
    public void TriggerGenericFlow()
    {
        if (ForcedFlowUpgradeItem.Category == null)
        {
            return;
        }
        
        // Clears the flow state and opens the same generic dialog without a callback, so no forced
        // popup or darkening follows and the flow count is not increased.
        TriggerForcedFlow = ForcedFlowStates.None;
        
        FApp.HUD.OpenVisualOKDialog(ForcedFlowUpgradeItem.Category.VisualDefinition,
                                    string.Empty,
                                    FLoc.Format("GenericForcedUpgradeDialogTitle", ForcedFlowUpgradeItem.VisibleName),
                                    FLoc.Format("GenericForcedUpgradeDialogBody", ForcedFlowUpgradeItem.Category.VisibleName, ForcedFlowUpgradeItem.Details));
    }

    public void CheckForcedFlow(AbstractGoTween tween, FCampaignLevel level)
    {
        // Called when the scroll tween of AnimateFromLevelToLevel completes. Once
        // NumTimesInUpgradeFlow reaches the maximum, TriggerGenericFlow runs instead, even in the
        // FirstForcedFlow state.
        if (TriggerForcedFlow != ForcedFlowStates.None)
        {
            if (FApp.PlayerData.NumTimesInUpgradeFlow < FPlayerData.MaxNumTimesInFullUpgradeFlow)
            {
                StartForcedUpgradeFlow(false);
            }
            else
            {
                TriggerGenericFlow();
            }
        }
        else
        {
            bool showPopup = true;
            
            // Don't show during starter pack
            bool didStarterPack = FApp.PlayerData.CheckForStarterPack();
            if (didStarterPack)
            {
                showPopup = false;
            }
            
            if (showPopup)
            {
                OpenLevelPopup(tween, level);
            }
        }
    }
    
    /// <summary>
    /// Applies the tint to the map, life panel, HUD background and the back, store, request and FB
    /// buttons. The upgrade button, its leaves and the star count are left out, so they keep full
    /// colour during the flow.
    /// </summary>
    protected void DarkenForUpgradeFlow(bool darken)
    {
        Color color = darken ? darkenColor : Color.white;
        mMapScroll.Color = color;
        mLifePanel.Color = color;
        mHUDBarBackground.Color = color;
        mBackButton.Color = color;
        mStoreButton.Color = color;
        mRequestButton.Color = color;
        mFBButton.Color = color;
    }
}
