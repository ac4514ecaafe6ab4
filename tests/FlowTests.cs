using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's flow around its levels: boosters before a level, the result page, medal gold, the
/// trial gate, the saved sound switches, the episode celebration on the map and buying an upgrade.
/// </summary>
public class FlowTests : AppTest
{
	/// <summary>The level in play ends in a win with that score (a world call: some boards spill off the screen), and its result page comes up.</summary>
	private static void WinInPlay(int score)
	{
		FApp.World.ControlPlayer.Score = score;
		FApp.World.StartFinishSequence(FWorld.OverStates.Win);
		for (int i = 0; i < 900 && !FApp.HUD.PageOpen(FApp.HUD.PageGameOver); i++) EngineLoop.Step(cFrame);
		Run(3.0f);
	}

	private static void TapNamed(string name)
	{
		FNode node = FApp.HUD.GetNodeByName(name);
		Assert.True(node != null, name + " is not on the UI stage");
		Tap(node);
	}

	/// <summary>Every label's text under root.</summary>
	private static List<string> Texts(FNode root)
	{
		List<string> texts = new List<string>();
		for (int i = 0; i < root.ChildCount; i++)
		{
			FLabel label = root.GetChildAt(i) as FLabel;
			if (label != null) texts.Add(label.Text);
			texts.AddRange(Texts(root.GetChildAt(i)));
		}
		return texts;
	}

	/// <summary>Every sprite's element name under root.</summary>
	internal static List<string> Elements(FNode root)
	{
		List<string> names = new List<string>();
		for (int i = 0; i < root.ChildCount; i++)
		{
			FSprite sprite = root.GetChildAt(i) as FSprite;
			if (sprite != null && sprite.Element != null) names.Add(sprite.Element.Name);
			names.AddRange(Elements(root.GetChildAt(i)));
		}
		return names;
	}

	[Fact]
	public void TheObjectivesPageShowsItsBoostersAndOneOwnedGivesItsEffectInPlay()
	{
		StartGame();
		TapNamed("Campaign");
		TapNamed("Map001");
		TapNamed("Action");
		FPageObjectives objectives = FApp.HUD.PageObjectives;
		foreach (FNodeBoosterItem item in new[] { objectives.BoosterFood, objectives.BoosterWood, objectives.BoosterStone, objectives.BoosterTurns })
		{
			Assert.True(item != null && item.OnStage, "a booster is on the objectives page");
		}
		FNodeBoosterItem turns = objectives.BoosterTurns;

		// None owned: buying one is offered, and the gate answers with the no-pay notice.
		Tap(Named(turns, "BoosterButton")[0]);
		Assert.False(turns.Activated);
		Assert.Contains("Purchase Failed", Texts(FApp.HUD.TopPage));
		TapNamed("OkDialogButton0");

		// One owned (granted here): chosen, it adds its turns when play starts and is used up.
		FApp.PlayerData.AddConsumable("BoostTurn", 1, false, false);
		Tap(Named(turns, "BoosterButton")[0]);
		Assert.True(turns.Activated);
		FPlayer player = FApp.World.ControlPlayer;
		int before = player.GetResourceAmount("Turns");
		TapNamed("PageObjectivesOkButton");
		Assert.Equal(before + 3, player.GetResourceAmount("Turns"));
		Assert.Equal(0, FApp.PlayerData.GetConsumableAmount("BoostTurn"));
	}

	[Fact]
	public void ASecondResultPageInOneRunShowsItsOwnLevel()
	{
		StartGame();
		GameTests.PlayLevel("Map001");
		FPlayer player = FApp.World.ControlPlayer;
		player.AdjustResourceAmount("Turns", -player.GetResourceAmount("Turns")); // no turn bonus: one star
		WinInPlay(1200);
		FPageGameOver page = FApp.HUD.PageGameOver;
		Assert.Contains("Level 1: Green Valley", Texts(page));
		Assert.Equal("ScoreStar1.png", ((FSprite)Named(page, "LevelStars")[0]).Element.Name);

		Tap(Named(page, "NextLevel")[0]); // the map moves on to level 2 and opens its dialog
		Run(2.0f);
		TapNamed("Action");
		TapNamed("PageObjectivesOkButton");
		Assert.Equal("Map002", FApp.World.Name);
		WinInPlay(5000);
		List<string> texts = Texts(page);
		Assert.Contains(texts, text => text.StartsWith("Level 2: "));
		Assert.DoesNotContain("Level 1: Green Valley", texts);
		Assert.Equal("ScoreStar3.png", ((FSprite)Named(page, "LevelStars")[0]).Element.Name);
		Assert.Contains("Next Level", Texts(Named(page, "NextLevel")[0]));
	}

	[Fact]
	public void ANewBestOnAThreeStarLevelPaysNoMedalGoldAgain()
	{
		StartGame();
		FPlayerData data = FApp.PlayerData;
		PlayerTests.Win("Map001", 600);
		Assert.Equal(3, data.GetLevelStars("Map001"));
		Assert.Equal(10 + 15 + 25, data.Gold);

		PlayerTests.Win("Map001", 900, 30);
		Assert.Equal(10 + 15 + 25 + 30, data.Gold);
	}

	[Fact]
	public void WinningLevel4BehindTheGateClosesItInThisRunAndTheNext()
	{
		StartGame();
		FPlayerData data = FApp.PlayerData;
		foreach (string level in new[] { "Map001", "Map002", "Map003" }) PlayerTests.Win(level);
		TapNamed("Campaign");
		Run(6.0f); // the new episode's celebration
		TapNamed("Map004");
		TapNamed("Action");
		TapNamed("PageObjectivesOkButton");
		WinInPlay(0);

		// Billing was asked for the unlock and answered unpaid: back on the main menu, the gate shut.
		Assert.Same(FApp.HUD.PageMainMenu, FApp.HUD.TopPage);
		Assert.True(data.Production_Unlock1 && !data.Production_Unlock);
		TapNamed("Campaign");
		Assert.False(FApp.HUD.PageOpen(FApp.HUD.PageMetaMap));
		Assert.Same(FApp.HUD.PageMainMenu, FApp.HUD.TopPage);

		EngineLoop.Reset();
		StartGame();
		Assert.True(FApp.PlayerData.Production_Unlock1);
		TapNamed("Campaign");
		Assert.False(FApp.HUD.PageOpen(FApp.HUD.PageMetaMap));
		Assert.Same(FApp.HUD.PageMainMenu, FApp.HUD.TopPage);
	}

	[Fact]
	public void MusicTurnedOffStaysOffInANewRunUntilResetProgress()
	{
		StartGame();
		TapNamed("Options");
		TapNamed("OptionsMusic");
		Assert.False(FApp.SoundManager.MusicOn);
		Assert.True(FApp.SoundManager.Music == null || !FApp.SoundManager.Music.Playing);

		EngineLoop.Reset();
		StartGame();
		Assert.False(FApp.SoundManager.MusicOn);
		Assert.Null(FApp.SoundManager.Music);
		Assert.True(FApp.SoundManager.SoundOn);
		TapNamed("Options");
		Assert.False(((FUIToggleButton)FApp.HUD.GetNodeByName("OptionsMusic")).Checked);

		TapNamed("OptionsDebug");
		TapNamed("Reset");
		TapNamed("YesNoDialogButton0");
		Assert.True(FApp.SoundManager.MusicOn);
		Assert.True(FApp.PlayerData.MusicOn);
		Assert.Equal("MenuTheme", FApp.SoundManager.Music.Name);
	}

	[Fact]
	public void AnEpisodeOpenedInPlayIsCelebratedOnTheMapWhenItIsNextShown()
	{
		StartGame();
		foreach (string level in new[] { "Map001", "Map002", "Map003" }) PlayerTests.Win(level);
		TapNamed("Campaign");
		Run(1.2f);
		Assert.NotEmpty(Named(FApp.HUD.UIStage, "Prefabs/FX/FXGiftBoxGeneric"));
		// The map scrolls up to episode 2 (sideways only as far as the map's edges allow), then on to level 4.
		Assert.Equal(Screen.height / 2f, FApp.HUD.GetNodeByName("Episode2").GetScreenRect().center.y, 0);
		Run(4.0f);
		FMapLevelGridButton next = (FMapLevelGridButton)FApp.HUD.GetNodeByName("Map004");
		Assert.Equal(Screen.height / 2f, next.GetScreenRect().center.y, 0);
		Assert.Contains("MapLevelButtonCurrent.png", Elements(next));
	}

	[Fact]
	public void ABoughtUpgradeClosesItsDialogAfterTheFanfareAndIsOwned()
	{
		StartGame();
		foreach (string level in new[] { "Map001", "Map002", "Map003" }) PlayerTests.Win(level);
		PlayerTests.Win("Map004", 0, 600); // opens ExtraTurns1, and the gold collected pays for it
		FUpgrade upgrade = FUpgradeManager.GetUpgrade("ExtraTurns1");
		FApp.HUD.PushPage(FApp.HUD.PageUpgrades);
		Run(1.0f);
		FPagePurchaseItem page = FApp.HUD.PagePurchaseItem;
		page.SetStoreItemUpgrade(upgrade);
		FApp.HUD.PushPage(page);
		Run(1.0f);
		List<FNode> buttons = Named(page, "StoreItemButton");
		buttons.Sort((a, b) => a.GetScreenRect().x.CompareTo(b.GetScreenRect().x));
		Tap(buttons[0]);
		Run(0.5f);
		Assert.True(upgrade.IsOwned());
		Assert.False(FApp.HUD.PageOpen(page));
		Assert.Same(FApp.HUD.PageUpgrades, FApp.HUD.TopPage);
	}
}
