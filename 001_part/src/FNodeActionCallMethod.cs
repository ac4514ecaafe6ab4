using System;

/// <summary>
/// Calls a method once, when reached. With callIfStopped, the method is called even when the node's
/// actions are stopped before it is reached (so a wait it ends is not left open).
/// </summary>
public class FNodeActionCallMethod : FNodeAction
{
	protected Action mMethod;
	protected bool mCallIfStopped;
	protected bool mCalled;

	public FNodeActionCallMethod(Action method, bool callIfStopped = false)
	{
		mMethod = method;
		mCallIfStopped = callIfStopped;
	}

	public override void Begin(FNode node)
	{
		base.Begin(node);
		mCalled = false;
	}

	public override bool Advance(float deltaTime)
	{
		if (!mCalled)
		{
			mCalled = true;
			mMethod();
		}
		return true;
	}

	public override void Stop()
	{
		base.Stop();
		if (mCallIfStopped && !mCalled)
		{
			mCalled = true;
			mMethod();
		}
	}
}
