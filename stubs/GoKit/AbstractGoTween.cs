// Replacement of the tween library, written from its callers: the base of tweens, chains and flows.

/// <summary>
/// Something that runs over time once played: a single GoTween, or a GoTweenChain or GoTweenFlow
/// of them. It is placed at a time since its start (goTo), which Go advances every frame.
/// </summary>
public abstract class AbstractGoTween
{
	/// <summary>Time since the start, while Go runs it.</summary>
	internal float mElapsed;
	/// <summary>Completed or destroyed: it never changes anything again.</summary>
	internal bool mDone;

	/// <summary>The whole running time; infinite when it loops forever.</summary>
	internal abstract float totalDuration { get; }

	/// <summary>Sets everything to where it is at that time since the start, and completes at the end.</summary>
	internal abstract void goTo(float time);

	/// <summary>Whether a tween of the target is part of this.</summary>
	internal abstract bool hasTarget(object target);

	/// <summary>Starts it on the frame loop (the same as Go.addTween).</summary>
	public void play()
	{
		Go.addTween(this);
	}

	/// <summary>Stops it where it is, with no completion callback.</summary>
	public void destroy()
	{
		mDone = true;
	}
}
