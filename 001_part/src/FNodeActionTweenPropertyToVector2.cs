using System;
using UnityEngine;

/// <summary>Tweens a Vector2 property of the node (Position, ScrollPosition) to a value.</summary>
public class FNodeActionTweenPropertyToVector2 : FNodeActionTweenProperty
{
	protected Vector2 mTarget;
	protected Vector2 mStart;

	public FNodeActionTweenPropertyToVector2(float duration, string propertyName, Vector2 target, GoEaseType easeType) : base(duration, propertyName, easeType)
	{
		mTarget = target;
	}

	protected override void TakeStartValue(object start)
	{
		mStart = (Vector2)start;
	}

	protected override object ValueAt(float easedProgress)
	{
		return mStart + (mTarget - mStart) * easedProgress;
	}
}
