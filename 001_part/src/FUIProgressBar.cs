using UnityEngine;

/// <summary>
/// A bar showing a fraction from 0 to 1: a background filling the bar's constrained area and, inset
/// in it, a foreground as wide as the fraction of the inner width, growing from the left. A new
/// fraction shows at once or fills (or empties) toward it over time while on stage.
/// </summary>
public class FUIProgressBar : FNode
{
	/// <summary>How much of the bar the foreground fills or empties a second when it moves over time.</summary>
	protected const float cFillPerSecond = 1.0f;

	protected FSprite mBackground;
	protected FSprite mForeground;
	protected Vector2 mBackgroundSize;
	protected Vector2 mForegroundSize;
	protected Color mDefaultForegroundColor = Color.white;
	protected float mShown;
	protected float mTarget;

	public FUIProgressBar(string name) : base(name)
	{
		mUpdateOnStage = true;
	}

	/// <summary>The colour of the foreground.</summary>
	public Color DefaultForegroundColor
	{
		get { return mDefaultForegroundColor; }
		set
		{
			mDefaultForegroundColor = value;
			if (mForeground != null) mForeground.Color = value;
		}
	}

	/// <summary>
	/// The art of the bar and its design sizes: the foreground at its full width sits inside the
	/// background by half their difference on each side.
	/// </summary>
	public void SetData(string backgroundElement, Vector2 backgroundSize, string foregroundElement, Vector2 foregroundSize)
	{
		if (mBackground != null) RemoveChild(mBackground);
		if (mForeground != null) RemoveChild(mForeground);
		mBackgroundSize = backgroundSize;
		mForegroundSize = foregroundSize;
		mBackground = new FSprite(backgroundElement);
		mBackground.AddConstraint(Sides.Left, null, Sides.Left, 0.0f);
		mBackground.AddConstraint(Sides.Right, null, Sides.Right, 0.0f);
		mBackground.AddConstraint(Sides.Top, null, Sides.Top, 0.0f);
		mBackground.AddConstraint(Sides.Bottom, null, Sides.Bottom, 0.0f);
		AddChild(mBackground);
		mForeground = new FSprite(foregroundElement);
		mForeground.Color = mDefaultForegroundColor;
		AddChild(mForeground);
		LayoutForeground();
	}

	/// <summary>
	/// Sets the fraction shown, clamped to 0..1: at once when immediate, else the bar moves toward it
	/// over time. Without allowDecrease a fraction below the one set before is ignored (the bar only
	/// fills until it is set back with allowDecrease).
	/// </summary>
	public void SetPercentage(float fraction, bool immediate, bool allowDecrease)
	{
		fraction = Mathf.Clamp01(fraction);
		if (!allowDecrease && fraction < mTarget) return;
		mTarget = fraction;
		if (immediate)
		{
			mShown = fraction;
			LayoutForeground();
		}
	}

	public override void HandleResize()
	{
		base.HandleResize();
		LayoutForeground();
	}

	/// <summary>Sizes the foreground to the fraction shown, from the inner left edge of the bar.</summary>
	protected void LayoutForeground()
	{
		if (mForeground == null) return;
		float insetX = (mBackgroundSize.x - mForegroundSize.x) * 0.5f;
		float insetY = (mBackgroundSize.y - mForegroundSize.y) * 0.5f;
		Rect area = GetLocalRect();
		float innerWidth = Mathf.Max(0.0f, area.width - insetX * 2);
		mForeground.AddSimpleConstraintX(innerWidth * mShown, null, Sides.Left, Sides.Left, insetX);
		mForeground.AddSimpleConstraintY(Mathf.Max(0.0f, area.height - insetY * 2), null, Sides.CenterY, Sides.CenterY);
		if (OnStage) mForeground.HandleResize();
	}

	/// <summary>Moves the fraction shown toward the one set.</summary>
	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		if (mShown == mTarget) return;
		float step = cFillPerSecond * Time.deltaTime;
		mShown = mShown < mTarget ? Mathf.Min(mShown + step, mTarget) : Mathf.Max(mShown - step, mTarget);
		LayoutForeground();
	}
}
