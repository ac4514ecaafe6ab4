using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The item types of Resources/Data/ItemTypes.xml, in file order (a type's ID is its place), and
/// the abstract types: every name a type can be counted as (each type's own name, its groups, its
/// match key), numbered as they are first met. Load it after the resource types (a type's Cost
/// holds one amount per resource type).
/// </summary>
public class FItemTypeManager
{
	private const string cAsset = "Data/ItemTypes";
	public const string cWildcardTypeName = "Wildcard";

	protected List<FItemType> mTypes = new List<FItemType>();
	protected Dictionary<string, FItemType> mTypesByName = new Dictionary<string, FItemType>();
	protected List<string> mAbstractTypes = new List<string>();

	public int NumberAbstractTypes { get { return mAbstractTypes.Count; } }

	/// <summary>
	/// The type a wildcard placed on the board has (it matches with anything); null when the data
	/// has none.
	/// </summary>
	public FItemType WildcardItemType { get { return GetDefaultType(cWildcardTypeName); } }

	public bool Load()
	{
		return LoadXml(FUtil.LoadXmlAsset(cAsset));
	}

	/// <summary>
	/// Adds the types under root; an unnamed or repeated name is skipped. False when root is null.
	/// </summary>
	public bool LoadXml(XmlElement root)
	{
		if (root == null)
		{
			return false;
		}
		foreach (XmlElement element in root.GetElementsByTagName("ItemType"))
		{
			string name = element.GetAttrib("Name");
			FItemType type = new FItemType();
			if (!FUtil.Valid(name) || mTypesByName.ContainsKey(name) || !type.ReadXml(element, mTypes.Count, this))
			{
				FLog.LogWarning("FItemTypeManager: skipped an item type without a name or named twice: " + name);
				continue;
			}
			mTypes.Add(type);
			mTypesByName[name] = type;
		}
		return true;
	}

	/// <summary>
	/// The ID of the abstract type name, adding it when it is new.
	/// </summary>
	public int AddAbstractType(string name)
	{
		int id = mAbstractTypes.IndexOf(name);
		if (id < 0)
		{
			id = mAbstractTypes.Count;
			mAbstractTypes.Add(name);
		}
		return id;
	}

	/// <summary>
	/// The ID of the abstract type name; -1 for a name no type counts as.
	/// </summary>
	public int GetAbstractTypeID(string name)
	{
		return FUtil.Valid(name) ? mAbstractTypes.IndexOf(name) : -1;
	}

	/// <summary>
	/// The item type named name, or null.
	/// </summary>
	public FItemType GetDefaultType(string name)
	{
		FItemType type;
		if (!FUtil.Valid(name) || !mTypesByName.TryGetValue(name, out type))
		{
			return null;
		}
		return type;
	}

	/// <summary>
	/// One roll of lootTable as item types, in the order drawn. Names with no item type, and types
	/// the level in play forbids (its ForbiddenItem elements), are left out, so the list may be
	/// empty. random null uses FRandom.Generic. Null when lootTable is null. player: who the loot
	/// is rolled for (kept for the callers; every player rolls from the same tables).
	/// </summary>
	public List<FItemType> RollItems(FPlayer player, FLootTable lootTable, FRandom random = null)
	{
		if (lootTable == null)
		{
			return null;
		}
		List<FItemType> retVal = new List<FItemType>();
		foreach (string name in lootTable.Roll(random))
		{
			FItemType type = GetDefaultType(name);
			if (type == null)
			{
				FLog.LogWarning("FItemTypeManager: loot table " + lootTable.Name + " names no item type " + name);
				continue;
			}
			if (FApp.World != null && FApp.World.IsItemForbidden(name))
			{
				continue;
			}
			retVal.Add(type);
		}
		return retVal;
	}
}
