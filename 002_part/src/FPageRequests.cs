/*
 * Builds a modal dialog with a scrolling list of request entries, a check-all toggle, an OK button
 * and a close button. Layout creates each widget once behind a null check and re-applies its
 * constraints and parenting on every call, so it can run again on resize; Initialize runs it once
 * first. When the page reaches the stage, the list is cleared, scrolled to its max X and min Y,
 * and the dialog slides in. OK slides the dialog out only when some entry is checked, while close
 * or the Android back button always slide it out.
 */
using System.Collections.Generic;
using UnityEngine;

public class FPageRequests : FUIPage
{
	/// <summary>
	/// Dialog node and background sprite both take this 540x690 size, so the background exactly
	/// covers the dialog.
	/// </summary>
	protected Vector2 mDialogSize = new Vector2(540, 690);
	/// <summary>
	/// Viewport passed with mEntrySize to the list's Initialize and LayoutVertical; at 512 wide it
	/// leaves 14 units on each side inside the 540-wide dialog.
	/// </summary>
	protected Vector2 mScrollSize = new Vector2(512, 440);
	protected Vector2 mEntrySize = new Vector2(472, 132);
	protected float mEntryBorderSize = 8f;
	protected Vector2 mBackgroundSize = new Vector2(492, 128);
	protected Vector2 mVisualSize = new Vector2(96, 96);
	/// <summary>
	/// Static, so every instance shares it; its 42 matches the check-all label's point size.
	/// </summary>
	protected static Vector2 cToggleSize = new Vector2(42, 42);
	
	protected float mRequestPointSize = 40f;
	protected Color mRequestColor = Color.white;
	protected float mRequestDetailsPointSize = 24f;
	protected Color mRequestDetailsColor = Color.grey;
	
	protected FUIScrollList mEntryList;
	protected List<FUIRequestEntry> mEntries = new List<FUIRequestEntry>();
	
	protected FUICollider mBackgroundCollider;
	protected FNode mDialog;
	protected FSlicedSprite mBackground;
	protected FMapLevelGridTiledSprite mTopPattern;
	protected FLabel mTitle;
	protected FLabel mInstructions;
	protected FUIToggleButton mCheckAllToggle;
	
	// Buttons
	protected FUIButton mOkButton;
	protected FSprite mLeafLeft;
	protected FSprite mLeafRight;
	protected FUIButton mCancelButton;
	
	/// <summary>
	/// True only while SaveSelection scans mEntries; FillRequestEntries skips clearing while it is
	/// set, so the list is not emptied mid-scan.
	/// </summary>
	protected bool mLoopingThroughEntries = false;
	
	public FPageRequests() : base("PageRequests")
	{
		
	}

    public Vector2 EntrySize { get { return mEntrySize; } }

    public float EntryBorderSize { get { return mEntryBorderSize; } }

    public Vector2 BackgroundSize { get { return mBackgroundSize; } }

    public Vector2 VisualSize { get { return mVisualSize; } }
    
    public Vector2 ToggleButtonSize
    {
        get
        {
            return cToggleSize;
        }
    }
	
	public override void Initialize()
	{
		base.Initialize();
		
		// Both slides take a quarter second; TransitionIn and TransitionOut below use these values
		// with the Position style.
		TransitionDialogInTime = 0.25f;
		TransitionDialogOutTime = 0.25f;
		
		TransitionStyle = TransitionStyles.Position;
		TransitionInPosition = new Vector2(0, 0);
		// Puts the dialog below the screen. For example, a screen height of 1136 gives a half
		// height of 568, so the out position is -968. The dialog's top edge is then at -968 + 345
		// = -623, past the bottom edge at -568.
		TransitionOutPosition = new Vector2(0, -Futile.Screen.HalfHeight - 400);
		
		// Builds every widget up front, so mEntryList and mDialog already exist when
		// HandleAddedToStage uses them.
		Layout(LayoutStyles.NotYetLaidOut);
	}

	public override void Layout(LayoutStyles style)
	{
		base.Layout(style);
		
		// Create a full screen collider for tap-through blocking
        if (mBackgroundCollider == null)
        {
            mBackgroundCollider = new FUICollider("RequestCollider", false);
            // Subscribed only inside the null check, so re-running Layout does not stack a second
            // handler.
            mBackgroundCollider.SignalPress += HandleBackgroundTapStart;
        }
		// Resized on each layout to the full screen, so a tap anywhere outside the dialog lands
		// here and not on the scene below.
		mBackgroundCollider.SetSize(Futile.Screen.Width, Futile.Screen.Height);
		mBackgroundCollider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center);
		mBackgroundCollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle);
		// Added before mDialog, so the dialog comes later in the child order than the blocking
		// collider.
		AddChild(mBackgroundCollider);
		
        if (mDialog == null)
        {
            mDialog = new FNode("RequestDialog");
        }
		mDialog.AddSimpleConstraintX(mDialogSize.x, null, FNode.Sides.Center, FNode.Sides.Center);
		mDialog.AddSimpleConstraintY(mDialogSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle);
		AddChild(mDialog);
		
        if (mBackground == null)
        {
            mBackground = new FSlicedSprite("RequestBackground", "DialogBG02.png");
        }
		mBackground.AddSimpleConstraintX(mDialogSize.x, null, FNode.Sides.Center, FNode.Sides.Center);
		mBackground.AddSimpleConstraintY(mDialogSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle);
		mDialog.AddChild(mBackground);
		
        if (mTopPattern == null)
        {
            mTopPattern = new FMapLevelGridTiledSprite();
            mTopPattern.Color = FUtil.FromHex(Color, "266DA899");
			mTopPattern.Angle = 90;
            mTopPattern.SetBackground("DialogPattern.png", 75, 260, new Vector2(1, 2));
			
        }
		mTopPattern.AddSimpleConstraintX(500, null, FNode.Sides.Center, FNode.Sides.Center, -129);
		mTopPattern.AddSimpleConstraintY(90, null, FNode.Sides.Top, FNode.Sides.Top, -10);
		mDialog.AddChild(mTopPattern);

        if (mTitle == null)
        {
            mTitle = new FLabel(FHUD.DefaultTitleFont, FLoc.GetString("Requests.Title"));
            mTitle.PointSize = 48;
        }
		mTitle.AddSimpleConstraintX(mDialogSize.x - 48, null, FNode.Sides.Center, FNode.Sides.Center);
		mTitle.AddSimpleConstraintY(58, null, FNode.Sides.Top, FNode.Sides.Top, -24);
		mDialog.AddChild(mTitle);
		
		// Descriptions
        if (mInstructions == null)
        {
            mInstructions = new FLabel(FHUD.DefaultBodyFont, FLoc.GetString("Requests.Instructions"));
			mInstructions.PointSize = 32;
			mInstructions.Color = Color.white;
			mInstructions.ShrinkToFitContainer(true, 32, 14);
        }
		mInstructions.AddSimpleConstraintX(mDialogSize.x * 0.9f, null, FNode.Sides.Center, FNode.Sides.Center);
		// Anchored to mTitle with a 10-unit gap. Title, instructions and list form a chain, so
		// moving the title moves everything below it.
		mInstructions.AddSimpleConstraintY(40, mTitle, FNode.Sides.Bottom, FNode.Sides.Top, -10);
        mDialog.AddChild(mInstructions);

        //Entry List
        if (mEntryList == null)
        {
            mEntryList = new FUIScrollList("RequestList");
            mEntryList.Initialize(mScrollSize, mEntrySize);
            mEntryList.SignalDeselect += HandleDeselect;
        }
        mEntryList.AddSimpleConstraintX(mScrollSize.x, null, FNode.Sides.Center, FNode.Sides.Center);
        // Hangs the list off the instructions label 10 units down, continuing the chain from the
        // title.
        mEntryList.AddSimpleConstraintY(mScrollSize.y, mInstructions, FNode.Sides.Bottom, FNode.Sides.Top, -10);
        mDialog.AddChild(mEntryList);
        // Re-run after the constraints are set, so rows are placed for the current viewport size
        // on every layout.
        mEntryList.LayoutVertical(mScrollSize, mEntrySize);
        mEntryList.HandleResize();
        // A drag of half an entry width, 472 * 0.5 = 236 units, triggers the list's deselect.
        mEntryList.DeselectDistance = mEntrySize.x * 0.5f;
        // Clips rows scrolled past the 512x440 viewport, so they are not drawn outside the dialog.
        mEntryList.ClipToExtents = true;

        //Check All button
        if (mCheckAllToggle == null)
        {
            // The label's point size, set by hand to cToggleSize's 42, so text and toggle size agree only
            // while the two values match.
            float textPointSize = 42f;
            mCheckAllToggle = new FUIToggleButton("ToggleRequest");
            mCheckAllToggle.SetForeground("ButtonOn.png");
            mCheckAllToggle.SetForegroundUnchecked("ButtonOff.png");
            // Places the label to the right of the toggle, 10 units away, within 200 units of
            // width and a height of 42 + 10 = 52.
            mCheckAllToggle.SetText(FLoc.GetString("Requests.CheckAll"), "DimboBody", textPointSize, FNode.Sides.Right, 10f, 200f, textPointSize + 10f);
            mCheckAllToggle.SetTextColor(FLoc.GetFontColor("DialogBG01.DefaultTitle"));
            mCheckAllToggle.HandleRelease += HandleCheckAllButton;
            mCheckAllToggle.TextShrinkToFitContainer(true, textPointSize);
            // Cleared only at creation, so the toggle keeps its state across later openings of the
            // page.
            mCheckAllToggle.Checked = false;
        }
        mCheckAllToggle.AddSimpleConstraintX(ToggleButtonSize.x, null, FNode.Sides.Left, FNode.Sides.Left, 30f);
        mCheckAllToggle.AddSimpleConstraintY(ToggleButtonSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 34f);
        mDialog.AddChild(mCheckAllToggle);

        //Ok button
        if (mOkButton == null)
        {
            mOkButton = new FUIButton("RequestOkbutton");
			mOkButton.SetBackground("ButtonConfirm.png");
            mOkButton.SetText(FLoc.GetString("OkButton"), "DimboBodyStroke", 42f);
            mOkButton.HandleRelease += HandleOkButtonRelease;
            mOkButton.HandleDisabled += HandleOkButtonDisabled;
        }
        // The OK button is 164x72, 60 units in from the dialog's right edge and 22 up from its
        // bottom.
        mOkButton.AddSimpleConstraintX(164f, null, FNode.Sides.Right, FNode.Sides.Right, -60f);
        mOkButton.AddSimpleConstraintY(72f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 22f);

        // Decorative leafs
        if (mLeafLeft == null)
        {
            mLeafLeft = new FSprite("LeafAccent01.png");
            mLeafLeft.Rotation = -90f;
            mLeafLeft.ScaleX = -1;
        }
        if (mLeafRight == null)
        {
            mLeafRight = new FSprite("LeafAccent01.png");
            mLeafRight.Rotation = 90f;
        }
        // The leaves are added before the OK button, so the button follows them in the child
        // order. Their constraints point at mOkButton, one 10 units past each side and both
        // centred on it vertically. ScaleX -1 and the opposite rotations make them mirror each
        // other.
        mDialog.AddChild(mLeafLeft);
        mDialog.AddChild(mLeafRight);
        mDialog.AddChild(mOkButton);
        mLeafLeft.AddSimpleConstraintX(64, mOkButton, FNode.Sides.Left, FNode.Sides.Center, -10);
        mLeafLeft.AddSimpleConstraintY(64, mOkButton, FNode.Sides.Middle, FNode.Sides.Middle, 0);
        mLeafRight.AddSimpleConstraintX(64, mOkButton, FNode.Sides.Right, FNode.Sides.Center, 10);
        mLeafRight.AddSimpleConstraintY(64, mOkButton, FNode.Sides.Middle, FNode.Sides.Middle, 0);

        //Cancel X
        if (mCancelButton == null)
        {
            mCancelButton = new FUIButton("UnitPickerCancelbutton");
            // Doubles the touch area on each axis relative to the 56-unit close sprite.
            mCancelButton.SetColliderSizeScale(2f, 2f);
            mCancelButton.SetBackground("Close03.png");
            mCancelButton.HandleRelease += HandleCancelButtonRelease;
        }
        mCancelButton.AddSimpleConstraintX(56f, null, FNode.Sides.Right, FNode.Sides.Right, -16f);
        mCancelButton.AddSimpleConstraintY(56f, null, FNode.Sides.Top, FNode.Sides.Top, -16f);
        mDialog.AddChild(mCancelButton);

        // Runs last, after every child has its constraints.
        HandleResize();
	}

    /// <summary>
    /// Resets the request entries and the list visuals
    /// </summary>
	protected void FillRequestEntries()
    {
        // Clears entries and list rows only when no scan is in progress, then re-lays the now
        // empty list.
        if(!mLoopingThroughEntries)
        {
            //Clear out previous entries and list visuals
            mEntries.Clear();
            mEntryList.RemoveItems();
            mEntryList.LayoutVertical(mScrollSize, mEntrySize);
            mEntryList.HandleResize();
        }
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Fill in the page data
        FillRequestEntries();
        mLoopingThroughEntries = false;
        // Runs after the refill, so the scroll range reflects the new contents.
        mEntryList.SetScrollPosition(new Vector2(mEntryList.MaxScrollX, mEntryList.MinScrollY));

        TransitionIn(mDialog);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
    }

    protected void HandleOkButtonDisabled(FUIButton button, FTouch touch)
    {
        // A tap on the disabled OK button only clears popups and plays the fail sound; the dialog
        // stays open.
        FApp.HUD.ClearPopups();
        FApp.SoundManager.PlaySoundSet("UIFail");
    }

    protected void HandleOkButtonRelease(FUIButton button, FTouch touch)
    {
        SaveSelection();
    }


    /// <summary>
    /// Sets the flag, scans for any checked entry, and resets the flag before deciding. When
    /// mEntries is empty or nothing is checked, it returns with no sound and no transition, so the
    /// dialog stays open.
    /// </summary>
    protected void SaveSelection()
    {
        FApp.HUD.ClearPopups();
        mLoopingThroughEntries = true;
        bool entryChecked = false;

        // Walks backward with no early exit, so the result is the same as a forward scan: true if
        // at least one entry is checked.
        for (int i = mEntries.Count - 1; i >= 0; --i)
        {
            if (mEntries[i].IsChecked)
                entryChecked = true;
        }

        mLoopingThroughEntries = false;

        if (!entryChecked)
            return;

        FApp.SoundManager.PlaySoundSet("UIButton");
        
        TransitionOut(mDialog);
    }

    protected void HandleCheckAllButton(FUIButton button, FTouch touch)
    {
        // Copies the toggle's current Checked value onto every entry; with no entries, nothing
        // changes.
        for (int i = 0; i < mEntries.Count; ++i)
        {
            mEntries[i].IsChecked = mCheckAllToggle.Checked;
        }
    }

    protected void HandleCancelButtonRelease(FUIButton button, FTouch touch)
    {
        CancelSelection();
    }

    public override bool HandleAndroidBackButton()
    {
        CancelSelection();
        // Returns true to report the back press as handled, after the same close path as the X
        // button.
        return true;
    }

    protected void CancelSelection()
    {
        FApp.HUD.ClearPopups();
        FApp.SoundManager.PlaySoundSet("UIWhooshDown");
        
        TransitionOut(mDialog);
    }

    /// <summary>
    /// Handles background UI taps so they do not continue to the background level
    /// </summary>
    protected void HandleBackgroundTapStart(FUICollider button, FTouch touch)
    {
        FApp.HUD.ClearPopups();
    }

    /// <summary>
    /// Wired to the list's SignalDeselect in Layout.
    /// </summary>
    protected void HandleDeselect()
    {
        FApp.HUD.ClearPopups();
    }
}
