using UnityEngine;

/// <summary>
/// One entry of a FUIScrollList. The list places it with constraints (so its children lay out against
/// the item's own rect) one after the other, at the size the item reports in ItemSize; an item that
/// reports none (zero) gets the list's item size.
/// </summary>
public class FUIScrollListItem : FNode
{
	protected Vector2 mItemSize;

	/// <summary>Readies the item to be filled (again): it has no size of its own until it sets ItemSize.</summary>
	public void Initialize()
	{
		mItemSize = Vector2.zero;
	}

	/// <summary>The item's size in points; the list lays out by it (set it before the list's Layout*).</summary>
	public Vector2 ItemSize
	{
		get { return mItemSize; }
		set { mItemSize = value; }
	}
}
