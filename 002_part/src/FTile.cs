using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One square of the board: its place, its terrain, whether items may stand on it, and the items
/// on it (usually one; the first is the board piece, GetItem). FTileMap makes and draws the tiles.
/// </summary>
public class FTile
{
	protected FTerrainType mType;
	protected List<FItem> mItems = new List<FItem>();

	/// <summary>
	/// The sprite FTileMap draws for the tile; null for an impassable tile or before it is drawn.
	/// </summary>
	public FSprite Visual { get; set; }

	public FTile(int x, int y, FTerrainType type)
	{
		Point = new FPoint2(x, y);
		mType = type;
	}

	public FPoint2 Point { get; protected set; }
	public List<FItem> Items { get { return mItems; } }

	/// <summary>
	/// The terrain; setting it redraws the tile.
	/// </summary>
	public FTerrainType Type {
		get { return mType; }
		set {
			mType = value;
			if (Visual != null && mType != null)
			{
				Visual.SetSprite(FTileMap.GetSpriteName(mType));
			}
		}
	}

	/// <summary>
	/// No item may stand on the tile (a hole in the board).
	/// </summary>
	public bool Impassable { get; set; }
	/// <summary>
	/// Items falling down the column pass through this impassable tile.
	/// </summary>
	public bool Slide { get; set; }
	/// <summary>
	/// Units may be trained (placed) here.
	/// </summary>
	public bool AllowPlacement { get; set; }

	public void AddItem(FItem item)
	{
		if (item != null && !mItems.Contains(item))
		{
			mItems.Add(item);
			item.CurrentTile = this;
		}
	}

	public void RemoveItem(FItem item)
	{
		if (mItems.Remove(item) && item.CurrentTile == this)
		{
			item.CurrentTile = null;
		}
	}

	/// <summary>
	/// The board piece on the tile (the first item), or null when it is empty.
	/// </summary>
	public FItem GetItem()
	{
		return (mItems.Count > 0) ? mItems[0] : null;
	}

	/// <summary>
	/// Adds the tile's items to results; aliveOnly skips items already killed, visibleOnly those
	/// whose type is not shown.
	/// </summary>
	public void GetItems(List<FItem> results, bool aliveOnly, bool visibleOnly)
	{
		for (int i = 0; i < mItems.Count; ++i)
		{
			FItem item = mItems[i];
			if ((aliveOnly && !item.Alive) || (visibleOnly && !item.Type.Visible))
			{
				continue;
			}
			results.Add(item);
		}
	}

	/// <summary>
	/// The unit owned by playerID on the tile, or null.
	/// </summary>
	public FUnit GetUnit(int playerID)
	{
		for (int i = 0; i < mItems.Count; ++i)
		{
			FUnit unit = mItems[i] as FUnit;
			if (unit != null && unit.PlayerID == playerID)
			{
				return unit;
			}
		}
		return null;
	}

	public bool IsPassableFor(FItemType type)
	{
		return type != null && !Impassable;
	}

	public bool IsPassableFor(FItem item)
	{
		return item != null && IsPassableFor(item.Type);
	}

	/// <summary>
	/// A new item may be dropped here: a passable tile with nothing on it.
	/// </summary>
	public bool CanFill2()
	{
		return !Impassable && mItems.Count == 0;
	}

	public bool ContainsItemsThatObstruct()
	{
		return mItems.Exists(i => i.Type.Obstructs);
	}

	/// <summary>
	/// A unit can't be trained (nor a wildcard placed) over a locked item, a unit or a piece that
	/// doesn't move.
	/// </summary>
	public bool ContainsItemsThatPreventTraining()
	{
		return mItems.Exists(i => i.Locked || i.IsMob || !i.Type.Moveable);
	}

	/// <summary>
	/// Kills every item on the tile (they leave at the end of the world's update).
	/// </summary>
	public void KillItems()
	{
		List<FItem> items = new List<FItem>(mItems);
		for (int i = 0; i < items.Count; ++i)
		{
			items[i].Kill();
		}
	}

	/// <summary>
	/// A match was made on this tile with toolType: each item still on it does what it does when
	/// matched on. True when any of them did the matching player a favour.
	/// </summary>
	public bool DoTileMatch(FPlayer player, FUnit unit, FItemType toolType)
	{
		bool retVal = false;
		List<FItem> items = new List<FItem>(mItems);
		for (int i = 0; i < items.Count; ++i)
		{
			if (items[i].Alive && items[i].DoTileMatch(player, unit, toolType))
			{
				retVal = true;
			}
		}
		return retVal;
	}
}
