using System;
using System.Collections.Generic;

/// <summary>
/// The mobs' side: on its turn each of its unlocked units uses its automatic power once, one
/// after another; the board then refills and the turn ends.
/// </summary>
public class FPlayerAI : FPlayer
{
	protected List<FUnit> mToAct = new List<FUnit>();

	public override Types Type { get { return Types.AI; } }

	public override void StartTurn()
	{
		base.StartTurn();
		mToAct.Clear();
		mToAct.AddRange(mUnits.FindAll(u => !u.Locked));
		mTurnState = TurnStates.Powers;
	}

	public override void Update(float deltaTime)
	{
		if (mTurnState != TurnStates.Powers && mTurnState != TurnStates.Refill)
		{
			return;
		}
		if (!BoardSettled())
		{
			return;
		}
		if (mTurnState == TurnStates.Refill)
		{
			FApp.World.CheckObjectives(false, false, false);
			EndTurn();
			return;
		}
		while (mToAct.Count > 0)
		{
			FUnit unit = mToAct[0];
			mToAct.RemoveAt(0);
			if (unit.Alive && unit.UseAutomaticPower())
			{
				mPowerUnit = unit;
				return;
			}
		}
		mPowerUnit = null;
		mTurnState = TurnStates.Refill;
		FApp.World.MatchManager.Start(FApp.World.MatchDelayAfterPlayerTurn);
	}
}
