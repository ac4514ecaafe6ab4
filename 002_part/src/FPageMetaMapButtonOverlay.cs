/*
 * Builds and maintains a modal level-info dialog over the meta map, with a title, a star rating, a
 * lock notice, a horizontal score list, a play/replay button or a close button, and a logged-out
 * panel that shows the stored local score. Layout creates each widget only once (null-checked) but
 * re-applies its constraints on every call, so it can be rerun for any style. HandleResize re-lays
 * the score list and then calls UpdateDialogData, which sets colours, title and button text from
 * campaign and player data and calls CheckVisibility to attach or detach buttons and stars. Lock
 * state is never cached: IsLevelLocked, UpdateDialogData and CheckVisibility each re-query
 * FApp.CampaignManager and FApp.PlayerData. LevelName and LevelStartDialog must be set before
 * Layout runs, because the dialog size and the visibility of widgets depend on them.
 */
using System;
using UnityEngine;

public class FPageMetaMapButtonOverlay : FUIPage
{
    /// <summary>
    /// Full-screen collider behind the dialog, sized to the screen in Layout; a press anywhere on
    /// it closes the page through HandlePress.
    /// </summary>
    protected FUICollider mBackground;
    /// <summary>
    /// Root of the dialog that TransitionIn and TransitionOut animate; every widget hangs off it or
    /// off mDialogBackground, which is itself a child of it.
    /// </summary>
    protected FNode mDialog;
    protected FSprite mFade;

    protected FMapLevelGridTiledSprite mTopPattern;
    protected FLabel mTitle;
    protected FLabel mNoScoresText;

    /// <summary>
    /// Dialog size in the normal case; LayoutNotConnected also uses it for its container and lock
    /// offsets.
    /// </summary>
    protected Vector2 cDialogSize = new Vector2(610, 480);
    /// <summary>
    /// Used only when the level is locked and LevelStartDialog is true; the extra 85 pixels of
    /// height (565 against 480) leave room for the lock icon and text along the bottom.
    /// </summary>
    protected Vector2 cDialogSizeLocked = new Vector2(610, 565);

    protected FSlicedSprite mDialogBackground;

    protected FUIButton mBackButton;

    protected FSprite mActionButtonLeafLeft;
    protected FSprite mActionButtonLeafRight;
    protected FUIButton mActionButton;

    protected FUIButton mCloseButton;

    protected FNode mScoreListContainer;
    protected FSlicedSprite mScoreListBackground;
    protected FUIScrollList mScoreScrollList;
    /// <summary>
    /// The starting 10x10 is replaced in Layout before the scroll list is created. With a 610-wide
    /// background the list box is 549 x 320 and this viewport becomes 539 x 320.
    /// </summary>
    protected Vector2 mScoreScrollListSize = new Vector2(10, 10);
    /// <summary>
    /// Size of one score panel; its height also sets the height of the no-scores text box and, plus
    /// 20, the height of the list box.
    /// </summary>
    protected Vector2 mScoreScrollListItemSize = new Vector2(180, 300);

    protected FLabel mLockedLevelText;
    protected FSprite mStars;
    protected FSprite mLock;

    protected FSprite mSpinner;

    /// <summary>
    /// Gates the logged-out variant: while false, the lock icon and text on the main dialog stay
    /// detached, LayoutNotConnected builds its own panel, and UpdateDialogData detaches the score
    /// list and stops the spinner.
    /// </summary>
    protected bool mLoggedIn = false;

    protected FNode mNotConnectedContainer;
    protected FLabel mNotConnectedScoreHeader;
    protected FLabel mNotConnectedLockedLevelText;
    protected FLabel mNotConnectedScore;
    protected FSprite mNotConnectedLock;
    protected FUIButton mConnectButton;

    protected FLabel mConnectedDescText;

    /// <summary>
    /// Background sprite names for the two modes; UpdateDialogData swaps between them on every
    /// call, while Layout only creates the sprite with the level-start one.
    /// </summary>
    protected string cLevelStartBackground = "DialogBG01.png";
    protected string cNonLevelStartBackground = "DialogBG02.png";
    /// <summary>
    /// These six colours are filled in by the constructor and applied by UpdateDialogData depending
    /// on LevelStartDialog.
    /// </summary>
    protected Color cLevelStartScoreBackgroundColor;
    protected Color cLevelStartTopPatternColor;
    protected Color cLevelStartTitleColor;
    protected Color cNonLevelStartScoreBackgroundColor;
    protected Color cNonLevelStartTopPatternColor;
    protected Color cNonLevelStartTitleColor;

    /// <summary>
    /// Sets the transition timing, with a slower ease-out on the way in (0.35 s) and a quicker
    /// ease-in on the way out (0.15 s), turns on darkening of lower pages, and defaults to the
    /// level-start mode with the no-scores text hidden.
    /// </summary>
    public FPageMetaMapButtonOverlay(string name) : base(name)
    {
        TransitionDialogInEaseType = GoEaseType.ExpoOut;
        TransitionDialogOutEaseType = GoEaseType.SineIn;
        TransitionDialogInTime = 0.35f;
        TransitionDialogOutTime = 0.15f;

        TransitionFadeInTime = 0.35f;
        TransitionFadeOutTime = 0.15f;

        DarkenLowerPages = true;

        ShowNoScoresText = false;
        ShowFriendsOnThisLevel = false;

        LevelStartDialog = true;

        cLevelStartScoreBackgroundColor = FUtil.FromHex(this.Color, "78ADD5");
        cLevelStartTopPatternColor = FUtil.FromHex(this.Color, "FFD16C7F");
        cLevelStartTitleColor = FLoc.GetFontColor("DialogBG01.DefaultTitle");

        cNonLevelStartScoreBackgroundColor = FUtil.FromHex(this.Color, "F2F1AB");
        cNonLevelStartTopPatternColor = FUtil.FromHex(this.Color, "266DA826");
        cNonLevelStartTitleColor = FUtil.FromHex(this.Color, "FFFFFF");
    }

    public string LevelName { get; set; }

    /// <summary>
    /// Records whether mNoScoresText should be attached: Layout reads it, UpdateDialogData clears
    /// it, and the timeout and failure paths set it.
    /// </summary>
    protected bool ShowNoScoresText { get; set; }
    public bool ShowFriendsOnThisLevel { get; set; }

    public bool LevelStartDialog { get; set; }

    /// <summary>
    /// Chooses a scale-and-position transition that comes in at the centre and leaves 400 pixels to
    /// the right, then runs Layout once in portrait so that every widget exists before HandleResize
    /// or UpdateDialogData dereferences it.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        DarkenLowerPages = true;

        TransitionStyle = TransitionStyles.ScalePosition;
        TransitionInPosition = new Vector2(0, 0);
        TransitionOutPosition = new Vector2(400, 0);

        Layout(LayoutStyles.PhonePortrait);
    }

    /// <summary>
    /// Builds or re-constrains every widget against the current dialog size. ResizeChildren runs
    /// midway so the background extents are valid when the score list is sized, and again at the
    /// end after the list changes. CheckVisibility then removes whichever of the action or close
    /// buttons does not apply.
    /// </summary>
    public override void Layout(LayoutStyles style)
    {
        base.Layout(style);

        if (mBackground == null)
        {
            mBackground = new FUICollider("MetaMapButtonOverlayCollider", acceptTransparency: false);
            // Subscribed only when the collider is created, so repeated Layout calls do not stack
            // handlers.
            mBackground.SignalPress += HandlePress;
        }
        mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX,
                                            FNode.Sides.CenterX, 0, FNode.ScaleControls.IgnoreScale);
        mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY,
                                            FNode.Sides.CenterY, 0, FNode.ScaleControls.IgnoreScale);
        AddChild(mBackground);

        // Read once per layout; both the taller dialog size and the lock widgets depend on it.
        bool levelIsLocked = IsLevelLocked();
        Vector2 dialogSize = cDialogSize;
        if (levelIsLocked && LevelStartDialog)
        {
            dialogSize = cDialogSizeLocked;
        }

        if (mDialog == null)
            mDialog = new FNode("MetaMapButtonOverlay");
        mDialog.AddSimpleConstraintX(dialogSize.x, null, FNode.Sides.CenterX,
                                        FNode.Sides.CenterX, 0, FNode.ScaleControls.IgnoreScale);
        mDialog.AddSimpleConstraintY(dialogSize.y, null, FNode.Sides.CenterY,
                                        FNode.Sides.CenterY, 0, FNode.ScaleControls.IgnoreScale);
        AddChild(mDialog);

        if (mDialogBackground == null)
        {
            mDialogBackground = new FSlicedSprite(cLevelStartBackground);
        }
        mDialogBackground.AddSimpleConstraintX(dialogSize.x, null, FNode.Sides.CenterX,
                                                FNode.Sides.CenterX, 0, FNode.ScaleControls.IgnoreScale);
        mDialogBackground.AddSimpleConstraintY(dialogSize.y, null, FNode.Sides.CenterY,
                                                FNode.Sides.CenterY, 0, FNode.ScaleControls.IgnoreScale);
        mDialog.AddChild(mDialogBackground);

        if (mTopPattern == null)
        {
            mTopPattern = new FMapLevelGridTiledSprite();
            mTopPattern.Color = cLevelStartTopPatternColor;
            mTopPattern.Angle = 90;
        }
        // Fits a whole number of pattern tiles across the dialog and then stretches them to fill
        // it exactly. For a 610-wide dialog, patternSize is 590, 590 / 216 truncates to 2 tiles,
        // and tileWidth becomes 295.
        float tileWidth = 216;
        float patternSize = dialogSize.x - 20;
        int tiles = (int)(patternSize / tileWidth);
        tileWidth = patternSize / tiles;

        // Background pattern.
        mTopPattern.ClearBackground();
        // The pattern is a 1 x tiles grid, 65 high. The sprite was given a 90-degree angle when it
        // was created.
        mTopPattern.SetBackground("DialogPattern.png", 65, tileWidth,
                                    new Vector2(1, tiles));
        // The offset moves the grid so that its first tile starts at the left edge. With 590 and
        // 295 that gives -295 + 147.5 = -147.5.
        mTopPattern.AddSimpleConstraintX(patternSize, null,
                                            FNode.Sides.CenterX, FNode.Sides.CenterX,
                                            (patternSize * -0.5f) + (tileWidth * 0.5f), FNode.ScaleControls.IgnoreScale);
        mTopPattern.AddSimpleConstraintY(65, null, FNode.Sides.Top,
                                         FNode.Sides.Top, -20, FNode.ScaleControls.IgnoreScale);
        mDialogBackground.AddChild(mTopPattern);

        // Title.
        if (mTitle == null)
        {
            mTitle = new FLabel("MMBOTitle", "DimboBody", string.Empty);
            mTitle.Color = cLevelStartTitleColor;
            mTitle.PointSize = 48.0f;
            // The title starts at 48 points and shrinks down to 14 to fit its 460-wide box, so
            // long level names stay on the dialog.
            mTitle.ShrinkToFitContainer(true, 48.0f, 14.0f);
        }
        mTitle.AddSimpleConstraintX(460, mDialogBackground, FNode.Sides.CenterX,
                                        FNode.Sides.CenterX, (0), FNode.ScaleControls.IgnoreScale);
        mTitle.AddSimpleConstraintY(65, mDialogBackground, FNode.Sides.Top,
                                        FNode.Sides.Top, -20, FNode.ScaleControls.IgnoreScale);
        mDialog.AddChild(mTitle);

        // This text is displayed in the scroll list if there are no scores to show.
        if (mNoScoresText == null)
        {
            mNoScoresText = new FLabel("MMBONoScores", "DimboBody", string.Empty);
            mNoScoresText.Color = Color.white;
            mNoScoresText.PointSize = 36.0f;
            mNoScoresText.ShrinkToFitContainer(true, 36.0f, 14.0f);
            mNoScoresText.ClipAndWrap(true);
        }
        // The message depends on reachability at layout time; TurnOffSpinner and ScoresFailed
        // rewrite it later when a request ends.
        if (IsInternetReachable())
            mNoScoresText.Text = FLoc.GetString("NoScoresAvailable");
        else
            mNoScoresText.Text = FLoc.GetString("NoScoresAvailableNoInternet");
        mNoScoresText.AddSimpleConstraintX(440, mDialogBackground,
                                        FNode.Sides.CenterX, FNode.Sides.CenterX, (0), FNode.ScaleControls.IgnoreScale);
        mNoScoresText.AddSimpleConstraintY(mScoreScrollListItemSize.y, mDialogBackground, FNode.Sides.CenterY,
                                        FNode.Sides.CenterY, 0, FNode.ScaleControls.IgnoreScale);
        // If nothing is loaded here, we need to be sure the NoScoresText is gone instead.
        if (ShowNoScoresText)
        {
            mDialog.AddChild(mNoScoresText);
        }
        else
        {
            mDialog.RemoveChild(mNoScoresText);
        }

        // Back button (close).
        if (mBackButton == null)
        {
            mBackButton = new FUIButton("BackButton");
            // The collider is doubled in both directions, so the 56-pixel close icon is easier to
            // hit than it looks.
            mBackButton.SetColliderSizeScale(2.0f, 2.0f);
            mBackButton.SetBackground("Close03.png");
            // The back button and the close button both route to HandleBackButton, so either one
            // dismisses the dialog the same way.
            mBackButton.HandleRelease += HandleBackButton;
        }
        mBackButton.AddSimpleConstraintX(56, mDialogBackground, FNode.Sides.Right,
                                        FNode.Sides.Right, -22, FNode.ScaleControls.IgnoreScale);
        mBackButton.AddSimpleConstraintY(56, mDialogBackground, FNode.Sides.Top,
                                        FNode.Sides.Top, -22, FNode.ScaleControls.IgnoreScale);
        mDialog.AddChild(mBackButton);

        // Stars that show up in the top-left of the dialog.
        if (mStars == null)
        {
            // Starts as the one-star sprite; UpdateDialogData swaps in the real star count for
            // replayable levels.
            mStars = new FSprite("ScoreStar1.png");
        }
        mStars.AddSimpleConstraintX(135, null, FNode.Sides.Left, FNode.Sides.CenterX,
                                        15, FNode.ScaleControls.IgnoreScale);
        mStars.AddSimpleConstraintY(135, null, FNode.Sides.Top, FNode.Sides.CenterY,
                                        -15, FNode.ScaleControls.IgnoreScale);


        mDialogBackground.AddChild(mStars);

        // "This level is locked" icon and description.
        if (mLock == null)
        {
            mLock = new FSprite("MetaMapLock.png");
            mLock.Rotation = -15;
        }
        // The lock sits 6% of the dialog width in from the left, 36.6 pixels for a 610-wide
        // dialog, and 38 above the bottom of the background.
        mLock.AddSimpleConstraintX(110, null, FNode.Sides.Left, FNode.Sides.Left,
                                        (dialogSize.x * 0.06f), FNode.ScaleControls.IgnoreScale);
        mLock.AddSimpleConstraintY(110, mDialogBackground, FNode.Sides.Bottom,
                                        FNode.Sides.Bottom, 38, FNode.ScaleControls.IgnoreScale);

        if (mLockedLevelText == null)
        {
            mLockedLevelText = new FLabel("LockedLevelText", "DimboBody", FLoc.GetString("MetaMapOverlay.LockedLevelDetails"));
            mLockedLevelText.Color = FLoc.GetFontColor("DialogBG01.DefaultBody");
            mLockedLevelText.ClipAndWrap(true);
        }
        float fontSize = 36.0f;
        mLockedLevelText.PointSize = fontSize;
        mLockedLevelText.ShrinkToFitContainer(true, fontSize, 14.0f);
        // The text box is 0.8 x 610 - 50 = 438 wide, inset 36.6 from the right, so it sits beside
        // the 110-pixel lock icon instead of over it.
        mLockedLevelText.AddSimpleConstraintX(dialogSize.x * 0.8f - 50, mDialogBackground, FNode.Sides.Right,
                                              FNode.Sides.Right, (dialogSize.x * -0.06f), FNode.ScaleControls.IgnoreScale);
        mLockedLevelText.AddSimpleConstraintY(110, mDialogBackground, FNode.Sides.Bottom,
                                              FNode.Sides.Bottom, 38, FNode.ScaleControls.IgnoreScale);

        // If nothing is loaded here, we need to be sure these texts are gone instead.
        if (levelIsLocked && LevelStartDialog && mLoggedIn)
        {
            // Attached only when logged in. The logged-out variant of the same notice is drawn by
            // LayoutNotConnected in its own container.
            mDialogBackground.AddChild(mLock);
            mDialogBackground.AddChild(mLockedLevelText);
        }
        else
        {
            mDialogBackground.RemoveChild(mLock);
            mDialogBackground.RemoveChild(mLockedLevelText);
        }

        // "Start/Replay" button. This is just one button that changes based on whether the level is locked or not,
        //  but has symmetrical decorations to either side, so those are separate.
        if (mActionButtonLeafLeft == null)
        {
            mActionButtonLeafLeft = new FSprite("LeafAccent01.png");
            mActionButtonLeafLeft.Rotation = -90;
            // A negative X scale mirrors the left leaf, so with opposite rotations the two leaves
            // frame the button symmetrically.
            mActionButtonLeafLeft.ScaleX = -1.0f;
        }
        // The leaves sit 105 pixels either side of centre, just outside the half-width (100) of
        // the 200-wide action button.
        mActionButtonLeafLeft.AddSimpleConstraintX(64, null, FNode.Sides.CenterX,
                                                  FNode.Sides.CenterX, -105, FNode.ScaleControls.IgnoreScale);
        mActionButtonLeafLeft.AddSimpleConstraintY(64, null, FNode.Sides.Bottom,
                                                  FNode.Sides.CenterY, 6, FNode.ScaleControls.IgnoreScale);
        mDialog.AddChild(mActionButtonLeafLeft);

        if (mActionButtonLeafRight == null)
        {
            mActionButtonLeafRight = new FSprite("LeafAccent01.png");
            mActionButtonLeafRight.Rotation = 90;
        }
        mActionButtonLeafRight.AddSimpleConstraintX(64, null, FNode.Sides.CenterX,
                                                  FNode.Sides.CenterX, 105, FNode.ScaleControls.IgnoreScale);
        mActionButtonLeafRight.AddSimpleConstraintY(64, null, FNode.Sides.Bottom,
                                                  FNode.Sides.CenterY, 6, FNode.ScaleControls.IgnoreScale);
        mDialog.AddChild(mActionButtonLeafRight);

        if (mActionButton == null)
        {
            mActionButton = new FUIButton("Action");
            mActionButton.SetBackground("ButtonConfirm.png");
            // The label starts empty; UpdateDialogData sets it to the play or replay text once the
            // level is known.
            mActionButton.SetText("", "DimboBodyStroke", 42.0f, Single.MinValue);
            mActionButton.HandleRelease += this.HandleActionButton;
        }
        // The action and close buttons share the same box, so ShowActionButton must keep only one
        // of them attached.
        mActionButton.AddSimpleConstraintX(200, mDialogBackground, FNode.Sides.CenterX, FNode.Sides.CenterX,
                                     0, FNode.ScaleControls.IgnoreScale);
        mActionButton.AddSimpleConstraintY(72, mDialogBackground, FNode.Sides.Bottom, FNode.Sides.CenterY,
                                     6, FNode.ScaleControls.IgnoreScale);
        mDialog.AddChild(mActionButton);

        // Close button, for when there's no action available.
        if (mCloseButton == null)
        {
            mCloseButton = new FUIButton("Close");
            mCloseButton.SetBackground("ButtonConfirm.png");
            mCloseButton.SetText(FLoc.GetString("CloseButton"), "DimboBodyStroke", 42.0f, Single.MinValue);
            mCloseButton.HandleRelease += this.HandleBackButton;
        }
        mCloseButton.AddSimpleConstraintX(200, mDialogBackground, FNode.Sides.CenterX,
                                        FNode.Sides.CenterX, 0, FNode.ScaleControls.IgnoreScale);
        mCloseButton.AddSimpleConstraintY(72, mDialogBackground, FNode.Sides.Bottom,
                                        FNode.Sides.CenterY, 6, FNode.ScaleControls.IgnoreScale);

        // Attached unconditionally here; the CheckVisibility call at the end of Layout detaches
        // whichever button does not apply.
        mDialog.AddChild(mCloseButton);

        // Resize children here to get the sizes setting up properly before we grab them.
        ResizeChildren();

        // Reads the background's extents, which are only valid after the ResizeChildren call just
        // above. The list box is 90% of the background width and 20 pixels taller than one item.
        Vector2 scoreListSize = new Vector2(mDialogBackground.Extents.width * 0.9f, mScoreScrollListItemSize.y + 20);
        mScoreScrollListSize.Set(scoreListSize.x - 10, scoreListSize.y);

        if (mScoreListContainer == null)
        {
            mScoreListContainer = new FNode();
        }
        mScoreListContainer.AddSimpleConstraintX(scoreListSize.x, null, FNode.Sides.CenterX,
            FNode.Sides.CenterX, 0, FNode.ScaleControls.IgnoreScale);
        // The list box hangs 100 pixels below the top, under the title and the top pattern.
        mScoreListContainer.AddSimpleConstraintY(scoreListSize.y, null, FNode.Sides.Top,
            FNode.Sides.Top, -100, FNode.ScaleControls.IgnoreScale);
        mDialog.AddChild(mScoreListContainer);

        if (mScoreListBackground == null)
        {
            mScoreListBackground = new FSlicedSprite("ButtonInternal.png");
            mScoreListBackground.Color = cLevelStartScoreBackgroundColor;
        }
        // The four constraints stretch the sliced background to the container's own edges, so it
        // follows the list box size.
        mScoreListBackground.AddConstraint(FNode.Sides.Left, null, FNode.Sides.Left, 0, FNode.ScaleControls.IgnoreScale);
        mScoreListBackground.AddConstraint(FNode.Sides.Right, null, FNode.Sides.Right, 0, FNode.ScaleControls.IgnoreScale);
        mScoreListBackground.AddConstraint(FNode.Sides.Top, null, FNode.Sides.Top, 0, FNode.ScaleControls.IgnoreScale);
        mScoreListBackground.AddConstraint(FNode.Sides.Bottom, null, FNode.Sides.Bottom, 0, FNode.ScaleControls.IgnoreScale);
        mScoreListContainer.AddChild(mScoreListBackground);

        if (mScoreScrollList == null)
        {
            mScoreScrollList = new FUIScrollList("MMBOScoreScrollList");
            // Initialize runs only when the list is created; later layouts pass the updated sizes
            // through LayoutHorizontal.
            mScoreScrollList.Initialize(mScoreScrollListSize, mScoreScrollListItemSize);
        }
        mScoreScrollList.AddSimpleConstraintX(mScoreScrollListSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX,
                                     0, FNode.ScaleControls.IgnoreScale);
        mScoreScrollList.AddSimpleConstraintY(mScoreScrollListSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY,
                                     0, FNode.ScaleControls.IgnoreScale);
        mScoreListContainer.AddChild(mScoreScrollList);

        mDialog.HandleResize();

        mScoreScrollList.ClipToExtents = true;
        // Scrolling is horizontal only, and content outside the viewport is clipped.
        mScoreScrollList.CanScrollY = false;
        mScoreScrollList.LayoutHorizontal(mScoreScrollListSize, mScoreScrollListItemSize);
        // Only items that are FScorePanel get re-laid with the item size; any other kind of item
        // is left as it is.
        for (int i = 0; i < mScoreScrollList.ListItems.Count; ++i)
        {
            FScorePanel scorePanel = mScoreScrollList.ListItems[i] as FScorePanel;
            if (scorePanel != null)
                scorePanel.Layout(style, mScoreScrollListItemSize);
        }
        // Resets the scroll to the maximum X offset after every layout, so the list never keeps a
        // position from an earlier layout.
        mScoreScrollList.SetScrollPosition(new Vector2(mScoreScrollList.MaxScrollX, mScoreScrollList.MinScrollY));

        LayoutNotConnected(style);

        // Resize children again if the score list changed anything.
        ResizeChildren();

        CheckVisibility();
    }

    /// <summary>
    /// Builds the logged-out panel only in level-start mode and only when not logged in; otherwise
    /// it detaches any existing panel and returns. It uses the fixed cDialogSize rather than the
    /// locked size.
    /// </summary>
    protected void LayoutNotConnected(LayoutStyles style)
    {
        if (mLoggedIn || LevelStartDialog == false)
        {
            if (mNotConnectedContainer != null)
                mDialogBackground.RemoveChild(mNotConnectedContainer);
            return;
        }

        // -1 marks a locked level. Because the header and score are shown only when the score is
        // above zero, both a locked level and a stored score of 0 hide them.
        int score = -1;
        bool levelIsLocked = IsLevelLocked();
        if (!levelIsLocked)
        {
            score = FApp.PlayerData.GetLevelScore(LevelName);
        }

        // "This level is locked" icon and description.
        if (mNotConnectedContainer == null)
        {
            mNotConnectedContainer = new FNode();
        }
        mNotConnectedContainer.AddSimpleConstraintX(cDialogSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX,
                                     0, FNode.ScaleControls.IgnoreScale);
        mNotConnectedContainer.AddSimpleConstraintY(cDialogSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY,
                                     0, FNode.ScaleControls.IgnoreScale);
        mDialogBackground.AddChild(mNotConnectedContainer);

        if (mNotConnectedLock == null)
        {
            mNotConnectedLock = new FSprite("MetaMapLock.png");
            mNotConnectedLock.Rotation = -15;
        }
        mNotConnectedLock.AddSimpleConstraintX(110, null, FNode.Sides.Left, FNode.Sides.Left,
                                        (cDialogSize.x * 0.06f), FNode.ScaleControls.IgnoreScale);
        // In this panel the lock hangs 80 pixels below the top, not near the bottom as on the
        // logged-in dialog.
        mNotConnectedLock.AddSimpleConstraintY(110, null, FNode.Sides.Top,
                                        FNode.Sides.Top, -80, FNode.ScaleControls.IgnoreScale);
        if (levelIsLocked)
        {
            mNotConnectedContainer.AddChild(mNotConnectedLock);
        }
        else
        {
            mNotConnectedContainer.RemoveChild(mNotConnectedLock);
        }

        if (mNotConnectedLockedLevelText == null)
        {
            mNotConnectedLockedLevelText = new FLabel("LockedLevelText", "DimboBody", FLoc.GetString("MetaMapOverlay.LockedLevelDetails"));
            mNotConnectedLockedLevelText.PointSize = 36.0f;
            mNotConnectedLockedLevelText.Color = FLoc.GetFontColor("DialogBG01.DefaultBody");
            mNotConnectedLockedLevelText.ClipAndWrap(true);
        }
        mNotConnectedLockedLevelText.AddSimpleConstraintX(cDialogSize.x * 0.8f - 50, mDialogBackground,
            FNode.Sides.Right, FNode.Sides.Right, (cDialogSize.x * -0.06f), FNode.ScaleControls.IgnoreScale);
        mNotConnectedLockedLevelText.AddSimpleConstraintY(110, null, FNode.Sides.Top, FNode.Sides.Top,
            -80, FNode.ScaleControls.IgnoreScale);

        if (levelIsLocked)
        {
            mNotConnectedContainer.AddChild(mNotConnectedLockedLevelText);
        }
        else
        {
            mNotConnectedContainer.RemoveChild(mNotConnectedLockedLevelText);
        }


        if (mNotConnectedScoreHeader == null)
        {
            mNotConnectedScoreHeader = new FLabel("LockedLevelText", "DimboBody", FLoc.GetString("MetaMapOverlay.YouScored"));
            mNotConnectedScoreHeader.PointSize = 36.0f;
            mNotConnectedScoreHeader.Color = FLoc.GetFontColor("DialogBG01.DefaultBody");
        }
        mNotConnectedScoreHeader.AddSimpleConstraintX(300, null, FNode.Sides.CenterX,
            FNode.Sides.CenterX, 0, FNode.ScaleControls.IgnoreScale);
        mNotConnectedScoreHeader.AddSimpleConstraintY(40, null, FNode.Sides.Top, FNode.Sides.Top,
            -100, FNode.ScaleControls.IgnoreScale);

        if (score > 0)
        {
            mNotConnectedContainer.AddChild(mNotConnectedScoreHeader);
        }
        else
        {
            mNotConnectedContainer.RemoveChild(mNotConnectedScoreHeader);
        }

        if (mNotConnectedScore == null)
        {
            mNotConnectedScore = new FLabel("LockedLevelText", "DimboBodyStroke", "");
            mNotConnectedScore.PointSize = 80.0f;
            mNotConnectedScore.Color = Color.white;
        }
        mNotConnectedScore.AddSimpleConstraintX(300, null, FNode.Sides.CenterX, FNode.Sides.CenterX,
            0, FNode.ScaleControls.IgnoreScale);
        // The score is anchored to the header rather than to the container, so it always sits just
        // below the header text.
        mNotConnectedScore.AddSimpleConstraintY(70, mNotConnectedScoreHeader, FNode.Sides.Bottom, FNode.Sides.Top,
            -5, FNode.ScaleControls.IgnoreScale);

        if (score > 0)
        {
            mNotConnectedContainer.AddChild(mNotConnectedScore);
            // The text is only written when the label is shown, so a hidden label can keep an
            // older value.
            mNotConnectedScore.Text = score.ToString();
        }
        else
        {
            mNotConnectedContainer.RemoveChild(mNotConnectedScore);
        }
    }

    /// <summary>
    /// The action button and the back icon are attached or detached together, and the close button
    /// takes their place otherwise, so either way exactly one way to dismiss the dialog is
    /// attached.
    /// </summary>
    protected void ShowActionButton(bool show)
    {
        if (show)
        {
            mDialog.AddChild(mActionButton);
            mDialog.AddChild(mBackButton);
            mDialog.RemoveChild(mCloseButton);
        }
        else
        {
            mDialog.RemoveChild(mActionButton);
            mDialog.RemoveChild(mBackButton);
            mDialog.AddChild(mCloseButton);
        }
    }

    /// <summary>
    /// After the base resize, the score list is re-laid, its container resized and the scroll reset
    /// to the end. UpdateDialogData then runs, so every resize also clears the score items and
    /// hides the no-scores text.
    /// </summary>
    public override void HandleResize()
    {
        base.HandleResize();

        if (mScoreScrollList != null)
        {
            mScoreScrollList.LayoutHorizontal(mScoreScrollListSize, mScoreScrollListItemSize);
            mScoreScrollList.Container.HandleResize();
            mScoreScrollList.SetScrollPosition(new Vector2(mScoreScrollList.MaxScrollX, mScoreScrollList.MinScrollY));
        }

        UpdateDialogData();
    }

    /// <summary>
    /// Reports locked only when both the level and its episode are found and either one is not
    /// unlocked in player data. An unknown level name returns false and is treated as unlocked.
    /// </summary>
    protected bool IsLevelLocked()
    {
        FCampaignLevel level = FApp.CampaignManager.GetLevel(LevelName);
        FCampaignEpisode episode = FApp.CampaignManager.GetEpisodeForLevel(LevelName);

        if (level != null && episode != null)
        {
            if (!FApp.PlayerData.IsLevelUnlocked(LevelName) || !FApp.PlayerData.IsEpisodeUnlocked(episode.Name))
            {
                return true;
            }
        }
        return false;
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        
        // Starts the entrance animation each time the page is added to the stage.
        TransitionIn(mDialog, mFade);
    }

    /// <summary>
    /// Applies the mode's colours and background, then chooses one of three states: locked,
    /// unlocked but not the current level (replay, with stars), or the current level (play).
    /// level.ID is zero-based, so ID 0 is titled as level 1. When the level or episode is unknown,
    /// the title and button text keep their previous values.
    /// </summary>
    protected void UpdateDialogData()
    {
        if (LevelStartDialog)
        {
            mDialogBackground.SetSprite(cLevelStartBackground);
            mTopPattern.Color = cLevelStartTopPatternColor;
            mScoreListBackground.Color = cLevelStartScoreBackgroundColor;
            mTitle.Color = cLevelStartTitleColor;
        }
        else
        {
            mDialogBackground.SetSprite(cNonLevelStartBackground);
            mTopPattern.Color = cNonLevelStartTopPatternColor;
            mScoreListBackground.Color = cNonLevelStartScoreBackgroundColor;
            mTitle.Color = cNonLevelStartTitleColor;
        }

        FCampaignLevel level = FApp.CampaignManager.GetLevel(LevelName);
        FCampaignEpisode episode = FApp.CampaignManager.GetEpisodeForLevel(LevelName);

        if (level != null && episode != null)
        {
            if (!FApp.PlayerData.IsLevelUnlocked(LevelName) || !FApp.PlayerData.IsEpisodeUnlocked(episode.Name))
            {
                mTitle.Text = FLoc.Format("MetaMap.LockedLevelTitle", level.ID + 1);
            }
            else if (level.ID != FApp.PlayerData.CurrentLevel)
            {
                mTitle.Text = FLoc.Format("MetaMap.LevelTitle", level.ID + 1, level.VisibleName);
                mActionButton.SetText(FLoc.GetString("ReplayButton"));
                int starCount = level.GetStarCount();
                // Only counts of 1 to 3 change the sprite; any other count leaves the previous
                // star sprite in place.
                switch (starCount)
                {
                    case 1: mStars.SetSprite("ScoreStar1.png"); break;
                    case 2: mStars.SetSprite("ScoreStar2.png"); break;
                    case 3: mStars.SetSprite("ScoreStar3.png"); break;
                }
            }
            else
            {
                mTitle.Text = FLoc.Format("MetaMap.LevelTitle", level.ID + 1, level.VisibleName);
                mActionButton.SetText(FLoc.GetString("PlayButton"));
            }
        }

        CheckVisibility();

        // Every call empties the score list and hides the no-scores text, so scores must be loaded
        // again after any resize.
        mScoreScrollList.RemoveItems();
        mDialog.RemoveChild(mNoScoresText);
        ShowNoScoresText = false;
        if (!mLoggedIn)
        {
            mDialog.RemoveChild(mScoreListContainer);
            TurnOffSpinner();
        }
    }

    /// <summary>
    /// Matches the three states of UpdateDialogData. Locked levels get the close button and no
    /// stars. Other levels get the action button only in level-start mode, and stars only when the
    /// level is not the current one. Unknown levels get the close button, and the stars are left
    /// untouched.
    /// </summary>
    protected void CheckVisibility()
    {
        FCampaignLevel level = FApp.CampaignManager.GetLevel(LevelName);
        FCampaignEpisode episode = FApp.CampaignManager.GetEpisodeForLevel(LevelName);

        if (level != null && episode != null)
        {
            if (!FApp.PlayerData.IsLevelUnlocked(LevelName) || !FApp.PlayerData.IsEpisodeUnlocked(episode.Name))
            {
                ShowActionButton(false);
                mDialogBackground.RemoveChild(mStars);
            }
            else if (level.ID != FApp.PlayerData.CurrentLevel)
            {
                if (LevelStartDialog)
                {
                    ShowActionButton(true);
                    mDialogBackground.AddChild(mStars);
                }
                else
                {
                    ShowActionButton(false);
                    mDialogBackground.RemoveChild(mStars);
                }
            }
            else
            {
                if (LevelStartDialog)
                {
                    ShowActionButton(true);
                }
                else
                {
                    ShowActionButton(false);
                }
                mDialogBackground.RemoveChild(mStars);
            }
        }
        else
        {
            ShowActionButton(false);
        }
    }

    /// <summary>
    /// Creates the gear lazily and gives it an endless repeat (count -1) of a 360-degree linear
    /// turn every 1.5 seconds, then centres it on the dialog.
    /// </summary>
    protected void TurnOnSpinner()
    {
        if (mSpinner == null)
        {
            mSpinner = new FSprite("UIGear.png");
            mSpinner.AddAction(new FNodeActionRepeat(-1,
                                    new FNodeActionTweenPropertyByFloat(1.5f, "Rotation", 360.0f, GoEaseType.Linear)));
        }
        mSpinner.AddSimpleConstraintX(64, null, FNode.Sides.CenterX, FNode.Sides.CenterX,
                                     0, FNode.ScaleControls.IgnoreScale);
        mSpinner.AddSimpleConstraintY(64, null, FNode.Sides.CenterY, FNode.Sides.CenterY,
                                     0, FNode.ScaleControls.IgnoreScale);
        mDialog.AddChild(mSpinner);
    }

    protected void TurnOffSpinner(bool fromTimeout = false)
    {
        if (mSpinner == null)
            return;

        mSpinner.RemoveFromContainer();
        // Dropping the reference makes the next TurnOnSpinner build a fresh sprite with its own
        // rotation action.
        mSpinner = null;

        // Only a timeout shows the no-scores message; a plain stop leaves the dialog as it is.
        if (fromTimeout)
        {
            if (IsInternetReachable())
                mNoScoresText.Text = FLoc.GetString("NoScoresAvailable");
            else
                mNoScoresText.Text = FLoc.GetString("NoScoresAvailableNoInternet");
            mDialog.AddChild(mNoScoresText);
            ShowNoScoresText = true;
            mDialog.ResizeChildren();
        }
    }

    /// <summary>
    /// Handles a failed score request. It stops the spinner, then either shows the score list when
    /// a local score above zero exists or shows the no-internet message, whatever the current
    /// reachability.
    /// </summary>
    public void ScoresFailed(string levelName)
    {
        // Just in case somehow we're closed when this event gets sent.
        if (levelName != LevelName)
            return;

        TurnOffSpinner();

        int localScore = FApp.PlayerData.GetLevelScore(levelName);
        if (localScore > 0)
        {
            // Scores could not be retrieved, but the local score is still shown.
            mDialog.RemoveChild(mNoScoresText);
            mDialog.AddChild(mScoreListContainer);
            ShowNoScoresText = false;

            Debug.Log("  There are no server scores for this level because the request failed, showing local score");
        }
        else
        {
            mNoScoresText.Text = FLoc.GetString("NoScoresAvailableNoInternet");
            mDialog.AddChild(mNoScoresText);
            ShowNoScoresText = true;
            mDialog.ResizeChildren();
            Debug.Log("  There are no scores for this level because the request failed");
        }
    }

    /// <summary>
    /// Does nothing for an unknown level. Meta map updates are paused before the level starts; on
    /// success the game page is pushed under the meta map and the meta map transitions out, and on
    /// failure updates are turned back on so the map is not left frozen.
    /// </summary>
    protected void HandleActionButton(FUIButton button, FTouch touch)
    {
        FCampaignLevel level = FApp.CampaignManager.GetLevel(LevelName);
        if (level == null)
        {
            return;
        }

        FApp.SoundManager.PlaySoundSet("UIButton");

        FApp.HUD.PageMetaMap.AllowUpdates = false;

        bool started = FApp.StartLevel(level);
        if (started)
        {
            FApp.HUD.PushPageUnder(FApp.HUD.PageGame, FApp.HUD.PageMetaMap);
            FApp.HUD.PageMetaMap.TransitionOut();
        }
        else
        {
            FApp.HUD.PageMetaMap.AllowUpdates = true;
        }
    }

    /// <summary>
    /// Plays the button sound, then animates the dialog and fade out.
    /// </summary>
    protected void HandleBackButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        TransitionOut(mDialog, mFade);
    }

    /// <summary>
    /// Closes the page like the back button but without playing a sound.
    /// </summary>
    protected void HandlePress(FUICollider collider, FTouch touch)
    {
        TransitionOut(mDialog, mFade);
    }

    /// <summary>
    /// Starts the same close animation and returns true for the Android back key.
    /// </summary>
    public override bool HandleAndroidBackButton()
    {
        TransitionOut(mDialog, mFade);
        return true;
    }

    /// <summary>
    /// Plays the button sound and subscribes HandleLoginSuccess to the login success event; each
    /// press adds one more subscription.
    /// </summary>
    protected void HandleConnectButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FComboServer.LoginSuccessEvent += HandleLoginSuccess;
    }

    public void HandleLoginSuccess()
    {
        
    }

    /// <summary>
    /// Returns the result of FApp.IsInternetReachable.
    /// </summary>
    protected bool IsInternetReachable()
    {
        if (FApp.IsInternetReachable() == false)
        {
            return false;
        }
        return true;
    }
}
