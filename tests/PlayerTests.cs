using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The player's data and what may change it: lives and their clock, progress through the campaign,
/// the best scores and what a save keeps, the profile list, gold spent on upgrades, and the billing's
/// answers.
/// </summary>
public class PlayerTests : AppTest
{
	/// <summary>Player data on a clock the test moves.</summary>
	private class ClockedPlayerData : FPlayerData
	{
		public DateTime Clock = DateTime.Now;

		public ClockedPlayerData(string filename) : base(filename) {}

		protected override DateTime Now { get { return Clock; } }
	}

	[Fact]
	public void LivesComeBackOneEveryHalfHourUpToTheMaximum()
	{
		ClockedPlayerData data = new ClockedPlayerData("Lives.xml");
		for (int i = 0; i < 5; i++) Assert.True(data.UseLife(false));
		Assert.False(data.UseLife(false));
		Assert.Equal(0, data.Lives);

		data.Clock = data.Clock.AddMinutes(29);
		Assert.Equal(0, data.Lives);
		data.Clock = data.Clock.AddMinutes(1);
		Assert.Equal(1, data.Lives);
		data.Clock = data.Clock.AddDays(1);
		Assert.Equal(5, data.Lives);
		Assert.Equal(0, data.SecondsToNextLife());

		// From full lives the clock starts again with the next life taken, not from the old time.
		Assert.True(data.UseLife(false));
		Assert.Equal(30 * 60, data.SecondsToNextLife());
		data.AddLife(3);
		Assert.Equal(5, data.Lives);
	}

	/// <summary>Plays the level to a win with that score and gold collected, as the world records it (no pages).</summary>
	internal static void Win(string levelName, int score = 0, int gold = 0)
	{
		Assert.True(FApp.LoadWorld(levelName));
		FApp.World.StartGame();
		FApp.World.ControlPlayer.Score = score;
		FApp.World.ControlPlayer.AdjustResourceAmount("Gold", gold);
		FApp.World.RegisterGame(FWorld.OverStates.Win);
		FApp.DestroyWorld();
	}

	[Fact]
	public void WinningTheCurrentLevelOpensTheNextAndTheLastOfAnEpisodeOpensTheNextEpisode()
	{
		StartGame();
		FPlayerData data = FApp.PlayerData;

		Win("Map001");
		Assert.Equal(1, data.CurrentLevel);
		Assert.True(data.IsLevelUnlocked("Map002"));
		Assert.False(data.IsLevelUnlocked("Map003"));

		// An earlier level won again moves nothing.
		Win("Map001");
		Assert.Equal(1, data.CurrentLevel);

		Assert.False(data.IsEpisodeUnlocked("Episode2"));
		Win("Map002");
		Win("Map003");
		Assert.Equal(3, data.CurrentLevel);
		Assert.True(data.IsEpisodeUnlocked("Episode2"));
	}

	[Fact]
	public void TheProfileListKeepsEachProfilesOwnTimesAndAnUnreadableOneStartsOnTheDefault()
	{
		StartGame();
		FApp.PlayerData.UseLife(false);
		FProfileManager.AddProfile("Second");
		// Read again as on start: the new profile, never played, is empty and has no clock of its own.
		FProfileManager.Profiles.Clear();
		FProfileManager.Init();
		Assert.True(FProfileManager.Profiles["Second"].Empty);
		Assert.Equal(DateTime.MinValue, FProfileManager.Profiles["Second"].LifeRegenTime);

		File.WriteAllText(Path.Combine(Application.persistentDataPath, "PlayerProfiles.xml"), "<ComboProfiles Active=");
		FProfileManager.Profiles.Clear();
		EngineLoop.Reset();
		StartGame();
		Assert.Same(FApp.HUD.PageMainMenu, FApp.HUD.TopPage);
		Assert.Equal("Default", FProfileManager.ActiveProfile.Name);
	}

	[Fact]
	public void ALowerScoreKeepsTheBestAndSavedDataReloadsIntact()
	{
		StartGame();
		FPlayerData data = FApp.PlayerData;
		Assert.Equal(2, data.SetLevelScore("Map001", 2600));
		Assert.Equal(0, data.SetLevelScore("Map001", 1200));
		Assert.Equal(2600, data.GetLevelScore("Map001"));
		Assert.Equal(2, data.GetLevelStars("Map001"));

		data.EarnGold(120);
		data.UseLife(false);
		data.CurrentLevel = 3;
		data.AddLevelAttempt("Map001", true);
		data.AddConsumable("Wildcard", 2, false, false);
		data.UnlockUpgrade("ExtraTurns2");
		data.OwnUpgrade("ExtraTurns1");
		data.UnlockEpisode("Episode2");
		data.AddNonConsumableIAP("golddoubler");
		FYodo1PayCallback.Instance.Yodo1CallbackSuccess("com.example.game.unlock");
		string guid = data.PlayerGuid;
		DateTime nextLife = data.LifeRegenTime;

		// The program writes the data out and reads the profile again.
		FApp.ReloadPlayerData();
		FPlayerData again = FApp.PlayerData;
		Assert.NotSame(data, again);
		Assert.Equal(guid, again.PlayerGuid);
		Assert.Equal(120, again.Gold);
		Assert.Equal(4, again.Lives);
		Assert.Equal(nextLife, again.LifeRegenTime);
		Assert.Equal(3, again.CurrentLevel);
		Assert.Equal(2600, again.GetLevelScore("Map001"));
		Assert.Equal(2, again.GetLevelStars("Map001"));
		Assert.Equal(1, again.GetLevelInfo("Map001", false).Wins);
		Assert.Equal(2, again.GetConsumableAmount("Wildcard"));
		Assert.True(again.IsUpgradeOwned("ExtraTurns1"));
		Assert.True(again.IsUpgradeUnlocked("ExtraTurns2") && !again.IsUpgradeOwned("ExtraTurns2"));
		Assert.True(again.IsEpisodeUnlocked("Episode2"));
		Assert.True(again.HasPurchasedNonConsumableIAP("golddoubler"));
		Assert.True(again.Production_Unlock);
	}

	[Fact]
	public void AnUpgradeIsBoughtOnlyUnlockedWithItsPrereqOwnedAndGoldEnough()
	{
		StartGame();
		FPlayerData data = FApp.PlayerData;
		FUpgrade first = FUpgradeManager.GetUpgrade("ExtraTurns1");
		FUpgrade second = FUpgradeManager.GetUpgrade("ExtraTurns2");
		data.EarnGold(1000);

		Assert.False(first.Purchase());
		second.Unlock();
		Assert.False(second.Purchase());
		Assert.Equal(1000, data.Gold);

		first.Unlock();
		Assert.True(first.Purchase());
		Assert.Equal(500, data.Gold);
		Assert.False(first.Purchase());
		Assert.False(second.Purchase());
		Assert.Equal(500, data.Gold);
		Assert.False(data.IsUpgradeOwned("ExtraTurns2"));
		Assert.Equal(1.0f, FApp.PlayerCiv.NumberOfExtraTurns);
	}

	[Fact]
	public void UnpaidBillingGrantsNothingAndOnlyAPaidAnswerDoes()
	{
		StartGame();
		FPlayerData data = FApp.PlayerData;
		FNode campaign = FApp.HUD.GetNodeByName("Campaign");

		// The full game, asked for with the main menu's campaign button: unpaid, the map stays shut.
		data.Production_Unlock1 = true;
		Tap(campaign);
		Assert.False(data.Production_Unlock);
		Assert.True(data.Production_Unlock1);
		Assert.False(FApp.HUD.PageOpen(FApp.HUD.PageMetaMap));

		// A gold pack bought on the purchase page: unpaid, the page hears it was cancelled, no gold.
		FIAPPack pack = FIAPManager.GetPack("Miniproduction");
		int completed = 0, cancelled = 0;
		FPagePurchaseItem page = FApp.HUD.PagePurchaseItem;
		page.SetStoreItemIAP(pack, () => completed++, () => cancelled++);
		FApp.HUD.PushPage(page);
		Run(1.0f);
		List<FNode> buttons = Named(page, "StoreItemButton");
		buttons.Sort((a, b) => a.GetScreenRect().x.CompareTo(b.GetScreenRect().x));
		Tap(buttons[0]);
		Assert.Equal(1, cancelled);
		Assert.Equal(0, completed);
		Assert.Equal(0, data.Gold);

		// The test's own paid answers: the gold; the full game, whose map the campaign button opens.
		FYodo1PayCallback.Instance.Yodo1CallbackSuccess(pack.StoreID);
		Assert.Equal(1, completed);
		Assert.Equal(pack.ItemCount, data.Gold);
		Run(1.0f);
		FYodo1PayCallback.Instance.Yodo1CallbackSuccess("com.example.game.unlock");
		Assert.True(data.Production_Unlock && !data.Production_Unlock1);
		Run(1.0f);
		Tap(campaign);
		Assert.True(FApp.HUD.PageOpen(FApp.HUD.PageMetaMap));
	}
}
