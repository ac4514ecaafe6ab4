using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The resource types of Resources/Data/Resources.xml, in file order:
/// &lt;ResourceType Name="Gold" Maximum="-1" StrokedIcon="IconGoldStroked.png"/&gt;. Also keeps the
/// boosts of the level in play: extra amounts added to every match of a resource, set by boosters
/// and cleared when a level starts.
/// </summary>
public class FResourceManager
{
	private const string cAsset = "Data/Resources";

	protected List<FResourceType> mTypes = new List<FResourceType>();
	protected List<int> mBoosts = new List<int>();

	public List<FResourceType> ResourceTypes { get { return mTypes; } }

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
		foreach (XmlElement element in root.GetElementsByTagName("ResourceType"))
		{
			string name = element.GetAttrib("Name");
			if (!FUtil.Valid(name) || GetType(name) != null)
			{
				FLog.LogWarning("FResourceManager: skipped a resource type without a name or named twice: " + name);
				continue;
			}
			FResourceType type = new FResourceType(mTypes.Count, name, element.GetAttrib("Maximum", -1), element.GetAttrib("StrokedIcon", string.Empty));
			type.VisualDefinition = FVisualDefinition.CreateFromXmlNode(element["Visual"]);
			mTypes.Add(type);
			mBoosts.Add(0);
		}
		return true;
	}

	/// <summary>
	/// The type with this ID, or null when it is out of range.
	/// </summary>
	public FResourceType GetType(int id)
	{
		return (id >= 0 && id < mTypes.Count) ? mTypes[id] : null;
	}

	/// <summary>
	/// The type named name, or null.
	/// </summary>
	public FResourceType GetType(string name)
	{
		return mTypes.Find(t => t.Name == name);
	}

	/// <summary>
	/// The ID of the type named name, or -1 when there is none.
	/// </summary>
	public int GetID(string name)
	{
		FResourceType type = GetType(name);
		return type == null ? -1 : type.ID;
	}

	/// <summary>
	/// What each match of the resource gains on top of its own amount in this level; 0 for an
	/// unknown ID.
	/// </summary>
	public int BoostAmount(int id)
	{
		return (id >= 0 && id < mBoosts.Count) ? mBoosts[id] : 0;
	}

	/// <summary>
	/// Adds amount to the resource's boost for the rest of the level (what a booster does when it
	/// starts). False for an unknown ID.
	/// </summary>
	public bool AddBoost(int id, int amount)
	{
		if (id < 0 || id >= mBoosts.Count)
		{
			return false;
		}
		mBoosts[id] += amount;
		return true;
	}

	/// <summary>
	/// Clears every boost: a new level starts without them.
	/// </summary>
	public void ResetBoosters()
	{
		for (int i = 0; i < mBoosts.Count; ++i)
		{
			mBoosts[i] = 0;
		}
	}
}
