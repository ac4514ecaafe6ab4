using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The consumable kinds of Resources/Data/Consumables.xml (see FConsumableProto), in file order.
/// </summary>
public class FConsumableManager
{
	private const string cAsset = "Data/Consumables";

	protected List<FConsumableProto> mProtos = new List<FConsumableProto>();
	protected Dictionary<string, int> mUsed = new Dictionary<string, int>();

	public int NumberConsumableProtos { get { return mProtos.Count; } }

	public bool Load()
	{
		return LoadXml(FUtil.LoadXmlAsset(cAsset));
	}

	/// <summary>
	/// Adds the kinds under root; an unnamed or repeated name is skipped. False when root is null.
	/// </summary>
	public bool LoadXml(XmlElement root)
	{
		if (root == null)
		{
			return false;
		}
		foreach (XmlElement element in root.GetElementsByTagName("Consumable"))
		{
			FConsumableProto proto = new FConsumableProto(mProtos.Count, element);
			if (!FUtil.Valid(proto.Name) || GetConsumableProto(proto.Name) != null)
			{
				FLog.LogWarning("FConsumableManager: skipped a consumable without a name or named twice: " + proto.Name);
				continue;
			}
			mProtos.Add(proto);
		}
		return true;
	}

	/// <summary>
	/// The kind named name, or null.
	/// </summary>
	public FConsumableProto GetConsumableProto(string name)
	{
		return mProtos.Find(p => p.Name == name);
	}

	/// <summary>
	/// The kind with this ID, or null when it is out of range.
	/// </summary>
	public FConsumableProto GetConsumableProto(int id)
	{
		return (id >= 0 && id < mProtos.Count) ? mProtos[id] : null;
	}

	/// <summary>
	/// A use in play of the consumable named name, or null for an unknown or booster kind.
	/// </summary>
	public FConsumable CreateConsumable(string name)
	{
		FConsumableProto proto = GetConsumableProto(name);
		return (proto != null && !FUtil.Valid(proto.Resource)) ? new FConsumable(proto, false) : null;
	}

	/// <summary>
	/// A booster for the coming level, or null when name is not a booster.
	/// </summary>
	public FConsumable CreateBooster(string name)
	{
		FConsumableProto proto = GetConsumableProto(name);
		return (proto != null && FUtil.Valid(proto.Resource)) ? new FConsumable(proto, true) : null;
	}

	/// <summary>
	/// Counts a consumable started (for the level's stats).
	/// </summary>
	public void CountUse(string name)
	{
		int count;
		mUsed.TryGetValue(name, out count);
		mUsed[name] = count + 1;
	}

	/// <summary>
	/// Adds "consumable_&lt;Name&gt;" (how many were started since the last report) for every
	/// kind to a level's stats, then starts counting afresh.
	/// </summary>
	public void AddLevelStats(Dictionary<string, object> data)
	{
		for (int i = 0; i < mProtos.Count; ++i)
		{
			int count;
			mUsed.TryGetValue(mProtos[i].Name, out count);
			data["consumable_" + mProtos[i].Name] = count;
		}
		mUsed.Clear();
	}
}
