using System;
using System.Collections.Generic;

/// <summary>
/// One use of a consumable: in play (FWorld.AddConsumable; the wildcard readies a wildcard for
/// the next tap, others give the player their resource or use their power from a tile of the
/// board) or before a level as a booster (adds to each match of its resource, or turns).
/// Ready until started; Start spends one from the player's stock and applies it; Complete once
/// its effect time has run.
/// </summary>
public class FConsumable
{
	/// <summary>
	/// How long a started consumable holds play (its effect) before it is complete.
	/// </summary>
	public const float cEffectTime = 0.25f;

	protected float mTimeLeft;
	protected List<FItem> mTargets = new List<FItem>();

	public FConsumableProto Proto { get; protected set; }
	public bool Booster { get; protected set; }
	public bool Started { get; protected set; }
	public bool Ready { get { return !Started; } }
	public bool Complete { get { return Started && (mTimeLeft <= 0.0f); } }

	public FConsumable(FConsumableProto proto, bool booster)
	{
		Proto = proto;
		Booster = booster;
	}

	/// <summary>
	/// One is owned and its effect applies now: a booster names a resource; in a level in play, what
	/// it gives is not at its most, its power reaches items from a tile it falls on (they are kept
	/// for Start), the wildcard is not already waiting.
	/// </summary>
	public bool CanStart()
	{
		if (Started || (FApp.PlayerData.GetConsumableAmount(Proto.Name) <= 0))
		{
			return false;
		}
		if (Booster)
		{
			return (Proto.Resource == "Turns") ? (FApp.World != null && FApp.World.ControlPlayer != null) : (FApp.ResourceManager.GetID(Proto.Resource) >= 0);
		}
		if (FApp.World == null)
		{
			return false;
		}
		if (FUtil.Valid(Proto.Gives))
		{
			return !FApp.World.ControlPlayer.Resources.IsMaxed(Proto.Gives);
		}
		if (Proto.Power != null)
		{
			mTargets.Clear();
			FTile tile = FApp.World.GetRandomTile(null, string.Empty, true);
			if (tile != null)
			{
				FUnit.CollectTargets(Proto.Power, tile.Point, FApp.World.ControlPlayer, null, mTargets);
			}
			return mTargets.Count > 0;
		}
		return (Proto.Name == "Wildcard") && !FApp.World.WildcardActive;
	}

	/// <summary>
	/// Spends one and applies it; false (nothing spent) when it cannot start.
	/// </summary>
	public bool Start()
	{
		if (!CanStart())
		{
			return false;
		}
		FApp.PlayerData.AddConsumable(Proto.Name, -1, true, true);
		if (FUtil.Valid(Proto.Gives))
		{
			FApp.World.ControlPlayer.AdjustResourceAmount(Proto.Gives, Proto.GiveAmount);
			FApp.HUD.PageGame.UpdateResources = true;
		}
		else if (Proto.Power != null)
		{
			FItemType tool = Proto.Power.GetToolType(null);
			foreach (FItem target in mTargets)
			{
				target.ApplyTool(FApp.World.ControlPlayer, null, null, tool);
			}
		}
		else if (!Booster)
		{
			FApp.World.WildcardActive = true;
		}
		else if (Proto.Resource == "Turns")
		{
			FApp.World.ControlPlayer.AdjustResourceAmount("Turns", Proto.BoostAmount);
		}
		else
		{
			FApp.ResourceManager.AddBoost(FApp.ResourceManager.GetID(Proto.Resource), Proto.BoostAmount);
		}
		FApp.ConsumableManager.CountUse(Proto.Name);
		Started = true;
		mTimeLeft = Booster ? 0.0f : cEffectTime;
		return true;
	}

	public void Update(float deltaTime)
	{
		if (Started && (mTimeLeft > 0.0f))
		{
			mTimeLeft -= deltaTime;
		}
	}
}
