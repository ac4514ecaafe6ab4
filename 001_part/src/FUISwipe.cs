using UnityEngine;

/// <summary>
/// The streak drawn across a match: a stretched sprite that grows from the match's start point to
/// its end point, fades and goes. Bigger matches draw a thicker, warmer streak.
/// </summary>
public class FUISwipe : FSprite
{
	public enum Styles
	{
		Match3,
		Match4,
		Match5
	}

	protected const float cGrowTime = 0.15f;
	protected const float cFadeTime = 0.3f;

	public FUISwipe(string name) : base(name, "Swipe.png")
	{
	}

	/// <summary>
	/// Adds the streak to the parent (a page) and runs it from start to end, both in stage space; it
	/// disposes itself when done.
	/// </summary>
	public void Start(FNode parent, Vector3 start, Vector3 end, Styles style)
	{
		Vector2 from = parent.GlobalToLocal(start);
		Vector2 to = parent.GlobalToLocal(end);
		Vector2 along = to - from;
		float thickness;
		switch (style)
		{
			case Styles.Match3: thickness = 24.0f; Color = new Color(1.0f, 1.0f, 1.0f); break;
			case Styles.Match4: thickness = 32.0f; Color = new Color(1.0f, 0.9f, 0.5f); break;
			default: thickness = 40.0f; Color = new Color(1.0f, 0.6f, 0.2f); break;
		}

		// Rotation is clockwise, so the sprite's x axis turns to the streak's direction by minus its angle.
		Rotation = -Mathf.Atan2(along.y, along.x) * Mathf.Rad2Deg;
		ScaleX = 0.0f;
		ScaleY = thickness / mElement.sourceSize.y;
		Position = from;
		parent.AddChild(this);

		// Growing from its start: the centre moves to the middle as the length reaches the whole.
		AddAction(new FNodeActionSequence(
			new FNodeActionSpawn(
				new FNodeActionTweenPropertyToFloat(cGrowTime, "ScaleX", along.magnitude / mElement.sourceSize.x, GoEaseType.QuadOut),
				new FNodeActionTweenPropertyToVector2(cGrowTime, "Position", from + along * 0.5f, GoEaseType.QuadOut)),
			new FNodeActionTweenPropertyToFloat(cFadeTime, "Alpha", 0.0f, GoEaseType.Linear),
			new FNodeActionCallMethod(Dispose)));
	}
}
