using System;

/// <summary>Tweens a float property of the node to a value.</summary>
public class FNodeActionTweenPropertyToFloat : FNodeActionTweenProperty
{
	protected float mTarget;
	protected float mStart;

	public FNodeActionTweenPropertyToFloat(float duration, string propertyName, float target, GoEaseType easeType) : base(duration, propertyName, easeType)
	{
		mTarget = target;
	}

	protected override void TakeStartValue(object start)
	{
		mStart = (float)start;
	}

	protected override object ValueAt(float easedProgress)
	{
		// Linear in the eased progress: start 10, target 20 and progress 0.25 give 12.5.
		return mStart + (mTarget - mStart) * easedProgress;
	}
}
