using System;
using UnityEngine;

/// <summary>
/// A view onto a larger content node (a map): its constraints give the view's rect, the content moves
/// under it by drags and zooms between MinZoomScale and MaxZoomScale. ScrollPosition is the content
/// point shown at the view's centre, kept so the view does not run past the content's edges.
/// Touches on the view fall on its Collider, under the content, which drags the content; a content
/// node's own collider given it as parent container (FUICollider.SetParentContainerCollider) drags it too.
/// </summary>
public class FScrollNode : FNode
{
	protected FUICollider mCollider;
	protected FNode mContent;
	protected Vector2 mScrollPosition;
	protected float mZoomScale = 1.0f;
	protected float mMinZoomScale = 1.0f;
	protected float mMaxZoomScale = 1.0f;
	protected float mHardMinZoomScale = 1.0f;
	protected bool mClipToExtents;
	protected FNode mTouchStartChildNode;
	protected Vector2 mLastTouchPosition;

	public FScrollNode(string name, FNode content) : base(name)
	{
		mCollider = new FUICollider(name + "Collider");
		mCollider.SignalPress += HandleTouchBegan;
		mCollider.SignalMove += HandleTouchMoved;
		mCollider.SignalRelease += HandleTouchMoved;
		mCollider.SignalCancel += HandleTouchCanceled;
		AddChild(mCollider);
		mContent = content;
		AddChild(content);
	}

	/// <summary>The view's touch area; handlers of its SignalPress find TouchStartChildNode already set.</summary>
	public FUICollider Collider { get { return mCollider; } }

	/// <summary>Whether only the part of the content inside the view is shown (and takes touches).</summary>
	public bool ClipToExtents
	{
		get { return mClipToExtents; }
		set { mClipToExtents = value; }
	}

	public float MinZoomScale
	{
		get { return mMinZoomScale; }
		set { mMinZoomScale = value; }
	}

	public float MaxZoomScale
	{
		get { return mMaxZoomScale; }
		set { mMaxZoomScale = value; }
	}

	/// <summary>The lowest zoom a pinch may pass through before it settles back to MinZoomScale.</summary>
	public float HardMinZoomScale
	{
		get { return mHardMinZoomScale; }
		set { mHardMinZoomScale = value; }
	}

	/// <summary>Set through SetScrollPosition (so tweens of "ScrollPosition" are kept inside the content too).</summary>
	public Vector2 ScrollPosition
	{
		get { return mScrollPosition; }
		set { SetScrollPosition(value); }
	}

	/// <summary>The child of the content the current (or last) touch began on; null: the content's background.</summary>
	public FNode TouchStartChildNode { get { return mTouchStartChildNode; } }

	public void SetZoomScale(float zoomScale)
	{
		mZoomScale = Mathf.Clamp(zoomScale, mMinZoomScale, mMaxZoomScale);
		SetScrollPosition(mScrollPosition);
	}

	public void SetScrollPosition(Vector2 position)
	{
		mScrollPosition = GetScrollPositionForCentering(position);
		mContent.Scale = mZoomScale;
		mContent.Position = -mScrollPosition * mZoomScale;
	}

	/// <summary>The scroll position that shows the content point at the view's centre, or as near as the content's edges allow.</summary>
	public Vector2 GetScrollPositionForCentering(Vector2 contentPoint)
	{
		Rect content = mContent.GetLocalRect();
		Rect view = GetLocalRect();
		return new Vector2(
			ClampAxis(contentPoint.x, content.xMin, content.xMax, view.width * 0.5f / mZoomScale),
			ClampAxis(contentPoint.y, content.yMin, content.yMax, view.height * 0.5f / mZoomScale));
	}

	private static float ClampAxis(float value, float min, float max, float halfView)
	{
		if (max - min <= 2 * halfView) return 0.5f * (min + max);
		return Mathf.Clamp(value, min + halfView, max - halfView);
	}

	public override void HandleResize()
	{
		base.HandleResize();
		Rect view = GetLocalRect();
		mCollider.SetSize(view.width, view.height);
		SetScrollPosition(mScrollPosition);
	}

	protected void HandleTouchBegan(FUICollider collider, FTouch touch)
	{
		mLastTouchPosition = touch.Position;
		mTouchStartChildNode = null;
		for (int i = mContent.ChildCount - 1; i >= 0 && mTouchStartChildNode == null; i--)
		{
			FNode child = mContent.GetChildAt(i);
			if (child.Visible && child.GetLocalRect().Contains(child.GlobalToLocal(touch.Position))) mTouchStartChildNode = child;
		}
	}

	/// <summary>The content follows the finger (to the end of the touch).</summary>
	protected void HandleTouchMoved(FUICollider collider, FTouch touch)
	{
		Vector2 delta = GlobalToLocal(touch.Position) - GlobalToLocal(mLastTouchPosition);
		mLastTouchPosition = touch.Position;
		SetScrollPosition(mScrollPosition - delta / mZoomScale);
	}

	protected void HandleTouchCanceled(FUICollider collider, FTouch touch)
	{
		mTouchStartChildNode = null;
	}
}
