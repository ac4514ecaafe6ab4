using System;
using System.Collections.Generic;

/// <summary>
/// The loot of one resource gathered by a match, and its straight runs (rows first, then
/// columns), which FWorld.DoMatchCollect pays out.
/// </summary>
public class FResourceCollectorEntry
{
	public enum MatchResult { None, Success };

	protected List<FResourceCollectorItem> mItems = new List<FResourceCollectorItem>();
	protected List<FResourceCollectorGrouping> mGroups = null;

	/// <summary>
	/// The resource type's ID.
	/// </summary>
	public int ID { get; protected set; }
	public int Count { get { return mItems.Count; } }
	public List<FResourceCollectorItem> Items { get { return mItems; } }

	public List<FResourceCollectorGrouping> Groups
	{
		get
		{
			if (mGroups == null)
			{
				mGroups = new List<FResourceCollectorGrouping>();
				BuildGroups(true);
				BuildGroups(false);
			}
			return mGroups;
		}
	}

	public FResourceCollectorEntry(int id)
	{
		ID = id;
	}

	public void Add(FResourceCollectorItem item)
	{
		mItems.Add(item);
		mGroups = null;
	}

	/// <summary>
	/// Splits the loot into runs along rows (or columns): same line, next tile over (loot on the
	/// same tile stays in one run).
	/// </summary>
	protected void BuildGroups(bool rows)
	{
		List<FResourceCollectorItem> sorted = new List<FResourceCollectorItem>(mItems);
		sorted.Sort((a, b) => rows ? Compare(a.Point.y, a.Point.x, b.Point.y, b.Point.x) : Compare(a.Point.x, a.Point.y, b.Point.x, b.Point.y));

		FResourceCollectorGrouping group = null;
		FResourceCollectorItem last = null;
		for (int i = 0; i < sorted.Count; ++i)
		{
			FResourceCollectorItem item = sorted[i];
			bool sameLine = (last != null) && (rows ? (item.Point.y == last.Point.y) : (item.Point.x == last.Point.x));
			int step = (last == null) ? 0 : (rows ? (item.Point.x - last.Point.x) : (item.Point.y - last.Point.y));
			if ((group == null) || !sameLine || (step > 1))
			{
				group = new FResourceCollectorGrouping(rows);
				mGroups.Add(group);
			}
			group.Add(item);
			last = item;
		}
	}

	protected static int Compare(int a1, int a2, int b1, int b2)
	{
		return (a1 != b1) ? a1.CompareTo(b1) : a2.CompareTo(b2);
	}

	/// <summary>
	/// A T or L: a row and a column of at least three that share a tile. groups gets the row and
	/// the column; index is the shared tile's place in the row's entries.
	/// </summary>
	public MatchResult CheckForTorL(List<FResourceCollectorGrouping> groups, out int index)
	{
		index = -1;
		List<FResourceCollectorGrouping> all = Groups;
		for (int r = 0; r < all.Count; ++r)
		{
			if (!all[r].Row || (all[r].Count < 3))
			{
				continue;
			}
			for (int c = 0; c < all.Count; ++c)
			{
				if (all[c].Row || (all[c].Count < 3))
				{
					continue;
				}
				for (int i = 0; i < all[r].Entries.Count; ++i)
				{
					if (all[c].Entries.Contains(all[r].Entries[i]))
					{
						groups.Clear();
						groups.Add(all[r]);
						groups.Add(all[c]);
						index = i;
						return MatchResult.Success;
					}
				}
			}
		}
		return MatchResult.None;
	}

	/// <summary>
	/// The first run (among rows and/or columns) with more than size entries that holds item, or
	/// null.
	/// </summary>
	public FResourceCollectorGrouping PartOfLargerGroup(FItem item, int size, bool rows, bool columns)
	{
		if (item == null)
		{
			return null;
		}
		List<FResourceCollectorGrouping> all = Groups;
		for (int i = 0; i < all.Count; ++i)
		{
			if ((all[i].Row ? rows : columns) && (all[i].Count > size) && all[i].Contains(item))
			{
				return all[i];
			}
		}
		return null;
	}
}
