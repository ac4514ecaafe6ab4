/*
 * Begins all actions together and advances each unfinished one by the same frame time, ending in
 * the frame the last one finishes.
 */
using System;
using System.Collections.Generic;

/// <summary>Runs its actions side by side; finished when all of them have.</summary>
public class FNodeActionSpawn : FNodeAction
{
	protected List<FNodeAction> mActions = new List<FNodeAction>();
	protected List<FNodeAction> mRunning = new List<FNodeAction>();

	public FNodeActionSpawn(params FNodeAction[] actions)
	{
		mActions.AddRange(actions);
	}

	public override void Begin(FNode node)
	{
		base.Begin(node);
		mRunning.Clear();
		mRunning.AddRange(mActions);
		foreach (FNodeAction action in mRunning) action.Begin(node);
	}

	public override bool Advance(float deltaTime)
	{
		// Finished actions leave the running list here, so later frames and Stop reach only the
		// unfinished ones.
		mRunning.RemoveAll(action => action.Advance(deltaTime));
		return mRunning.Count == 0;
	}

	public override void Stop()
	{
		base.Stop();
		foreach (FNodeAction action in mRunning) action.Stop();
	}
}
