using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class FrameworkTests
{
	/// <summary>A node that takes every touch offered to it and writes down what it got.</summary>
	private class TouchRecorder : FNode, IFTouchable
	{
		public readonly List<string> Got = new List<string>();

		public TouchRecorder(string name, float width, float height) : base(name)
		{
			AddSimpleConstraintX(width, null, Sides.CenterX, Sides.CenterX);
			AddSimpleConstraintY(height, null, Sides.CenterY, Sides.CenterY);
		}

		public bool HandleTouchBegan(FTouch touch) { Got.Add("began"); return true; }
		public void HandleTouchMoved(FTouch touch) { Got.Add("moved"); }
		public void HandleTouchEnded(FTouch touch) { Got.Add("ended"); }
		public void HandleTouchCanceled(FTouch touch) { Got.Add("canceled"); }
	}

	private static FStage FreshStage(int width, int height)
	{
		EngineLoop.Reset();
		Screen.SetResolution(width, height, false);
		return Futile.GetStage("Test");
	}

	[Fact]
	public void ConstrainedNodeLandsOnTheSideAndFollowsTheScreen()
	{
		FStage stage = FreshStage(640, 960);
		FNode dialog = new FNode("Dialog");
		dialog.AddSimpleConstraintX(400, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Unbound);
		dialog.AddSimpleConstraintY(300, null, FNode.Sides.Top, FNode.Sides.Top, -20, FNode.ScaleControls.Unbound);
		FNode badge = new FNode("Badge");
		badge.AddSimpleConstraintX(100, dialog, FNode.Sides.Right, FNode.Sides.Left, 10);
		badge.AddSimpleConstraintY(50, dialog, FNode.Sides.Bottom, FNode.Sides.Bottom);
		stage.AddChild(dialog);
		stage.AddChild(badge);
		EngineLoop.Step(0.02f);

		// Dialog: x -200..200, y 160..460 (20 under the top at 480); the badge 10 right of it, on its bottom.
		Assert.Equal(new Rect(530, 640, 100, 50).ToString(), badge.GetScreenRect().ToString());

		Screen.SetResolution(960, 640, false);
		EngineLoop.Step(0.02f);

		// Top now at 320: dialog y 0..300, badge y 0..50, x the same around the new centre.
		Assert.Equal(new Vector2(260, 25), badge.Position);
		Assert.Equal(new Rect(690, 320, 100, 50).ToString(), badge.GetScreenRect().ToString());
		Screen.SetResolution(640, 960, false);
	}

	[Fact]
	public void TapReachesOnlyTheTopmostTouchableNodeUnderIt()
	{
		FStage stage = FreshStage(640, 960);
		TouchRecorder below = new TouchRecorder("Below", 400, 400);
		TouchRecorder above = new TouchRecorder("Above", 100, 100);
		stage.AddChild(below);
		stage.AddChild(above);
		Futile.GetStage("Empty");

		Input.QueueFrame(new Touch(0, new Vector2(330, 490), TouchPhase.Began));
		Input.QueueFrame(new Touch(0, new Vector2(400, 490), TouchPhase.Moved));
		Input.QueueFrame(new Touch(0, new Vector2(400, 490), TouchPhase.Ended));
		for (int i = 0; i < 3; i++) EngineLoop.Step(0.02f);

		Assert.Equal(new[] { "began", "moved", "ended" }, above.Got);
		Assert.Empty(below.Got);

		// Outside the top node but inside the lower one: the lower one alone.
		Input.QueueFrame(new Touch(1, new Vector2(150, 480), TouchPhase.Began));
		EngineLoop.Step(0.02f);
		stage.RemoveChild(below);
		Assert.Equal(new[] { "began", "canceled" }, below.Got);
		Assert.Equal(3, above.Got.Count);
	}

	[Fact]
	public void NodeActionSequenceRunsItsStepsInOrder()
	{
		FStage stage = FreshStage(640, 960);
		List<string> log = new List<string>();
		FNode node = new FNode("Actor");
		stage.AddChild(node);
		node.AddAction(new FNodeActionSequence(
			new FNodeActionCallMethod(() => log.Add("a")),
			new FNodeActionDelay(0.5f),
			new FNodeActionCallMethod(() => log.Add("b")),
			new FNodeActionDelayFrame(1),
			new FNodeActionCallMethod(() => log.Add("c")),
			new FNodeActionDelay(1.0f),
			new FNodeActionCallMethod(() => log.Add("d")),
			new FNodeActionCallMethod(() => log.Add("stopped"), true)));

		EngineLoop.Step(0.1f);
		Assert.Equal(new[] { "a" }, log);
		EngineLoop.Step(0.5f);
		Assert.Equal(new[] { "a", "b" }, log);
		EngineLoop.Step(0.1f);
		Assert.Equal(new[] { "a", "b", "c" }, log);

		// Stopped inside the last delay: "d" never runs, the step marked to run anyway does.
		node.StopAllActions();
		EngineLoop.Step(2.0f);
		Assert.Equal(new[] { "a", "b", "c", "stopped" }, log);
	}

	/// <summary>A line's vertex colours follow a change of its own alpha on the next frame.</summary>
	[Fact]
	public void LineTakesItsNewAlphaOnTheNextFrame()
	{
		FStage stage = FreshStage(640, 960);
		FLineNode line = new FLineNode(4.0f);
		line.AddPoint(new Vector2(0, 0), Color.white);
		line.AddPoint(new Vector2(100, 0), Color.white);
		stage.AddChild(line);
		EngineLoop.Step(0.02f);
		Assert.Equal(1.0f, stage.RenderLayer.colors[0].a);

		line.Alpha = 0.5f;
		EngineLoop.Step(0.02f);
		Assert.Equal(0.5f, stage.RenderLayer.colors[0].a);
	}
}
