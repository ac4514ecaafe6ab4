using UnityEngine;

/// <summary>
/// A button that flips Checked when a tap is released on it, before HandleRelease is raised, so the
/// handler reads the new state. Its icon shows the SetForeground element while checked and the
/// SetForegroundUnchecked one while not (an empty one: no icon); its label may sit beside it.
/// </summary>
public class FUIToggleButton : FUIButton
{
	protected bool mChecked;
	protected string mForegroundUncheckedElement;

	public FUIToggleButton(string name) : base(name)
	{
	}

	public bool Checked
	{
		get { return mChecked; }
		set
		{
			mChecked = value;
			if (mForeground == null) return;
			mForeground.SetSprite(ShownForegroundElement());
			mForeground.Visible = mChecked || mForegroundUncheckedElement != string.Empty;
		}
	}

	/// <summary>The icon's element while unchecked.</summary>
	public void SetForegroundUnchecked(string elementName)
	{
		mForegroundUncheckedElement = elementName;
		if (mForeground != null) mForeground.SetSprite(ShownForegroundElement());
	}

	protected override string ShownForegroundElement()
	{
		return mChecked || string.IsNullOrEmpty(mForegroundUncheckedElement) ? mForegroundElement : mForegroundUncheckedElement;
	}

	/// <summary>
	/// The label beside the toggle: on its side, spacing away from it, width by height, its text
	/// justified toward the toggle.
	/// </summary>
	public void SetText(string text, string fontName, float pointSize, FNode.Sides side, float spacing, float width, float height)
	{
		CreateLabel(text, fontName, pointSize);
		switch (side)
		{
			case FNode.Sides.Left:
				mLabel.AddSimpleConstraintX(width, null, FNode.Sides.Left, FNode.Sides.Right, -spacing);
				mLabel.AddSimpleConstraintY(height, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
				JustifyText(FNode.Sides.Right, FNode.Sides.CenterY);
				break;
			case FNode.Sides.Top:
				mLabel.AddSimpleConstraintX(width, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
				mLabel.AddSimpleConstraintY(height, null, FNode.Sides.Top, FNode.Sides.Bottom, spacing);
				JustifyText(FNode.Sides.CenterX, FNode.Sides.Bottom);
				break;
			case FNode.Sides.Bottom:
				mLabel.AddSimpleConstraintX(width, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
				mLabel.AddSimpleConstraintY(height, null, FNode.Sides.Bottom, FNode.Sides.Top, -spacing);
				JustifyText(FNode.Sides.CenterX, FNode.Sides.Top);
				break;
			default:
				mLabel.AddSimpleConstraintX(width, null, FNode.Sides.Right, FNode.Sides.Left, spacing);
				mLabel.AddSimpleConstraintY(height, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
				JustifyText(FNode.Sides.Left, FNode.Sides.CenterY);
				break;
		}
		if (mOnStage) mLabel.HandleResize();
	}

	/// <summary>The label's colour (a toggle's press tints only its icon, so the label keeps it).</summary>
	public void SetTextColor(Color color)
	{
		if (mLabel != null) mLabel.Color = color;
	}

	protected override void ShowPressed(bool pressed)
	{
		TweenColor(mForeground, pressed ? mForegroundColorPressed : mForegroundColorNormal);
	}

	public override void HandleTouchRelease(FUICollider button, FTouch touch)
	{
		if (mEnabled && mTouchDown && button.ContainsPoint(touch.Position)) Checked = !Checked;
		base.HandleTouchRelease(button, touch);
	}
}
