using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// A weighted list of item types to roll from, read from a &lt;LootTable&gt; element (in
/// Resources/Data/LootTables.xml or in a level's map):
/// &lt;LootTable Name="PrizeBox1" Rolls="1"&gt;&lt;Item Name="PrizeGold" Weight="3" Min="5" Max="10"/&gt;...
/// Each of the Rolls draws one entry with chance Weight / (sum of weights) and gives its item type
/// name Min to Max times (both 1 when missing).
/// </summary>
public class FLootTable
{
	protected class Entry
	{
		public string Item;
		public int Weight;
		public int Min;
		public int Max;
	}

	protected List<Entry> mEntries = new List<Entry>();
	protected int mTotalWeight = 0;

	/// <summary>
	/// The name the table is registered under; null for a level's own unnamed table.
	/// </summary>
	public string Name { get; set; }

	/// <summary>
	/// How many entries one roll draws.
	/// </summary>
	public int Rolls { get; protected set; }

	/// <summary>
	/// Reads the table. Entries without a name or with a weight below 1 are skipped; a Max below
	/// Min is taken as Min. False when nothing can be rolled (no entry left, or Rolls below 1).
	/// </summary>
	public bool LoadXml(XmlElement element)
	{
		Name = element.GetAttrib("Name", null);
		Rolls = element.GetAttrib("Rolls", 1);
		mEntries.Clear();
		mTotalWeight = 0;

		foreach (XmlNode node in element.ChildNodes)
		{
			XmlElement child = node as XmlElement;
			if (child == null || child.Name != "Item")
			{
				continue;
			}
			Entry entry = new Entry();
			entry.Item = child.GetAttrib("Name");
			entry.Weight = child.GetAttrib("Weight", 1);
			entry.Min = child.GetAttrib("Min", 1);
			entry.Max = Math.Max(entry.Min, child.GetAttrib("Max", entry.Min));
			if (!FUtil.Valid(entry.Item) || entry.Weight < 1)
			{
				FLog.LogWarning("FLootTable " + Name + ": skipped an entry without a name or weight");
				continue;
			}
			mEntries.Add(entry);
			mTotalWeight += entry.Weight;
		}
		return mEntries.Count > 0 && Rolls > 0;
	}

	/// <summary>
	/// The item type names of one roll, each repeated by its count, in the order drawn. random
	/// null uses FRandom.Generic; a seeded generator gives the same loot for the same state.
	/// </summary>
	public List<string> Roll(FRandom random)
	{
		if (random == null)
		{
			random = FRandom.Generic;
		}
		List<string> result = new List<string>();
		if (mTotalWeight <= 0)
		{
			return result;
		}
		for (int r = 0; r < Rolls; ++r)
		{
			int pick = random.RangeIntExclusive(0, mTotalWeight);
			Entry entry = mEntries[mEntries.Count - 1];
			for (int i = 0; i < mEntries.Count; ++i)
			{
				if (pick < mEntries[i].Weight)
				{
					entry = mEntries[i];
					break;
				}
				pick -= mEntries[i].Weight;
			}
			int count = random.RangeInt(entry.Min, entry.Max);
			for (int c = 0; c < count; ++c)
			{
				result.Add(entry.Item);
			}
		}
		return result;
	}
}
