/*
 * Shows a dialog that rises from the bottom, with a tiled pattern band across its top, a localized
 * acquisition text, a close button and a second button carrying a child icon. Layout creates each
 * node once and re-applies its constraints on every call, and the tile count and tile size are
 * recomputed each time from the dialog width. Both buttons call HandleBackButton, which plays a
 * sound and transitions the dialog out.
 */
using UnityEngine;

public class FPagePromoteItem : FUIPage
{
    protected FUICollider mBackground;
    protected FNode mDialog;
    protected FSlicedSprite mDialogBackground;
    protected FUIButton mBackButton;
    protected FUIButton mCostButton;
    protected FSprite mGoldIcon;
    protected FLabel mAcquisitionLabel;
    protected FMapLevelGridTiledSprite mTopPattern;
    /// <summary>
    /// The dialog node and its background share this size, and the pattern band's width is derived
    /// from its x.
    /// </summary>
    protected Vector2 mDialogSize = new Vector2(668, 530);
    /// <summary>
    /// Used only to size the lower button: 150 * 1.02 = 153 wide and 180 * 0.32 = 57.6 high.
    /// </summary>
    protected Vector2 mItemBGSize = new Vector2(150, 180);

    public FPagePromoteItem(string name) : base(name)
    {
    }

    public override void Initialize()
    {
        base.Initialize();

        DarkenLowerPages = true;
        // Style and darkening are set before Layout, so they are in place before the page
        // transitions in.
        TransitionStyle = TransitionStyles.Bottom;

        Layout(LayoutStyles.AspectFit);

    }

    public override void Layout(LayoutStyles style)
    {
        base.Layout(style);

        if (mBackground == null)
        {
            mBackground = new FUICollider("PurchaseItem");
        }
        mBackground.SetSize(Mathf.FloorToInt (Futile.Screen.Width), Mathf.FloorToInt (Futile.Screen.Height));
        mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
        mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
        AddChild(mBackground);
  
        if (mDialog == null)
        {
            mDialog = new FNode("DialogPurchaseItem");
        }
        mDialog.AddSimpleConstraintX(mDialogSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
        mDialog.AddSimpleConstraintY(mDialogSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
        AddChild(mDialog);

        if (mDialogBackground == null)
        {
            mDialogBackground = new FSlicedSprite("DialogBG02.png");
        }
        mDialogBackground.AddSimpleConstraintX(mDialogSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
        mDialogBackground.AddSimpleConstraintY(mDialogSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
        mDialog.AddChild(mDialogBackground);

        if (mTopPattern == null)
        {
            mTopPattern = new FMapLevelGridTiledSprite();
            mTopPattern.Color = FUtil.FromHex(Color, "266DA84D");
            mTopPattern.Angle = 90.0f;
        }

        // Setup the tiled pattern single tile size and how many wide we need to go (as area is variable)
        float backgroundTileSize = 216;
        float backgroundAreaWidth = mDialogSize.x - 20.0f;
        // Counts the whole 216-wide tiles that fit the area, rounded down: 668 - 20 = 648 gives 3.
        // The area must be at least 216 wide so the count is at least 1 for the division on the
        // next line.
        int tileCount = (int) (backgroundAreaWidth / backgroundTileSize);
        // Tiles are stretched so they fill the area exactly: 648 / 3 = 216 here, while a 700-wide
        // dialog gives 680 / 3 ≈ 226.7.
        backgroundTileSize = backgroundAreaWidth / tileCount;
        // Old tiles are cleared because Layout reuses the pattern node and rebuilds its tiles on
        // every call.
        mTopPattern.ClearBackground();
        mTopPattern.SetBackground("DialogPattern.png", 70, backgroundTileSize, new Vector2(1, tileCount));
        // The X offset moves left by half the area and right by half a tile: with the defaults,
        // -324 + 108 = -216.
        mTopPattern.AddSimpleConstraintX(backgroundAreaWidth, null, FNode.Sides.CenterX, FNode.Sides.CenterX, (backgroundAreaWidth * -0.5f) + (backgroundTileSize * 0.5f));
        // The band is 70 high and sits 25 below the dialog's top edge.
        mTopPattern.AddSimpleConstraintY(70, null, FNode.Sides.Top, FNode.Sides.Top, -25.0f);
        mDialog.AddChild(mTopPattern);

        if (mBackButton == null)
        {
            mBackButton = new FUIButton("BackButton");
            mBackButton.SetColliderSizeScale(2.0f, 2.0f);
            mBackButton.SetBackground("Close03.png");
            mBackButton.HandleRelease += HandleBackButton;
        }
        mBackButton.AddSimpleConstraintX(50.0f, mDialogBackground, FNode.Sides.Right, FNode.Sides.Right, -24.0f);
        mBackButton.AddSimpleConstraintY(50.0f, mDialogBackground, FNode.Sides.Top, FNode.Sides.Top, -24.0f);
        mDialog.AddChild(mBackButton);

  
        if (mAcquisitionLabel == null)
        {
            // The label text is looked up from FLoc only once, when the label is created.
            mAcquisitionLabel = new FLabel("LockedLevelText", "DimboBody", FLoc.GetString("YODO1.Acquisition", false));
            mAcquisitionLabel.PointSize = 36;
            mAcquisitionLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultBody");
        }

        mAcquisitionLabel.AddSimpleConstraintX(300.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
        mAcquisitionLabel.AddSimpleConstraintY(40.0f, null, FNode.Sides.Top, FNode.Sides.Top, -140.0f);
        mDialog.AddChild(mAcquisitionLabel);

        if (mCostButton == null)
        {
            mCostButton = new FUIButton("StoreItemButton");
            mCostButton.SetBackground("ButtonConfirm.png");
            mCostButton.SetText(FLoc.GetString("CloseButton", false), "DimboBodyStroke", 32);
            // This button shows the localized close text and shares HandleBackButton with the back
            // button, so pressing it also closes the dialog.
            mCostButton.HandleRelease += HandleBackButton;
        }
        mCostButton.AddSimpleConstraintX(mItemBGSize.x * 1.02f, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
        mCostButton.AddSimpleConstraintY(mItemBGSize.y * 0.32f, null, FNode.Sides.Bottom, FNode.Sides.Top, 100.0f);
        mDialog.AddChild(mCostButton);

        if (mGoldIcon == null)
        {
            mGoldIcon = new FSprite("ConsumablesSkills.png");
        }
        // The icon is a child of the button, placed from the button's right edge plus 130 and
        // bottom edge plus 120, and scaled proportionally.
        mGoldIcon.AddSimpleConstraintX(120, mCostButton, FNode.Sides.Left, FNode.Sides.Right, 130.0f, FNode.ScaleControls.Proportionally);
        mGoldIcon.AddSimpleConstraintY(120, mCostButton, FNode.Sides.Bottom, FNode.Sides.Bottom, 120.0f, FNode.ScaleControls.Proportionally);
        mCostButton.AddChild(mGoldIcon);
    }

    protected void HandleBackButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        // Transitions only the dialog out; no fade sprite is passed, unlike the profile pages.
        TransitionOut(mDialog);
    }
}
