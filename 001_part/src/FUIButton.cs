using System;
using UnityEngine;

/// <summary>
/// A button: a node sized by its constraints with a background, an optional foreground icon and an
/// optional label, over a collider (FUICollider) that takes its touches. A touch that begins on it
/// raises HandlePress and tints the icon and label to ForegroundColorPressed; when that touch ends on
/// the button HandleRelease is raised (not when it ends outside). A disabled button is greyed and
/// raises neither; a tap on it raises HandleDisabled instead.
/// </summary>
public class FUIButton : FNode
{
	protected const string cDefaultFont = FLabel.Fonts.DimboBodyStroke;
	protected const float cDefaultPointSize = 42.0f;
	/// <summary>The label's inset from the button's left and right sides when SetText gives none.</summary>
	protected const float cDefaultTextBorder = 5.0f;
	protected const float cDefaultTweenTime = 0.1f;

	protected static readonly Color cDisabledColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
	protected static readonly Color cDefaultPressedColor = new Color(0.7f, 0.7f, 0.7f, 1.0f);

	protected FUICollider mCollider;
	protected FSprite mBackground;
	protected string mBackgroundElement;
	protected string mBackgroundPressedElement;
	/// <summary>The background's size when SetBackground gave one; zero: it fills the button.</summary>
	protected Vector2 mBackgroundSize;
	protected FSprite mForeground;
	protected string mForegroundElement;
	/// <summary>The icon's size when SetForeground gave one; zero: it fills the button.</summary>
	protected Vector2 mForegroundSize;
	protected float mForegroundScale = 1.0f;
	protected FLabel mLabel;
	protected FNode.Sides mTextJustifyX = FNode.Sides.CenterX;
	protected FNode.Sides mTextJustifyY = FNode.Sides.CenterY;

	protected bool mEnabled = true;
	protected bool mTouchDown;
	protected Vector2 mColliderSizeScale = Vector2.one;
	protected Color mForegroundColorNormal = Color.white;
	protected Color mForegroundColorPressed = cDefaultPressedColor;
	protected float mTweenTime = cDefaultTweenTime;
	protected int mData;

	public event Action<FUIButton, FTouch> HandlePress;
	public event Action<FUIButton, FTouch> HandleRelease;
	public event Action<FUIButton, FTouch> HandleDisabled;

	public FUIButton(string name) : base(name)
	{
		mCollider = new FUICollider(name);
		mCollider.SignalPress += HandleTouchBegin;
		mCollider.SignalRelease += HandleTouchRelease;
		mCollider.SignalCancel += HandleTouchCancel;
		AddChild(mCollider);
	}

	/// <summary>The collider that takes the button's touches.</summary>
	public FUICollider Collider { get { return mCollider; } }

	/// <summary>A number the owner keeps on the button (an index) to tell buttons apart in a shared handler.</summary>
	public int Data
	{
		get { return mData; }
		set { mData = value; }
	}

	/// <summary>The icon's and label's colour while not pressed.</summary>
	public Color ForegroundColorNormal
	{
		get { return mForegroundColorNormal; }
		set
		{
			mForegroundColorNormal = value;
			if (!mTouchDown) ApplyForegroundColor(value);
		}
	}

	/// <summary>The icon's and label's colour while pressed.</summary>
	public Color ForegroundColorPressed
	{
		get { return mForegroundColorPressed; }
		set { mForegroundColorPressed = value; }
	}

	/// <summary>Seconds the press and release tints (and Enable's greying) take.</summary>
	public float TweenTime { get { return mTweenTime; } }

	/// <summary>The button's width in its own units.</summary>
	public float Width { get { return GetLocalRect().width; } }

	/// <summary>
	/// The button's size: its constrained extents, or without constraints the background's size. The
	/// extents are not divided by the button's scale, so its parts are laid out at its size and Scale
	/// works on top of that (the pages animate buttons by Scale, from 0 on).
	/// </summary>
	public override Rect GetLocalRect()
	{
		if (HasConstraints()) return new Rect(-mExtents.width * 0.5f, -mExtents.height * 0.5f, mExtents.width, mExtents.height);
		if (mBackground == null) return base.GetLocalRect();
		Vector2 size = mBackgroundSize.x > 0.0f ? mBackgroundSize : mBackground.Element.sourceSize;
		return new Rect(-size.x * 0.5f, -size.y * 0.5f, size.x, size.y);
	}

	// ---- Parts ----

	/// <summary>A background that fills the button, drawn 9-sliced so it stretches without stretching its border.</summary>
	public void SetBackground(string elementName)
	{
		SetBackground(elementName, 0.0f, 0.0f, null);
	}

	/// <summary>
	/// A background of the given size centred on the button (scaled with the screen as the button's
	/// constraints are); pressedElementName, when not empty, is shown while the button is pressed.
	/// </summary>
	public void SetBackground(string elementName, float width, float height, string pressedElementName = null)
	{
		mBackgroundElement = elementName;
		mBackgroundPressedElement = pressedElementName;
		mBackgroundSize = new Vector2(width, height);
		if (mBackground == null)
		{
			mBackground = new FSlicedSprite(mName + "Background", elementName);
			AddChildAtIndex(mBackground, 0);
		}
		else
		{
			mBackground.SetSprite(elementName);
		}
		Relayout();
	}

	/// <summary>An icon that fills the button.</summary>
	public void SetForeground(string elementName)
	{
		SetForeground(elementName, 0.0f, 0.0f, 1.0f);
	}

	/// <summary>A square icon size points wide, times scale, centred on the button.</summary>
	public void SetForeground(string elementName, float size, float scale)
	{
		SetForeground(elementName, size, size, scale);
	}

	/// <summary>An icon width by height points, times scale, centred on the button.</summary>
	public void SetForeground(string elementName, float width, float height, float scale)
	{
		mForegroundElement = elementName;
		mForegroundSize = new Vector2(width, height);
		mForegroundScale = scale;
		if (mForeground == null)
		{
			mForeground = new FSprite(mName + "Foreground", ShownForegroundElement());
			mForeground.Color = mTouchDown && mEnabled ? mForegroundColorPressed : mForegroundColorNormal;
			AddChildAtIndex(mForeground, mBackground != null ? mChildNodes.IndexOf(mBackground) + 1 : 0);
		}
		else
		{
			mForeground.SetSprite(ShownForegroundElement());
		}
		Relayout();
	}

	/// <summary>The element the icon shows (a toggle shows another while unchecked).</summary>
	protected virtual string ShownForegroundElement()
	{
		return mForegroundElement;
	}

	/// <summary>Sets the icon's and label's normal colour (and shows it).</summary>
	public void SetForegroundColor(Color color)
	{
		ForegroundColorNormal = color;
	}

	/// <summary>Changes the label's text; a button without a label gets one in the default font and size.</summary>
	public void SetText(string text)
	{
		if (mLabel == null)
		{
			SetText(text, cDefaultFont, cDefaultPointSize);
			return;
		}
		mLabel.Text = text;
	}

	/// <summary>
	/// The label: the text in the font at the point size, filling the button less textBorder on the
	/// left and right (float.MinValue: the default border).
	/// </summary>
	public void SetText(string text, string fontName, float pointSize, float textBorder = float.MinValue)
	{
		if (textBorder == float.MinValue) textBorder = cDefaultTextBorder;
		CreateLabel(text, fontName, pointSize);
		mLabel.AddConstraint(FNode.Sides.Left, null, FNode.Sides.Left, textBorder);
		mLabel.AddConstraint(FNode.Sides.Right, null, FNode.Sides.Right, -textBorder);
		mLabel.AddConstraint(FNode.Sides.Top, null, FNode.Sides.Top, 0.0f);
		mLabel.AddConstraint(FNode.Sides.Bottom, null, FNode.Sides.Bottom, 0.0f);
		if (mOnStage) mLabel.HandleResize();
	}

	/// <summary>Makes (or remakes, for another font) the label with the text at the point size; it is left unconstrained.</summary>
	protected void CreateLabel(string text, string fontName, float pointSize)
	{
		if (mLabel != null && mLabel.FontName != fontName)
		{
			RemoveChild(mLabel);
			mLabel = null;
		}
		if (mLabel == null)
		{
			mLabel = new FLabel(mName + "Label", fontName, text);
			mLabel.Color = mTouchDown && mEnabled ? mForegroundColorPressed : mForegroundColorNormal;
			mLabel.Justify(mTextJustifyX, mTextJustifyY);
			AddChild(mLabel);
		}
		else
		{
			mLabel.Text = text;
		}
		mLabel.PointSize = pointSize;
	}

	/// <summary>Where the text sits in the label's area; Center and Middle mean the middle on either axis.</summary>
	public void JustifyText(FNode.Sides justifyX, FNode.Sides justifyY)
	{
		mTextJustifyX = justifyX == FNode.Sides.Center || justifyX == FNode.Sides.Middle ? FNode.Sides.CenterX : justifyX;
		mTextJustifyY = justifyY == FNode.Sides.Center || justifyY == FNode.Sides.Middle ? FNode.Sides.CenterY : justifyY;
		if (mLabel != null) mLabel.Justify(mTextJustifyX, mTextJustifyY);
	}

	/// <summary>With shrink, the label's text shrinks (from ptSize) until it fits the label's area.</summary>
	public virtual void TextShrinkToFitContainer(bool shrink, float ptSize)
	{
		if (mLabel == null) return;
		mLabel.PointSize = ptSize;
		mLabel.ShrinkToFitContainer(shrink, ptSize);
	}

	/// <summary>The collider's size as a multiple of the button's (larger: easier to hit).</summary>
	public void SetColliderSizeScale(float scaleX, float scaleY)
	{
		mColliderSizeScale = new Vector2(scaleX, scaleY);
		Relayout();
	}

	/// <summary>Stops a flash running on the button (tweens of it) and takes its tint off.</summary>
	public void ClearFlash()
	{
		Go.killAllTweensWithTarget(this);
		AdditiveTintColor = Color.clear;
	}

	public override void HandleResize()
	{
		if (HasConstraints() && CalculateExtents()) Position = mExtents.center;
		LayoutParts();
		ResizeChildren();
	}

	/// <summary>Lays the parts out again, and on stage applies it to them at once.</summary>
	protected void Relayout()
	{
		LayoutParts();
		if (mOnStage) ResizeChildren();
	}

	/// <summary>
	/// Sizes the collider and, on a constrained button, the background and icon to the button's size
	/// (or their own sizes, scaled with the screen as the button's constraints are).
	/// </summary>
	protected void LayoutParts()
	{
		Rect rect = GetLocalRect();
		mCollider.SetSize(rect.width * mColliderSizeScale.x, rect.height * mColliderSizeScale.y);
		if (!HasConstraints()) return;
		if (mBackground != null)
		{
			Vector2 size = mBackgroundSize.x > 0.0f ? mBackgroundSize : new Vector2(rect.width, rect.height);
			ScaleControls controlX = mBackgroundSize.x > 0.0f ? mScaleControlX : ScaleControls.Unbound;
			ScaleControls controlY = mBackgroundSize.x > 0.0f ? mScaleControlY : ScaleControls.Unbound;
			mBackground.AddSimpleConstraintX(size.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, controlX);
			mBackground.AddSimpleConstraintY(size.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f, controlY);
		}
		if (mForeground != null)
		{
			Vector2 size = mForegroundSize.x > 0.0f ? mForegroundSize : new Vector2(rect.width, rect.height);
			ScaleControls controlX = mForegroundSize.x > 0.0f ? mScaleControlX : ScaleControls.Unbound;
			ScaleControls controlY = mForegroundSize.x > 0.0f ? mScaleControlY : ScaleControls.Unbound;
			mForeground.AddSimpleConstraintX(size.x * mForegroundScale, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, controlX);
			mForeground.AddSimpleConstraintY(size.y * mForegroundScale, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f, controlY);
		}
	}

	// ---- State and touches ----

	/// <summary>Enables or disables the button; a disabled one is greyed, over TweenTime when tween is set.</summary>
	public void Enable(bool enable, bool tween = true)
	{
		mEnabled = enable;
		if (!enable && mTouchDown) ShowPressed(false);
		Color target = enable ? Color.white : cDisabledColor;
		Go.killAllTweensWithTarget(this);
		if (tween && mOnStage) Go.to(this, mTweenTime, new GoTweenConfig().colorProp("Color", target));
		else Color = target;
	}

	/// <summary>The collider took a touch: raises HandlePress and shows the pressed look.</summary>
	public virtual void HandleTouchBegin(FUICollider button, FTouch touch)
	{
		mTouchDown = true;
		if (!mEnabled) return;
		ShowPressed(true);
		if (HandlePress != null) HandlePress(this, touch);
	}

	/// <summary>
	/// The touch ended: when it ended on the collider, raises HandleRelease (HandleDisabled on a
	/// disabled button).
	/// </summary>
	public virtual void HandleTouchRelease(FUICollider button, FTouch touch)
	{
		bool wasDown = mTouchDown;
		mTouchDown = false;
		bool onButton = wasDown && button.ContainsPoint(touch.Position);
		if (!mEnabled)
		{
			if (onButton && HandleDisabled != null) HandleDisabled(this, touch);
			return;
		}
		ShowPressed(false);
		if (onButton && HandleRelease != null) HandleRelease(this, touch);
	}

	public virtual void HandleTouchCancel(FUICollider button, FTouch touch)
	{
		mTouchDown = false;
		if (!mEnabled) return;
		ShowPressed(false);
	}

	/// <summary>Tints the icon and label to the pressed or normal colour over TweenTime; swaps in the pressed background.</summary>
	protected virtual void ShowPressed(bool pressed)
	{
		Color color = pressed ? mForegroundColorPressed : mForegroundColorNormal;
		TweenColor(mForeground, color);
		TweenColor(mLabel, color);
		if (mBackground != null && !string.IsNullOrEmpty(mBackgroundPressedElement))
		{
			mBackground.SetSprite(pressed ? mBackgroundPressedElement : mBackgroundElement);
		}
	}

	/// <summary>Tints a part (when there is one) to the colour over TweenTime.</summary>
	protected void TweenColor(FNode part, Color color)
	{
		if (part == null) return;
		Go.killAllTweensWithTarget(part);
		Go.to(part, mTweenTime, new GoTweenConfig().colorProp("Color", color));
	}

	protected void ApplyForegroundColor(Color color)
	{
		if (mForeground != null)
		{
			Go.killAllTweensWithTarget(mForeground);
			mForeground.Color = color;
		}
		if (mLabel != null)
		{
			Go.killAllTweensWithTarget(mLabel);
			mLabel.Color = color;
		}
	}
}
