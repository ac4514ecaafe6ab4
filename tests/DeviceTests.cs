/*
 * Drives the started game through device events: the Escape key for the back key, EngineLoop.Pause
 * for going to and from the background, and SendMessage calls on the zPluginRelay object for
 * platform messages. Each test derives from AppTest, so it starts in an empty save folder with the
 * engine loop reset. Each helper runs a second of frames afterwards, so pages finish opening or
 * closing before the asserts. Pages are found by name with Named and read through
 * FApp.HUD.TopPage.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// What the device sends the game, as the host sends it: the back key, going to the background and
/// back, and the platform's messages to the plug-in relay.
/// </summary>
public class DeviceTests : AppTest
{
	/// <summary>The device's back key, pressed for one frame; then a second of frames.</summary>
	private static void Back()
	{
		Input.QueueKey(KeyCode.Escape);
		Run(1.0f);
	}

	/// <summary>The platform's message to the plug-in relay; then a second of frames.</summary>
	private static void Send(string method, string argument)
	{
		// The relay is looked up by its object name on each call.
		GameObject.Find("zPluginRelay").SendMessage(method, argument);
		Run(1.0f);
	}

	[Fact]
	public void BackOnTheMainMenuAsksToQuitAndClosesTheDialogPages()
	{
		StartGame();

		Back();
		Assert.Equal("YesNoDialog", FApp.HUD.TopPage.Name);
		// YesNoDialogButton1 answers no: the dialog closes back to the main menu without a quit
		// request. YesNoDialogButton0, used at the end, quits.
		Tap(Named(FApp.HUD.TopPage, "YesNoDialogButton1")[0]);
		Assert.Same(FApp.HUD.PageMainMenu, FApp.HUD.TopPage);
		Assert.False(EngineLoop.QuitRequested);

		// Each page is opened by the main-menu button of the same name and must close on back
		// instead of raising the quit dialog.
		foreach (string button in new[] { "Options", "Help", "About" })
		{
			Tap(Named(FApp.HUD.PageMainMenu, button)[0]);
			Assert.Equal(button, FApp.HUD.TopPage.Name);
			Back();
			Assert.Same(FApp.HUD.PageMainMenu, FApp.HUD.TopPage);
		}

		Back();
		Tap(Named(FApp.HUD.TopPage, "YesNoDialogButton0")[0]);
		Assert.True(EngineLoop.QuitRequested);
	}

	[Fact]
	public void PauseDuringALevelSavesThePlayerAndResumeReadsTheConfigAgain()
	{
		StartGame();
		GameTests.PlayLevel("Map001");
		Assert.NotNull(FApp.World);
		string save = Path.Combine(Application.persistentDataPath, FProfileManager.ActiveProfile.Filename);
		// The save is deleted first, so only the pause can have written the file that is read
		// next.
		File.Delete(save);

		EngineLoop.Pause(true);
		Assert.Contains("Lives=\"4\"", File.ReadAllText(save));

		// The flag is still false after the config is written, which shows that resuming, not the
		// write, loads the config.
		File.WriteAllText(Path.Combine(Application.persistentDataPath, FApp.UserConfigFilename), "<Config DontAutoPopTips=\"true\"/>");
		Assert.False(FConfig.DontAutoPopTips);
		EngineLoop.Pause(false);
		Assert.True(FConfig.DontAutoPopTips);
	}

	[Fact]
	public void GoingToTheBackgroundInPlayOpensThePausePageButNotOverTheObjectives()
	{
		StartGame();
		FHUD hud = FApp.HUD;
		Tap(hud.GetNodeByName("Campaign"));
		Tap(hud.GetNodeByName("Map001"));
		Tap(hud.GetNodeByName("Action"));
		// When the game goes to the background while the objectives page is up, that page stays on
		// top and no pause page is pushed over it.
		EngineLoop.Pause(true);
		EngineLoop.Pause(false);
		Run(1.0f);
		Assert.Same(hud.PageObjectives, hud.TopPage);

		Tap(hud.GetNodeByName("PageObjectivesOkButton"));
		// Once play has begun, the same pause and resume opens the pause page and pauses the
		// world, and Resume undoes both.
		EngineLoop.Pause(true);
		EngineLoop.Pause(false);
		Run(1.0f);
		Assert.Same(hud.PagePause, hud.TopPage);
		Assert.True(FApp.World.Paused);
		Tap(Named(hud.PagePause, "Resume")[0]);
		Assert.Same(hud.PageGame, hud.TopPage);
		Assert.False(FApp.World.Paused);
	}

	[Fact]
	public void TheAppsAskToRateLinkOpensTheRatePageAndEachButtonClosesIt()
	{
		StartGame();
		// The app's own URL scheme, as FPluginRelay.HandleCustomURL tests for it.
		string root = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(root, "002_part/src/FPluginRelay.cs"))) root = Path.GetDirectoryName(root);
		// A regex pulls the scheme from FPluginRelay's StartsWith check in its source, then
		// AskToRate is appended, so the link follows whatever scheme the relay tests for.
		string askToRate = Regex.Match(File.ReadAllText(Path.Combine(root, "002_part/src/FPluginRelay.cs")), "StartsWith\\(\"(\\w+://)\"\\)").Groups[1].Value + "AskToRate";
		FPageRateApp page = FApp.HUD.PageRateApp;
		// A fresh install has not answered the prompt (the stand-in keeps the answer for the process).
		typeof(FAdManager).GetProperty("RateAnswered").SetValue(null, false);

		// Later leaves the prompt unanswered and Yes answers it; RateAnswered is checked after
		// each tap.
		foreach (string button in new[] { "LaterButton", "YesButton" })
		{
			Send("HandleCustomURL", askToRate);
			Assert.Same(page, FApp.HUD.TopPage);
			Tap(Named(page, button)[0]);
			Assert.Same(FApp.HUD.PageMainMenu, FApp.HUD.TopPage);
			Assert.Equal(button == "YesButton", FAdManager.RateAnswered);
		}
		// Once the prompt is answered, the same link no longer opens the page.
		Send("HandleCustomURL", askToRate);
		Assert.Same(FApp.HUD.PageMainMenu, FApp.HUD.TopPage);

		// A page pushed directly still closes through its Never button.
		FApp.HUD.PushPage(page);
		Run(1.0f);
		Tap(Named(page, "NeverButton")[0]);
		Assert.Same(FApp.HUD.PageMainMenu, FApp.HUD.TopPage);
	}

	[Fact]
	public void ALinkWhoseTargetCarriesRequestIDsOpensTheRequestsPage()
	{
		StartGame();

		// The request IDs sit inside the escaped target_url parameter, so they are found only once
		// that parameter is decoded.
		Send("HandleCustomURL", "https://social.example/app/?target_url=" + Uri.EscapeDataString("https://game.example/?request_ids=12,34"));

		Assert.Same(FApp.HUD.PageRequests, FApp.HUD.TopPage);
	}

	[Fact]
	public void TheVersionSentIsTheOneTheBugReportNames()
	{
		StartGame();
		// Console output is captured here and restored in the finally block, so a failure does not
		// leave later tests writing into this StringWriter.
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			Send("SetVersionString", "1.2.3");
			Send("SetBuildNumber", "45");
			FPluginRelay.ReportBug();
			Run(1.0f);
		}
		finally
		{
			Console.SetOut(console);
		}

		// The version and the build number, sent separately through the relay, must appear
		// together in the report's text.
		Assert.Contains("version: 1.2.3 (45)", log.ToString());
	}
}
