/*
 * Sums the frame times given since Begin and finishes once the sum reaches the duration.
 */
using System;

/// <summary>Waits for a number of seconds.</summary>
public class FNodeActionDelay : FNodeAction
{
	protected float mDuration;
	protected float mElapsed;

	public FNodeActionDelay(float duration)
	{
		mDuration = duration;
	}

	public override void Begin(FNode node)
	{
		base.Begin(node);
		mElapsed = 0.0f;
	}

	public override bool Advance(float deltaTime)
	{
		mElapsed += deltaTime;
		// A duration of zero or less finishes on the first Advance.
		return mElapsed >= mDuration;
	}
}
