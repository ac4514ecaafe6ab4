using System;
using System.Collections.Generic;

/// <summary>Runs its actions one after another; an action that finishes lets the next begin in the same frame.</summary>
public class FNodeActionSequence : FNodeAction
{
	protected List<FNodeAction> mActions = new List<FNodeAction>();
	protected int mIndex;

	public FNodeActionSequence(params FNodeAction[] actions)
	{
		mActions.AddRange(actions);
	}

	public void AddAction(FNodeAction action)
	{
		mActions.Add(action);
	}

	public override void Begin(FNode node)
	{
		base.Begin(node);
		mIndex = 0;
		if (mActions.Count > 0) mActions[0].Begin(node);
	}

	public override bool Advance(float deltaTime)
	{
		while (mIndex < mActions.Count)
		{
			if (!mActions[mIndex].Advance(deltaTime)) return false;
			mIndex++;
			// The time of this frame went to the step that finished; the next starts from nothing.
			deltaTime = 0.0f;
			if (mIndex < mActions.Count) mActions[mIndex].Begin(mNode);
		}
		return true;
	}

	/// <summary>The step running and the steps not reached are told that they were stopped.</summary>
	public override void Stop()
	{
		base.Stop();
		for (int i = mIndex; i < mActions.Count; i++) mActions[i].Stop();
	}
}
