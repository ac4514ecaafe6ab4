using UnityEngine;

/// <summary>
/// The game-over page's info box: on a win, the level's best score; on a loss, one of the level's fail tips
/// that is due (FWorld.CheckFailAttempts), or a word to try again. Lays itself out in the parent it is given.
/// </summary>
public class FMultiUseInfoDialog : FNode
{
	protected FSlicedSprite mBackground;
	protected FLabel mTitle;
	protected FLabel mText;
	protected FNode mParent;
	protected LayoutStyles mStyle;

	public FMultiUseInfoDialog(string name) : base(name)
	{
		mBackground = new FSlicedSprite("ButtonInternal.png");
		mTitle = new FLabel(FHUD.DefaultTitleFont, string.Empty);
		mText = new FLabel(FHUD.DefaultBodyFont, string.Empty);
		mText.ClipAndWrap(true);
		AddChild(mBackground);
		AddChild(mTitle);
		AddChild(mText);
	}

	/// <summary>Fills the parent: the title on the top quarter, the text under it.</summary>
	public void Layout(LayoutStyles style, FNode parent)
	{
		mStyle = style;
		mParent = parent;
		parent.CalculateExtents();
		Vector2 size = new Vector2(parent.Extents.width, parent.Extents.height);
		mBackground.AddSimpleConstraintX(size.x, null, Sides.Center, Sides.Center);
		mBackground.AddSimpleConstraintY(size.y, null, Sides.Middle, Sides.Middle);
		mTitle.PointSize = size.y * 0.2f;
		mTitle.AddSimpleConstraintX(size.x * 0.9f, null, Sides.Center, Sides.Center);
		mTitle.AddSimpleConstraintY(size.y * 0.25f, null, Sides.Top, Sides.Top);
		mText.PointSize = size.y * 0.14f;
		mText.TextParams.ClipWidth = size.x * 0.9f;
		mText.AddSimpleConstraintX(size.x * 0.9f, null, Sides.Center, Sides.Center);
		mText.AddSimpleConstraintY(size.y * 0.7f, mTitle, Sides.Bottom, Sides.Top);
		parent.AddChild(this);
		HandleResize();
	}

	/// <summary>Lays out again in the same parent (the screen turned).</summary>
	public void HandleOrientationChange()
	{
		if (mParent != null) Layout(mStyle, mParent);
	}

	/// <summary>What the box says for the level just finished and how it ended.</summary>
	public void SetState(FCampaignLevel level, FWorld.OverStates state)
	{
		if (state == FWorld.OverStates.Win)
		{
			mTitle.Text = FLoc.GetString("GameOverBestScore");
			mText.Text = FApp.PlayerData.GetLevelScore(level.Name).ToString();
			return;
		}
		FTip tip = null;
		if (FApp.World != null) FApp.World.CheckFailAttempts(out tip);
		mTitle.Text = FLoc.GetString("GameOverTip");
		mText.Text = tip != null ? tip.Text : FLoc.GetString("GameOverTryAgain");
	}
}
