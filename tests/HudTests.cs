using UnityEngine;
using Xunit;

/// <summary>
/// The page stack and its dialogs, and the meta map's level buttons, on the running game.
/// </summary>
public class HudTests : AppTest
{
	[Fact]
	public void ThePageStackKeepsItsOrderAndAPoppedPageLeavesAfterItsTransition()
	{
		StartGame();
		FHUD hud = FApp.HUD;
		FUIPage menu = hud.PageMainMenu;
		FPageOkDialog top = hud.OpenOkDialog("Top", string.Empty, null);
		FPageOkDialog under = new FPageOkDialog("Under");
		under.SetupFinalize();
		hud.PushPageUnder(under, top);
		Run(1.0f);
		Assert.Same(top, hud.TopPage);
		Assert.True(hud.UIStage.GetChildAt(hud.UIStage.ChildCount - 1) == top, "the top page is drawn over the page pushed under it");

		// Popped, the top page stays in the stack until it has gone out, then leaves the stage.
		hud.PopPage();
		Assert.Same(top, hud.TopPage);
		Run(1.0f);
		Assert.False(hud.PageOpen(top));
		Assert.Null(top.Container);
		Assert.Same(under, hud.TopPage);

		// A page pushed again moves to the top; the pages under one can go at once.
		hud.PushPage(menu);
		Assert.Same(menu, hud.TopPage);
		hud.RemovePagesUnder(under);
		Assert.True(hud.PageOpen(under) && hud.PageOpen(menu));
		hud.RemovePage(under);
		Assert.False(hud.PageOpen(under));
		Assert.Same(menu, hud.TopPage);
	}

	[Fact]
	public void ADialogAnswersOnceAndOnlyAfterItLeavesAndTheBackKeyAnswersNo()
	{
		StartGame();
		FHUD hud = FApp.HUD;
		int yes = 0, no = 0;
		FPageOkDialog dialog = hud.OpenYesNoDialog("Quit?", string.Empty, "Yes", () => yes++, "No", () => no++);
		Run(1.0f);

		// The back key presses No, which answers only once the dialog is out; Yes pressed while it
		// leaves changes nothing.
		Assert.True(hud.HandleAndroidBackButton());
		Assert.Equal(0, no);
		Tap(hud.GetNodeByName("YesNoDialogButton0"));
		Assert.Equal(1, no);
		Assert.Equal(0, yes);
		Assert.False(hud.PageOpen(dialog));
	}

	[Fact]
	public void ALevelOfALockedEpisodeStaysLockedAndADragOfTheMapOpensNoDialog()
	{
		StartGame();
		FHUD hud = FApp.HUD;
		FApp.PlayerData.CurrentLevel = 3;
		Tap(hud.GetNodeByName("Campaign"));
		FMapLevelGridButton level3 = (FMapLevelGridButton)hud.GetNodeByName("Map003");
		FMapLevelGridButton level4 = (FMapLevelGridButton)hud.GetNodeByName("Map004");
		Assert.True(level3.IsUnlocked);
		Assert.False(level4.IsUnlocked);

		// Its dialog offers no play.
		Tap(level4);
		Assert.IsType<FPageMetaMapButtonOverlay>(hud.TopPage);
		FNode play = hud.GetNodeByName("Action");
		Assert.True(play == null || !play.Visible);
		hud.PopPage();
		Run(1.0f);
		Assert.Same(hud.PageMetaMap, hud.TopPage);

		// A press on a button that drags the map is no tap.
		Vector2 from = level3.GetScreenRect().center;
		Input.QueueFrame(new Touch(0, from, TouchPhase.Began));
		for (int i = 1; i <= 4; i++) Input.QueueFrame(new Touch(0, from + new Vector2(0, 40 * i), TouchPhase.Moved));
		Input.QueueFrame(new Touch(0, from + new Vector2(0, 160), TouchPhase.Ended));
		Run(1.0f);
		Assert.Same(hud.PageMetaMap, hud.TopPage);

		FApp.PlayerData.UnlockEpisode("Episode2");
		Assert.True(level4.IsUnlocked);
	}

	[Fact]
	public void TheMapLeftByItsHomeButtonOrTheBackKeyTakesTapsWhenShownAgain()
	{
		StartGame();
		FHUD hud = FApp.HUD;
		Tap(hud.GetNodeByName("Campaign"));
		foreach (bool backKey in new[] { false, true })
		{
			if (backKey) Input.QueueKey(KeyCode.Escape);
			else Tap(Named(hud.PageMetaMap, "BackButton")[0]);
			Run(1.0f);
			Assert.Same(hud.PageMainMenu, hud.TopPage);

			// The menu took the map off while it went out; shown again, a tap on level 1 opens its dialog.
			Tap(hud.GetNodeByName("Campaign"));
			Tap(hud.GetNodeByName("Map001"));
			Assert.IsType<FPageMetaMapButtonOverlay>(hud.TopPage);
			hud.PopPage();
			Run(1.0f);
		}
	}

	/// <summary>With no level loaded, the result page shows as a loss and the unit panel goes on a stage without its lists.</summary>
	[Fact]
	public void TheResultPageAndTheUnitPanelShowWithNoLevelLoaded()
	{
		StartGame();
		Assert.Null(FApp.World);
		FApp.HUD.PushPage(FApp.HUD.PageGameOver);
		Run(1.0f);
		Assert.Same(FApp.HUD.PageGameOver, FApp.HUD.TopPage);

		FUIUnitPanel panel = new FUIUnitPanel();
		panel.Layout(FNode.LayoutStyles.Portrait);
		FApp.HUD.UIStage.AddChild(panel);
		Run(1.0f);
		Assert.Null(panel.ConsumableButton);
	}
}
