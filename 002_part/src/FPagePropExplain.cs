/*
 * Shows a modal info page: a dialog with a patterned header, title, close button and vertical
 * scroll list, filled from XML entries whose Category is "Explain". Initialize builds the node
 * tree, resolves layout through HandleResize, then populates the list. Layout and
 * HandleAddedToStage each re-measure the items and rebuild the vertical layout from the list's
 * current extents. mScrollListSize is shared state: it starts at 660x510 and RefreshListSize
 * overwrites it. The close button and the Android back button both run the dialog's out
 * transition.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System.Text.RegularExpressions;

// Small info dialog that shows explanatory text entries about the game.
public class FPagePropExplain : FUIPage
{
	protected FNode mDialog;
    protected FMapLevelGridTiledSprite mTopPattern;
    protected FLabel mTitleLabel; 
    protected FUIButton mCloseButton;
	protected FUIScrollList mScrollList;
	protected String mBackgroundTexture = "DialogBG01.png";
	/// <summary>
	/// Starting size only; RefreshListSize replaces it with the list's laid-out extents.
	/// </summary>
	protected Vector2 mScrollListSize = new Vector2(660, 510);
	/// <summary>
	/// Passed both to each item's SetData and to every LayoutVertical call.
	/// </summary>
	protected Vector2 mScrollListItemSize = new Vector2(640, 200);
	protected float mBetweenItemSpacing = 60;

	public FPagePropExplain() : base("Explain")
	{}
	
	public override void Initialize() 
	{
		
		DarkenLowerPages = true;
		base.Initialize();
		
		// Add collider to capture touches
		FUICollider collider = new FUICollider("ExplainCollider", false);
		collider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		collider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.NONE);
		collider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.NONE);
		
		AddChild(collider);

		mDialog = new FNode("ExplainDialog");
		// The 700 width here is repeated as the base of dialogWidth below, so both must change
		// together.
		mDialog.AddSimpleConstraintX(700f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.NONE);
		mDialog.AddSimpleConstraintY(640f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.NONE);

		AddChild(mDialog);

		FSlicedSprite dialogBG = new FSlicedSprite(mBackgroundTexture, -1);
		dialogBG.AddConstraint(FNode.Sides.Left, null, FNode.Sides.Left, 0f, FNode.ScaleControls.NONE);
		dialogBG.AddConstraint(FNode.Sides.Right, null, FNode.Sides.Right, 0f, FNode.ScaleControls.NONE);
		dialogBG.AddConstraint(FNode.Sides.Top, null, FNode.Sides.Top, 0f, FNode.ScaleControls.NONE);
		dialogBG.AddConstraint(FNode.Sides.Bottom, null, FNode.Sides.Bottom, 0f, FNode.ScaleControls.NONE);
		
		mDialog.AddChild(dialogBG);

		if (mTopPattern == null)
		{
			mTopPattern = new FMapLevelGridTiledSprite();
			mTopPattern.Color = FUtil.FromHex(base.Color, "FFD16C");
			mTopPattern.Angle = 90;
			mTopPattern.Alpha = 0.6f;
		}
		// Fits a whole number of tiles into the width. Example: 680 / 216 = 3.15, so tiles = 3 and
		// slabWidth becomes 680 / 3 ≈ 226.67, making three tiles fill 680 exactly.
		float slabWidth = 12 * 18;
		float dialogWidth = 700 - 20;
		int tiles = (int)(dialogWidth / slabWidth);
		slabWidth = dialogWidth / tiles;
		// Cleared before SetBackground so the tiles are rebuilt from scratch each time this runs.
		mTopPattern.ClearBackground();
		mTopPattern.SetBackground("DialogPattern.png", 75f, slabWidth, new Vector2(1, tiles));
		// With the numbers above the X offset is -340 + 113.33 = -226.67.
		mTopPattern.AddSimpleConstraintX(dialogWidth, null, FNode.Sides.CenterX, FNode.Sides.CenterX, -dialogWidth*0.5f + slabWidth*0.5f, FNode.ScaleControls.NONE);				
		mTopPattern.AddSimpleConstraintY(75f, null, FNode.Sides.Top, FNode.Sides.Top, -30f, FNode.ScaleControls.NONE);
		mDialog.AddChild (mTopPattern);
		
		//Title
		mTitleLabel = new FLabel("DimboBody", FLoc.GetString("Explain"));
		mTitleLabel.PointSize = 64f;
		mTitleLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultTitle");
		mTitleLabel.AddSimpleConstraintX(430, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.NONE);
		mTitleLabel.AddSimpleConstraintY(64, null, FNode.Sides.Top, FNode.Sides.Top, -30f, FNode.ScaleControls.NONE);
		mDialog.AddChild(mTitleLabel);

		//Close button
		mCloseButton = new FUIButton(this.Name + "CloseButton");
		mCloseButton.SetColliderSizeScale(2, 2);
		mCloseButton.SetBackground("Close03.png");
		mCloseButton.HandleRelease += HandleCloseButton;
		mCloseButton.AddSimpleConstraintX(56, null, FNode.Sides.Right, FNode.Sides.Right, -24, FNode.ScaleControls.NONE);
		mCloseButton.AddSimpleConstraintY(56, null, FNode.Sides.Top, FNode.Sides.Top, -24, FNode.ScaleControls.NONE);
		mDialog.AddChild(mCloseButton);
		
		//List
		mScrollList = new FUIScrollList("ExplainScrollList");
		mScrollList.Initialize(mScrollListSize, mScrollListItemSize);
		mScrollList.AddSimpleConstraintX(mScrollListSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.NONE);
		// The list's height comes from these two anchors, 30 units from the title and from the
		// dialog's bottom, not from mScrollListSize.y.
		mScrollList.AddConstraint(FNode.Sides.Top, mTitleLabel, FNode.Sides.Bottom, -30, FNode.ScaleControls.NONE);
		mScrollList.AddConstraint(FNode.Sides.Bottom, null, FNode.Sides.Bottom, 30, FNode.ScaleControls.NONE);
		mDialog.AddChild(mScrollList);

		//Scroll setup
		mScrollList.ClipToExtents = true;
		mScrollList.CanScrollX = false;
		mScrollList.CanScrollY = true;
		
		TransitionStyle = TransitionStyles.Fade;
		// Layout is resolved before the items are added and measured.
		HandleResize();
		AddExplainItemsToList();
	}
	
	public override void Layout(LayoutStyles style)
	{
		base.Layout(style);
		// Item sizes are refreshed after the base layout has placed the page.
		RefreshListSize();
	}

	//============================================================
	// Lifecycle 
	//============================================================

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// Uses the Fade style set in Initialize.
		TransitionIn(mDialog); // for transition style
		RefreshListSize();
	}
	
	//============================================================
	// Callbacks 
	//============================================================

	protected void HandleCloseButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOut(mDialog);
	}

	public override bool HandleAndroidBackButton() 
	{
		TransitionOut(mDialog);
		// Returning true reports the back press as handled.
		return true;
	}	

	//============================================================
	// Others
	//============================================================
	// Reading the text nuggets of the Explain category.
	protected void AddExplainItemsToList()
	{
		// Cleared first so a repeated call does not duplicate entries.
		mScrollList.RemoveItems();
		XmlElement textNuggets = FUtil.LoadXmlAsset("Data/TextNuggets");
		// If the asset fails to load, the list stays empty but is still laid out and scrolled
		// below.
		if (textNuggets != null)
		{
			foreach (XmlNode node in textNuggets.ChildNodes)
			{
				if (node.NodeType != XmlNodeType.Element) 
					continue;
				
				XmlElement el = (node as XmlElement);
				string catAttrib = el.GetAttrib ("Category");				
				// Entries with no or empty Category are skipped; the comparison that follows
				// ignores case, so "explain" also matches.
				if (string.IsNullOrEmpty (catAttrib))
					continue;

				//Determine what category this nugget belongs to
				//and add it to the respective list
				if (string.Compare (catAttrib, "Explain", StringComparison.OrdinalIgnoreCase ) == 0)
				{	
					//Title
					string title = el.GetAttrib("Title");
					string locTitle = el.GetAttrib("LocTitle");
					// A plain Title wins; LocTitle is looked up through FLoc only when Title is
					// not Valid. An entry with neither is still added with that title.
					if (!title.Valid () && locTitle.Valid ())
						title = FLoc.GetString(locTitle);

					//Text
					string text = el.GetAttrib("Text");
					string locText = el.GetAttrib("LocText");

					if (!text.Valid () && locText.Valid ())
						text = FLoc.GetString(locText);
					if (!string.IsNullOrEmpty(text))
					{
						// Turns escape sequences stored in the attribute into real characters,
						// e.g. a literal backslash-n becomes a line break. The title is not
						// unescaped.
						text = Regex.Unescape(text);
					}

					FExplainListItem item = new FExplainListItem();
					// Initialize runs before SetData, which takes the item size, title, text and
					// spacing.
					item.Initialize();
					item.SetData(mScrollListItemSize, title, text, mBetweenItemSpacing);
					mScrollList.AddItem(item);
				}
			}
		}

		mScrollList.LayoutVertical(mScrollListSize, mScrollListItemSize);
		mScrollList.Container.HandleResize();
		// Scrolls to the minimum position so the list opens at its start.
		mScrollList.SetScrollPosition(new Vector2(mScrollList.MinScrollX, mScrollList.MinScrollY));
	}

	// Refreshing the sizes of all list items, then recalculating this page's list size
	protected void RefreshListSize()
	{
		for (int i = 0; i < mScrollList.GetNumItems(); i++)
		{
			FUIScrollListItem item = mScrollList.GetItem(i);
			// Null items and items of other types are left unsized.
			if (item == null) continue;
			if (item is FExplainListItem)
			{
				(item as FExplainListItem).RefreshSize();
			}
		}

		// this page's list size
		mScrollListSize.x = mScrollList.Extents.width;
		mScrollListSize.y = mScrollList.Extents.height;
		mScrollList.LayoutVertical(mScrollListSize, mScrollListItemSize);
		mScrollList.Container.HandleResize();
		// Each layout pass or re-add to the stage returns the list to its minimum scroll position.
		mScrollList.SetScrollPosition(new Vector2(mScrollList.MinScrollX, mScrollList.MinScrollY));
	}
}
