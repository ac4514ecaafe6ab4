using System;
using System.Collections.Generic;
using UnityEngine;

// Replacement of the tween library, written from its callers: what a GoTween changes and how.

/// <summary>
/// The properties a tween moves (each to an end value, or by it when relative), its easing, its
/// iterations and its completion callback. Each setter returns the config, so calls chain.
/// </summary>
public class GoTweenConfig
{
	/// <summary>One property to move: its name on the target, the value and whether it is added to the start.</summary>
	internal class PropertySpec
	{
		public string mName;
		public object mValue;
		public bool mRelative;
	}

	internal readonly List<PropertySpec> mProperties = new List<PropertySpec>();
	internal GoEaseType mEaseType = GoEaseType.Linear;
	internal int mIterations = 1;
	internal GoLoopType mLoopType = GoLoopType.RestartFromBeginning;
	internal Action<AbstractGoTween> mOnComplete;

	public GoTweenConfig floatProp(string propertyName, float endValue)
	{
		return addProperty(propertyName, endValue, false);
	}

	public GoTweenConfig vector2Prop(string propertyName, Vector2 endValue)
	{
		return addProperty(propertyName, endValue, false);
	}

	public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false)
	{
		return addProperty(propertyName, endValue, isRelative);
	}

	public GoTweenConfig setEaseType(GoEaseType easeType)
	{
		mEaseType = easeType;
		return this;
	}

	/// <summary>Runs the tween that many times (-1: forever), each iteration as long as the tween's duration.</summary>
	public GoTweenConfig setIterations(int iterations, GoLoopType loopType)
	{
		mIterations = iterations;
		mLoopType = loopType;
		return this;
	}

	/// <summary>Called once when the tween completes (not when it is destroyed).</summary>
	public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
	{
		mOnComplete = onComplete;
		return this;
	}

	public GoTweenConfig onComplete(Action onComplete)
	{
		mOnComplete = tween => onComplete();
		return this;
	}

	private GoTweenConfig addProperty(string propertyName, object value, bool isRelative)
	{
		mProperties.Add(new PropertySpec { mName = propertyName, mValue = value, mRelative = isRelative });
		return this;
	}
}
