using System;
using System.Xml;

/// <summary>
/// An effect shown on an item when something happens to it (a mob arrives, a prize box opens, a
/// lock turns), as read from Resources/Data/ImpactEffects.xml: &lt;ImpactEffect Name="MobSpawn"
/// Prefab="Prefabs/FX/FXMobSpawn" Lifespan="1.5" ZOffset="1" SoundSet="MobSpawn"/&gt;. A negative
/// Lifespan keeps the effect until something removes it; SoundSet may be absent.
/// </summary>
public class FImpactEffect
{
	public string Name { get; protected set; }

	public string Prefab { get; protected set; }

	public float Lifespan { get; protected set; }

	public float ZOffset { get; protected set; }

	public string SoundSet { get; protected set; }

	public FImpactEffect(XmlElement element)
	{
		Name = element.GetAttrib("Name", string.Empty);
		Prefab = element.GetAttrib("Prefab", string.Empty);
		Lifespan = element.GetAttrib("Lifespan", 1.0f);
		ZOffset = element.GetAttrib("ZOffset", 1.0f);
		SoundSet = element.GetAttrib("SoundSet", string.Empty);
	}

	/// <summary>
	/// Shows the effect over the target's visual on the world's render stage, at the tiles' scale,
	/// and plays its sound there. Nothing happens for a target without a visual or outside a world.
	/// </summary>
	public void SpawnOnTarget(FItem target)
	{
		if (target == null || target.Node == null || FApp.World == null) return;
		FGameObjectNode effect = new FGameObjectNode(Prefab);
		effect.Scale = FApp.World.TileScaleFactor;
		effect.sortZ = target.Node.sortZ + ZOffset;
		effect.Position = target.Node.Position;
		FApp.World.RenderStage.AddChild(effect);
		if (Lifespan >= 0.0f) effect.BeginLifespan(Lifespan);
		if (FUtil.Valid(SoundSet)) target.PlaySoundSet(SoundSet);
	}
}
