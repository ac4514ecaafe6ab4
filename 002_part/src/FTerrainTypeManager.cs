using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The terrain types of Resources/Data/TerrainTypes.xml: &lt;TerrainType Name="Grass"/&gt; in file
/// order, each type's ID being its position.
/// </summary>
public class FTerrainTypeManager
{
	private const string cAsset = "Data/TerrainTypes";

	protected List<FTerrainType> mTypes = new List<FTerrainType>();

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
		foreach (XmlElement element in root.GetElementsByTagName("TerrainType"))
		{
			string name = element.GetAttrib("Name");
			if (!FUtil.Valid(name) || GetType(name) != null)
			{
				FLog.LogWarning("FTerrainTypeManager: skipped a terrain type without a name or named twice: " + name);
				continue;
			}
			mTypes.Add(new FTerrainType(mTypes.Count, name));
		}
		return true;
	}

	/// <summary>
	/// The type named name, or null.
	/// </summary>
	public FTerrainType GetType(string name)
	{
		return mTypes.Find(t => t.Name == name);
	}

	/// <summary>
	/// The type with this ID, or null when it is out of range.
	/// </summary>
	public FTerrainType GetType(int id)
	{
		return (id >= 0 && id < mTypes.Count) ? mTypes[id] : null;
	}
}
