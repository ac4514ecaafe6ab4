using System;
using System.Xml;
using UnityEngine;

/// <summary>
/// A tag that spawns an effect beside the figure: a GOTree by name, or else an object made from a
/// prefab: &lt;Tag Type="Spawn" Time="0.3" Prefab="Prefabs/FX/FXHit" SpawnAt="Hand" ZOffset="1"
/// Lifespan="0.5"/&gt;. SpawnAt names the part of the figure it appears at (the figure's place when
/// absent or not found); a negative Lifespan (the default) keeps it until something removes it.
/// </summary>
public class FAnimTagSpawn : FAnimTag
{
	protected string mPrefabName;
	protected GameObject mPrefab;

	public string GOTree { get; protected set; }

	public string SpawnAt { get; protected set; }

	public float ZOffset { get; protected set; }

	public float Lifespan { get; protected set; }

	/// <summary>
	/// The prefab object (made once, and again if the scene destroyed it), or null when the tag
	/// names none.
	/// </summary>
	public GameObject Prefab
	{
		get
		{
			if (mPrefab == null && FUtil.Valid(mPrefabName)) mPrefab = new GameObject(mPrefabName);
			return mPrefab;
		}
	}

	public FAnimTagSpawn(XmlElement element) : base(AnimTagTypes.Spawn, element)
	{
		GOTree = element.GetAttrib("GOTree");
		mPrefabName = element.GetAttrib("Prefab");
		SpawnAt = element.GetAttrib("SpawnAt");
		ZOffset = element.GetAttrib("ZOffset", 0.0f);
		Lifespan = element.GetAttrib("Lifespan", -1.0f);
	}
}
