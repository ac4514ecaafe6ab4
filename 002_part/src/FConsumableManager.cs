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
}
