using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A straight run of one resource's loot: tiles side by side in a row, or one above another in a
/// column. A lone tile makes a run of one in each direction.
/// </summary>
public class FResourceCollectorGrouping
{
	protected List<FResourceCollectorItem> mEntries = new List<FResourceCollectorItem>();

	public bool Row { get; protected set; }
	public bool Column { get { return !Row; } }
	public List<FResourceCollectorItem> Entries { get { return mEntries; } }
	public int Count { get { return mEntries.Count; } }
	public FPoint2 MinPoint { get; protected set; }
	public FPoint2 MaxPoint { get; protected set; }

	public int Amount
	{
		get
		{
			int amount = 0;
			for (int i = 0; i < mEntries.Count; ++i)
			{
				amount += mEntries[i].Amount;
			}
			return amount;
		}
	}

	public int Score
	{
		get
		{
			int score = 0;
			for (int i = 0; i < mEntries.Count; ++i)
			{
				score += mEntries[i].Score;
			}
			return score;
		}
	}

	/// <summary>
	/// The item of a run of one, otherwise null.
	/// </summary>
	public FItem SingleItem { get { return (mEntries.Count == 1) ? mEntries[0].Item : null; } }

	public FResourceCollectorGrouping(bool row)
	{
		Row = row;
		MinPoint = new FPoint2(-1, -1);
		MaxPoint = new FPoint2(-1, -1);
	}

	public void Add(FResourceCollectorItem entry)
	{
		if (mEntries.Count == 0)
		{
			MinPoint = new FPoint2(entry.Point);
			MaxPoint = new FPoint2(entry.Point);
		}
		else
		{
			MinPoint = new FPoint2(Mathf.Min(MinPoint.x, entry.Point.x), Mathf.Min(MinPoint.y, entry.Point.y));
			MaxPoint = new FPoint2(Mathf.Max(MaxPoint.x, entry.Point.x), Mathf.Max(MaxPoint.y, entry.Point.y));
		}
		mEntries.Add(entry);
	}

	public bool Contains(FItem item)
	{
		return (item != null) && mEntries.Exists(e => e.Item == item);
	}

	/// <summary>
	/// The middle of the run in tile units (the lower left corner of a tile is its point).
	/// </summary>
	public Vector3 GetMidPoint()
	{
		return new Vector3(0.5f * (MinPoint.x + MaxPoint.x), 0.5f * (MinPoint.y + MaxPoint.y), 0.0f);
	}

	public FItem GetFirstValidItem()
	{
		FResourceCollectorItem entry = mEntries.Find(e => e.Item != null);
		return (entry != null) ? entry.Item : null;
	}

	/// <summary>
	/// Where a prize box may appear: point itself when its item was matched away, else the
	/// nearest tile of the run whose item was; (-1, -1) when no item of the run left its tile.
	/// </summary>
	public FPoint2 FindPrizeBoxPoint(FPoint2 point)
	{
		FPoint2 best = new FPoint2(-1, -1);
		int bestDistance = int.MaxValue;
		for (int i = 0; i < mEntries.Count; ++i)
		{
			if (!mEntries[i].Matched)
			{
				continue;
			}
			int distance = mEntries[i].Point.ManhattanDistanceTo(point);
			if (distance < bestDistance)
			{
				bestDistance = distance;
				best = new FPoint2(mEntries[i].Point);
			}
		}
		return best;
	}

	public FPoint2 FindPrizeBoxPoint(int index)
	{
		if ((index < 0) || (index >= mEntries.Count))
		{
			return FindPrizeBoxPoint(new FPoint2(MinPoint));
		}
		return FindPrizeBoxPoint(mEntries[index].Point);
	}

	/// <summary>
	/// Adds the run's items to results in the order the swipe crosses them: left to right,
	/// right to left or top to bottom.
	/// </summary>
	public void SortItems(List<FItem> results, bool leftToRight, bool rightToLeft, bool topToBottom)
	{
		List<FResourceCollectorItem> sorted = mEntries.FindAll(e => e.Item != null);
		if (leftToRight)
		{
			sorted.Sort((a, b) => a.Point.x.CompareTo(b.Point.x));
		}
		else if (rightToLeft)
		{
			sorted.Sort((a, b) => b.Point.x.CompareTo(a.Point.x));
		}
		else if (topToBottom)
		{
			sorted.Sort((a, b) => b.Point.y.CompareTo(a.Point.y));
		}
		for (int i = 0; i < sorted.Count; ++i)
		{
			if (!results.Contains(sorted[i].Item))
			{
				results.Add(sorted[i].Item);
			}
		}
	}
}
