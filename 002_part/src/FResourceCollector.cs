using System;
using System.Collections.Generic;

/// <summary>
/// Gathers the loot of the items one match collects, by resource, before FWorld.DoMatchCollect
/// pays it to the player run by run.
/// </summary>
public class FResourceCollector
{
	protected List<FResourceCollectorEntry> mEntries = new List<FResourceCollectorEntry>();

	public int NumberEntries { get { return mEntries.Count; } }

	public FResourceCollectorEntry GetEntryByIndex(int index)
	{
		return ((index >= 0) && (index < mEntries.Count)) ? mEntries[index] : null;
	}

	public FResourceCollectorEntry GetEntry(int resourceID)
	{
		return mEntries.Find(e => e.ID == resourceID);
	}

	public void Clear()
	{
		mEntries.Clear();
	}

	/// <summary>
	/// Records amount of the resource (with its score) from item on point; matched tells whether
	/// the item left the board. A negative resource ID is ignored.
	/// </summary>
	public void AddAmount(int resourceID, int amount, int score, FItem item, FPoint2 point, bool matched)
	{
		if ((resourceID < 0) || (point == null))
		{
			return;
		}
		FResourceCollectorEntry entry = GetEntry(resourceID);
		if (entry == null)
		{
			entry = new FResourceCollectorEntry(resourceID);
			mEntries.Add(entry);
		}
		entry.Add(new FResourceCollectorItem(item, point, amount, score, matched));
	}

	/// <summary>
	/// A wildcard gives the loot of the items it was matched with: that of the resource collected
	/// on a tile next to it (the one with most loot there when several are).
	/// </summary>
	public void GenerateLootForWildCard(FItem wildcard, FPlayer killer)
	{
		if ((wildcard == null) || (wildcard.CurrentTile == null))
		{
			return;
		}
		FPoint2 point = wildcard.CurrentTile.Point;
		FResourceCollectorItem best = null;
		FResourceCollectorEntry bestEntry = null;
		for (int i = 0; i < mEntries.Count; ++i)
		{
			List<FResourceCollectorItem> items = mEntries[i].Items;
			for (int j = 0; j < items.Count; ++j)
			{
				if ((items[j].Point.ManhattanDistanceTo(point) == 1) && items[j].Matched && ((best == null) || (items[j].Amount > best.Amount)))
				{
					best = items[j];
					bestEntry = mEntries[i];
				}
			}
		}
		if (best != null)
		{
			AddAmount(bestEntry.ID, best.Amount, best.Score, wildcard, point, true);
		}
	}
}
