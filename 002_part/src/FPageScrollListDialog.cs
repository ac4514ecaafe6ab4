/*
 * Builds a darkened modal frame with a background, a localized title, a close button and a clipped
 * scroll list. Its size comes from protected fields that subclasses may change in their
 * constructors, since Initialize reads them. Each time the page goes on stage it transitions in
 * and calls Refresh. Refresh empties the list, lets the subclass's FillList add items, lays them
 * out along the axis chosen by mVertical, and scrolls to the start. The close button and the
 * Android back key both transition the dialog out.
 */
using UnityEngine;

/// <summary>
/// A modal dialog over darkened pages holding a title, a close button and a scroll list (the help,
/// store and upgrades pages). Subclasses fill the list in FillList, which runs each time the page
/// comes in and on Refresh.
/// </summary>
public abstract class FPageScrollListDialog : FUIPage
{
	protected FNode mDialog;
	protected FLabel mTitleLabel;
	protected FUIButton mCloseButton;
	protected FUIScrollList mScrollList;

	protected string mTitleKey;
	/// <summary>
	/// The defaults leave room at the top: in an 800-tall dialog, the 640-tall list sits 30 above
	/// the bottom, which leaves 130 at the top for the title (30 down, 64 tall) and the close
	/// button.
	/// </summary>
	protected Vector2 mDialogSize = new Vector2(700.0f, 800.0f);
	protected Vector2 mScrollListSize = new Vector2(660.0f, 640.0f);
	protected Vector2 mScrollListItemSize = new Vector2(640.0f, 200.0f);
	/// <summary>
	/// Chooses the only scroll axis: true scrolls and lays out vertically, false horizontally.
	/// Initialize reads it and so does every Refresh.
	/// </summary>
	protected bool mVertical = true;

	protected FPageScrollListDialog(string name, string titleKey) : base(name)
	{
		mTitleKey = titleKey;
	}

	public override void Initialize()
	{
		DarkenLowerPages = true;
		base.Initialize();

		FHUD.AddScreenBlocker(this);

		mDialog = new FNode(Name + "Dialog");
		mDialog.AddSimpleConstraintX(mDialogSize.x, null, Sides.Center, Sides.Center);
		mDialog.AddSimpleConstraintY(mDialogSize.y, null, Sides.Middle, Sides.Middle);
		AddChild(mDialog);

		FSlicedSprite background = new FSlicedSprite("DialogBG01.png", -1.0f);
		background.AddSimpleConstraintX(mDialogSize.x, null, Sides.Center, Sides.Center);
		background.AddSimpleConstraintY(mDialogSize.y, null, Sides.Middle, Sides.Middle);
		mDialog.AddChild(background);

		mTitleLabel = new FLabel(FHUD.DefaultBodyFont, FLoc.GetString(mTitleKey));
		mTitleLabel.PointSize = 64.0f;
		mTitleLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultTitle");
		mTitleLabel.AddSimpleConstraintX(430.0f, null, Sides.Center, Sides.Center);
		mTitleLabel.AddSimpleConstraintY(64.0f, null, Sides.Top, Sides.Top, -30.0f);
		mDialog.AddChild(mTitleLabel);

		mCloseButton = new FUIButton(Name + "CloseButton");
		mCloseButton.SetColliderSizeScale(2.0f, 2.0f);
		mCloseButton.SetBackground("Close03.png");
		mCloseButton.HandleRelease += HandleCloseButton;
		mCloseButton.AddSimpleConstraintX(56.0f, null, Sides.Right, Sides.Right, -24.0f);
		mCloseButton.AddSimpleConstraintY(56.0f, null, Sides.Top, Sides.Top, -24.0f);
		mDialog.AddChild(mCloseButton);

		mScrollList = new FUIScrollList(Name + "ScrollList");
		mScrollList.Initialize(mScrollListSize, mScrollListItemSize);
		mScrollList.AddSimpleConstraintX(mScrollListSize.x, null, Sides.Center, Sides.Center);
		mScrollList.AddSimpleConstraintY(mScrollListSize.y, null, Sides.Bottom, Sides.Bottom, 30.0f);
		mScrollList.ClipToExtents = true;
		mScrollList.CanScrollX = !mVertical;
		mScrollList.CanScrollY = mVertical;
		mDialog.AddChild(mScrollList);

		TransitionStyle = TransitionStyles.Fade;
		HandleResize();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		TransitionIn(mDialog);
		Refresh();
	}

	/// <summary>The list is filled again from the current data, scrolled to its start.</summary>
	public override void Refresh()
	{
		base.Refresh();
		// Items are removed before FillList, so a refresh never doubles them; FillList only needs
		// to add.
		mScrollList.RemoveItems();
		FillList();
		if (mVertical)
		{
			mScrollList.LayoutVertical(mScrollListSize, mScrollListItemSize);
		}
		else
		{
			mScrollList.LayoutHorizontal(mScrollListSize, mScrollListItemSize);
		}
		mScrollList.Container.HandleResize();
		// Scrolls to the minimum on both axes, which is the list's start, so a refilled list never
		// keeps an old offset.
		mScrollList.SetScrollPosition(new Vector2(mScrollList.MinScrollX, mScrollList.MinScrollY));
	}

	/// <summary>Adds the page's items to mScrollList.</summary>
	protected abstract void FillList();

	protected virtual void HandleCloseButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOut(mDialog);
	}

	public override bool HandleAndroidBackButton()
	{
		TransitionOut(mDialog);
		return true;
	}
}
