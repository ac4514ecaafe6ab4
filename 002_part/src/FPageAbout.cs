/*
 * Builds the modal About dialog. It layers a full-screen collider, then a centred dialog node with
 * a sliced background, a tiled pattern, a title, a close button, and a vertical scroll list. The
 * list is filled from the TextNuggets XML elements whose Category is About. Each entry is an
 * FAboutListItem whose height comes from its measured, wrapped description. Initialize builds
 * everything once and fills the list. Layout and HandleAddedToStage call RefreshListSize, which
 * remeasures every item, lays the list out at its current extents and scrolls back to the minimum
 * position. The close button and the Android back button both fade the dialog out.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using System.Xml;

/// <summary>
/// List item for about page.
/// </summary>
public class FAboutListItem : FUIScrollListItem
{
	protected FLabel mTitleLabel = null;
	protected FLabel mDescriptionLabel = null;

	/// <summary>
	/// Only the x value is read. It sets the label widths, the wrap width and the reported item
	/// width.
	/// </summary>
	protected Vector2 mSuggestedSize = new Vector2(100.0f, 20.0f);
	/// <summary>
	/// Added below each item's text so that entries are spaced apart in the list.
	/// </summary>
	protected float mBetweenItemSpacing = 20.0f;

	/// <summary>
	/// Used both as the title's horizontal inset and as the offset between the title and the
	/// description.
	/// </summary>
	protected float cTitleBorder = 15.0f;
	/// <summary>
	/// Added to the item height in RefreshSize. It is kept separately from the literal 48 used in
	/// the title constraint.
	/// </summary>
	protected float cTitleHeight = 48.0f;
	protected float cTextBorder = 40.0f;

	public FAboutListItem()
	{
	}

	/// <summary>
	/// Add text contents and size data.
	/// </summary>
	/// <param name="size">Size.</param>
	/// <param name="title">Title.</param>
	/// <param name="description">Description.</param>
	public void SetData(Vector2 size, string title, string description, float betweenItemSpacing)
	{
		mSuggestedSize = size;
		mBetweenItemSpacing = betweenItemSpacing;

		// Each label is created on the first call only. Later calls reuse it and apply the
		// constraints again.
		if (mTitleLabel == null)
		{
			mTitleLabel = new FLabel("DimboBodyStroke", string.Empty);
			mTitleLabel.PointSize = 48.0f;
			mTitleLabel.Color = Color.white;
			mTitleLabel.JustificationX = FNode.Sides.Left;
		}
		mTitleLabel.Text = title;

		// The title spans the width minus both borders. For example, a width of 640 gives a
		// 610-wide title placed 15 from the left.
		mTitleLabel.AddSimpleConstraintX(size.x - (cTitleBorder * 2.0f),
										 null,
										 FNode.Sides.Left,
										 FNode.Sides.Left,
										 cTitleBorder,
										 FNode.ScaleControls.Edges);
		mTitleLabel.AddSimpleConstraintY(48.0f,
										 null,
										 FNode.Sides.Top,
										 FNode.Sides.Top,
										 0.0f,
										 FNode.ScaleControls.Edges);
		AddChild(mTitleLabel);

		if (mDescriptionLabel == null)
		{
			mDescriptionLabel = new FLabel("DimboBody", string.Empty);
			mDescriptionLabel.PointSize = 36.0f;
			mDescriptionLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultBody");
			mDescriptionLabel.JustificationX = FNode.Sides.Left;
			mDescriptionLabel.JustificationY = FNode.Sides.Top;
			mDescriptionLabel.ClipAndWrap(true);
		}
		// The description is inset further than the title: 640 - 2 * 40 = 560 wide.
		mDescriptionLabel.AddSimpleConstraintX(size.x - (cTextBorder * 2.0f),
											   null,
											   FNode.Sides.Left,
											   FNode.Sides.Left,
											   cTextBorder,
											   FNode.ScaleControls.Edges);
		// The height of 100 is only provisional. RefreshSize replaces it with the measured text
		// height.
		mDescriptionLabel.AddSimpleConstraintY(100.0f,
											   mTitleLabel,
											   FNode.Sides.Bottom,
											   FNode.Sides.Top,
											   -cTitleBorder,
											   FNode.ScaleControls.Edges);
		AddChild(mDescriptionLabel);

		mDescriptionLabel.Text = description;
		// The text is assigned before measuring so that the height reflects the new description.
		RefreshSize();
	}

	/// <summary>
	/// Refresh and updates the item size after a change.
	/// </summary>
	public void RefreshSize()
	{
		float textHeight = 0.0f;
		if (mDescriptionLabel != null)
		{
			if (!string.IsNullOrEmpty(mDescriptionLabel.Text))
			{
				// The wrap width is divided by the label's horizontal scale so the scaled text
				// still fits. For example, 560 at scale 2 gives a clip width of 280. The epsilon
				// check avoids dividing by zero or a negative scale.
				float clipWidth = mSuggestedSize.x - (cTextBorder * 2.0f);
				if (mDescriptionLabel.LocalScale.x > FUtil.Epsilon)
				{
					clipWidth /= mDescriptionLabel.LocalScale.x;
				}
				mDescriptionLabel.TextParams.ClipWidth = clipWidth;
				// Quads are rebuilt with the new clip width before TextHeight is read.
				mDescriptionLabel.CreateTextQuads();

				textHeight = mDescriptionLabel.TextHeight;
			}

			// Empty or missing text leaves the height at 0, so the item shrinks to the title plus
			// spacing.
			mDescriptionLabel.AddSimpleConstraintY(textHeight,
												   mTitleLabel,
												   FNode.Sides.Bottom,
												   FNode.Sides.Top,
												   -cTitleBorder,
												   FNode.ScaleControls.Edges);
		}

		// Example: 48 + 15 + 120 of text + 60 spacing gives an item 243 high.
		ItemSize = new Vector2(mSuggestedSize.x, cTitleHeight + cTitleBorder + textHeight + mBetweenItemSpacing);
	}
}

/// <summary>
/// Static about text page.
/// </summary>
public class FPageAbout : FUIPage
{
	protected FNode mDialog;
	protected FMapLevelGridTiledSprite mTopPattern;
	protected FLabel mTitleLabel;
	protected FUIButton mCloseButton;
	protected FUIScrollList mScrollList;

	protected string mBackgroundTexture = "DialogBG01.png";

	/// <summary>
	/// Starting size only. RefreshListSize overwrites it with the list's live extents.
	/// </summary>
	protected Vector2 mScrollListSize = new Vector2(660.0f, 510.0f);	// size of list
	/// <summary>
	/// The x value is the width every item is laid out and wrapped to; the height is only a
	/// suggestion, since each item reports its own.
	/// </summary>
	protected Vector2 mScrollListItemSize = new Vector2(640.0f, 200.0f);	// suggestion for item size
	protected float mBetweenItemSpacing = 60.0f;

	public FPageAbout() : base("About")
	{
	}
	
	public override void Initialize()
	{
		DarkenLowerPages = true;

		base.Initialize();

		// full screen collider
		FUICollider aboutCollider = new FUICollider("AboutCollider", false);
		// The collider covers the whole screen, with its size floored to whole pixels.
		aboutCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		aboutCollider.AddSimpleConstraintX(Futile.Screen.Width,
										   null,
		                                   FNode.Sides.Center,
		                                   FNode.Sides.Center,
										   0.0f,
		                                   FNode.ScaleControls.Edges);
		aboutCollider.AddSimpleConstraintY(Futile.Screen.Height,
										   null,
		                                   FNode.Sides.Middle,
		                                   FNode.Sides.Middle,
										   0.0f,
		                                   FNode.ScaleControls.Edges);
		AddChild(aboutCollider);

		mDialog = new FNode("AboutDialog");
		mDialog.AddSimpleConstraintX(700.0f,
									 null,
									 FNode.Sides.Center,
									 FNode.Sides.Center,
									 0.0f,
									 FNode.ScaleControls.Edges);
		mDialog.AddSimpleConstraintY(640.0f,
									 null,
									 FNode.Sides.Middle,
									 FNode.Sides.Middle,
									 0.0f,
									 FNode.ScaleControls.Edges);
		AddChild(mDialog);

		// Texture
		FSlicedSprite background = new FSlicedSprite(mBackgroundTexture, -1.0f);
		background.AddConstraint(FNode.Sides.Left, null, FNode.Sides.Left, 0.0f, FNode.ScaleControls.Edges);
		background.AddConstraint(FNode.Sides.Right, null, FNode.Sides.Right, 0.0f, FNode.ScaleControls.Edges);
		background.AddConstraint(FNode.Sides.Top, null, FNode.Sides.Top, 0.0f, FNode.ScaleControls.Edges);
		background.AddConstraint(FNode.Sides.Bottom, null, FNode.Sides.Bottom, 0.0f, FNode.ScaleControls.Edges);
		mDialog.AddChild(background);

		// Top pattern above text
		if (mTopPattern == null)
		{
			// The pattern sprite is created only once. Its background is cleared before being set
			// so that a repeated Initialize does not stack tiles.
			mTopPattern = new FMapLevelGridTiledSprite();
			mTopPattern.Color = FUtil.FromHex(Color, "FFD16C");
			mTopPattern.Angle = 90.0f;
			mTopPattern.Alpha = 0.6f;
		}

		float tileWidth = 216.0f;
		float patternWidth = 680.0f;
		int numTiles = (int)(patternWidth / tileWidth);
		// Stretches the tiles so a whole number fits the pattern. 680 / 216 truncates to 3 tiles,
		// each then 680 / 3 ≈ 226.7 wide.
		tileWidth = patternWidth / numTiles;
		
		mTopPattern.ClearBackground();
		mTopPattern.SetBackground("DialogPattern.png", 75.0f, tileWidth, new Vector2(1.0f, numTiles));
		// The horizontal offset is -340 + 113.3 ≈ -226.7 with the sizes above.
		mTopPattern.AddSimpleConstraintX(patternWidth,
										 null,
										 FNode.Sides.Center,
										 FNode.Sides.Center,
										 patternWidth * -0.5f + tileWidth * 0.5f,
										 FNode.ScaleControls.Edges);
		mTopPattern.AddSimpleConstraintY(75.0f,
										 null,
										 FNode.Sides.Top,
										 FNode.Sides.Top,
										 -30.0f,
										 FNode.ScaleControls.Edges);
		mDialog.AddChild(mTopPattern);

		// Title
		mTitleLabel = new FLabel("DimboBody", FLoc.GetString("About"));
		mTitleLabel.PointSize = 64.0f;
		mTitleLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultTitle");
		mTitleLabel.AddSimpleConstraintX(430.0f,
		                                 null,
		                                 FNode.Sides.Center,
		                                 FNode.Sides.Center,
										 0.0f,
		                                 FNode.ScaleControls.Edges);
		mTitleLabel.AddSimpleConstraintY(64.0f,
		                                 null,
		                                 FNode.Sides.Top,
		                                 FNode.Sides.Top,
										 -30.0f,
		                                 FNode.ScaleControls.Edges);
		mDialog.AddChild(mTitleLabel);

		// Close button
		mCloseButton = new FUIButton(Name + "CloseButton");
		mCloseButton.SetColliderSizeScale(2.0f, 2.0f); // so we can tap easier
		mCloseButton.SetBackground("Close03.png");
		mCloseButton.HandleRelease += HandleCloseButton;
		mCloseButton.AddSimpleConstraintX(56.0f,
		                                  null,
		                                  FNode.Sides.Right,
		                                  FNode.Sides.Right,
		                                  -24.0f,
		                                  FNode.ScaleControls.Edges);
		mCloseButton.AddSimpleConstraintY(56.0f,
		                                  null,
		                                  FNode.Sides.Top,
		                                  FNode.Sides.Top,
		                                  -24.0f,
		                                  FNode.ScaleControls.Edges);
		mDialog.AddChild(mCloseButton);

		mScrollList = new FUIScrollList("AboutScrollList");
		mScrollList.Initialize(mScrollListSize, mScrollListItemSize);
		mScrollList.AddSimpleConstraintX(mScrollListSize.x,
		                                 null,
		                                 FNode.Sides.Center,
		                                 FNode.Sides.Center,
										 0.0f,
		                                 FNode.ScaleControls.Edges);
		// The list's height comes from these two constraints, between the title's bottom and the
		// dialog's bottom, rather than from mScrollListSize.y.
		mScrollList.AddConstraint(FNode.Sides.Top, mTitleLabel, FNode.Sides.Bottom, -30.0f, FNode.ScaleControls.Edges);
		mScrollList.AddConstraint(FNode.Sides.Bottom, null, FNode.Sides.Bottom, 30.0f, FNode.ScaleControls.Edges);
		mDialog.AddChild(mScrollList);

		mScrollList.ClipToExtents = true;
		mScrollList.CanScrollX = false;
		mScrollList.CanScrollY = true;

		TransitionStyle = TransitionStyles.Fade;
		HandleResize();

		// Items are added last, after the list exists and the page has been resized.
		AddAboutItemsToList();
	}

	public override void Layout(FNode.LayoutStyles style)
	{
		base.Layout(style);

		// Each layout pass remeasures the items, because the list's extents may have changed.
		RefreshListSize();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// The dialog fades in, then the list is sized to its extents on stage.
		TransitionIn(mDialog);

		RefreshListSize();
	}

	protected void HandleCloseButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOut(mDialog);
	}

	/// <summary>
	/// Allow the page to handle the android button. Return true if the page has handled it.
	/// </summary>
	/// <returns></returns>
	public override bool HandleAndroidBackButton()
	{
		TransitionOut(mDialog);
		// Returning true tells the caller that the back press is consumed.
		return true;
	}

	/// <summary>
	/// Put contents into scroll list.
	/// </summary>
	protected void AddAboutItemsToList()
	{
		mScrollList.RemoveItems();

		// If the asset fails to load, the list stays empty but is still laid out and scrolled
		// below.
		XmlElement Root = FUtil.LoadXmlAsset("Data/TextNuggets");
		if (Root != null)
		{
			foreach (XmlNode childNode in Root.ChildNodes)
			{
				if (childNode.NodeType != XmlNodeType.Element) continue;
				XmlElement child = childNode as XmlElement;

				string category = child.GetAttrib("Category");
				if (string.IsNullOrEmpty(category)) continue;

				// The category match ignores case, so "about" and "ABOUT" both qualify.
				if (string.Compare(category, "About", StringComparison.OrdinalIgnoreCase) == 0)
				{
					string title = child.GetAttrib("Title");
					string titleLoc = child.GetAttrib("LocTitle");

					// A literal Title wins. LocTitle is looked up only when Title is not valid;
					// the text fields follow the same rule.
					if (!title.Valid() && titleLoc.Valid())
					{
						title = FLoc.GetString(titleLoc);
					}

					string text = child.GetAttrib("Text");
					string textLoc = child.GetAttrib("LocText");

					if (!text.Valid() && textLoc.Valid())
					{
						text = FLoc.GetString(textLoc);
					}

					if (!string.IsNullOrEmpty(text)) // RegEx used to unescape quotes, etc
					{
						// Regex.Unescape turns escape sequences such as \n or \" into their
						// characters, and throws on an unrecognised escape.
						text = Regex.Unescape(text);
					}

					FAboutListItem item = new FAboutListItem();
					item.Initialize();
					item.SetData(mScrollListItemSize, title, text, mBetweenItemSpacing);
					mScrollList.AddItem(item);
				}
			}
		}

		// After filling, the list is laid out, its container is resized, and it is scrolled to the
		// minimum position.
		mScrollList.LayoutVertical(mScrollListSize, mScrollListItemSize);
		mScrollList.Container.HandleResize();
		mScrollList.SetScrollPosition(new Vector2(mScrollList.MinScrollX, mScrollList.MinScrollY));
	}

	/// <summary>
	/// Refreshes the background and scroll sizes after changing list.
	/// </summary>
	protected void RefreshListSize()
	{
		// Remeasures each About item so wrapped heights match the current widths. Items of other
		// types are skipped.
		for (int index = 0; index < mScrollList.GetNumItems(); index++)
		{
			FUIScrollListItem item = mScrollList.GetItem(index);
			if (item != null && item is FAboutListItem)
			{
				FAboutListItem aboutItem = item as FAboutListItem;
				aboutItem.RefreshSize();
			}
		}

		// The live extents are copied so the vertical layout uses the list's constrained size.
		mScrollListSize.x = mScrollList.Extents.width;
		mScrollListSize.y = mScrollList.Extents.height;

		mScrollList.LayoutVertical(mScrollListSize, mScrollListItemSize);
		mScrollList.Container.HandleResize();
		mScrollList.SetScrollPosition(new Vector2(mScrollList.MinScrollX, mScrollList.MinScrollY));
	}
}
