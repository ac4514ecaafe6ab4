using System;
using UnityEngine;

/// <summary>
/// A picture (a sprite, or an item's visual) with text over it and up to two small foreground
/// sprites (badges), sized by the node's constraints. With AddCollider it works as a button: a touch
/// that begins on it and ends on it raises HandleRelease.
/// </summary>
public class FUIVisualText : FNode
{
	protected const string cDefaultFont = FLabel.Fonts.DimboBodyStroke;
	protected const float cDefaultPointSize = 28.0f;

	/// <summary>Where a part sits: a size (zero: the node's) held by its side to the node's side, plus an offset.</summary>
	protected class Placement
	{
		public Vector2 Size;
		public FNode.Sides RelativeSideX = FNode.Sides.CenterX;
		public FNode.Sides SideX = FNode.Sides.CenterX;
		public FNode.Sides RelativeSideY = FNode.Sides.CenterY;
		public FNode.Sides SideY = FNode.Sides.CenterY;
		public Vector2 Offset;
	}

	protected FNode mVisual;
	/// <summary>The visual's size as a fraction of the node's.</summary>
	protected Vector2 mVisualSizeRelative = Vector2.one;
	protected FSprite mForegroundSprite;
	protected Placement mForegroundPlacement = new Placement();
	protected bool mForegroundEnabled = true;
	protected FSprite mForegroundSprite2;
	protected Placement mForegroundPlacement2 = new Placement();
	protected bool mForegroundEnabled2 = true;
	protected FLabel mLabel;
	protected Placement mLabelPlacement = new Placement();
	protected FUICollider mCollider;
	protected float mColliderScalar = 1.0f;
	protected bool mTouchDown;
	protected int mData;

	public event Action<FUIVisualText, FTouch> HandleRelease;

	public FUIVisualText(string name) : base(name)
	{
	}

	/// <summary>A number the owner keeps on the node (an index) to tell them apart in a shared handler.</summary>
	public int Data
	{
		get { return mData; }
		set { mData = value; }
	}

	/// <summary>The collider's size as a multiple of the node's.</summary>
	public float ColliderScalar
	{
		get { return mColliderScalar; }
		set { mColliderScalar = value; Relayout(); }
	}

	// ---- Visual ----

	/// <summary>The picture is a sprite of the element.</summary>
	public void SetVisualAsSprite(string elementName)
	{
		FSprite sprite = mVisual as FSprite;
		if (sprite != null && sprite.GetType() == typeof(FSprite))
		{
			sprite.SetSprite(elementName);
			return;
		}
		SetVisualNode(new FSprite(mName + "Visual", elementName));
	}

	/// <summary>Puts the node in as the picture, under everything else, in place of the old one.</summary>
	/// <summary>Shows the definition's visual in place of the current one, its animations at animSpeed.</summary>
	public void SetVisual(FVisualDefinition definition, float animSpeed = 1f)
	{
		FNode old = mVisual;
		SetVisualNode(definition.AllocateNode());
		mVisual.SetAnimSpeed(animSpeed, true);
		if (old != null) FVisualDefinition.ReleaseNode(old);
	}

	protected void SetVisualNode(FNode visual)
	{
		if (mVisual != null) RemoveChild(mVisual);
		mVisual = visual;
		AddChildAtIndex(visual, 0);
		Relayout();
	}

	/// <summary>The picture's size as a fraction of the node's width and height, centred on it.</summary>
	public void SetVisualSizeRelative(Vector2 fraction)
	{
		mVisualSizeRelative = fraction;
		Relayout();
	}

	// ---- Foreground sprites ----

	public void SetForegroundSprite(string elementName)
	{
		mForegroundSprite = SetForeground(mForegroundSprite, elementName, "Foreground", mForegroundEnabled);
	}

	public void SetForegroundSprite2(string elementName)
	{
		mForegroundSprite2 = SetForeground(mForegroundSprite2, elementName, "Foreground2", mForegroundEnabled2);
	}

	/// <summary>Foreground sprites sit over the picture and under the text.</summary>
	protected FSprite SetForeground(FSprite sprite, string elementName, string suffix, bool enabled)
	{
		if (sprite != null)
		{
			sprite.SetSprite(elementName);
			return sprite;
		}
		sprite = new FSprite(mName + suffix, elementName);
		sprite.Visible = enabled;
		AddChildAtIndex(sprite, mLabel != null ? mChildNodes.IndexOf(mLabel) : mChildNodes.Count);
		Relayout();
		return sprite;
	}

	/// <summary>The first foreground sprite width by height, its sideX/sideY held to the node's relativeSideX/Y, moved by offset.</summary>
	public void SetForegroundSpriteSize(float width, float height, FNode.Sides relativeSideX, FNode.Sides sideX, FNode.Sides relativeSideY, FNode.Sides sideY, Vector2 offset)
	{
		mForegroundPlacement = MakePlacement(new Vector2(width, height), relativeSideX, sideX, relativeSideY, sideY, offset);
		Relayout();
	}

	/// <summary>As SetForegroundSpriteSize, for the second foreground sprite.</summary>
	public void SetForegroundSprite2Size(Vector2 size, FNode.Sides relativeSideX, FNode.Sides sideX, FNode.Sides relativeSideY, FNode.Sides sideY, Vector2 offset)
	{
		mForegroundPlacement2 = MakePlacement(size, relativeSideX, sideX, relativeSideY, sideY, offset);
		Relayout();
	}

	/// <summary>Shows or hides the first foreground sprite.</summary>
	public void EnableForegroundSprite(bool enable)
	{
		mForegroundEnabled = enable;
		if (mForegroundSprite != null) mForegroundSprite.Visible = enable;
	}

	public void EnableForegroundSprite2(bool enable)
	{
		mForegroundEnabled2 = enable;
		if (mForegroundSprite2 != null) mForegroundSprite2.Visible = enable;
	}

	// ---- Text ----

	/// <summary>Changes the text; a node without a label gets one in the default font and size.</summary>
	public void SetText(string text)
	{
		if (mLabel == null)
		{
			SetText(text, cDefaultFont, cDefaultPointSize);
			return;
		}
		mLabel.Text = text;
	}

	public void SetText(string text, string fontName, float pointSize)
	{
		if (mLabel != null && mLabel.FontName != fontName)
		{
			RemoveChild(mLabel);
			mLabel = null;
		}
		if (mLabel == null)
		{
			mLabel = new FLabel(mName + "Label", fontName, text);
			mLabel.Justify(mLabelPlacement.SideX, mLabelPlacement.SideY);
			AddChildAtIndex(mLabel, mCollider != null ? mChildNodes.IndexOf(mCollider) : mChildNodes.Count);
			Relayout();
		}
		else
		{
			mLabel.Text = text;
		}
		mLabel.PointSize = pointSize;
	}

	public void SetTextColor(Color color)
	{
		if (mLabel != null) mLabel.Color = color;
	}

	/// <summary>
	/// The text's area, width by height, its sideX/sideY held to the node's relativeSideX/Y plus the
	/// offsets; the text is justified to sideX and sideY in it.
	/// </summary>
	public void JustifyText(float width, float height, FNode.Sides relativeSideX, FNode.Sides sideX, float offsetX, FNode.Sides relativeSideY, FNode.Sides sideY, float offsetY)
	{
		mLabelPlacement = MakePlacement(new Vector2(width, height), relativeSideX, sideX, relativeSideY, sideY, new Vector2(offsetX, offsetY));
		if (mLabel != null) mLabel.Justify(mLabelPlacement.SideX, mLabelPlacement.SideY);
		Relayout();
	}

	// ---- Touch ----

	/// <summary>Makes the node pressable: a collider of its size (times ColliderScalar) on top of its parts.</summary>
	public void AddCollider()
	{
		if (mCollider != null) return;
		mCollider = new FUICollider(mName + "Collider");
		mCollider.SignalPress += HandleColliderPress;
		mCollider.SignalRelease += HandleColliderRelease;
		mCollider.SignalCancel += HandleColliderCancel;
		AddChild(mCollider);
		Relayout();
	}

	protected void HandleColliderPress(FUICollider collider, FTouch touch)
	{
		mTouchDown = true;
	}

	/// <summary>A touch that began on the node and ends on it raises HandleRelease.</summary>
	protected void HandleColliderRelease(FUICollider collider, FTouch touch)
	{
		bool wasDown = mTouchDown;
		mTouchDown = false;
		if (wasDown && collider.ContainsPoint(touch.Position) && HandleRelease != null) HandleRelease(this, touch);
	}

	protected void HandleColliderCancel(FUICollider collider, FTouch touch)
	{
		mTouchDown = false;
	}

	// ---- Layout ----

	public override void HandleResize()
	{
		if (HasConstraints() && CalculateExtents()) Position = mExtents.center;
		Relayout();
		ResizeChildren();
	}

	/// <summary>Lays the parts out again, and on stage applies it to them at once.</summary>
	protected void Relayout()
	{
		LayoutParts();
		if (mOnStage) ResizeChildren();
	}

	/// <summary>Constrains the parts to the node's size by their placements.</summary>
	protected void LayoutParts()
	{
		Rect rect = GetLocalRect();
		Vector2 size = new Vector2(rect.width, rect.height);
		if (mCollider != null) mCollider.SetSize(size.x * mColliderScalar, size.y * mColliderScalar);
		if (mVisual != null)
		{
			mVisual.AddSimpleConstraintX(size.x * mVisualSizeRelative.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
			mVisual.AddSimpleConstraintY(size.y * mVisualSizeRelative.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
		}
		Place(mForegroundSprite, mForegroundPlacement, size);
		Place(mForegroundSprite2, mForegroundPlacement2, size);
		Place(mLabel, mLabelPlacement, size);
	}

	protected static void Place(FNode part, Placement placement, Vector2 nodeSize)
	{
		if (part == null) return;
		float width = placement.Size.x > 0.0f ? placement.Size.x : nodeSize.x;
		float height = placement.Size.y > 0.0f ? placement.Size.y : nodeSize.y;
		part.AddSimpleConstraintX(width, null, placement.RelativeSideX, placement.SideX, placement.Offset.x);
		part.AddSimpleConstraintY(height, null, placement.RelativeSideY, placement.SideY, placement.Offset.y);
	}

	/// <summary>A placement; Center and Middle are taken as the middle of their axis (as FLabel's justification wants them).</summary>
	protected static Placement MakePlacement(Vector2 size, FNode.Sides relativeSideX, FNode.Sides sideX, FNode.Sides relativeSideY, FNode.Sides sideY, Vector2 offset)
	{
		Placement placement = new Placement();
		placement.Size = size;
		placement.RelativeSideX = relativeSideX;
		placement.SideX = MiddleOf(sideX, FNode.Sides.CenterX);
		placement.RelativeSideY = relativeSideY;
		placement.SideY = MiddleOf(sideY, FNode.Sides.CenterY);
		placement.Offset = offset;
		return placement;
	}

	private static FNode.Sides MiddleOf(FNode.Sides side, FNode.Sides middle)
	{
		return side == FNode.Sides.Center || side == FNode.Sides.Middle || side == FNode.Sides.CenterX || side == FNode.Sides.CenterY ? middle : side;
	}
}
