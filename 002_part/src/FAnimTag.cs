using System;
using System.Xml;

/// <summary>
/// A point in an animation where something happens, as read from Resources/Data/AnimDefs.xml:
/// &lt;Tag Type="Sound" Time="0.2" .../&gt; inside an &lt;Anim&gt;. Time is in seconds from the
/// animation's start; Type names an AnimTagTypes value and picks the subclass that reads the rest.
/// </summary>
public class FAnimTag
{
	public AnimTagTypes TagType { get; protected set; }

	public float Time { get; protected set; }

	protected FAnimTag(AnimTagTypes tagType, XmlElement element)
	{
		TagType = tagType;
		Time = element.GetAttrib("Time", 0.0f);
	}

	/// <summary>The tag the element describes, or null (logged) when its Type is not a tag type.</summary>
	public static FAnimTag CreateFromXml(XmlElement element)
	{
		AnimTagTypes tagType;
		if (!Enum.TryParse(element.GetAttrib("Type", string.Empty), out tagType))
		{
			FLog.LogWarning("FAnimTag: unknown tag type " + element.GetAttrib("Type", string.Empty));
			return null;
		}
		switch (tagType)
		{
		case AnimTagTypes.Sound:		return new FAnimTagSound(element);
		case AnimTagTypes.Spawn:		return new FAnimTagSpawn(element);
		case AnimTagTypes.CallMethod:	return new FAnimTagCallMethod(element);
		default:						return new FAnimTag(tagType, element);
		}
	}
}
