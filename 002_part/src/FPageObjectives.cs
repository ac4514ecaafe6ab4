/*
 * Shows a level's objectives dialog: a title, an intro paragraph, up to three objective rows
 * (icon, progress and text) and an optional row of four boosters above an OK button. Layout builds
 * each node once, stores it in a field and re-applies size constraints on every call. PostLayout
 * then fills the nodes from FApp.World and recomputes the dialog height, so the layout follows the
 * current level each time the page reaches the stage. When boosters are shown, one of them can be
 * set up for training, and the OK button then stays blocked until that booster is activated.
 * Dismissing the dialog starts every activated booster and may give a one-time reward at level 7.
 */
using UnityEngine;
using System.Collections.Generic;

public class FPageObjectives : FUIPage
{
    /// <summary>
    /// Full-screen collider behind the dialog. It is sized to the screen on every Layout so it
    /// covers the whole display.
    /// </summary>
    protected FUICollider mBackground;

    protected FNode mDialog;

    protected FSlicedSprite mDialogBackground;

    protected FMapLevelGridTiledSprite mPattern;

    protected FSlicedSprite mTitleBackground;

    protected FLabel mTitle;

    protected FLabel mIntro;

    /// <summary>
    /// The three objective lists are index-aligned: slot i of backgrounds, icons and texts together
    /// form one objective row.
    /// </summary>
    protected List<FSlicedSprite> mObjectiveBackgrounds;

    protected List<FUIVisualText> mObjectiveIcons;

    protected List<FLabel> mObjectiveTexts;

    protected FUIButton mOkButton;

    protected FNode mBoosterDialog;

    protected FSlicedSprite mBoosterDialogBackground;

    protected FUIButton mBoosterInfo;

    protected FLabel mBoosterTitle;

    protected FNodeBoosterItem mFoodBooster;

    protected FNodeBoosterItem mWoodBooster;

    protected FNodeBoosterItem mRockBooster;

    protected FNodeBoosterItem mTurnBooster;

    /// <summary>
    /// Booster the player is being trained to use. While it is set and not Activated, the OK button
    /// is greyed and pressing it only shows a reminder.
    /// </summary>
    protected FNodeBoosterItem mTrainingBoosterItem;

    /// <summary>
    /// Vertical spacing constants used to add up the dialog height: gaps above the title, intro and
    /// first objective, between rows and below the last row.
    /// </summary>
    public static float cTopTitleBuffer = 26f;

    public static float cTopIntroBuffer = 20f;

    public static float cTopObjectiveBuffer = 10f;

    public static float cMidObjectiveBuffer = 4f;

    public static float cBottomObjectiveBuffer = 40f;

    /// <summary>
    /// Extra width and height added around each objective row's background beyond the icon size.
    /// </summary>
    public static float cObjectiveBackgroundBuffer = 12f;

    public static float cObjectiveTextPtSize = 36f;

    public static Vector2 cDialogSize = new Vector2(668f, 578f);

    /// <summary>
    /// Size of an objective icon. The ratio y/x (74/116, about 0.64) is used as the icon's relative
    /// visual width so the sprite keeps its shape inside the 116x74 box.
    /// </summary>
    public static Vector2 cObjectiveIconSize = new Vector2(116f, 74f);

    public static Vector2 cObjectiveIconForegroundSize = new Vector2(30f, 30f);

    /// <summary>
    /// Height (138) added to the dialog when boosters are shown.
    /// </summary>
    public static Vector2 cBoosterDialogSizePortrait = new Vector2(528f, 138f);

    public static float cBoosterDialogYOffset = 50f;

    public static float cPatternHeight = 90f;

    public static Vector2 cBoosterSize = new Vector2(92f, 92f);

    /// <summary>
    /// Width of the title and intro text area. It is also the base for the objective row widths.
    /// </summary>
    public static Vector2 cIntroSize = new Vector2(592f, 128f);

    public FNodeBoosterItem BoosterFood
    {
        get
        {
            return mFoodBooster;
        }
    }

    public FNodeBoosterItem BoosterWood
    {
        get
        {
            return mWoodBooster;
        }
    }

    public FNodeBoosterItem BoosterStone
    {
        get
        {
            return mRockBooster;
        }
    }

    public FNodeBoosterItem BoosterTurns
    {
        get
        {
            return mTurnBooster;
        }
    }

    /// <summary>
    /// Chooses whether Layout and PostLayout include the booster row. It is reset to false after
    /// every transition out, so it has to be set again before each showing that needs boosters.
    /// </summary>
    public bool ShowBoosters { get; set; }

    public FPageObjectives()
        : base("PageObjectives")
    {
    }
    public override void Initialize()
    {
        base.Initialize();
        // The page slides between (0,0) on screen and (0,800) when it transitions out.
        TransitionStyle = TransitionStyles.Position;
        TransitionInPosition = new Vector2(0f, 0f);
        TransitionOutPosition = new Vector2(0f, 800f);
        DarkenLowerPages = true;
        ShowBoosters = false;
        // Builds the initial nodes in portrait style. At this point ShowBoosters is false, so the
        // booster items are not created yet.
        Layout(LayoutStyles.Portrait);
    }

    public override void Layout(LayoutStyles style)
    {
        // Creates each node only once (the null checks) and re-applies its constraints on every
        // call, so Layout can run again without rebuilding nodes. contentHeight adds up the title,
        // intro and objective rows and ends up as the dialog height.
        base.Layout(style);
        if (mBackground == null)
        {
            mBackground = new FUICollider("BackgroundGame", false);
        }
        mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center);
        mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle);
        AddChild(mBackground);
        if (mDialog == null)
        {
            mDialog = new FNode("DialogObjectives");
        }
        // Starting height for the dialog constraint. Later in this method it is set again from
        // contentHeight.
        float dialogHeight = cDialogSize.y;
        if (ShowBoosters)
        {
            dialogHeight += cBoosterDialogSizePortrait.y;
        }
        mDialog.AddSimpleConstraintX(cDialogSize.x, null, Sides.Center, Sides.Center);
        mDialog.AddSimpleConstraintY(dialogHeight, null, Sides.Middle, Sides.Middle);
        AddChild(mDialog);
        if (mDialogBackground == null)
        {
            mDialogBackground = new FSlicedSprite("DialogBG02.png", -1f);
        }
        mDialogBackground.AddSimpleConstraintX(cDialogSize.x, null, Sides.Center, Sides.Center);
        mDialogBackground.AddSimpleConstraintY(dialogHeight, null, Sides.Middle, Sides.Middle);
        mDialog.AddChild(mDialogBackground);
        if (mPattern == null)
        {
            // The pattern node is tinted, rotated 90 degrees and tiled once at creation. Only its
            // constraints are set again on later calls.
            mPattern = new FMapLevelGridTiledSprite();
            mPattern.Color = FUtil.FromHex(Color, "266DA84D");
            mPattern.Angle = 90f;
            mPattern.SetBackground("DialogPattern.png", cPatternHeight, 216f, new Vector2(1f, 3f));
        }
        // Pattern strip 500 wide, offset 119 from centre, pinned to the top edge of the dialog
        // background.
        mPattern.AddSimpleConstraintX(500f, null, Sides.Left, Sides.Center, 119f);
        mPattern.AddSimpleConstraintY(cPatternHeight, null, Sides.Top, Sides.Top);
        mDialogBackground.AddChild(mPattern);
        if (mBoosterDialog == null)
        {
            mBoosterDialog = new FNode("BoosterDialogTop");
        }
        mBoosterDialog.AddSimpleConstraintX(cBoosterDialogSizePortrait.x, null, Sides.Center, Sides.Center);
        // Booster panel sits at the bottom of the dialog, raised by 58.
        mBoosterDialog.AddSimpleConstraintY(cBoosterDialogSizePortrait.y, null, Sides.Bottom, Sides.Bottom, 58f);
        mDialog.AddChild(mBoosterDialog);
        if (mBoosterDialogBackground == null)
        {
            // The booster background is attached to the booster panel only when ShowBoosters is
            // true (see below). Otherwise it is removed, which hides the whole booster row.
            mBoosterDialogBackground = new FSlicedSprite("BoosterDialogDropdown", "DialogBGStone.png", -1f);
        }
        mBoosterDialogBackground.AddSimpleConstraintX(cBoosterDialogSizePortrait.x, null, Sides.Center, Sides.Center);
        mBoosterDialogBackground.AddSimpleConstraintY(cBoosterDialogSizePortrait.y, null, Sides.Middle, Sides.Middle);
        if (mTitleBackground == null)
        {
            mTitleBackground = new FSlicedSprite("ObjectivePanel.png", -1f);
        }
        // Title banner is 81 wider than the dialog (749) and shifted 3 to the left.
        mTitleBackground.AddSimpleConstraintX(cDialogSize.x + 81f, null, Sides.Center, Sides.Center, -3f);
        mTitleBackground.AddSimpleConstraintY(100f, null, Sides.Top, Sides.Middle);
        mDialogBackground.AddChild(mTitleBackground);
        float contentHeight = 0f;
        if (mTitle == null)
        {
            mTitle = new FLabel("DimboBody", "Title");
            mTitle.Color = FLoc.GetFontColor("DialogBG01.DefaultTitle");
            mTitle.ClipAndWrap(true);
            // Title text shrinks from 54 pt down to no less than 18 pt to fit its container.
            mTitle.ShrinkToFitContainer(true, 54f, 18f);
        }
        mTitle.PointSize = 54f;
        mTitle.AddSimpleConstraintX(cIntroSize.x, null, Sides.Center, Sides.Center);
        mTitle.AddSimpleConstraintY(256f, null, Sides.Top, Sides.Middle);
        // Text quads are built first so TextHeight reflects the wrapped title before it is used
        // for spacing.
        mTitle.CreateTextQuads();
        contentHeight += cTopTitleBuffer + mTitle.TextHeight;
        // Banner height is 100, or 200 when the title text is taller than 100 (for example when it
        // wraps onto two lines).
        float titleBackgroundHeight = 100f;
        if (mTitle.TextHeight > titleBackgroundHeight)
        {
            titleBackgroundHeight = 200f;
        }
        mTitleBackground.AddSimpleConstraintY(titleBackgroundHeight, null, Sides.Top, Sides.Middle);
        // The title constraint is set again with its measured text height, top-anchored like the
        // first call.
        mTitle.AddSimpleConstraintY(mTitle.TextHeight, null, Sides.Top, Sides.Middle);
        mDialogBackground.AddChild(mTitle);
        if (mIntro == null)
        {
            mIntro = new FLabel("DimboBody", "Intro Text");
            mIntro.Name = "ObjectiveIntro";
            mIntro.PointSize = 36f;
            mIntro.Color = Color.white;
            mIntro.ClipAndWrap(true);
        }
        mIntro.AddSimpleConstraintX(cIntroSize.x, null, Sides.Center, Sides.Center);
        // Intro hangs 20 below the bottom of the title. A 256 height is used first and replaced
        // with the measured text height after the quads are built.
        mIntro.AddSimpleConstraintY(256f, mTitle, Sides.Bottom, Sides.Top, -cTopIntroBuffer);
        mDialogBackground.AddChild(mIntro);
        mIntro.CreateTextQuads();
        contentHeight += cTopIntroBuffer + mIntro.TextHeight;
        mIntro.AddSimpleConstraintY(mIntro.TextHeight, mTitle, Sides.Bottom, Sides.Top, -cTopIntroBuffer);
        if (mObjectiveIcons == null)
        {
            mObjectiveIcons = new List<FUIVisualText>();
            // Exactly three icon slots are built. The row loop below indexes these lists, so an
            // objective count above three has no slot.
            for (int i = 0; i < 3; i++)
            {
                FUIVisualText icon = new FUIVisualText("ObjectiveIcon" + i);
                icon.SetVisualAsSprite("HintBox.png");
                icon.SetVisualSizeRelative(new Vector2(cObjectiveIconSize.y / cObjectiveIconSize.x, 1f));
                icon.SetForegroundSprite("ObjectiveIconsClear.png");
                // First foreground (category marker) is 30x30 in the icon's bottom-left corner.
                icon.SetForegroundSpriteSize(cObjectiveIconForegroundSize.x, cObjectiveIconForegroundSize.y, Sides.Left, Sides.Left, Sides.Bottom, Sides.Bottom, Vector2.zero);
                icon.SetForegroundSprite2("ObjectiveIconsCheck.png");
                // Second foreground (the check mark) is offset 30 to the right, so it sits beside
                // the category marker instead of on top of it.
                icon.SetForegroundSprite2Size(cObjectiveIconForegroundSize, Sides.Left, Sides.Left, Sides.Bottom, Sides.Bottom, new Vector2(cObjectiveIconForegroundSize.x, 0f));
                icon.SetText(string.Empty, FHUD.DefaultTitleFont, 32f);
                icon.SetTextColor(FUtil.FromHex(Color, "F9FF00"));
                // Progress text fills the icon width minus the 30-wide marker (86) and starts 30
                // from the left, so it does not overlap the marker.
                icon.JustifyText(cObjectiveIconSize.x - cObjectiveIconForegroundSize.x, cObjectiveIconSize.y, Sides.Left, Sides.Left, cObjectiveIconForegroundSize.x, Sides.Bottom, Sides.Bottom, 0f);
                mObjectiveIcons.Add(icon);
            }
        }
        if (mObjectiveTexts == null)
        {
            mObjectiveTexts = new List<FLabel>();
            for (int j = 0; j < 3; j++)
            {
                FLabel label = new FLabel("DimboBody", string.Empty);
                label.PointSize = cObjectiveTextPtSize;
                label.Color = FLoc.GetFontColor("DialogBG01.DefaultBody");
                label.ClipAndWrap(true);
                label.Justify(Sides.Left, Sides.Middle);
                // Objective text shrinks from 36 pt down to no less than 14 pt when it does not
                // fit its row.
                label.ShrinkToFitContainer(true, cObjectiveTextPtSize, 14f);
                mObjectiveTexts.Add(label);
            }
        }
        if (mObjectiveBackgrounds == null)
        {
            mObjectiveBackgrounds = new List<FSlicedSprite>();
            for (int k = 0; k < 3; k++)
            {
                mObjectiveBackgrounds.Add(new FSlicedSprite("ButtonInternalOutline.png", -1f));
            }
        }
        int index = 0;
        // Without a loaded world, three rows are laid out as a default. With a world, the count
        // comes from its objectives.
        int objectiveCount = 3;
        if (FApp.World != null)
        {
            objectiveCount = FApp.World.Objectives.Count;
        }
        for (; index < objectiveCount; index++)
        {
            // Row width is 592 - 116 + 12 = 488, centred in the dialog.
            mObjectiveBackgrounds[index].AddSimpleConstraintX(cIntroSize.x - cObjectiveIconSize.x + cObjectiveBackgroundBuffer, null, Sides.Center, Sides.Center);
            // The first row hangs 10 below the intro and each later row hangs 4 below the previous
            // one. contentHeight grows by the gap plus the icon height (74) per row, leaving out
            // the 12 background buffer.
            if (index == 0)
            {
                mObjectiveBackgrounds[index].AddSimpleConstraintY(cObjectiveIconSize.y + cObjectiveBackgroundBuffer, mIntro, Sides.Bottom, Sides.Top, -cTopObjectiveBuffer);
                contentHeight = contentHeight + cTopObjectiveBuffer + cObjectiveIconSize.y;
            }
            else
            {
                mObjectiveBackgrounds[index].AddSimpleConstraintY(cObjectiveIconSize.y + cObjectiveBackgroundBuffer, mObjectiveBackgrounds[index - 1], Sides.Bottom, Sides.Top, -cMidObjectiveBuffer);
                contentHeight = contentHeight + cMidObjectiveBuffer + cObjectiveIconSize.y;
            }
            // Icon is inset 6 (half the background buffer) from the row's left edge.
            mObjectiveIcons[index].AddSimpleConstraintX(cObjectiveIconSize.x, null, Sides.Left, Sides.Left, cObjectiveBackgroundBuffer / 2f);
            mObjectiveIcons[index].AddSimpleConstraintY(cObjectiveIconSize.y, null, Sides.Middle, Sides.Middle);
            // Text width is 592 - (2*116 + 8) = 352. It starts 8 to the right of the icon.
            mObjectiveTexts[index].AddSimpleConstraintX(cIntroSize.x - (cObjectiveIconSize.x * 2f + 8f), mObjectiveIcons[index], Sides.Right, Sides.Left, 8f);
            mObjectiveTexts[index].AddSimpleConstraintY(cObjectiveIconSize.y, null, Sides.Middle, Sides.Middle);
            mObjectiveBackgrounds[index].AddChild(mObjectiveIcons[index]);
            mObjectiveBackgrounds[index].AddChild(mObjectiveTexts[index]);
            mDialogBackground.AddChild(mObjectiveBackgrounds[index]);
        }
        // Rows beyond the objective count are detached, so a level with fewer objectives does not
        // show leftover rows.
        for (; index < mObjectiveBackgrounds.Count; index++)
        {
            mDialogBackground.RemoveChild(mObjectiveBackgrounds[index]);
        }
        if (mOkButton == null)
        {
            mOkButton = new FUIButton(Name + "OkButton");
            mOkButton.SetBackground("ButtonConfirm.png");
            mOkButton.SetText(FLoc.GetString("OkButton", false), "DimboBodyStroke", 48f, float.MinValue);
            // The handler is attached only when the button is created, so repeated Layout calls do
            // not subscribe it twice.
            mOkButton.HandleRelease += HandleOkButton;
        }
        mOkButton.AddSimpleConstraintX(164f, null, Sides.Center, Sides.Center);
        // OK button (164x82) straddles the bottom edge of the dialog, raised by 8.
        mOkButton.AddSimpleConstraintY(82f, null, Sides.Bottom, Sides.Middle, 8f);
        mDialogBackground.AddChild(mOkButton);
        // Worked example: title 54, intro 72 and three rows give 26+54 + 20+72 + 10+74 + 4+74 +
        // 4+74 + 40 = 452.
        contentHeight += cBottomObjectiveBuffer;
        mDialog.AddSimpleConstraintY(contentHeight, null, Sides.Middle, Sides.Middle);
        mDialogBackground.AddSimpleConstraintY(contentHeight, null, Sides.Middle, Sides.Middle);
        // LayoutBoosters creates the four booster items on the first call with ShowBoosters set.
        // Later code that touches them relies on this having happened.
        if (ShowBoosters)
        {
            LayoutBoosters(style);
            mBoosterDialog.AddChild(mBoosterDialogBackground);
        }
        else
        {
            mBoosterDialog.RemoveChild(mBoosterDialogBackground);
        }
        // Open popups are added again after the dialog so they come after it among the page's
        // children.
        for (int l = 0; l < mPopups.Count; l++)
        {
            FUIPopup popup = mPopups[l] as FUIPopup;
            if (popup != null)
            {
                AddChild(popup);
            }
        }
        ResizeChildren();
        // PostLayout fills in the world's real text and recomputes the heights. Without a world it
        // returns and the heights computed above stay.
        PostLayout();
    }

    /// <summary>
    /// Places four boosters (food, wood, rock, turn) side by side on the booster panel, with a
    /// title label and an info button. Each item is created once from its consumable prototype and
    /// refreshed on every call.
    /// </summary>
    protected void LayoutBoosters(LayoutStyles style)
    {
        float boosterGap = 15f;
        float boosterBottomOffset = 10f;
        if (mFoodBooster == null)
        {
            mFoodBooster = new FNodeBoosterItem();
            mFoodBooster.Initialize(cBoosterSize, FApp.ConsumableManager.GetConsumableProto("BoostFood"));
        }
        // Gap of 25 between booster items and a 10 lift from the panel's bottom edge.
        boosterGap = 25f;
        boosterBottomOffset = 10f;
        // Horizontal offsets are -117 (food), -8.75 (wood), +8.75 (rock) and +117 (turn), which is
        // -(92+25), -(25*0.35), +(25*0.35) and +(92+25). This puts two items on each side of the
        // panel centre.
        mFoodBooster.AddSimpleConstraintX(cBoosterSize.x, null, Sides.Center, Sides.Right, -cBoosterSize.x - boosterGap);
        mFoodBooster.AddSimpleConstraintY(cBoosterSize.y, null, Sides.Bottom, Sides.Bottom, boosterBottomOffset);
        mFoodBooster.Refresh();
        mBoosterDialogBackground.AddChild(mFoodBooster);
        if (mWoodBooster == null)
        {
            mWoodBooster = new FNodeBoosterItem();
            mWoodBooster.Initialize(cBoosterSize, FApp.ConsumableManager.GetConsumableProto("BoostWood"));
        }
        mWoodBooster.AddSimpleConstraintX(cBoosterSize.x, null, Sides.Center, Sides.Right, -boosterGap * 0.35f);
        mWoodBooster.AddSimpleConstraintY(cBoosterSize.y, null, Sides.Bottom, Sides.Bottom, boosterBottomOffset);
        mWoodBooster.Refresh();
        mBoosterDialogBackground.AddChild(mWoodBooster);
        if (mRockBooster == null)
        {
            mRockBooster = new FNodeBoosterItem();
            mRockBooster.Initialize(cBoosterSize, FApp.ConsumableManager.GetConsumableProto("BoostRock"));
        }
        mRockBooster.AddSimpleConstraintX(cBoosterSize.x, null, Sides.Center, Sides.Left, boosterGap * 0.35f);
        mRockBooster.AddSimpleConstraintY(cBoosterSize.y, null, Sides.Bottom, Sides.Bottom, boosterBottomOffset);
        mRockBooster.Refresh();
        mBoosterDialogBackground.AddChild(mRockBooster);
        if (mTurnBooster == null)
        {
            mTurnBooster = new FNodeBoosterItem();
            mTurnBooster.Initialize(cBoosterSize, FApp.ConsumableManager.GetConsumableProto("BoostTurn"));
        }
        mTurnBooster.AddSimpleConstraintX(cBoosterSize.x, null, Sides.Center, Sides.Left, cBoosterSize.x + boosterGap);
        mTurnBooster.AddSimpleConstraintY(cBoosterSize.y, null, Sides.Bottom, Sides.Bottom, boosterBottomOffset);
        mTurnBooster.Refresh();
        mBoosterDialogBackground.AddChild(mTurnBooster);
        if (mBoosterTitle == null)
        {
            mBoosterTitle = new FLabel("DimboBody", FLoc.GetString("BoosterTitle", false));
            mBoosterTitle.PointSize = 28f;
            mBoosterTitle.Color = Color.white;
        }
        mBoosterTitle.AddSimpleConstraintX(300f, null, Sides.Center, Sides.Center);
        mBoosterTitle.AddSimpleConstraintY(32f, null, Sides.Top, Sides.Top, -5f);
        mBoosterDialogBackground.AddChild(mBoosterTitle);
        if (mBoosterInfo == null)
        {
            mBoosterInfo = new FUIButton("BoosterInfo");
            mBoosterInfo.SetBackground("ButtonInternal.png");
            mBoosterInfo.SetForegroundColor(FLoc.GetFontColor("InfoButton"));
            mBoosterInfo.SetText(FLoc.GetString("InfoButton", false), "DimboBody", 24f, float.MinValue);
            mBoosterInfo.HandleRelease += HandleBoosterInfoButton;
        }
        // The info button's collider is scaled 1.5 by 2 beyond its 32x32 visual, giving a larger
        // touch target.
        mBoosterInfo.SetColliderSizeScale(1.5f, 2f);
        mBoosterInfo.AddSimpleConstraintX(32f, null, Sides.Right, Sides.Right, -10f);
        mBoosterInfo.AddSimpleConstraintY(32f, null, Sides.Top, Sides.Top, -10f);
        mBoosterDialogBackground.AddChild(mBoosterInfo);
    }

    /// <summary>
    /// Fills the title, intro and objective rows from FApp.World and resizes the dialog to fit. It
    /// runs at the end of Layout and each time the page is added to the stage, so the dialog always
    /// shows the current level.
    /// </summary>
    protected void PostLayout()
    {
        if (FApp.World == null)
        {
            return;
        }
        // Height here starts from the pattern height (90) instead of the title height, and each
        // row adds its 12 background buffer as well.
        float dialogHeight = cPatternHeight;
        if (mTitle != null)
        {
            mTitle.Text = FApp.World.VisibleName;
            // The title is re-measured with its new text: constrained to 256 first, then to its
            // measured TextHeight.
            mTitle.AddSimpleConstraintY(256f, null, Sides.Top, Sides.Top);
            mTitle.UpdateJustification();
            mTitle.CreateTextQuads();
            // Here the banner grows to 150, not 200, when the title text is taller than 100.
            float titleBackgroundHeight = 100f;
            if (mTitle.TextHeight > titleBackgroundHeight)
            {
                titleBackgroundHeight = 150f;
            }
            mTitleBackground.AddSimpleConstraintY(titleBackgroundHeight, null, Sides.Top, Sides.Middle);
            mTitle.AddSimpleConstraintY(mTitle.TextHeight, null, Sides.Top, Sides.Middle);
        }
        int objectiveCount = FApp.World.Objectives.Count;
        if (mIntro != null)
        {
            mIntro.Text = FApp.World.Intro;
            mIntro.AddSimpleConstraintX(cIntroSize.x, null, Sides.Center, Sides.Center);
            mIntro.AddSimpleConstraintY(256f, mTitle, Sides.Bottom, Sides.Top, -cTopIntroBuffer);
            mIntro.UpdateJustification();
            mIntro.CreateTextQuads();
            dialogHeight += mIntro.TextHeight;
            mIntro.AddSimpleConstraintY(mIntro.TextHeight, mTitle, Sides.Bottom, Sides.Top, -cTopIntroBuffer);
        }
        int index = 0;
        // Each row is attached again because an earlier layout may have detached it for a level
        // with fewer objectives.
        for (; index < objectiveCount; index++)
        {
            mDialogBackground.AddChild(mObjectiveBackgrounds[index]);
            // An objective's VisualDefinition takes priority. Its Icon sprite is used only when
            // the definition is null.
            if (FApp.World.Objectives[index].VisualDefinition != null)
            {
                mObjectiveIcons[index].SetVisual(FApp.World.Objectives[index].VisualDefinition, 0f);
            }
            else
            {
                mObjectiveIcons[index].SetVisualAsSprite(FApp.World.Objectives[index].Icon);
            }
            mObjectiveIcons[index].SetVisualSizeRelative(new Vector2(cObjectiveIconSize.y / cObjectiveIconSize.x, 1f));
            // The category marker is shown only when the objective has a valid category icon.
            // Otherwise the first foreground is hidden.
            if (FUtil.Valid(FApp.World.Objectives[index].CategoryIcon))
            {
                mObjectiveIcons[index].SetForegroundSprite(FApp.World.Objectives[index].CategoryIcon);
                mObjectiveIcons[index].EnableForegroundSprite(true);
            }
            else
            {
                mObjectiveIcons[index].EnableForegroundSprite(false);
            }
            // Completed objectives show the check mark and no progress number. Incomplete ones
            // show the number progress string and hide the check.
            if (FApp.World.Objectives[index].Completed)
            {
                mObjectiveIcons[index].SetText(string.Empty);
                mObjectiveIcons[index].EnableForegroundSprite2(true);
            }
            else
            {
                mObjectiveIcons[index].SetText(FApp.World.Objectives[index].GetNumberProgressString(), FHUD.DefaultTitleFont, 32f);
                mObjectiveIcons[index].EnableForegroundSprite2(false);
            }
            // Point size and shrink limits are reset before the new text is set, so a size shrunk
            // for a longer earlier text does not carry over.
            mObjectiveTexts[index].PointSize = cObjectiveTextPtSize;
            mObjectiveTexts[index].ShrinkToFitContainer(true, cObjectiveTextPtSize, 14f);
            mObjectiveTexts[index].Text = FApp.World.Objectives[index].GetProgressString();
            float backgroundWidth = cIntroSize.x - cObjectiveIconSize.x + cObjectiveBackgroundBuffer;
            mObjectiveBackgrounds[index].AddSimpleConstraintX(backgroundWidth, null, Sides.Center, Sides.Center);
            if (index == 0)
            {
                // Worked example: intro 72 with two objectives gives 90 + 72 + (10+74+12) +
                // (4+74+12) = 348 before the bottom buffer.
                mObjectiveBackgrounds[index].AddSimpleConstraintY(cObjectiveIconSize.y + cObjectiveBackgroundBuffer, mIntro, Sides.Bottom, Sides.Top, -cTopObjectiveBuffer);
                dialogHeight = dialogHeight + cTopObjectiveBuffer + cObjectiveIconSize.y + cObjectiveBackgroundBuffer;
            }
            else
            {
                mObjectiveBackgrounds[index].AddSimpleConstraintY(cObjectiveIconSize.y + cObjectiveBackgroundBuffer, mObjectiveBackgrounds[index - 1], Sides.Bottom, Sides.Top, -cMidObjectiveBuffer);
                dialogHeight = dialogHeight + cMidObjectiveBuffer + cObjectiveIconSize.y + cObjectiveBackgroundBuffer;
            }
        }
        for (; index < mObjectiveBackgrounds.Count; index++)
        {
            mDialogBackground.RemoveChild(mObjectiveBackgrounds[index]);
        }
        dialogHeight += cBottomObjectiveBuffer;
        // With boosters the panel height (138) is added. With a single objective and no boosters,
        // 74 is added and the intro is pushed 74 lower, so the short dialog keeps more vertical
        // room. Example: intro 72 and one objective give 90+72+96+40+74 = 372.
        if (ShowBoosters)
        {
            dialogHeight += cBoosterDialogSizePortrait.y;
        }
        else if (objectiveCount == 1)
        {
            dialogHeight += cObjectiveIconSize.y;
            mIntro.AddSimpleConstraintY(mIntro.TextHeight, mTitle, Sides.Bottom, Sides.Top, -cTopIntroBuffer - cObjectiveIconSize.y);
        }
        mDialog.AddSimpleConstraintY(dialogHeight, null, Sides.Middle, Sides.Middle);
        mDialogBackground.AddSimpleConstraintY(dialogHeight, null, Sides.Middle, Sides.Middle);
        // Booster counts are refreshed only when boosters are shown, because the items exist only
        // after LayoutBoosters has run.
        if (ShowBoosters)
        {
            mFoodBooster.UpdateInventory();
            mWoodBooster.UpdateInventory();
            mRockBooster.UpdateInventory();
            mTurnBooster.UpdateInventory();
        }
        ResizeChildren();
    }

    /// <summary>
    /// Greys the OK button while a training booster is set but not yet activated, and restores
    /// white otherwise.
    /// </summary>
    public void RefreshOKButton()
    {
        if (mTrainingBoosterItem != null && !mTrainingBoosterItem.Activated)
        {
            mOkButton.Color = Color.grey;
        }
        else
        {
            mOkButton.Color = Color.white;
        }
    }

    /// <summary>
    /// Selects the booster named by boost ("Food", "Wood", "Stone" or "Turns") for training and
    /// gifts one unit of its consumable, so the player has one to activate. The booster items must
    /// already exist, so boosters have to have been laid out before this is called.
    /// </summary>
    public void TriggerTrain(string boost)
    {
        if (string.IsNullOrEmpty(boost))
        {
            return;
        }
        if (boost == "Food")
        {
            mTrainingBoosterItem = mFoodBooster;
        }
        else if (boost == "Wood")
        {
            mTrainingBoosterItem = mWoodBooster;
        }
        else if (boost == "Stone")
        {
            mTrainingBoosterItem = mRockBooster;
        }
        else if (boost == "Turns")
        {
            mTrainingBoosterItem = mTurnBooster;
        }
        mTrainingBoosterItem.ConsumableProto.Gift(1);
        RefreshOKButton();
        // Refresh updates the inventory counts so the gifted unit shows on the booster item.
        Refresh();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
		// Sets the static pause-other flag while the dialog is open. It is cleared again on OK and
		// on the Android back button.
		Yodo1Manage.Yodo1_Pause_Other = true;
		// Refills the dialog from the current world before it slides in.
		PostLayout();
        TransitionIn(mDialog, null);
    }
    public override void HandleResize()
    {
        base.HandleResize();
        // After a resize the dialog is placed straight at the on-screen position (0,0).
        TransitionInPosition = Vector2.zero;
        mDialog.Position = new Vector2(TransitionInPosition.x, TransitionInPosition.y);
    }

    /// <summary>
    /// If a training booster is set but not activated, shows a reminder and keeps the page open.
    /// Otherwise it dismisses the page, starts every activated booster and handles the level-7
    /// reward.
    /// </summary>
    protected void HandleOkButton(FUIButton button, FTouch touch)
    {
		Yodo1Manage.Yodo1_Pause_Other = false;
		FApp.SoundManager.PlaySoundSet("UIButton");
        if (mTrainingBoosterItem != null && !mTrainingBoosterItem.Activated)
        {
            Debug.Log("X X X X X X X X X X X X X X X X X Do some sort of reminder to activate the booster");
            TrainBoosterReminderPopup();
        }
        else
        {
            // Training ends as soon as the player proceeds.
            mTrainingBoosterItem = null;
            FApp.HUD.PageGame.ObjectivePageDismissed();
            TransitionOut(mDialog, null);
            // Boosters are started in the order wood, food, rock, turn. Each one starts only if
            // its Activated flag is set.
            TriggerActivatedBooster(mWoodBooster);
            TriggerActivatedBooster(mFoodBooster);
            TriggerActivatedBooster(mRockBooster);
            TriggerActivatedBooster(mTurnBooster);
            // One-time reward on level 7: four consumables are granted and the promotion page is
            // pushed. The flag is set before Save so the reward is stored as given and is not
            // granted again.
            if (FApp.PlayerData.CurrentLevel == 7 && !FApp.PlayerData.Acquisition_award)
            {
                FApp.PlayerData.AddConsumable("Meteor", 1, false, false);
                FApp.PlayerData.AddConsumable("Heal", 1, false, false);
                FApp.PlayerData.AddConsumable("Power", 1, false, false);
                FApp.PlayerData.AddConsumable("Wildcard", 1, false, false);
                FApp.HUD.PushPage(FApp.HUD.PagePromoteItem);
                FApp.PlayerData.Acquisition_award = true;
                FApp.PlayerData.Save();
            }
        }
    }

    /// <summary>
    /// Shows a single popup that reminds the player to activate the training booster. Earlier
    /// popups are cleared first, so repeated OK presses do not stack reminders.
    /// </summary>
    protected void TrainBoosterReminderPopup()
    {
        if (mTrainingBoosterItem == null)
        {
            return;
        }
        ClearPopups(null, false);
        FUIPopup popup = StartPopup(null);
        if (popup == null)
        {
            return;
        }
        popup.SetString(mTrainingBoosterItem, true, Vector2.zero, FLoc.GetString("TrainBoosterReminderTitle", false), FLoc.GetString("TrainBoosterReminderDetails", false), FLoc.GetString("OkButton", false), true, false);
        FinishPopup(popup);
    }

    /// <summary>
    /// Starts the consumable behind an activated booster. On failure it plays a fail sound and
    /// leaves Activated set. On success it syncs the game page's resources and boosts, clears
    /// Activated and updates the shown inventory.
    /// </summary>
    protected void TriggerActivatedBooster(FNodeBoosterItem booster)
    {
        if (booster == null || !booster.Activated)
        {
            return;
        }
        // A new booster consumable is created from the prototype's name. A null result or one that
        // cannot start counts as failure.
        FConsumable consumable = FApp.ConsumableManager.CreateBooster(booster.ConsumableProto.Name);
        if (consumable == null || !consumable.CanStart())
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
        }
        else
        {
            FApp.SoundManager.PlaySoundSet("UIUpgradePurchaseSuccess");
            consumable.Start();
            FApp.HUD.PageGame.UpdateResources = true;
            FApp.HUD.PageGame.SyncBoost();
            booster.Activated = false;
            booster.UpdateInventory();
        }
    }
    /// <summary>
    /// Opens a plain OK dialog with the localized booster title and details text.
    /// </summary>
    protected void HandleBoosterInfoButton(FUIButton button, FTouch touch)
    {
        FApp.HUD.OpenOkDialog(FLoc.GetString("BoosterTitle", false), FLoc.GetString("BoosterDetails", false), null, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Bottom, FPageOkDialog.AndroidBackButtonType.Button0);
    }

    /// <summary>
    /// The Android back button dismisses the page directly, without the training check or booster
    /// activation that the OK button performs. It returns true to mark the press as handled.
    /// </summary>
    public override bool HandleAndroidBackButton()
    {
		Yodo1Manage.Yodo1_Pause_Other = false;
		FApp.HUD.PageGame.ObjectivePageDismissed();
        TransitionOut(mDialog, null);
        return true;
    }

    /// <summary>
    /// ShowBoosters is reset once the page has left the screen, so the next showing has no booster
    /// row unless the caller sets it again.
    /// </summary>
    protected override void OnCompleteTransitionOut(AbstractGoTween tween)
    {
        base.OnCompleteTransitionOut(tween);
        ShowBoosters = false;
    }

    /// <summary>
    /// Updates the inventory shown on all four booster items. It needs the items that
    /// LayoutBoosters creates.
    /// </summary>
    public override void Refresh()
    {
        base.Refresh();
        mFoodBooster.UpdateInventory();
        mWoodBooster.UpdateInventory();
        mRockBooster.UpdateInventory();
        mTurnBooster.UpdateInventory();
    }
}
