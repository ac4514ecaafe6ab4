using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of FUIScrollListItems laid out one under the other (LayoutVertical) or across
/// (LayoutHorizontal) in a view of the list's rect (its constraints), scrolled by a drag within it.
/// The items sit in a content node that moves under the view. ScrollPosition is the content's offset
/// from its rest place (the first item at the view's top or left): y runs from MinScrollY (0, the top)
/// to MaxScrollY (the end shown), x from MaxScrollX (0, the left) down to MinScrollX.
/// With ClipToExtents the items wholly outside the view are hidden, and touches outside the view reach
/// none of the items (FTouchManager). Touches on the list's empty parts fall on its collider
/// (GetCollider), under the items; an item's own touchables get its taps, and AddItem gives each of
/// its colliders the list's collider as parent container (FUICollider.SetParentContainerCollider), so
/// they hand their drags on to the list as well.
/// </summary>
public class FUIScrollList : FNode
{
	/// <summary>How far a drag goes (in points) before it is no longer a selection, until DeselectDistance is set.</summary>
	protected const float cDefaultDeselectDistance = 20.0f;

	protected List<FUIScrollListItem> mItems = new List<FUIScrollListItem>();
	protected FUICollider mCollider;
	protected FNode mContent;
	protected Vector2 mItemSize;
	protected bool mHorizontal;
	protected float mContentLength;
	protected Vector2 mScrollPosition;
	protected bool mClipToExtents;
	protected bool mCanScrollX = true;
	protected bool mCanScrollY = true;
	protected float mDeselectDistance = cDefaultDeselectDistance;
	protected Vector2 mTouchStartPosition;
	protected Vector2 mLastTouchPosition;
	protected bool mDeselected;

	/// <summary>A drag went further than DeselectDistance from where it began (once a drag).</summary>
	public event Action SignalDeselect;

	public FUIScrollList(string name) : base(name)
	{
		mCollider = new FUICollider(name + "Collider");
		mCollider.SignalPress += HandleDragBegan;
		mCollider.SignalMove += HandleDragMoved;
		mCollider.SignalRelease += HandleDragMoved;
		AddChild(mCollider);
		mContent = new FNode(name + "Content");
		AddChild(mContent);
	}

	/// <summary>
	/// The list's size (centred in its container until the page constrains it) and the size of the items
	/// that report none.
	/// </summary>
	public void Initialize(Vector2 listSize, Vector2 itemSize)
	{
		AddSimpleConstraintX(listSize.x, null, Sides.Center, Sides.Center);
		AddSimpleConstraintY(listSize.y, null, Sides.Center, Sides.Center);
		mItemSize = itemSize;
	}

	/// <summary>Whether items outside the view are hidden and touches outside it kept from the items.</summary>
	public bool ClipToExtents
	{
		get { return mClipToExtents; }
		set { mClipToExtents = value; UpdateClipping(); }
	}

	/// <summary>Whether a drag scrolls the list across (SetScrollPosition still moves it).</summary>
	public bool CanScrollX
	{
		get { return mCanScrollX; }
		set { mCanScrollX = value; }
	}

	/// <summary>Whether a drag scrolls the list up and down (SetScrollPosition still moves it).</summary>
	public bool CanScrollY
	{
		get { return mCanScrollY; }
		set { mCanScrollY = value; }
	}

	/// <summary>How far (points) a drag goes from where it began before SignalDeselect is raised.</summary>
	public float DeselectDistance
	{
		get { return mDeselectDistance; }
		set { mDeselectDistance = value; }
	}

	/// <summary>The list's touch area under its items; items' colliders may hand their touches to it.</summary>
	public FUICollider GetCollider()
	{
		return mCollider;
	}

	public List<FUIScrollListItem> ListItems { get { return mItems; } }

	public int GetNumItems()
	{
		return mItems.Count;
	}

	public FUIScrollListItem GetItem(int index)
	{
		return mItems[index];
	}

	/// <summary>Adds the item after the others, in the list's present layout.</summary>
	public void AddItem(FUIScrollListItem item)
	{
		mItems.Add(item);
		mContent.AddChild(item);
		HandDragsOn(item);
		Relayout();
	}

	/// <summary>Gives each collider under the node the list's collider as its parent container, so a drag on an item scrolls the list.</summary>
	protected void HandDragsOn(FNode node)
	{
		FUICollider collider = node as FUICollider;
		if (collider != null) collider.SetParentContainerCollider(mCollider);
		for (int i = 0; i < node.ChildCount; i++) HandDragsOn(node.GetChildAt(i));
	}

	public void RemoveItems()
	{
		foreach (FUIScrollListItem item in mItems) mContent.RemoveChild(item);
		mItems.Clear();
		Relayout();
	}

	/// <summary>
	/// Lays the items out one under the other from the view's top, each centred across it, at its
	/// ItemSize (or itemSize when it reports none). listSize is the page's working size of the list;
	/// the view is the list's own rect.
	/// </summary>
	public void LayoutVertical(Vector2 listSize, Vector2 itemSize)
	{
		mHorizontal = false;
		mItemSize = itemSize;
		Relayout();
	}

	/// <summary>As LayoutVertical, across: from the view's left, each centred up and down in it.</summary>
	public void LayoutHorizontal(Vector2 listSize, Vector2 itemSize)
	{
		mHorizontal = true;
		mItemSize = itemSize;
		Relayout();
	}

	/// <summary>Places the items and the content (spanning the view across, the items along) and lays the list out.</summary>
	protected void Relayout()
	{
		float along = 0.0f;
		foreach (FUIScrollListItem item in mItems)
		{
			Vector2 size = item.ItemSize.x > 0.0f && item.ItemSize.y > 0.0f ? item.ItemSize : mItemSize;
			if (mHorizontal)
			{
				item.AddSimpleConstraintX(size.x, null, Sides.Left, Sides.Left, along);
				item.AddSimpleConstraintY(size.y, null, Sides.Center, Sides.Center);
				along += size.x;
			}
			else
			{
				item.AddSimpleConstraintX(size.x, null, Sides.Center, Sides.Center);
				item.AddSimpleConstraintY(size.y, null, Sides.Top, Sides.Top, -along);
				along += size.y;
			}
		}
		mContentLength = along;
		if (mHorizontal)
		{
			mContent.AddSimpleConstraintX(along, null, Sides.Left, Sides.Left);
			mContent.AddConstraint(Sides.Top, null, Sides.Top, 0.0f);
			mContent.AddConstraint(Sides.Bottom, null, Sides.Bottom, 0.0f);
		}
		else
		{
			mContent.AddConstraint(Sides.Left, null, Sides.Left, 0.0f);
			mContent.AddConstraint(Sides.Right, null, Sides.Right, 0.0f);
			mContent.AddSimpleConstraintY(along, null, Sides.Top, Sides.Top);
		}
		HandleResize();
	}

	/// <summary>Lays the list out, then keeps its scroll position inside the (new) ends.</summary>
	public override void HandleResize()
	{
		base.HandleResize();
		Rect view = GetLocalRect();
		mCollider.SetSize(view.width, view.height);
		SetScrollPosition(mScrollPosition);
	}

	public float MinScrollX { get { return mHorizontal ? -Overflow(GetLocalRect().width) : 0.0f; } }
	public float MaxScrollX { get { return 0.0f; } }
	public float MinScrollY { get { return 0.0f; } }
	public float MaxScrollY { get { return mHorizontal ? 0.0f : Overflow(GetLocalRect().height); } }

	/// <summary>How much longer the items are than the view.</summary>
	protected float Overflow(float viewLength)
	{
		return Mathf.Max(0.0f, mContentLength - viewLength);
	}

	/// <summary>Moves the content to the position, kept between the list's ends.</summary>
	public void SetScrollPosition(Vector2 position)
	{
		mScrollPosition = new Vector2(Mathf.Clamp(position.x, MinScrollX, MaxScrollX), Mathf.Clamp(position.y, MinScrollY, MaxScrollY));
		mContent.Position = mContent.Extents.center + mScrollPosition;
		UpdateClipping();
	}

	/// <summary>With ClipToExtents, an item is shown (and takes touches) only while it overlaps the view.</summary>
	protected void UpdateClipping()
	{
		Rect view = GetLocalRect();
		Vector2 offset = mContent.Position;
		foreach (FUIScrollListItem item in mItems)
		{
			Rect rect = item.Extents;
			item.Visible = !mClipToExtents
				|| (rect.xMax + offset.x > view.xMin && rect.xMin + offset.x < view.xMax
					&& rect.yMax + offset.y > view.yMin && rect.yMin + offset.y < view.yMax);
		}
	}

	protected void HandleDragBegan(FUICollider collider, FTouch touch)
	{
		mTouchStartPosition = GlobalToLocal(touch.Position);
		mLastTouchPosition = mTouchStartPosition;
		mDeselected = false;
	}

	/// <summary>The content follows the finger on the axes that scroll, up to the list's ends.</summary>
	protected void HandleDragMoved(FUICollider collider, FTouch touch)
	{
		Vector2 point = GlobalToLocal(touch.Position);
		Vector2 delta = point - mLastTouchPosition;
		mLastTouchPosition = point;
		SetScrollPosition(mScrollPosition + new Vector2(mCanScrollX ? delta.x : 0.0f, mCanScrollY ? delta.y : 0.0f));
		if (!mDeselected && (point - mTouchStartPosition).magnitude > mDeselectDistance)
		{
			mDeselected = true;
			if (SignalDeselect != null) SignalDeselect();
		}
	}
}
