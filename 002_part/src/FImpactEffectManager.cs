using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>The impact effects of Resources/Data/ImpactEffects.xml by name (read when first asked for).</summary>
public static class FImpactEffectManager
{
	private const string cAsset = "Data/ImpactEffects";

	private static Dictionary<string, FImpactEffect> sEffects;

	/// <summary>The effect of that name, or null when the data has none.</summary>
	public static FImpactEffect GetImpactEffect(string name)
	{
		if (sEffects == null)
		{
			sEffects = new Dictionary<string, FImpactEffect>();
			XmlElement root = FUtil.LoadXmlAsset(cAsset);
			if (root != null)
			{
				foreach (XmlElement element in root.GetElementsByTagName("ImpactEffect"))
				{
					FImpactEffect effect = new FImpactEffect(element);
					sEffects[effect.Name] = effect;
				}
			}
		}
		FImpactEffect found;
		return FUtil.Valid(name) && sEffects.TryGetValue(name, out found) ? found : null;
	}
}
