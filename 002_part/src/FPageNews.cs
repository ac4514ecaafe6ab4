/*
 * Shows a modal news dialog with a scrolling list of news entries. Initialize builds the
 * full-screen collider, the dialog frame, the tiled header pattern, the title, the close button,
 * the text and the scroll list. It then lays them out and fills the list from the news manager.
 * The dialog fades in when added to the stage. The close button and the Android back button both
 * fade it out.
 */
using UnityEngine;

public class FPageNews : FUIPage
{
	
	#region Protected Properties
	
	protected FNode mDialog;
	protected FMapLevelGridTiledSprite mTopPattern;
	protected FLabel mTitleLabel;
	protected FLabel mTextLabel;
	protected FUIButton mCloseButton;
	protected FUIScrollList mScrollList;
	
	protected string mBackgroundTexture = "DialogBG01.png";

	/// <summary>
	/// The list viewport is 660x510. Each item starts at 640x200, and SetData then recomputes each
	/// item's real height. The spacing of 60 is added below each item.
	/// </summary>
	protected Vector2 mScrollListSize = new Vector2(660, 510);
	protected Vector2 mScrollListItemSize = new Vector2(640, 200);
	protected float mBetweenItemSpacing = 60;
	
	#endregion
	
	public FPageNews() : base("News")
	{
	}
	
	#region FUIPage Methods
	
	public override void Initialize()
	{
		DarkenLowerPages = true;
		
		base.Initialize();

		// This collider is sized and centred to span the whole screen, using floored screen
		// dimensions.
		FUICollider coll = new FUICollider("NewsCollider", false);
		coll.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		coll.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center);
		coll.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle);
		AddChild(coll);
		
		mDialog = new FNode("NewsDialog");
		mDialog.AddSimpleConstraintX(700, null, Sides.Center, Sides.Center);
		mDialog.AddSimpleConstraintY(640, null, Sides.Middle, Sides.Middle);
		AddChild(mDialog);
		
		FSlicedSprite back = new FSlicedSprite(mBackgroundTexture, -1);
		back.AddSimpleConstraintX(700, null, Sides.Center, Sides.Center);
		back.AddSimpleConstraintY(640, null, Sides.Middle, Sides.Middle);
		mDialog.AddChild(back);
		
		if (mTopPattern == null)
		{
			mTopPattern = new FMapLevelGridTiledSprite();
			mTopPattern.Color = FUtil.FromHex(Color, "FFD16C");
			mTopPattern.Angle = 90;
			mTopPattern.Alpha = 0.6f;
		}

		float patternWidth = 216;
		float availableWidth = 680;
		// The tile width is stretched so a whole number of tiles fills the width: 680 / 216 gives
		// 3 tiles, each 226.67 wide.
		int numQuads = (int)(availableWidth/patternWidth);
		patternWidth = availableWidth/numQuads;
		mTopPattern.ClearBackground();
		mTopPattern.SetBackground("DialogPattern.png", 65, patternWidth, new Vector2(1, numQuads));

		// The offset is -340 + 113.33 = -226.67, which depends on the stretched tile width
		// computed above.
		mTopPattern.AddSimpleConstraintX(availableWidth, null, Sides.Center, Sides.Center, availableWidth * -0.5f + patternWidth * 0.5f);
		mTopPattern.AddSimpleConstraintY(65, null, Sides.Top, Sides.Top, -30);
		mDialog.AddChild(mTopPattern);
		
		mTitleLabel = new FLabel("DimboBody", FLoc.GetString("YODO1.Main.Help_Title"));
		mTitleLabel.PointSize = 64;
		mTitleLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultTitle");
		mTitleLabel.AddSimpleConstraintX(430, null, Sides.Center, Sides.Center);
		mTitleLabel.AddSimpleConstraintY(64, null, Sides.Top, Sides.Top, -30);
		mDialog.AddChild(mTitleLabel);
		
		mCloseButton = new FUIButton(Name + "CloseButton");
		// The collider size scale is set to 2 on both axes, so the hit area is doubled relative to
		// the 56-unit button.
		mCloseButton.SetColliderSizeScale(2, 2);
		mCloseButton.SetBackground("Close03.png");
		mCloseButton.HandleRelease += HandleCloseButton;
		mCloseButton.AddSimpleConstraintX(56, null, Sides.Right, Sides.Right, -12);
		mCloseButton.AddSimpleConstraintY(56, null, Sides.Top, Sides.Top, -12);
		mDialog.AddChild(mCloseButton);
		
		mTextLabel = new FLabel("DimboBody", FLoc.GetString("YODO1.Main.Help.Text"));
		mTextLabel.PointSize = 28;
		mTextLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultBody");
		mTextLabel.AddSimpleConstraintX(430, null, Sides.Center, Sides.Center);
		mTextLabel.AddSimpleConstraintY(550, null, Sides.Top, Sides.Top, -30);
		mDialog.AddChild(mTextLabel);
		
		mScrollList = new FUIScrollList("ScoreScrollList");
		mScrollList.Initialize(mScrollListSize, mScrollListItemSize);
		mScrollList.AddSimpleConstraintX(mScrollListSize.x, null, Sides.Center, Sides.Center);
		// The list is anchored 30 units up from the dialog's bottom edge. Only vertical scrolling
		// is enabled.
		mScrollList.AddSimpleConstraintY(mScrollListSize.y, null, Sides.Bottom, Sides.Bottom, 30);
		mDialog.AddChild(mScrollList);
		mScrollList.ClipToExtents = true;
		mScrollList.CanScrollX = false;
		mScrollList.CanScrollY = true;
		mScrollList.LayoutVertical(mScrollListSize, mScrollListItemSize);
		
		TransitionStyle = TransitionStyles.Fade;
		
		// Lays out the constraints added above before the page is shown and the items are added.
		HandleResize();
		RefreshNewsList();
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		TransitionIn(mDialog);
	}
	
	#endregion
	
	#region Private Methods
	
	protected void HandleCloseButton (FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		TransitionOut(mDialog);
	}
	
	/// <summary>
	/// Returning true after starting the fade-out marks the back press as handled by this page.
	/// </summary>
	public override bool HandleAndroidBackButton ()
	{
		TransitionOut(mDialog);
		
		return true;
	}
	
	/// <summary>
	/// The list is emptied first, so repeated calls do not add duplicate entries. The news count is
	/// re-read on each loop pass. Null entries are skipped, and each entry gets a new list item
	/// sized from mScrollListItemSize.
	/// </summary>
	protected void RefreshNewsList ()
	{
		mScrollList.RemoveItems();
		
		for (int newsItemIndex = 0; newsItemIndex < FNewsManager.GetNumNewsItems(); newsItemIndex++)
		{
			FNewsItem newsItem = FNewsManager.GetNewsItem(newsItemIndex);
			
			if (newsItem != null)
			{
				FNewsListItem newsListItem = new FNewsListItem();

				newsListItem.SetData(mScrollList, mScrollListItemSize, newsItem.Title, newsItem.Description, newsItem.URL, mBetweenItemSpacing);
				
				mScrollList.AddItem(newsListItem);
			}
		}
	}
	
	#endregion
}
