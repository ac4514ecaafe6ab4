/*
 * Drives FUIButton, FUIToggleButton and FUICollider with queued touches on a bare stage, without
 * starting the game. Each test resets the engine loop, sets a 640x960 screen and takes a stage
 * from Futile. AddButton centres a 200x100 button that logs its press, release and disabled events
 * into a shared list. Touch plays one touch over three frames. The asserts read the log to tell
 * which events fired and in what order.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ButtonTests
{
	// A 640x960 screen: stage point (0, 0) is pixel (320, 480).
	private static FStage FreshStage()
	{
		EngineLoop.Reset();
		Screen.SetResolution(640, 960, false);
		return Futile.GetStage("Buttons");
	}

	private static FUIButton AddButton(FStage stage, List<string> log)
	{
		FUIButton button = new FUIButton("Ok");
		button.SetBackground("ButtonConfirm.png");
		button.SetText("OK", FLabel.Fonts.DimboBodyStroke, 42);
		// The button spans stage x -100..100 and y -50..50, which is pixels 220..420 across and
		// 430..530 up; the touches below are placed against these bounds.
		button.AddSimpleConstraintX(200, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
		button.AddSimpleConstraintY(100, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
		button.HandlePress += (b, t) => log.Add("press");
		button.HandleRelease += (b, t) => log.Add("release");
		button.HandleDisabled += (b, t) => log.Add("disabled");
		stage.AddChild(button);
		return button;
	}

	/// <summary>Queues a touch that begins at from and ends at to, and runs the frames.</summary>
	private static void Touch(Vector2 from, Vector2 to)
	{
		// Began, Moved and Ended each take one queued frame, so three steps of 0.02 s play the
		// whole touch. Moved and Ended share the end point.
		Input.QueueFrame(new Touch(0, from, TouchPhase.Began));
		Input.QueueFrame(new Touch(0, to, TouchPhase.Moved));
		Input.QueueFrame(new Touch(0, to, TouchPhase.Ended));
		for (int i = 0; i < 3; i++) EngineLoop.Step(0.02f);
	}

	[Fact]
	public void ButtonReleasesOnlyForATapEndingOnItWhileEnabled()
	{
		FStage stage = FreshStage();
		List<string> log = new List<string>();
		FUIButton button = AddButton(stage, log);
		EngineLoop.Step(0.02f);

		// The touch begins at (330, 470) and ends at (350, 500), both inside the button, so the
		// log gets one press and then one release.
		Touch(new Vector2(330, 470), new Vector2(350, 500));
		Assert.Equal(new[] { "press", "release" }, log);

		// Began on it, dragged off (the button is 200x100 around the centre) and lifted there.
		log.Clear();
		Touch(new Vector2(330, 470), new Vector2(330, 700));
		Assert.Equal(new[] { "press" }, log);

		log.Clear();
		button.Enable(false, false);
		// A tap on the disabled button logs only the disabled event, with neither press nor
		// release.
		Touch(new Vector2(330, 470), new Vector2(330, 470));
		Assert.Equal(new[] { "disabled" }, log);
	}

	[Fact]
	public void ColliderOverAButtonKeepsItFromBeingPressed()
	{
		FStage stage = FreshStage();
		List<string> log = new List<string>();
		AddButton(stage, log);
		// The collider is added after the button and sized to the whole screen, so it lies over
		// the button at every point.
		FUICollider blocker = new FUICollider("Blocker", false);
		blocker.SetSize(Futile.Screen.Width, Futile.Screen.Height);
		blocker.SignalPress += (c, t) => log.Add("blocker");
		stage.AddChild(blocker);
		EngineLoop.Step(0.02f);

		Touch(new Vector2(320, 480), new Vector2(320, 480));
		// The blocker takes the touch alone, and the button logs nothing.
		Assert.Equal(new[] { "blocker" }, log);

		// Faded out, a collider that does not accept transparency lets the tap through.
		log.Clear();
		blocker.Alpha = 0;
		Touch(new Vector2(320, 480), new Vector2(320, 480));
		Assert.Equal(new[] { "press", "release" }, log);
	}

	[Fact]
	public void ToggleFlipsBeforeItsHandlerReadsIt()
	{
		FStage stage = FreshStage();
		FUIToggleButton toggle = new FUIToggleButton("Toggle");
		toggle.SetForeground("ButtonOn.png");
		toggle.SetForegroundUnchecked("ButtonOff.png");
		toggle.AddSimpleConstraintX(60, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
		toggle.AddSimpleConstraintY(60, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
		List<bool> seen = new List<bool>();
		// The handler reads Checked during release, so seen records the state after the flip.
		toggle.HandleRelease += (b, t) => seen.Add(toggle.Checked);
		stage.AddChild(toggle);
		EngineLoop.Step(0.02f);

		Touch(new Vector2(320, 480), new Vector2(320, 480));
		Touch(new Vector2(320, 480), new Vector2(320, 480));
		// A touch lifted off the toggle leaves it as it is.
		Touch(new Vector2(320, 480), new Vector2(320, 700));
		// The first two taps give two releases, true and then false. The third touch is lifted at
		// pixel y 700, outside the 60x60 toggle, so it adds no release and changes nothing.
		Assert.Equal(new[] { true, false }, seen);
		Assert.False(toggle.Checked);
		// The visible sprite switches to the unchecked foreground as well, so the image follows
		// Checked and not only the flag.
		Assert.Equal("ButtonOff.png", toggle.FindNodeOfType<FSprite>().Element.Name);
	}
}
