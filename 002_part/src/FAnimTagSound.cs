using System;
using System.Xml;

/// <summary>A tag that plays a sound set: &lt;Tag Type="Sound" Time="0.1" SoundSet="UnitAttack"/&gt;.</summary>
public class FAnimTagSound : FAnimTag
{
	public string SoundSetName { get; protected set; }

	public FAnimTagSound(XmlElement element) : base(AnimTagTypes.Sound, element)
	{
		SoundSetName = element.GetAttrib("SoundSet", string.Empty);
	}
}
