/*
 * Runs the UI page layer on a freshly reset engine: a test dialog page sliding in and out with its
 * hooks, a timed popup, a rolling number label and a progress bar. Each test calls FreshStage
 * first, adds its node to the HUD stage, then advances time with EngineLoop.Step, either one frame
 * or through Run in 0.05 s steps.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PageTests
{
	/// <summary>A page with one dialog box that comes in from the top, as the game's dialogs do.</summary>
	private class DialogPage : FUIPage
	{
		public FNode Dialog;
		/// <summary>
		/// Names of the transition hooks that have completed, in the order they ran.
		/// </summary>
		public List<string> Log = new List<string>();

		public DialogPage() : base("Dialog") {}

		public override void Initialize()
		{
			DarkenLowerPages = true;
			base.Initialize();
			Dialog = new FNode("DialogBox");
			// The box is a 400 by 300 rect centred on the page, so its resting position is zero.
			Dialog.AddSimpleConstraintX(400, null, Sides.CenterX, Sides.CenterX);
			Dialog.AddSimpleConstraintY(300, null, Sides.CenterY, Sides.CenterY);
			AddChild(Dialog);
			TransitionStyle = TransitionStyles.Top;
			TransitionDialogInTime = 0.2f;
			TransitionDialogOutTime = 0.2f;
		}

		public override void HandleAddedToStage()
		{
			base.HandleAddedToStage();
			// The slide starts when the page joins the stage, so one frame after AddChild the box
			// is still high.
			TransitionIn(Dialog);
		}

		/// <summary>
		/// The base hook is not called here; ending the slide in only logs.
		/// </summary>
		protected override void OnCompleteTransitionIn(AbstractGoTween tween) { Log.Add("in"); }

		protected override void OnCompleteTransitionOut(AbstractGoTween tween)
		{
			base.OnCompleteTransitionOut(tween);
			Log.Add("out");
		}
	}

	private static FStage FreshStage()
	{
		// Positions are asserted in pixels, so every test resets the loop and fixes the screen at
		// 640 by 960.
		EngineLoop.Reset();
		Screen.SetResolution(640, 960, false);
		return Futile.GetStage("HUD");
	}

	private static void Run(float seconds)
	{
		// Steps until t reaches seconds, so the last step can run slightly past the time asked
		// for.
		for (float t = 0; t < seconds; t += 0.05f) EngineLoop.Step(0.05f);
	}

	[Fact]
	public void PageSlidesInAndOutByItsStyleAndCallsItsHooks()
	{
		FStage stage = FreshStage();
		DialogPage page = new DialogPage();
		page.Initialize();
		FUIPage gone = null;
		page.SignalTransitionedOut += p => gone = p;
		stage.AddChild(page);

		EngineLoop.Step(0.05f);
		// One 0.05 s frame into a 0.2 s slide: the box is still above its rest and no hook has
		// fired.
		Assert.True(page.Dialog.Position.y > 100, "the dialog comes down from the top");
		Assert.Empty(page.Log);
		Run(0.3f);
		Assert.Equal(Vector2.zero, page.Dialog.Position);
		Assert.Equal(new[] { "in" }, page.Log);

		// The back key takes the page out the way it came in; it leaves the stage when that ends.
		Assert.True(page.HandleAndroidBackButton());
		EngineLoop.Step(0.05f);
		// Going out retraces the top slide, so one frame in, y is above zero again.
		Assert.True(page.Dialog.Position.y > 0);
		Run(0.3f);
		Assert.Equal(new[] { "in", "out" }, page.Log);
		Assert.Null(page.Container);
		Assert.Same(page, gone);
	}

	[Fact]
	public void PopupStaysForAPressOnItsNodeAndClosesAfterItsTimeout()
	{
		FStage stage = FreshStage();
		DialogPage page = new DialogPage();
		page.Initialize();
		stage.AddChild(page);

		FUIPopup popup = page.StartPopup();
		popup.SetString(page.Dialog, true, Vector2.zero, string.Empty, "Not enough gold", string.Empty, false, false);
		popup.Timeout = 0.5f;
		page.FinishPopup(popup);
		// Clearing by the popup's own node removes none, and the popup stays.
		Assert.Equal(0, page.ClearPopups(page.Dialog));
		Assert.True(page.HasPopups());

		// 0.6 s passes the 0.5 s timeout; the 0.3 s after that lets the popup leave the stage.
		Run(0.6f);
		Assert.False(page.HasPopups());
		Run(0.3f);
		Assert.Null(popup.Container);
	}

	[Fact]
	public void PinballTextRollsToExactlyItsNumber()
	{
		FStage stage = FreshStage();
		FUIPinballText score = new FUIPinballText(FLabel.Fonts.DimboBodyStroke, "######");
		stage.AddChild(score);
		score.SetNumber(1234, 0.5f);
		Assert.Equal("0", score.Text);

		EngineLoop.Step(0.2f);
		int midway = int.Parse(score.Text);
		// 0.2 s into a 0.5 s roll, the label shows a value strictly between 0 and 1234.
		Assert.InRange(midway, 1, 1233);
		Run(0.5f);
		Assert.Equal("1234", score.Text);
	}

	[Fact]
	public void ProgressBarClampsItsFractionAndFillsOverTime()
	{
		FStage stage = FreshStage();
		FUIProgressBar bar = new FUIProgressBar("Age");
		bar.SetData("HitPointBack.png", new Vector2(80, 12), "HitPointFront.png", new Vector2(76, 8));
		bar.AddSimpleConstraintX(80, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
		bar.AddSimpleConstraintY(12, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
		stage.AddChild(bar);
		// Child 1 is the 76-wide front, so a fraction of 1.5 clamps to 76 and -1 clamps to 0.
		FNode front = bar.GetChildAt(1);

		bar.SetPercentage(1.5f, true, true);
		Assert.Equal(76, front.Extents.width, 3);
		bar.SetPercentage(-1.0f, true, true);
		Assert.Equal(0, front.Extents.width, 3);

		// Over time it fills toward the fraction and stops there; without allowDecrease a lower one is ignored.
		bar.SetPercentage(0.5f, false, false);
		// The lower 0.25 is ignored, so the bar settles at 0.5 of 76, which is 38.
		bar.SetPercentage(0.25f, false, false);
		Run(1.0f);
		Assert.Equal(38, front.Extents.width, 3);
	}
}
