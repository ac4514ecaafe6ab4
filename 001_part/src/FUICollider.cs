using System;
using UnityEngine;

/// <summary>
/// A touchable area of a set size (SetSize, or its constraints on a constrained axis), centred on the
/// node. It takes every touch that begins on it, so nothing under it can be pressed (the pages use it
/// as a blocker and a background), and reports the touch through its signals: SignalPress when it
/// begins, SignalMove for each move, SignalRelease when it ends (wherever the finger lifts; callers
/// check ContainsPoint when that matters) and SignalCancel when it is cancelled.
/// </summary>
public class FUICollider : FNode, IFTouchable
{
	protected float mWidth;
	protected float mHeight;
	protected bool mAcceptTransparency;
	protected FUICollider mParentContainerCollider;

	public event Action<FUICollider, FTouch> SignalPress;
	public event Action<FUICollider, FTouch> SignalMove;
	public event Action<FUICollider, FTouch> SignalRelease;
	public event Action<FUICollider, FTouch> SignalCancel;

	/// <summary>
	/// acceptTransparency: whether the collider takes touches while it is fully transparent (its alpha
	/// times its containers' is 0); without it, a faded-out collider lets touches through.
	/// </summary>
	public FUICollider(string name, bool acceptTransparency = true) : base(name)
	{
		mAcceptTransparency = acceptTransparency;
	}

	/// <summary>The area's size in points, on the axes its constraints do not size.</summary>
	public void SetSize(float width, float height)
	{
		mWidth = width;
		mHeight = height;
	}

	/// <summary>
	/// A collider that also hands each of its touches to the given one (a list's collider, so a drag
	/// that begins on a button in a scroll list still scrolls the list); null: none.
	/// </summary>
	public void SetParentContainerCollider(FUICollider parent)
	{
		mParentContainerCollider = parent;
	}

	/// <summary>Whether the stage-space point lies in the area.</summary>
	public bool ContainsPoint(Vector2 globalPoint)
	{
		return GetLocalRect().Contains(GlobalToLocal(globalPoint));
	}

	public override Rect GetLocalRect()
	{
		float width = mWidth;
		float height = mHeight;
		if (mConstraintX != null && mScaleX != 0.0f) width = mExtents.width / Mathf.Abs(mScaleX);
		if (mConstraintY != null && mScaleY != 0.0f) height = mExtents.height / Mathf.Abs(mScaleY);
		return new Rect(-width * 0.5f, -height * 0.5f, width, height);
	}

	/// <summary>The node's alpha times its containers'.</summary>
	protected float ConcatenatedAlphaNow()
	{
		float alpha = 1.0f;
		for (FNode node = this; node != null; node = node.Container) alpha *= node.Alpha;
		return alpha;
	}

	public virtual bool HandleTouchBegan(FTouch touch)
	{
		if (!mAcceptTransparency && ConcatenatedAlphaNow() <= 0.0f) return false;
		if (SignalPress != null) SignalPress(this, touch);
		if (mParentContainerCollider != null) mParentContainerCollider.HandleTouchBegan(touch);
		return true;
	}

	public virtual void HandleTouchMoved(FTouch touch)
	{
		if (SignalMove != null) SignalMove(this, touch);
		if (mParentContainerCollider != null) mParentContainerCollider.HandleTouchMoved(touch);
	}

	public virtual void HandleTouchEnded(FTouch touch)
	{
		if (SignalRelease != null) SignalRelease(this, touch);
		if (mParentContainerCollider != null) mParentContainerCollider.HandleTouchEnded(touch);
	}

	public virtual void HandleTouchCanceled(FTouch touch)
	{
		if (SignalCancel != null) SignalCancel(this, touch);
		if (mParentContainerCollider != null) mParentContainerCollider.HandleTouchCanceled(touch);
	}
}
