using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The loot tables by name: those of Resources/Data/LootTables.xml (&lt;LootTable Name="..."&gt;
/// elements, see FLootTable) and those the levels add as they load.
/// </summary>
public class FLootTableManager
{
	private const string cAsset = "Data/LootTables";

	protected Dictionary<string, FLootTable> mTables = new Dictionary<string, FLootTable>();

	public bool Load()
	{
		return LoadXml(FUtil.LoadXmlAsset(cAsset));
	}

	/// <summary>
	/// Adds the tables under root; one that can't be read or added is skipped with a warning.
	/// False when root is null.
	/// </summary>
	public bool LoadXml(XmlElement root)
	{
		if (root == null)
		{
			return false;
		}
		foreach (XmlElement element in root.GetElementsByTagName("LootTable"))
		{
			FLootTable table = new FLootTable();
			if (!table.LoadXml(element) || !AddLootTable(table))
			{
				FLog.LogWarning("FLootTableManager: skipped the loot table " + table.Name);
			}
		}
		return true;
	}

	/// <summary>
	/// Registers table under its name. False (and nothing changes) when it has no name or the
	/// name is taken.
	/// </summary>
	public bool AddLootTable(FLootTable table)
	{
		if (table == null || !FUtil.Valid(table.Name) || mTables.ContainsKey(table.Name))
		{
			return false;
		}
		mTables[table.Name] = table;
		return true;
	}

	/// <summary>
	/// The table registered as name; null for none, including a null or empty name.
	/// </summary>
	public FLootTable GetLootTable(string name)
	{
		FLootTable table;
		if (!FUtil.Valid(name) || !mTables.TryGetValue(name, out table))
		{
			return null;
		}
		return table;
	}
}
