using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The animation sets of Resources/Data/AnimDefs.xml by name (read when first asked for), and the
/// type IDs of animation names (the AnimTypes values).
/// </summary>
public static class FAnimDefManager
{
	private const string cAsset = "Data/AnimDefs";

	private static Dictionary<string, FAnimDef> sDefs;

	/// <summary>The type ID of an animation name ("Victory"), or -1 when no animation is so named.</summary>
	public static int GetAnimTypeID(string animName)
	{
		AnimTypes type;
		if (!FUtil.Valid(animName) || !Enum.IsDefined(typeof(AnimTypes), animName) || !Enum.TryParse(animName, out type))
		{
			return -1;
		}
		return (int)type;
	}

	/// <summary>The animation set of that name, or null when the data has none.</summary>
	public static FAnimDef GetAnimDef(string name)
	{
		if (sDefs == null)
		{
			sDefs = new Dictionary<string, FAnimDef>();
			XmlElement root = FUtil.LoadXmlAsset(cAsset);
			if (root != null)
			{
				foreach (XmlElement element in root.GetElementsByTagName("AnimDef"))
				{
					FAnimDef def = new FAnimDef(element);
					sDefs[def.Name] = def;
				}
			}
		}
		FAnimDef found;
		return FUtil.Valid(name) && sDefs.TryGetValue(name, out found) ? found : null;
	}
}
