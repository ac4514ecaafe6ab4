using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The ages of Resources/Data/Ages.xml, from first to last: &lt;Age Name="Stone" UnlockCount="0"/&gt;.
/// An age's ID is its position.
/// </summary>
public class FAgeManager
{
	private const string cAsset = "Data/Ages";

	protected List<FAge> mAges = new List<FAge>();

	public List<FAge> Ages { get { return mAges; } }

	public int NumberAges { get { return mAges.Count; } }

	public bool Load()
	{
		return LoadXml(FUtil.LoadXmlAsset(cAsset));
	}

	/// <summary>
	/// Adds the ages under root; an unnamed or repeated name is skipped. False when root is null.
	/// </summary>
	public bool LoadXml(XmlElement root)
	{
		if (root == null)
		{
			return false;
		}
		foreach (XmlElement element in root.GetElementsByTagName("Age"))
		{
			string name = element.GetAttrib("Name");
			if (!FUtil.Valid(name) || GetAge(name) != null)
			{
				FLog.LogWarning("FAgeManager: skipped an age without a name or named twice: " + name);
				continue;
			}
			mAges.Add(new FAge(mAges.Count, name, element.GetAttrib("UnlockCount", 0)));
		}
		return true;
	}

	/// <summary>
	/// The age named name, or null.
	/// </summary>
	public FAge GetAge(string name)
	{
		return mAges.Find(a => a.Name == name);
	}

	/// <summary>
	/// The ID of the age named name, or -1 when there is none.
	/// </summary>
	public int GetID(string name)
	{
		FAge age = GetAge(name);
		return age == null ? -1 : age.ID;
	}
}
