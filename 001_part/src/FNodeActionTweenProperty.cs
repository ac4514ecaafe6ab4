using System;
using System.Reflection;

/// <summary>
/// The base of the tween actions: moves a public property of the node, by name, from its value when the
/// action begins to a target over a duration, along an ease (the tween library's curves).
/// </summary>
public abstract class FNodeActionTweenProperty : FNodeAction
{
	protected float mDuration;
	protected string mPropertyName;
	protected GoEaseType mEaseType;
	protected float mElapsed;
	protected PropertyInfo mProperty;

	protected FNodeActionTweenProperty(float duration, string propertyName, GoEaseType easeType)
	{
		mDuration = duration;
		mPropertyName = propertyName;
		mEaseType = easeType;
	}

	public override void Begin(FNode node)
	{
		base.Begin(node);
		mElapsed = 0.0f;
		mProperty = node.GetType().GetProperty(mPropertyName, BindingFlags.Public | BindingFlags.Instance);
		if (mProperty == null || !mProperty.CanRead || !mProperty.CanWrite)
		{
			throw new ArgumentException(node.GetType().Name + " has no property " + mPropertyName + " to tween");
		}
		TakeStartValue(mProperty.GetValue(node));
	}

	public override bool Advance(float deltaTime)
	{
		mElapsed += deltaTime;
		float progress = mDuration > 0.0f ? Math.Min(mElapsed / mDuration, 1.0f) : 1.0f;
		mProperty.SetValue(mNode, ValueAt(GoTween.ease(mEaseType, progress)));
		return progress >= 1.0f;
	}

	/// <summary>Keeps the property's value at the start.</summary>
	protected abstract void TakeStartValue(object start);

	/// <summary>The property's value at an eased progress (0 at the start, 1 at the end).</summary>
	protected abstract object ValueAt(float easedProgress);
}
