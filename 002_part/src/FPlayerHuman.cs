using System;
using UnityEngine;

/// <summary>
/// The side the person plays. On its turn the board is saved for undo, and a board without a
/// move is shuffled; while it waits for a move it hints one (after the level's HintDelay), and on
/// a teaching level it shows the lesson's two items (after TeachingDelay).
/// </summary>
public class FPlayerHuman : FPlayer
{
	public override Types Type { get { return Types.Human; } }

	public override void StartTurn()
	{
		base.StartTurn();
		ResetHints();
		FApp.World.AddStateLayer();
		FItem other;
		if (FApp.World.HasAnyMoves(null, out other) == null)
		{
			FApp.World.ShuffleBoard(null);
		}
	}

	public override void Update(float deltaTime)
	{
		base.Update(deltaTime);
		if (!IsWaitingForMove || mHintItems.Count > 0 || FApp.World.GameMaybeOver)
		{
			return;
		}
		mHintTimer += deltaTime;
		FWorld world = FApp.World;
		bool teach = mTeaching && world.TeachMovement && FUtil.Valid(world.TeachMovementTarget1);
		if (teach && (mHintTimer >= world.TeachingDelay))
		{
			ShowHint(world.GetItemByTriggerName(world.TeachMovementTarget1), world.GetItemByTriggerName(world.TeachMovementTarget2));
		}
		else if (!teach && world.HintMatching && (mHintTimer >= world.HintDelay))
		{
			FItem other;
			FItem item = world.HasAnyMoves(null, out other);
			ShowHint(item, other);
		}
	}

	protected void ShowHint(FItem a, FItem b)
	{
		if (a == null)
		{
			mHintTimer = 0.0f;
			return;
		}
		a.StartHint();
		mHintItems.Add(a);
		if (b != null)
		{
			b.StartHint();
			mHintItems.Add(b);
		}
	}
}
