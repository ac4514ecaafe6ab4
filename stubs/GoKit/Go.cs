using System.Collections.Generic;
using UnityEngine;

// Replacement of the tween library, written from its callers: the registry that runs tweens on the frame loop.

/// <summary>
/// Runs the playing tweens, chains and flows: a hidden behaviour advances them by Time.deltaTime
/// every frame. The behaviour's object is made when first needed, and again after it was
/// destroyed (EngineLoop.Reset), which also forgets the tweens of the old run.
/// </summary>
public static class Go
{
	private static readonly List<AbstractGoTween> sTweens = new List<AbstractGoTween>();
	private static Runner sRunner;

	/// <summary>Makes a tween of the target's properties for that many seconds and plays it.</summary>
	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		GoTween tween = new GoTween(target, duration, config);
		addTween(tween);
		return tween;
	}

	/// <summary>Plays the tween from the next frame on; a tween already playing or done is left as it is.</summary>
	public static void addTween(AbstractGoTween tween)
	{
		if (sRunner == null)
		{
			sTweens.Clear();
			GameObject gameObject = new GameObject("GoKit");
			Object.DontDestroyOnLoad(gameObject);
			sRunner = gameObject.AddComponent<Runner>();
		}
		if (!tween.mDone && !sTweens.Contains(tween))
		{
			sTweens.Add(tween);
		}
	}

	/// <summary>Destroys the playing tweens of that target (not those inside chains and flows).</summary>
	public static void killAllTweensWithTarget(object target)
	{
		foreach (AbstractGoTween tween in sTweens)
		{
			if (tween is GoTween && tween.hasTarget(target)) tween.destroy();
		}
	}

	/// <summary>Destroys the playing tweens, chains and flows that have a tween of that target.</summary>
	public static void killAllAbstractTweensWithTarget(object target)
	{
		foreach (AbstractGoTween tween in sTweens)
		{
			if (tween.hasTarget(target)) tween.destroy();
		}
	}

	private static void update(float deltaTime)
	{
		foreach (AbstractGoTween tween in sTweens.ToArray())
		{
			if (tween.mDone) continue;
			tween.mElapsed += deltaTime;
			tween.goTo(tween.mElapsed);
		}
		sTweens.RemoveAll(tween => tween.mDone);
	}

	/// <summary>The hidden behaviour whose Update advances the tweens.</summary>
	private class Runner : MonoBehaviour
	{
		private void Update()
		{
			update(Time.deltaTime);
		}
	}
}
