/*
 * Drives Go tweens, chains, flows and ping-pong loops through EngineLoop.Step and checks the
 * animated properties at set times. Each test resets the loop first so tweens from earlier tests
 * don't keep running.
 */
using UnityEngine;
using Xunit;

public class TweenTests
{
	private class Target
	{
		public float Scale { get; set; } = 1f;
		public Vector2 Position = Vector2.zero;
	}

	[Fact]
	public void TweenMovesPropertyWithItsEaseOverItsTimeAndCallsBackOnce()
	{
		EngineLoop.Reset();
		Target target = new Target();
		int calls = 0;
		Go.to(target, 1f, new GoTweenConfig().floatProp("Scale", 3f).vector2Prop("Position", new Vector2(4f, 8f))
			.setEaseType(GoEaseType.QuadIn).onComplete(tween => calls++));

		// Halfway through, QuadIn eases 0.5 to 0.25, so Scale is 1 + 2 * 0.25 = 1.5 and Position
		// is (4, 8) * 0.25.
		EngineLoop.Step(0.5f);
		Assert.Equal(1.5f, target.Scale, 4);
		Assert.Equal(new Vector2(1f, 2f), target.Position);
		EngineLoop.Step(0.5f);
		// This step goes past the tween's end, and the test then checks that the completion
		// callback fired only once.
		EngineLoop.Step(0.5f);
		Assert.Equal(3f, target.Scale);
		Assert.Equal(1, calls);
	}

	[Fact]
	public void ChainRunsItsTweensInOrderAfterItsDelay()
	{
		EngineLoop.Reset();
		Target target = new Target();
		new GoTweenChain().appendDelay(0.5f)
			.append(new GoTween(target, 1f, new GoTweenConfig().floatProp("Scale", 2f)))
			.append(new GoTween(target, 1f, new GoTweenConfig().floatProp("Scale", 0f)))
			.play();

		EngineLoop.Step(0.5f);
		Assert.Equal(1f, target.Scale);
		// The first step used up the 0.5 delay, so this one-second step runs the first tween to
		// its end at 2.
		EngineLoop.Step(1f);
		Assert.Equal(2f, target.Scale);
		EngineLoop.Step(0.5f);
		Assert.Equal(1f, target.Scale, 4);
	}

	[Fact]
	public void PingPongIterationsRunBackAndEndAtTheStart()
	{
		EngineLoop.Reset();
		Target target = new Target();
		Go.addTween(new GoTween(target, 1f, new GoTweenConfig().floatProp("Scale", 3f).setIterations(2, GoLoopType.PingPong)));

		// At 1.5 seconds the second iteration has run halfway back, from 3 to 2.
		EngineLoop.Step(1.5f);
		Assert.Equal(2f, target.Scale, 4);
		EngineLoop.Step(1f);
		Assert.Equal(1f, target.Scale);
	}

	[Fact]
	public void KillStopsTheTweensOfOnlyThatTarget()
	{
		EngineLoop.Reset();
		Target killed = new Target(), other = new Target();
		int calls = 0;
		GoTweenConfig config = new GoTweenConfig().floatProp("Scale", 3f).onComplete(tween => calls++);
		Go.to(killed, 1f, config);
		Go.to(other, 1f, config);
		new GoTweenFlow().insert(0f, new GoTween(killed, 1f, new GoTweenConfig().vector2Prop("Position", Vector2.one))).play();

		EngineLoop.Step(0.5f);
		// Halfway, Scale is 2; this kill leaves the flow's Position tween running, and the next
		// call stops it at 0.75.
		Go.killAllTweensWithTarget(killed);
		EngineLoop.Step(0.25f);
		Go.killAllAbstractTweensWithTarget(killed);
		EngineLoop.Step(1f);
		Assert.Equal(2f, killed.Scale, 4);
		Assert.Equal(new Vector2(0.75f, 0.75f), killed.Position);
		Assert.Equal(3f, other.Scale);
		Assert.Equal(1, calls);
	}
}
