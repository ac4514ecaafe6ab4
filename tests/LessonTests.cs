using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The lessons of the first levels as their data sets them, from a fresh start: level 1's swap,
/// the training, power and wildcard lessons, and the tips a lost level offers.
/// </summary>
public class LessonTests
{
	/// <summary>The tile of the item the level names so.</summary>
	private static FTile Named(string triggerName)
	{
		FItem item = FApp.World.GetItemByTriggerName(triggerName);
		Assert.True(item != null, "no item " + triggerName);
		return item.CurrentTile;
	}

	[Fact]
	public void Level1sMovementLessonPointsAtItsTwoItemsOtherSwapsLeaveItAndItsSwapMakesALine()
	{
		GameTests.StartGame();
		GameTests.PlayLevel("Map001");
		FWorld world = FApp.World;
		FTile from = Named("SwapFrom"), to = Named("SwapTo");
		FItem fromItem = from.GetItem();
		// A hand sweeps from the first item to the second, again and again.
		FNode hand = FApp.HUD.GetNodeByName("SwipeHand");
		List<Vector2> path = new List<Vector2>();
		for (int frame = 0; frame < 60; frame++, EngineLoop.Step(1.0f / 30.0f)) path.Add(hand.Position);
		Assert.True(hand.OnStage);
		Assert.Contains(FApp.HUD.PageGame.GlobalToLocal(fromItem.GetScreenPosition()), path);
		Assert.Contains(FApp.HUD.PageGame.GlobalToLocal(to.GetItem().GetScreenPosition()), path);

		// A swap elsewhere that makes no line: the items go back, and after the lesson's delay the
		// game hints the lesson's two items again.
		FTile a, b;
		GameTests.FindSwap(false, out a, out b);
		GameTests.Drag(a, b);
		Assert.Null(FApp.HUD.GetNodeByName("SwipeHand"));
		GameTests.Run(world.TeachingDelay + 0.5f);
		Assert.True(fromItem.Hinting && to.GetItem().Hinting);

		// The lesson's swap: its first item goes in a line, scoring.
		GameTests.Drag(from, to);
		GameTests.Run(2.0f);
		Assert.DoesNotContain(fromItem, world.Items);
		Assert.True(world.ControlPlayer.Score > 0);
		Assert.Null(world.GetItemByTriggerName("SwapFrom"));
	}

	/// <summary>The wildcard lesson as the player follows it: each step's popup, a tile it refuses, then its target.</summary>
	internal static void FollowTheWildcardLesson()
	{
		FWorld world = FApp.World;
		FTile target = Named(FPageGame.cWildcardLessonTarget);
		Assert.Contains("Open your items here.", GameTests.VisibleTexts());
		GameTests.Tap(GameTests.VisibleNamed("ConsumableActivator"));
		Assert.Contains("Press the wildcard.", GameTests.VisibleTexts());
		GameTests.Tap(GameTests.VisibleNamed("ConsumableButton" + FApp.ConsumableManager.GetConsumableProto("Wildcard").ID));
		Assert.Contains("Use it!", GameTests.VisibleTexts());
		GameTests.Tap(GameTests.VisibleNamed("ConsumableUse"));
		Assert.True(world.WildcardActive);
		Assert.Contains("Put the wildcard here to make a match.", GameTests.VisibleTexts());
		LevelDataTests.TapTile(world.TileMap.GetTile(target.Point.x, target.Point.y + 3));
		Assert.True(world.WildcardActive);
		LevelDataTests.TapTile(target);
	}

	[Fact]
	public void TheWildcardLessonStartsWhereTheWildcardIsGivenAndEndsWhenItIsPlacedOnItsTarget()
	{
		FWorld world = LevelDataTests.PlayLevel("Map008");
		FPageGame page = FApp.HUD.PageGame;
		// It waits for the page that shows the wildcard given.
		Assert.False(page.TeachingWildcard);
		GameTests.Tap(GameTests.VisibleNamed("StoreItemButton"));
		Assert.Equal(FWildcardTeachingStates.WildcardPanelClosed, page.TeachingWildcardState);

		FollowTheWildcardLesson();
		Assert.False(page.TeachingWildcard);
		Assert.False(world.WildcardActive);
		GameTests.Run(2.0f);
		// The consumable panel it opened has closed again, off the board.
		Assert.False(((FUIUnitPanel)FApp.HUD.GetNodeByName("UIUnitPanel")).ConsumablePanelOpen);
		// The wildcard made its line with the target, and is spent.
		Assert.Null(world.GetItemByTriggerName(FPageGame.cWildcardLessonTarget));
		Assert.Equal(0, FApp.PlayerData.GetConsumableAmount("Wildcard"));
		Assert.True(world.ControlPlayer.Score > 0);
	}

	[Fact]
	public void TheTrainingLessonPointsAtItsEntryOnceTheUnitIsAffordableAndEndsWithAUnitTrained()
	{
		FWorld world = LevelDataTests.PlayLevel("Map006");
		FPlayer player = world.ControlPlayer;
		FItemType villager = FApp.ItemTypeManager.GetDefaultType("Villager");
		const string lesson = "Drag a unit from here onto the board.";
		Assert.DoesNotContain(lesson, GameTests.VisibleTexts());
		for (int move = 0; move < 60 && player.GetResourceAmount("Food") < villager.Cost.GetAmount("Food"); move++) LevelDataTests.PlayLine();
		GameTests.Run(1.0f);
		Assert.Contains(lesson, GameTests.VisibleTexts());

		LevelDataTests.DragToTile(GameTests.VisibleNamed("PanelEntryVillager"), LevelDataTests.FreeTile(-1));
		Assert.Equal(1, world.GetAbstractItemTrainCount("Units"));
		Assert.DoesNotContain(lesson, GameTests.VisibleTexts());
		for (int move = 0; move < 60 && player.GetResourceAmount("Food") < villager.Cost.GetAmount("Food"); move++) LevelDataTests.PlayLine();
		GameTests.Run(1.0f);
		Assert.DoesNotContain(lesson, GameTests.VisibleTexts());
	}

	[Fact]
	public void ThePowerLessonRefusesSwapsUntilItsUnitsPowerIsUsed()
	{
		FWorld world = LevelDataTests.PlayLevel("Map007");
		FPlayer player = world.ControlPlayer;
		const string lesson = "Tap your unit to use its power.";
		Assert.Contains(lesson, GameTests.VisibleTexts());
		int turns = player.GetResourceAmount("Turns");
		FTile a, b;
		GameTests.FindSwap(true, out a, out b);
		FItem item = a.GetItem();
		GameTests.Drag(a, b);
		Assert.Same(item, a.GetItem());
		Assert.Equal(turns, player.GetResourceAmount("Turns"));
		Assert.Contains(lesson, GameTests.VisibleTexts());

		LevelDataTests.TapTile(Named("PowerUnit"));
		Assert.Equal(0, player.GetResourceAmount("Power"));
		Assert.False(world.TeachPower);
		Assert.DoesNotContain(lesson, GameTests.VisibleTexts());
		Move();
		Assert.Equal(turns - 1, player.GetResourceAmount("Turns"));
	}

	/// <summary>
	/// Once the board has settled, a line (the first the board offers), played until it settles again;
	/// the drag starts off a unit, as a touch on a unit with power to spend uses its power.
	/// </summary>
	private static void Move()
	{
		Action settle = () => { for (int frame = 0; frame < 600 && !FApp.World.ControlPlayer.IsWaitingForMove && !FApp.World.GameMaybeOver; frame++) EngineLoop.Step(1.0f / 30.0f); };
		FTile a, b;
		settle();
		GameTests.FindSwap(true, out a, out b);
		if (a.GetItem() is FUnit) GameTests.Drag(b, a);
		else GameTests.Drag(a, b);
		settle();
	}

	/// <summary>That many moves; the texts seen on the screen after each.</summary>
	private static List<string> Moves(int count)
	{
		List<string> seen = new List<string>();
		for (int move = 0; move < count; move++)
		{
			Move();
			seen.AddRange(GameTests.VisibleTexts());
		}
		return seen;
	}

	/// <summary>Map007 lost: two moves, then its last turn (the rest cut) with one of its two powers used (its lesson's), and no more turns taken.</summary>
	private static void LoseMap007()
	{
		FPlayer player = FApp.World.ControlPlayer;
		LevelDataTests.TapTile(Named("PowerUnit"));
		Move();
		Move();
		player.AdjustResourceAmount("Turns", 1 - player.GetResourceAmount("Turns"));
		Move();
		GameTests.Run(4.0f);
		GameTests.Tap(GameTests.VisibleNamed("Button0"));
		GameTests.Run(2.0f);
		Assert.Same(FApp.HUD.PageGameOver, FApp.HUD.TopPage);
	}

	[Fact]
	public void ALevelLostThreeTimesOffersItsTipInPlayUnlessTheUserConfigSaysNot()
	{
		const string tip = "Lines of four or five give power.";
		LevelDataTests.PlayLevel("Map007");
		for (int attempt = 1; attempt <= 3; attempt++)
		{
			LoseMap007();
			// The game-over page offers the level's fail tips as they fall due (FailAttempts 2 and 3,
			// the loss being counted once the page is up).
			if (attempt == 1) Assert.Contains("Try again: every level can be won.", GameTests.VisibleTexts());
			if (attempt == 2) Assert.Contains("Pick a booster before you start: it makes every match of its resource count for more.", GameTests.VisibleTexts());
			GameTests.Tap(GameTests.Visible().Find(n => n is FLabel && ((FLabel)n).Text == "Replay Level"));
			GameTests.Tap(GameTests.VisibleNamed("PageObjectivesOkButton"));
		}
		Assert.Equal(3, FApp.PlayerData.GetLevelInfo("Map007", true).Attempts);
		LevelDataTests.TapTile(Named("PowerUnit"));
		// The tip pops up once the level has passed its first rounds (FWorld.cMinTurnsBeforeFirstAutoTip).
		Assert.True(Moves(5).Contains(tip));

		// The same, started again with the user's config saying no.
		System.IO.File.WriteAllText(System.IO.Path.Combine(Application.persistentDataPath, FApp.UserConfigFilename), "<Config DontAutoPopTips=\"true\"/>");
		EngineLoop.Reset();
		new GameObject("App").AddComponent<FApp>();
		GameTests.Run(1.0f);
		GameTests.PlayLevel("Map007");
		LevelDataTests.TapTile(Named("PowerUnit"));
		Assert.DoesNotContain(tip, Moves(5));
	}
}
