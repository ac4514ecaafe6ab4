using System;

/// <summary>Tweens a float property of the node by an amount from where it is when the action begins (each repeat adds it again).</summary>
public class FNodeActionTweenPropertyByFloat : FNodeActionTweenProperty
{
	protected float mAmount;
	protected float mStart;

	public FNodeActionTweenPropertyByFloat(float duration, string propertyName, float amount, GoEaseType easeType) : base(duration, propertyName, easeType)
	{
		mAmount = amount;
	}

	protected override void TakeStartValue(object start)
	{
		mStart = (float)start;
	}

	protected override object ValueAt(float easedProgress)
	{
		return mStart + mAmount * easedProgress;
	}
}
