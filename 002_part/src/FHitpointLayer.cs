using System;
using System.Xml;

/// <summary>
/// The lock sprite a type shows at a number of lock hitpoints, read from a &lt;HitpointLayer&gt;
/// element of the type: &lt;HitpointLayer Hitpoints="2" Sprite="Ice2.png"/&gt;.
/// </summary>
public class FHitpointLayer
{
	public int Hitpoints { get; protected set; }
	public string Sprite { get; protected set; }

	public FHitpointLayer(XmlElement element)
	{
		Hitpoints = element.GetAttrib("Hitpoints", 0);
		Sprite = element.GetAttrib("Sprite", string.Empty);
	}
}
