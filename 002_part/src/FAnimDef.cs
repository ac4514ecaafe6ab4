using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

/// <summary>
/// The animations one kind of figure has, as read from Resources/Data/AnimDefs.xml:
/// &lt;AnimDef Name="Unit"&gt;&lt;Anim Type="Attack" Length="0.6"&gt;&lt;Tag .../&gt;&lt;/Anim&gt;&lt;/AnimDef&gt;.
/// Each animation, keyed by its type ID, has a length in seconds and its tags in time order.
/// </summary>
public class FAnimDef
{
	protected Dictionary<int, float> mLengths = new Dictionary<int, float>();
	protected Dictionary<int, List<FAnimTag>> mTags = new Dictionary<int, List<FAnimTag>>();

	public string Name { get; protected set; }

	/// <summary>Reads the element's animations; an Anim of an unknown type is skipped (logged).</summary>
	public FAnimDef(XmlElement element)
	{
		Name = element.GetAttrib("Name", string.Empty);
		foreach (XmlElement anim in element.GetElementsByTagName("Anim"))
		{
			int id = FAnimDefManager.GetAnimTypeID(anim.GetAttrib("Type", string.Empty));
			if (id < 0)
			{
				FLog.LogWarning("FAnimDef " + Name + ": unknown anim type " + anim.GetAttrib("Type", string.Empty));
				continue;
			}
			List<FAnimTag> tags = new List<FAnimTag>();
			foreach (XmlElement tagElement in anim.GetElementsByTagName("Tag"))
			{
				FAnimTag tag = FAnimTag.CreateFromXml(tagElement);
				if (tag != null) tags.Add(tag);
			}
			tags = tags.OrderBy(t => t.Time).ToList(); // stable: tags at one time keep the file's order
			mLengths[id] = Math.Max(0.0f, anim.GetAttrib("Length", 1.0f));
			mTags[id] = tags;
		}
	}

	public bool HasAnim(int animTypeID)
	{
		return mLengths.ContainsKey(animTypeID);
	}

	/// <summary>The animation's length in seconds; 0 when it has none of this type.</summary>
	public float GetLength(int animTypeID)
	{
		float length;
		return mLengths.TryGetValue(animTypeID, out length) ? length : 0.0f;
	}

	/// <summary>The animation's tags in time order; empty when it has none of this type.</summary>
	public List<FAnimTag> GetTags(int animTypeID)
	{
		List<FAnimTag> tags;
		return mTags.TryGetValue(animTypeID, out tags) ? tags : new List<FAnimTag>();
	}
}
