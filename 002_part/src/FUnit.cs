using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A board item that acts: it has powers (FPowerEntry) it applies with a tool to the items in
/// reach. A manual power is primed (its targets marked), then used on a tap; an automatic one is
/// used by its owner's turn (FPlayerAI). A use plays the unit's attack, holds the world for
/// cPowerTime, then applies the tool.
/// </summary>
public class FUnit : FItem
{
	public enum FPowerResults { None, Success, FailNoPower, FailNoTarget };

	/// <summary>
	/// Seconds between a power's use and its effect.
	/// </summary>
	public const float cPowerTime = 0.3f;

	protected FPowerReadyEntry[] mReady = new FPowerReadyEntry[2];
	protected List<FItem> mPendingHits = new List<FItem>();
	protected FItemType mPendingTool;
	protected float mPowerTimer;

	/// <summary>
	/// A use is waiting for its effect.
	/// </summary>
	public bool UsingPower { get; protected set; }

	public bool IsPowerPrimed(FPowerEntry.Modes mode)
	{
		return mReady[(int) mode] != null;
	}

	/// <summary>
	/// The primed power's targets, or null when it is not primed.
	/// </summary>
	public FPowerReadyEntry GetPowerReadyExternal(FPowerEntry.Modes mode)
	{
		return mReady[(int) mode];
	}

	/// <summary>
	/// Marks what the power would hit. A manual power needs its Cost in the owner's Power.
	/// </summary>
	public FPowerResults PrimePower(FPowerEntry.Modes mode)
	{
		CancelPower(mode);
		FPowerEntry pe = GetPower(mode);
		if (pe == null || Locked || Player == null || CurrentTile == null)
		{
			return FPowerResults.FailNoPower;
		}
		if (mode == FPowerEntry.Modes.Manual && Player.GetResourceAmount("Power") < pe.Cost)
		{
			return FPowerResults.FailNoPower;
		}
		FPowerReadyEntry ready = new FPowerReadyEntry(pe);
		CollectTargets(pe, CurrentTile.Point, Player, this, ready.Targets);
		if (ready.Targets.Count <= 0)
		{
			return FPowerResults.FailNoTarget;
		}
		mReady[(int) mode] = ready;
		if (mode == FPowerEntry.Modes.Manual)
		{
			for (int i = 0; i < ready.Targets.Count; ++i)
			{
				ready.Targets[i].TurnOnPowerTargetEffect();
			}
		}
		return FPowerResults.Success;
	}

	/// <summary>
	/// The items a power used by player from point reaches: on its target tiles within the tool's
	/// range, of its ItemType, that take the tool; an attack spares the player's own side. unit: the
	/// unit using it, never hit itself; null for a consumable.
	/// </summary>
	public static void CollectTargets(FPowerEntry pe, FPoint2 point, FPlayer player, FUnit unit, List<FItem> targets)
	{
		FItemType tool = pe.GetToolType(unit);
		if (tool == null)
		{
			return;
		}
		List<FTile> tiles = new List<FTile>();
		FApp.World.CalculatePowerTiles(pe.Target, tiles, point, tool.MaximumRange);
		for (int i = 0; i < tiles.Count; ++i)
		{
			FItem item = tiles[i].GetItem();
			if (item == null || item == unit || targets.Contains(item))
			{
				continue;
			}
			if (FUtil.Valid(pe.ItemType) && !item.IsType(pe.ItemType))
			{
				continue;
			}
			if (pe.Action == FPowerEntry.Actions.Attack && item.Player == player)
			{
				continue;
			}
			if (item.CanApplyTool(tool, unit, unit != null))
			{
				targets.Add(item);
			}
		}
	}

	public void ClearPowerTargetEffects(FPowerEntry.Modes mode)
	{
		FPowerReadyEntry ready = mReady[(int) mode];
		if (ready == null)
		{
			return;
		}
		for (int i = 0; i < ready.Targets.Count; ++i)
		{
			ready.Targets[i].TurnOffPowerTargetEffect();
		}
	}

	public void CancelPower(FPowerEntry.Modes mode)
	{
		ClearPowerTargetEffects(mode);
		mReady[(int) mode] = null;
	}

	/// <summary>
	/// Uses the primed manual power: on target (and what its Target kind adds to it) for a
	/// PickTarget power, which needs a target among the marked ones; on every marked item
	/// otherwise. Pays its Cost in Power. False when nothing is hit.
	/// </summary>
	public bool UseManualPower(FItem target, FTile targetTile)
	{
		FPowerReadyEntry ready = mReady[(int) FPowerEntry.Modes.Manual];
		if (ready == null || UsingPower)
		{
			return false;
		}
		FPowerEntry pe = ready.Power;
		if (target == null && targetTile != null)
		{
			target = targetTile.GetItem();
		}
		List<FItem> hits = new List<FItem>();
		if (!pe.PickTarget)
		{
			hits.AddRange(ready.Targets);
		}
		else if (ready.ContainsTarget(target))
		{
			if (pe.Target == FPowerEntry.Targets.PickTargetDirection)
			{
				FPoint2 d = target.CurrentTile.Point - CurrentTile.Point;
				FApp.World.GetDirectionItems(this, pe, hits, d.x < 0, d.x > 0, d.y > 0, d.y < 0);
			}
			else if (pe.Target == FPowerEntry.Targets.PickTargetColumn)
			{
				hits.AddRange(ready.Targets.FindAll(t => t.CurrentTile != null && t.CurrentTile.Point.x == target.CurrentTile.Point.x));
			}
			else
			{
				hits.Add(target);
			}
		}
		if (hits.Count <= 0)
		{
			return false;
		}
		CancelPower(FPowerEntry.Modes.Manual);
		Player.AdjustResourceAmount("Power", -pe.Cost);
		FApp.HUD.PageGame.UpdateResources = true;
		FApp.World.NumberManualPowers++;
		FApp.World.TrackAbstractItemPower(Type);
		FStat.PowersUsed.Add(1);
		BeginPower(pe, hits);
		return true;
	}

	/// <summary>
	/// Uses the automatic power on the first item it reaches (an AI turn). False when there is
	/// none.
	/// </summary>
	public bool UseAutomaticPower()
	{
		if (UsingPower || PrimePower(FPowerEntry.Modes.Automatic) != FPowerResults.Success)
		{
			return false;
		}
		FPowerReadyEntry ready = mReady[(int) FPowerEntry.Modes.Automatic];
		CancelPower(FPowerEntry.Modes.Automatic);
		BeginPower(ready.Power, ready.Targets.GetRange(0, 1));
		return true;
	}

	protected void BeginPower(FPowerEntry pe, List<FItem> hits)
	{
		mPendingTool = pe.GetToolType(this);
		mPendingHits.Clear();
		mPendingHits.AddRange(hits);
		mPowerTimer = cPowerTime;
		UsingPower = true;
		WorldWait();
		PlayAnimation("Attack", false, true);
	}

	/// <summary>
	/// Applies a used power's tool once its time has run.
	/// </summary>
	public virtual void Update(float deltaTime)
	{
		if (!UsingPower)
		{
			return;
		}
		mPowerTimer -= deltaTime;
		if (mPowerTimer > 0.0f)
		{
			return;
		}
		UsingPower = false;
		for (int i = 0; i < mPendingHits.Count; ++i)
		{
			mPendingHits[i].ApplyTool(Player, null, this, mPendingTool);
		}
		mPendingHits.Clear();
		StopWorldWait("power");
		FApp.World.CheckObjectives(false, false, false);
	}
}
