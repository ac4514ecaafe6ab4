using System;
using UnityEngine;

/// <summary>
/// A unit on the board (item class Mob): it has hitpoints, shown as its text while the bar is
/// on, takes damage from tools and dies at zero.
/// </summary>
public class FMob : FUnit
{
	protected int mHitpoints;
	protected bool mHitpointBarOn;

	public override int Hitpoints { get { return mHitpoints; } set { mHitpoints = Mathf.Clamp(value, 0, MaximumHitpoints); SyncHitpoints(); } }

	public override bool SetType(FItemType newType, FPlayer owner)
	{
		bool result = base.SetType(newType, owner);
		if (newType != null)
		{
			mHitpoints = newType.MaximumHitpoints;
		}
		return result;
	}

	/// <summary>
	/// Takes damageAmount (the tool's Damage when 0); the owner counts it as damage taken. True
	/// when it kills.
	/// </summary>
	public override bool DoDamage(FPlayer player, FUnit unit, FItemType toolType, bool primaryDamage, int damageAmount = 0)
	{
		int amount = (damageAmount > 0) ? damageAmount : ((toolType != null) ? toolType.Damage : 0);
		if (amount <= 0 || !Alive)
		{
			return false;
		}
		if (Player != null)
		{
			Player.TurnDamageTaken += amount;
		}
		Hitpoints = mHitpoints - amount;
		FlyoffText("-" + amount, Color.red, Color.red);
		if (mHitpoints > 0)
		{
			return false;
		}
		Kill(player, null, true, true);
		return true;
	}

	public override int DoHeal(int amount)
	{
		int before = mHitpoints;
		Hitpoints = mHitpoints + amount;
		return mHitpoints - before;
	}

	public override void SetHitpointsOnLoad(int amount)
	{
		Hitpoints = amount;
	}

	public override void TurnOnHitpointBar()
	{
		mHitpointBarOn = true;
		SyncHitpoints(true);
	}

	public override void TurnOffHitpointBar(bool instant = true)
	{
		mHitpointBarOn = false;
		TurnOffText();
	}

	public override void SyncHitpoints(bool force = false)
	{
		if (mHitpointBarOn && Node != null)
		{
			TurnOnText(mHitpoints + "/" + MaximumHitpoints);
		}
	}
}
