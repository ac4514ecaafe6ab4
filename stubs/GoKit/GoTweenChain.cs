// Replacement of the tween library, written from its callers: tweens run one after another.

/// <summary>
/// Runs its tweens in the order appended, each starting when the one before ends, with optional
/// pauses between them. It completes when the last one ends.
/// </summary>
public class GoTweenChain : AbstractGoTween
{
	private readonly GoTweenFlow mFlow = new GoTweenFlow();
	private float mDuration;

	/// <summary>Runs the tween after everything appended so far.</summary>
	public GoTweenChain append(GoTween tween)
	{
		mFlow.insert(mDuration, tween);
		mDuration += tween.totalDuration;
		return this;
	}

	/// <summary>Waits that many seconds before what is appended next.</summary>
	public GoTweenChain appendDelay(float delay)
	{
		mDuration += delay;
		return this;
	}

	internal override float totalDuration
	{
		get { return mDuration; }
	}

	internal override bool hasTarget(object target)
	{
		return mFlow.hasTarget(target);
	}

	internal override void goTo(float time)
	{
		if (mDone) return;
		mFlow.goTo(time);
		if (time >= mDuration) mDone = true;
	}
}
