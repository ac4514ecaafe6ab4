using System;
using System.Reflection;
using UnityEngine;

// Replacement of the tween library, written from its callers: a tween of a target's properties.

/// <summary>
/// Moves named public properties or fields of a target (float, Vector2, Vector3 or Color) from
/// where they are when it starts to the config's values, along an easing curve, once per
/// iteration of its duration, and calls its completion callback once at the end.
/// It runs once played (Go.addTween, Go.to, play) or as part of a chain or flow.
/// </summary>
public class GoTween : AbstractGoTween
{
	private readonly object mTarget;
	private readonly float mDuration;
	private readonly GoEaseType mEaseType;
	private readonly int mIterations;
	private readonly GoLoopType mLoopType;
	private readonly TweenedProperty[] mProperties;
	private Action<AbstractGoTween> mOnComplete;
	private bool mStarted;

	/// <summary>A tween of the target for duration seconds an iteration; the config is copied, so it may be shared.</summary>
	public GoTween(object target, float duration, GoTweenConfig config)
	{
		mTarget = target;
		mDuration = duration;
		mEaseType = config.mEaseType;
		mIterations = config.mIterations;
		mLoopType = config.mLoopType;
		mOnComplete = config.mOnComplete;
		mProperties = new TweenedProperty[config.mProperties.Count];
		for (int i = 0; i < mProperties.Length; i++)
		{
			mProperties[i] = new TweenedProperty(target, config.mProperties[i]);
		}
	}

	/// <summary>Replaces the completion callback.</summary>
	public void setOnCompleteHandler(Action<AbstractGoTween> onComplete)
	{
		mOnComplete = onComplete;
	}

	internal override float totalDuration
	{
		get { return mIterations < 0 ? float.PositiveInfinity : mDuration * mIterations; }
	}

	internal override bool hasTarget(object target)
	{
		return ReferenceEquals(mTarget, target);
	}

	internal override void goTo(float time)
	{
		if (mDone) return;
		if (!mStarted)
		{
			mStarted = true;
			foreach (TweenedProperty property in mProperties) property.Start();
		}

		if (time >= totalDuration || mDuration <= 0f)
		{
			// A ping-pong of an even number of iterations ends where it started.
			bool backAtStart = mLoopType == GoLoopType.PingPong && mIterations % 2 == 0;
			apply(backAtStart ? 0f : 1f);
			mDone = true;
			if (mOnComplete != null) mOnComplete(this);
			return;
		}

		int iteration = (int)(time / mDuration);
		float fraction = time / mDuration - iteration;
		if (mLoopType == GoLoopType.PingPong && iteration % 2 == 1) fraction = 1f - fraction;
		apply(ease(mEaseType, fraction));
	}

	private void apply(float progress)
	{
		foreach (TweenedProperty property in mProperties) property.Set(progress);
	}

	/// <summary>The easing curve's value at t from 0 to 1; it is 0 at 0 and 1 at 1, and may overshoot between.</summary>
	public static float ease(GoEaseType easeType, float t)
	{
		const float cBack = 1.70158f;
		switch (easeType)
		{
			case GoEaseType.QuadIn: return t * t;
			case GoEaseType.QuadOut: return t * (2f - t);
			case GoEaseType.QuadInOut: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
			case GoEaseType.QuintInOut: return t < 0.5f ? 16f * t * t * t * t * t : 1f - 16f * Mathf.Pow(1f - t, 5f);
			case GoEaseType.SineIn: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
			case GoEaseType.SineInOut: return (1f - Mathf.Cos(t * Mathf.PI)) / 2f;
			case GoEaseType.ExpoOut: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			case GoEaseType.BackIn: return t * t * ((cBack + 1f) * t - cBack);
			case GoEaseType.BackOut: return 1f + (t - 1f) * (t - 1f) * ((cBack + 1f) * (t - 1f) + cBack);
			case GoEaseType.ElasticOut:
				if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
				return Mathf.Pow(2f, -10f * t) * Mathf.Sin((10f * t - 0.75f) * (2f * Mathf.PI / 3f)) + 1f;
			default: return t;
		}
	}

	/// <summary>One property or field of the target, read and written by reflection as float components.</summary>
	private class TweenedProperty
	{
		private readonly object mTarget;
		private readonly PropertyInfo mProperty;
		private readonly FieldInfo mField;
		private readonly Type mType;
		private readonly float[] mValue;
		private readonly bool mRelative;
		private float[] mStart;
		private float[] mEnd;

		public TweenedProperty(object target, GoTweenConfig.PropertySpec spec)
		{
			const BindingFlags cFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
			for (Type type = target.GetType(); type != null && mProperty == null && mField == null; type = type.BaseType)
			{
				mProperty = type.GetProperty(spec.mName, cFlags);
				if (mProperty == null) mField = type.GetField(spec.mName, cFlags);
			}
			mType = mProperty != null ? mProperty.PropertyType : (mField != null ? mField.FieldType : null);
			bool fits = mType == spec.mValue.GetType() || (mType == typeof(Vector3) && spec.mValue is Vector2);
			if (!fits || (mProperty != null && !(mProperty.CanRead && mProperty.CanWrite)))
			{
				throw new ArgumentException(target.GetType().Name + " has no public " + spec.mValue.GetType().Name + " property or field '" + spec.mName + "' to tween");
			}
			mTarget = target;
			mValue = ToComponents(spec.mValue);
			mRelative = spec.mRelative;
		}

		/// <summary>Takes the current value as the start; the end is the value, or the start plus it when relative.</summary>
		public void Start()
		{
			mStart = ToComponents(mProperty != null ? mProperty.GetValue(mTarget) : mField.GetValue(mTarget));
			mEnd = new float[mStart.Length];
			for (int i = 0; i < mStart.Length; i++)
			{
				if (i >= mValue.Length) mEnd[i] = mStart[i];
				else mEnd[i] = mRelative ? mStart[i] + mValue[i] : mValue[i];
			}
		}

		/// <summary>Sets the value at that progress from start (0) to end (1), unclamped so eases may overshoot.</summary>
		public void Set(float progress)
		{
			float[] c = new float[mStart.Length];
			for (int i = 0; i < c.Length; i++) c[i] = mStart[i] + (mEnd[i] - mStart[i]) * progress;

			object value;
			if (mType == typeof(float)) value = c[0];
			else if (mType == typeof(Vector2)) value = new Vector2(c[0], c[1]);
			else if (mType == typeof(Vector3)) value = new Vector3(c[0], c[1], c[2]);
			else value = new Color(c[0], c[1], c[2], c[3]);

			if (mProperty != null) mProperty.SetValue(mTarget, value);
			else mField.SetValue(mTarget, value);
		}

		private static float[] ToComponents(object value)
		{
			if (value is Vector2) { Vector2 v = (Vector2)value; return new[] { v.x, v.y }; }
			if (value is Vector3) { Vector3 v = (Vector3)value; return new[] { v.x, v.y, v.z }; }
			if (value is Color) { Color c = (Color)value; return new[] { c.r, c.g, c.b, c.a }; }
			return new[] { (float)value };
		}
	}
}
