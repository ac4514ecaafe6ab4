using System;

/// <summary>Runs an action a number of times (-1: for ever), beginning it again each time it finishes.</summary>
public class FNodeActionRepeat : FNodeAction
{
	protected int mCount;
	protected int mDone;
	protected FNodeAction mAction;

	public FNodeActionRepeat(int count, FNodeAction action)
	{
		mCount = count;
		mAction = action;
	}

	public override void Begin(FNode node)
	{
		base.Begin(node);
		mDone = 0;
		mAction.Begin(node);
	}

	/// <summary>At most one round finishes a frame, so an action that takes no time cannot spin.</summary>
	public override bool Advance(float deltaTime)
	{
		if (mCount == 0) return true;
		if (!mAction.Advance(deltaTime)) return false;
		mDone++;
		if (mCount > 0 && mDone >= mCount) return true;
		mAction.Begin(mNode);
		return false;
	}

	public override void Stop()
	{
		base.Stop();
		mAction.Stop();
	}
}
