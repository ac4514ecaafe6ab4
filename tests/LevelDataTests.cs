using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The levels' data at play: the unit panel trains a unit whose power is then used on the board,
/// each objective kind in a level that is won by playing it, the level-8 offer and age-up.
/// </summary>
public class LevelDataTests
{
	/// <summary>A fresh game whose progress has reached the level (as winning the ones before it would leave it), on its board.</summary>
	internal static FWorld PlayLevel(string name)
	{
		GameTests.StartGame();
		FCampaignLevel level = FApp.CampaignManager.GetLevel(name);
		FApp.PlayerData.CurrentLevel = level.ID;
		for (int id = 1; id <= level.EpisodeID; id++) FApp.PlayerData.UnlockEpisode(FApp.CampaignManager.GetEpisode(id).Name);
		FApp.PlayerData.Save();
		GameTests.PlayLevel(name);
		Assert.Equal(name, FApp.World.Name);
		return FApp.World;
	}

	/// <summary>A swap into a line (of four or more when there is one, else the game's hint), played until the board settles.</summary>
	internal static void PlayLine()
	{
		Assert.False(FApp.World.GameMaybeOver, "the level ended first");
		FTile a, b;
		try { GameTests.FindSwap(true, out a, out b, 4); }
		catch (InvalidOperationException)
		{
			// The move the game itself would hint.
			FItem other, item = FApp.World.HasAnyMoves(null, out other);
			a = item.CurrentTile;
			b = other.CurrentTile;
		}
		GameTests.Drag(a, b);
		Settle();
	}

	/// <summary>Lines played while the condition holds (sixty at most).</summary>
	private static void PlayLinesWhile(Func<bool> condition)
	{
		for (int move = 0; move < 60 && condition(); move++) PlayLine();
	}

	private static void Settle()
	{
		FPlayer player = FApp.World.ControlPlayer;
		for (int frame = 0; frame < 600 && !player.IsWaitingForMove && !FApp.World.GameMaybeOver; frame++) EngineLoop.Step(1.0f / 30.0f);
	}

	/// <summary>The screen pixel of a tile's centre.</summary>
	private static Vector2 Pixel(FTile tile)
	{
		return (Vector2)FApp.World.GetScreenPosition(tile.Point) + new Vector2(Screen.width / 2f, Screen.height / 2f);
	}

	/// <summary>Drags from a node of the unit panel to a tile, as a finger does.</summary>
	internal static void DragToTile(FNode node, FTile tile)
	{
		Vector2 a = node.GetScreenRect().center, b = Pixel(tile);
		Input.QueueFrame(new Touch(0, a, TouchPhase.Began));
		for (int i = 1; i <= 6; i++) Input.QueueFrame(new Touch(0, Vector2.Lerp(a, b, i / 6f), TouchPhase.Moved));
		Input.QueueFrame(new Touch(0, b, TouchPhase.Ended));
		GameTests.Run(1.0f);
	}

	[Fact]
	public void AUnitIsTrainedFromThePanelWithGatheredResourcesAndItsPowerCollectsTheItemsAroundIt()
	{
		FWorld world = PlayLevel("Map006");
		FPlayer player = world.ControlPlayer;
		FItemType villager = FApp.ItemTypeManager.GetDefaultType("Villager");
		FNode entry = GameTests.VisibleNamed("PanelEntryVillager");
		PlayLinesWhile(() => player.GetResourceAmount("Food") < villager.Cost.GetAmount("Food"));
		int food = player.GetResourceAmount("Food");

		// A tile without berries: what stands on it is collected as the unit takes its place.
		FTile tile = FreeTile(-1);
		for (int x = 0; x < 8 && tile.GetItem().IsType("Berries"); x++) tile = world.TileMap.GetTile(x, 3);
		DragToTile(entry, tile);
		FUnit unit = tile.GetUnit(player.ID);
		Assert.NotNull(unit);
		Assert.Equal(food - villager.Cost.GetAmount("Food"), player.GetResourceAmount("Food"));
		Assert.Equal(1, world.GetAbstractItemTrainCount("Units"));

		PlayLinesWhile(() => player.GetResourceAmount("Power") < 1);
		Settle();
		List<FItem> around = new List<FItem>();
		List<FTile> tiles = new List<FTile>();
		world.GetNeighborTiles(unit.CurrentTile.Point, 1.0f, tiles);
		foreach (FTile t in tiles) if (t.GetItem() != null && t.GetItem().IsType("Pieces")) around.Add(t.GetItem());
		int collected = Collected(player);
		int power = player.GetResourceAmount("Power");
		Vector2 at = Pixel(unit.CurrentTile);
		Input.QueueFrame(new Touch(0, at, TouchPhase.Began));
		Input.QueueFrame(new Touch(0, at, TouchPhase.Ended));
		for (int frame = 0; frame < 3; frame++) EngineLoop.Step(1.0f / 30.0f);
		Assert.Equal(power - 1, player.GetResourceAmount("Power"));
		Settle();
		Assert.Equal(1, world.GetAbstractItemPowerCount("Units"));
		Assert.NotEmpty(around);
		foreach (FItem item in around) Assert.DoesNotContain(item, world.Items);
		Assert.True(Collected(player) >= collected + around.Count);
	}

	[Fact]
	public void WithProgressAtLevel8TheObjectivesOkGivesTheFourConsumablesAndOpensThePromotePageOnce()
	{
		string[] award = { "Meteor", "Heal", "Power", "Wildcard" };
		PlayLevel("Map008");
		foreach (string name in award)
		{
			Assert.Equal(1, FApp.PlayerData.GetConsumableAmount(name));
			Assert.Equal("1", TrayCount(name));
		}
		Assert.True(FApp.HUD.PagePromoteItem.OnStage);
		Assert.True(FApp.PlayerData.Acquisition_award);

		// Started again from the same save: the objectives give nothing more.
		EngineLoop.Reset();
		new GameObject("App").AddComponent<FApp>();
		GameTests.Run(1.0f);
		GameTests.PlayLevel("Map008");
		Assert.Same(FApp.HUD.PageGame, FApp.HUD.TopPage);
		foreach (string name in award)
		{
			Assert.Equal(1, FApp.PlayerData.GetConsumableAmount(name));
			Assert.Equal("1", TrayCount(name));
		}
	}

	/// <summary>All the player has collected of the four resources the pieces give.</summary>
	private static int Collected(FPlayer player)
	{
		return player.GetCollectedResourceAmount("Food") + player.GetCollectedResourceAmount("Wood") + player.GetCollectedResourceAmount("Stone") + player.GetCollectedResourceAmount("Gold");
	}

	/// <summary>The count the unit panel's tray shows of a consumable.</summary>
	private static string TrayCount(string name)
	{
		return ((FLabel)FApp.HUD.GetNodeByName("ConsumableButton" + FApp.ConsumableManager.GetConsumableProto(name).ID + "Label")).Text;
	}

	/// <summary>Map008 with its award, its wildcard lesson followed: the tray holds a Meteor, a Heal and a Power.</summary>
	private static FWorld PlayMap008AfterItsLesson()
	{
		FWorld world = PlayLevel("Map008");
		GameTests.Tap(GameTests.VisibleNamed("StoreItemButton"));
		LessonTests.FollowTheWildcardLesson();
		Settle();
		return world;
	}

	/// <summary>One of the consumable used from the tray, as a finger does: the tray, its button, Use.</summary>
	private static void UseFromTheTray(string name)
	{
		GameTests.Tap(GameTests.VisibleNamed("ConsumableActivator"));
		GameTests.Tap(GameTests.VisibleNamed("ConsumableButton" + FApp.ConsumableManager.GetConsumableProto(name).ID));
		GameTests.Tap(GameTests.VisibleNamed("ConsumableUse"));
		Settle();
		Assert.Equal(0, FApp.PlayerData.GetConsumableAmount(name));
		Assert.Equal("0", TrayCount(name));
	}

	[Fact]
	public void ThePowerConsumableAddsAPowerToThePanel()
	{
		FWorld world = PlayMap008AfterItsLesson();
		world.ControlPlayer.AdjustResourceAmount("Power", 1 - world.ControlPlayer.GetResourceAmount("Power"));
		UseFromTheTray("Power");
		Assert.Equal(2, world.ControlPlayer.GetResourceAmount("Power"));
		FNode panel = FApp.HUD.GetNodeByName("PowerPanel");
		Assert.Equal(1.0f, panel.GetChildAt(1).Alpha);
		Assert.True(panel.GetChildAt(2).Alpha < 1.0f);
	}

	[Fact]
	public void TheHealConsumableHealsAHurtUnit()
	{
		FWorld world = PlayMap008AfterItsLesson();
		DragToTile(GameTests.VisibleNamed("PanelEntryHunter"), FreeTile(-1));
		FItem hunter = world.Items.Find(i => i.Alive && i.IsType("Hunter"));
		hunter.Hitpoints = 1;
		UseFromTheTray("Heal");
		Assert.Equal(hunter.MaximumHitpoints, hunter.Hitpoints);
	}

	[Fact]
	public void TheMeteorStrikesTheBoard()
	{
		FWorld world = PlayMap008AfterItsLesson();
		FPlayer player = world.ControlPlayer;
		Func<int> mobHitpoints = () => world.Items.FindAll(i => i.Alive && i.IsType("Mobs")).ConvertAll(i => i.Hitpoints).Sum();
		int hitpoints = mobHitpoints(), pieces = Collected(player);
		UseFromTheTray("Meteor");
		Assert.True(mobHitpoints() < hitpoints || Collected(player) > pieces, "nothing was struck");
		// The board fills again.
		for (int y = 0; y < world.TileMap.Size.y; y++)
			for (int x = 0; x < world.TileMap.Size.x; x++)
				Assert.NotNull(world.TileMap.GetTile(x, y).GetItem());
	}

	/// <summary>
	/// Plays the level as a player would until it ends: Toots eats a berry beside it, else climbs one
	/// tile to find more; a hunter is
	/// trained in a mob's row and throws his spear; without mobs a unit's power is used and
	/// villagers are trained (two at most); else a line is made.
	/// </summary>
	private static void PlayToTheEnd()
	{
		FWorld world = FApp.World;
		FPlayer player = world.ControlPlayer;
		FItemType villager = FApp.ItemTypeManager.GetDefaultType("Villager"), hunter = FApp.ItemTypeManager.GetDefaultType("Hunter");
		for (int move = 0; move < 100 && !world.GameMaybeOver; move++)
		{
			List<FItem> units = world.Items.FindAll(i => i.Alive && i.Player == player && i is FUnit);
			FItem mob = world.Items.Find(i => i.Alive && i.IsType("Mobs"));
			FItem toots = world.Items.Find(i => i.Alive && i.IsType("Toots"));
			FTile berry = toots == null ? null : Neighbours(toots.CurrentTile).Find(t => t.GetItem() != null && t.GetItem().IsType("Berries"));
			FItem shooter = mob == null ? null : units.Find(u => u.IsType("Hunter") && u.CurrentTile.Point.y == mob.CurrentTile.Point.y);
			FTile up = toots == null ? null : FApp.World.TileMap.GetTile(toots.CurrentTile.Point.x, toots.CurrentTile.Point.y + 1);
			if (berry != null) GameTests.Drag(toots.CurrentTile, berry);
			else if (up != null && up.GetItem() != null && up.GetItem().IsType("Pieces")) GameTests.Drag(toots.CurrentTile, up);
			else if (shooter != null && player.GetResourceAmount("Power") > 0) TapTile(shooter.CurrentTile);
			else if (mob != null && player.CanTrain(hunter) && player.GetResourceAmount("Power") > 0) DragToTile(GameTests.VisibleNamed("PanelEntryHunter"), FreeTile(mob.CurrentTile.Point.y));
			else if (mob == null && toots == null && units.Count > 0 && player.GetResourceAmount("Power") > 0) TapTile(units[0].CurrentTile);
			else if (mob == null && toots == null && units.Count < 2 && player.CanTrain(villager)) DragToTile(GameTests.VisibleNamed("PanelEntryVillager"), FreeTile(-1));
			else PlayLine();
			Settle();
		}
	}

	private static List<FTile> Neighbours(FTile tile)
	{
		List<FTile> tiles = new List<FTile>();
		FApp.World.GetNeighborTiles(tile.Point, 1.0f, tiles);
		return tiles;
	}

	/// <summary>A tile of the row (any row for -1) with a plain piece on it, where a unit may be trained.</summary>
	internal static FTile FreeTile(int row)
	{
		FTileMap map = FApp.World.TileMap;
		for (int y = map.Size.y - 2; y >= 1; y--)
			for (int x = 1; x < map.Size.x - 1; x++)
				if ((row < 0 || y == row) && map.GetTile(x, y).GetItem() != null && map.GetTile(x, y).GetItem().IsType("Pieces") && !map.GetTile(x, y).ContainsItemsThatPreventTraining()) return map.GetTile(x, y);
		return map.GetTile(row < 0 ? 0 : map.Size.x - 1, Math.Max(row, 0));
	}

	internal static void TapTile(FTile tile)
	{
		Input.QueueFrame(new Touch(0, Pixel(tile), TouchPhase.Began));
		Input.QueueFrame(new Touch(0, Pixel(tile), TouchPhase.Ended));
		GameTests.Run(0.5f);
	}

	/// <summary>The objective panel's lines, one an objective.</summary>
	private static List<string> ObjectiveTexts()
	{
		List<string> texts = new List<string>();
		FNode panel = FApp.HUD.GetNodeByName("ObjectivePanel");
		for (int i = 0; i < panel.ChildCount; i++) if (panel.GetChildAt(i) is FLabel) texts.Add(((FLabel)panel.GetChildAt(i)).Text);
		return texts;
	}

	[Theory]
	[InlineData("Map006")]
	[InlineData("Map007")]
	[InlineData("Map008")]
	[InlineData("Map009")]
	[InlineData("Map010")]
	public void ALevelOfEachObjectiveKindIsWonByPlayingItAndItsPanelCountsTowardsTheGoals(string name)
	{
		FWorld world = PlayLevel(name);
		if (FApp.HUD.PagePromoteItem.OnStage) GameTests.Tap(GameTests.VisibleNamed("StoreItemButton"));
		if (FApp.HUD.PageGame.TeachingWildcard) LessonTests.FollowTheWildcardLesson();
		List<string> start = new List<string>();
		foreach (FObjective objective in world.Objectives) start.Add(objective.Count.ToString());
		Assert.Equal(start, ObjectiveTexts());

		PlayToTheEnd();
		Assert.True(world.GameMaybeOver, "the level is still in play");
		for (int frame = 0; frame < 600 && !world.GameOver; frame++) EngineLoop.Step(1.0f / 30.0f);
		Assert.True(world.Won, world.ControlPlayer.GetResourceAmount("Turns") + " " + string.Join(",", ObjectiveTexts()) + " " + FApp.HUD.TopPage);
		Assert.All(ObjectiveTexts(), text => Assert.Equal("Done!", text));
	}

	[Fact]
	public void PlaySixTurnsCountsEachTurnAsItEndsAndIsDoneOnTheSixth()
	{
		FWorld world = PlayLevel("Map010");
		for (int move = 1; move <= 6; move++)
		{
			PlayLine();
			GameTests.Run(0.5f);
			Assert.Equal(move == 6 ? "Done!" : (6 - move).ToString(), ObjectiveTexts()[1]);
		}
		// Toots has not eaten its three berries: play goes on.
		Assert.False(world.GameMaybeOver);
	}

	[Fact]
	public void ReachingTheNextAgeInALevelShowsTheAgeUpDialog()
	{
		FWorld world = PlayLevel("Map002");
		world.GetObjective("Food").Count = int.MaxValue; // the level goes on until the age is reached
		FPlayer player = world.ControlPlayer;
		FNode bronze = GameTests.VisibleNamed("PanelEntryBronze");
		GameTests.Tap(bronze);
		Assert.Null(FApp.HUD.TopPage as FPageOkDialog);
		Assert.Contains("Match 30 more to reach the next age.", GameTests.VisibleTexts());
		GameTests.Run(3.0f); // the popup closes by itself

		PlayLinesWhile(() => world.NumberItemsMatched < FApp.AgeManager.GetAge("Bronze").UnlockCount);
		Assert.Equal(FApp.AgeManager.GetID("Bronze"), player.Age);
		GameTests.Tap(bronze);
		Assert.IsType<FPageOkDialog>(FApp.HUD.TopPage);
		Assert.Contains("Bronze Age", GameTests.VisibleTexts());
		Assert.Contains("Your tribe has reached the Bronze Age!", GameTests.VisibleTexts());
	}
}
