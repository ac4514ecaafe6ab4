using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// What a kind of board piece is and does, read from an &lt;ItemType&gt; element of
/// Resources/Data/ItemTypes.xml (see the comment there for the attributes). Items compare types by
/// reference: each type exists once, in the FItemTypeManager that loaded it.
/// </summary>
public class FItemType
{
	/// <summary>
	/// The MatchKey of a wildcard: it matches with any key.
	/// </summary>
	public const int MatchAnyMatchKey = -2;

	/// <summary>
	/// Plain items are FItem; mobs are FMob, a unit with hitpoints and powers.
	/// </summary>
	public enum Classes { Item, Mob };

	protected List<FToolEntry> mTools = new List<FToolEntry>();
	protected List<FPowerEntry> mPowers = new List<FPowerEntry>();
	protected List<FHitpointLayer> mHitpointLayers = new List<FHitpointLayer>();

	/// <summary>
	/// The type's position in its manager.
	/// </summary>
	public int ID { get; protected set; }
	public string Name { get; protected set; }
	public string VisibleName { get { return FLoc.GetString("ItemType." + Name + ".VisibleName"); } }
	public Classes Class { get; protected set; }
	public bool IsItem { get { return Class == Classes.Item; } }
	public bool IsMob { get { return Class == Classes.Mob; } }
	/// <summary>
	/// The abstract type IDs this type counts as: its own name first, then the groups of its
	/// Types attribute. The world's per-type counters are indexed by these.
	/// </summary>
	public List<int> AbstractTypes { get; protected set; }

	//	matching and moving
	/// <summary>
	/// Items match when their keys are equal (the abstract type ID of the MatchKey attribute, the
	/// type's own name by default), or when one of them has MatchAnyMatchKey.
	/// </summary>
	public int MatchKey { get; protected set; }
	public bool Matchable { get; protected set; }
	public bool MatchableWhenLocked { get; protected set; }
	public bool Moveable { get; protected set; }
	public string MoveableWithType { get; protected set; }
	public bool Slideable { get; protected set; }
	public bool Block { get; protected set; }
	public bool Shuffleable { get; protected set; }
	public bool Obstructs { get; protected set; }
	public bool DestroyWhenMoved { get; protected set; }
	public string PlaceTerrainUnder { get; protected set; }

	//	spawning and owners
	public bool SpawnAsHuman { get; protected set; }
	public bool SpawnAsAI { get; protected set; }
	public int Threat { get; protected set; }
	public bool MobAnnounce { get; protected set; }

	//	loot, score, what a loot roll of this type gives
	public string LootTable { get; protected set; }
	public string DeathPrizeBoxLootTable { get; protected set; }
	public int Score { get; protected set; }
	public string Resource { get; protected set; }
	public bool IsResource { get { return FUtil.Valid(Resource); } }
	public string Consumable { get; protected set; }
	public bool IsConsumable { get { return FUtil.Valid(Consumable); } }
	/// <summary>
	/// What training a unit of this type costs.
	/// </summary>
	public FResourceBucket Cost { get; protected set; }
	public bool HasIngameUpgrades { get; protected set; }

	//	locks
	public bool Locked { get; protected set; }
	public int LockPoints { get; protected set; }
	public string LockSprite { get; protected set; }
	public float LockSpriteScale { get; protected set; }
	public float LockSpriteDepthOffset { get; protected set; }
	public bool SyncLockSpriteWithHitpoints { get; protected set; }
	public float LockedAnimSpeed { get; protected set; }
	public bool UnlockWithNearbyMatch { get; protected set; }
	public string UnlockTransformType { get; protected set; }
	public string UnlockTransformEffect { get; protected set; }
	public string UnlockAnim { get; protected set; }

	//	as a tool, and as a unit
	public int Damage { get; protected set; }
	public bool DoesDamage { get; protected set; }
	public int DamageLockCount { get; protected set; }
	public int Heal { get; protected set; }
	public bool DoesHeal { get; protected set; }
	public float MaximumRange { get; protected set; }
	public int MaximumHitpoints { get; protected set; }
	public bool HasTools { get { return mTools.Count > 0; } }

	//	visuals and sounds
	public bool Visible { get; protected set; }
	public string Sprite { get; protected set; }
	public string GOTreeName { get; protected set; }
	public string VisualPrefab { get; protected set; }
	public float ZDepth { get; protected set; }
	public string PersistentEffect { get; protected set; }
	public float PersistentEffectSortZ { get; protected set; }
	public string DeathEffect { get; protected set; }
	public float DeathEffectTime { get; protected set; }
	public string AnnounceSoundSet { get; protected set; }
	public string CollectSoundSet { get; protected set; }
	public string ImpactSoundSet { get; protected set; }
	public string SpawnSoundSet { get; protected set; }
	public string UseToolSoundSet { get; protected set; }
	public string LockDamageSoundSet { get; protected set; }
	public string LockDeathSoundSet { get; protected set; }

	/// <summary>
	/// Reads the type. manager gives the abstract type IDs (its own name, Types, MatchKey). False
	/// when the element has no Name.
	/// </summary>
	public bool ReadXml(XmlElement element, int id, FItemTypeManager manager)
	{
		ID = id;
		Name = element.GetAttrib("Name");
		if (!FUtil.Valid(Name))
		{
			return false;
		}

		string className = element.GetAttrib("Class", "Item");
		Class = Enum.IsDefined(typeof(Classes), className) ? (Classes)Enum.Parse(typeof(Classes), className) : Classes.Item;

		AbstractTypes = new List<int>();
		AbstractTypes.Add(manager.AddAbstractType(Name));
		string types = element.GetAttrib("Types", string.Empty);
		foreach (string t in types.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
		{
			int typeID = manager.AddAbstractType(t);
			if (!AbstractTypes.Contains(typeID))
			{
				AbstractTypes.Add(typeID);
			}
		}

		string matchKey = element.GetAttrib("MatchKey", Name);
		MatchKey = (matchKey == "Any") ? MatchAnyMatchKey : manager.AddAbstractType(matchKey);
		Matchable = element.GetAttrib("Matchable", true);
		MatchableWhenLocked = element.GetAttrib("MatchableWhenLocked", false);
		Moveable = element.GetAttrib("Moveable", true);
		MoveableWithType = element.GetAttrib("MoveableWithType", string.Empty);
		Slideable = element.GetAttrib("Slideable", true);
		Block = element.GetAttrib("Block", false);
		Shuffleable = element.GetAttrib("Shuffleable", true);
		Obstructs = element.GetAttrib("Obstructs", true);
		DestroyWhenMoved = element.GetAttrib("DestroyWhenMoved", false);
		PlaceTerrainUnder = element.GetAttrib("PlaceTerrainUnder", string.Empty);

		SpawnAsHuman = element.GetAttrib("SpawnAsHuman", false);
		SpawnAsAI = element.GetAttrib("SpawnAsAI", false);
		Threat = element.GetAttrib("Threat", 0);
		MobAnnounce = element.GetAttrib("MobAnnounce", false);

		LootTable = element.GetAttrib("LootTable", string.Empty);
		DeathPrizeBoxLootTable = element.GetAttrib("DeathPrizeBoxLootTable", string.Empty);
		Score = element.GetAttrib("Score", 0);
		Resource = element.GetAttrib("Resource", string.Empty);
		Consumable = element.GetAttrib("Consumable", string.Empty);
		HasIngameUpgrades = element.GetAttrib("HasIngameUpgrades", false);

		Locked = element.GetAttrib("Locked", false);
		LockPoints = element.GetAttrib("LockPoints", 1);
		LockSprite = element.GetAttrib("LockSprite", "Lock");
		LockSpriteScale = element.GetAttrib("LockSpriteScale", 1.0f);
		LockSpriteDepthOffset = element.GetAttrib("LockSpriteDepthOffset", 1.0f);
		SyncLockSpriteWithHitpoints = element.GetAttrib("SyncLockSpriteWithHitpoints", false);
		LockedAnimSpeed = element.GetAttrib("LockedAnimSpeed", 1.0f);
		UnlockWithNearbyMatch = element.GetAttrib("UnlockWithNearbyMatch", false);
		UnlockTransformType = element.GetAttrib("UnlockTransformType", string.Empty);
		UnlockTransformEffect = element.GetAttrib("UnlockTransformEffect", string.Empty);
		UnlockAnim = element.GetAttrib("UnlockAnim", string.Empty);

		Damage = element.GetAttrib("Damage", 0);
		DoesDamage = element.GetAttrib("DoesDamage", false);
		DamageLockCount = element.GetAttrib("DamageLockCount", 0);
		Heal = element.GetAttrib("Heal", 0);
		DoesHeal = element.GetAttrib("DoesHeal", false);
		MaximumRange = element.GetAttrib("MaximumRange", 1.0f);
		MaximumHitpoints = element.GetAttrib("MaximumHitpoints", 0);

		Visible = element.GetAttrib("Visible", true);
		Sprite = element.GetAttrib("Sprite", string.Empty);
		GOTreeName = element.GetAttrib("GOTree", string.Empty);
		VisualPrefab = element.GetAttrib("VisualPrefab", string.Empty);
		ZDepth = element.GetAttrib("ZDepth", 0.0f);
		PersistentEffect = element.GetAttrib("PersistentEffect", string.Empty);
		PersistentEffectSortZ = element.GetAttrib("PersistentEffectSortZ", -1.0f);
		DeathEffect = element.GetAttrib("DeathEffect", string.Empty);
		DeathEffectTime = element.GetAttrib("DeathEffectTime", 1.0f);
		AnnounceSoundSet = element.GetAttrib("AnnounceSoundSet", string.Empty);
		CollectSoundSet = element.GetAttrib("CollectSoundSet", string.Empty);
		ImpactSoundSet = element.GetAttrib("ImpactSoundSet", string.Empty);
		SpawnSoundSet = element.GetAttrib("SpawnSoundSet", string.Empty);
		UseToolSoundSet = element.GetAttrib("UseToolSoundSet", string.Empty);
		LockDamageSoundSet = element.GetAttrib("LockDamageSoundSet", string.Empty);
		LockDeathSoundSet = element.GetAttrib("LockDeathSoundSet", string.Empty);

		Cost = new FResourceBucket();
		foreach (XmlNode node in element.ChildNodes)
		{
			XmlElement child = node as XmlElement;
			if (child == null)
			{
				continue;
			}
			if (child.Name == "Cost")
			{
				foreach (XmlAttribute attribute in child.Attributes)
				{
					int amount;
					if (int.TryParse(attribute.Value, out amount))
					{
						Cost.SetAmount(attribute.Name, amount);
					}
				}
			}
			else if (child.Name == "Tool")
			{
				mTools.Add(new FToolEntry(child));
			}
			else if (child.Name == "Power")
			{
				mPowers.Add(new FPowerEntry(child));
			}
			else if (child.Name == "HitpointLayer")
			{
				mHitpointLayers.Add(new FHitpointLayer(child));
			}
		}
		return true;
	}

	/// <summary>
	/// True for the type's own name or one of its groups (the Types attribute).
	/// </summary>
	public bool IsType(string typeName)
	{
		if (!FUtil.Valid(typeName))
		{
			return false;
		}
		if (typeName == Name)
		{
			return true;
		}
		return IsType(FApp.ItemTypeManager.GetAbstractTypeID(typeName));
	}

	public bool IsType(int abstractTypeID)
	{
		return abstractTypeID >= 0 && AbstractTypes.Contains(abstractTypeID);
	}

	/// <summary>
	/// The entry for a tool this type reacts to, or null.
	/// </summary>
	public FToolEntry GetToolEntry(string toolName)
	{
		return mTools.Find(t => t.ToolName == toolName);
	}

	public bool HasTool(string toolName)
	{
		return GetToolEntry(toolName) != null;
	}

	public FPowerEntry GetPower(FPowerEntry.Modes mode)
	{
		return mPowers.Find(p => p.Mode == mode);
	}

	public bool HasPower(FPowerEntry.Modes mode)
	{
		return GetPower(mode) != null;
	}

	/// <summary>
	/// The layer a lock shows at this many hitpoints: the one with the fewest Hitpoints at or above
	/// it. Null when the type has none that high.
	/// </summary>
	public FHitpointLayer GetHitpointLayer(int hitpoints)
	{
		FHitpointLayer retVal = null;
		for (int i = 0; i < mHitpointLayers.Count; ++i)
		{
			FHitpointLayer layer = mHitpointLayers[i];
			if (layer.Hitpoints >= hitpoints && (retVal == null || layer.Hitpoints < retVal.Hitpoints))
			{
				retVal = layer;
			}
		}
		return retVal;
	}

	/// <summary>
	/// Builds the type's picture for a tile of the given size: its GOTree when it has one, else its
	/// sprite; null when it has neither. owner is the item (or pickup) shown, null for a picture on
	/// a page.
	/// </summary>
	public FNode CreateVisual(object owner, Vector2 size)
	{
		if (FUtil.Valid(GOTreeName))
		{
			FGameObjectNode node = FGOTreeManager.CreateNode(GOTreeName, owner as FItem, size);
			if (node != null)
			{
				return node;
			}
		}
		if (!FUtil.Valid(Sprite))
		{
			return null;
		}
		FSprite sprite = new FSprite(Name, Sprite);
		sprite.Scale = size.x / FWorld.cDefaultTileSize.x;
		return sprite;
	}
}
