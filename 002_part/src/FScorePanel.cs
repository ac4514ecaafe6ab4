using UnityEngine;

/// <summary>
/// A friend's score on a level, an item of the level overlay's score list: the name over the score.
/// </summary>
public class FScorePanel : FUIScrollListItem
{
	protected FLabel mNameLabel;
	protected FLabel mScoreLabel;

	public FScorePanel(string playerName, int score)
	{
		Initialize();
		mNameLabel = new FLabel(FHUD.DefaultBodyFont, playerName);
		mScoreLabel = new FLabel(FHUD.DefaultTitleFont, score.ToString());
		AddChild(mNameLabel);
		AddChild(mScoreLabel);
	}

	/// <summary>Lays the panel out at the list's item size: the name on the upper half, the score on the lower.</summary>
	public void Layout(LayoutStyles style, Vector2 size)
	{
		ItemSize = size;
		mNameLabel.PointSize = size.y * 0.3f;
		mNameLabel.AddSimpleConstraintX(size.x, null, Sides.Center, Sides.Center);
		mNameLabel.AddSimpleConstraintY(size.y * 0.5f, null, Sides.Top, Sides.Top);
		mScoreLabel.PointSize = size.y * 0.3f;
		mScoreLabel.AddSimpleConstraintX(size.x, null, Sides.Center, Sides.Center);
		mScoreLabel.AddSimpleConstraintY(size.y * 0.5f, null, Sides.Bottom, Sides.Bottom);
		HandleResize();
	}
}
