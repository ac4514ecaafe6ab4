using System.Collections.Generic;

// Replacement of the tween library, written from its callers: tweens started at set times, in parallel.

/// <summary>
/// Runs each inserted tween from its own time since the flow's start; tweens may overlap. It
/// completes when the last one ends. Tweens starting at the same time run in insertion order.
/// </summary>
public class GoTweenFlow : AbstractGoTween
{
	private readonly List<KeyValuePair<float, GoTween>> mTweens = new List<KeyValuePair<float, GoTween>>();
	private float mDuration;

	/// <summary>Starts the tween at that time since the flow's start.</summary>
	public GoTweenFlow insert(float startTime, GoTween tween)
	{
		int index = mTweens.Count;
		while (index > 0 && mTweens[index - 1].Key > startTime) index--;
		mTweens.Insert(index, new KeyValuePair<float, GoTween>(startTime, tween));
		mDuration = System.Math.Max(mDuration, startTime + tween.totalDuration);
		return this;
	}

	internal override float totalDuration
	{
		get { return mDuration; }
	}

	internal override bool hasTarget(object target)
	{
		foreach (KeyValuePair<float, GoTween> entry in mTweens)
		{
			if (entry.Value.hasTarget(target)) return true;
		}
		return false;
	}

	internal override void goTo(float time)
	{
		if (mDone) return;
		foreach (KeyValuePair<float, GoTween> entry in mTweens)
		{
			if (time >= entry.Key) entry.Value.goTo(time - entry.Key);
		}
		if (time >= mDuration) mDone = true;
	}
}
