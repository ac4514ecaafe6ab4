/*
 * Each test starts a fresh game, mostly on Map001, and drives the world directly, adjusting
 * resources and objectives, spawning items and starting boosters, then steps frames until the
 * cascade ends or the player may move. The last test builds an animation definition from inline
 * XML and advances play-anim actions by hand.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules of play: when a turn is spent and what wins, the free actions, boosters and what
/// counts as collected, a level's life, and the animations' tags.
/// </summary>
public class RulesTests
{
	/// <summary>
	/// One frame at 30 per second, so the 300-frame caps below are ten seconds.
	/// </summary>
	private const float cFrame = 1.0f / 30.0f;

	/// <summary>Runs frames until the board settles and the player may move again (or 10 s).</summary>
	private static void WaitForMove(FPlayer player)
	{
		for (int frame = 0; frame < 300 && !player.IsWaitingForMove; frame++) EngineLoop.Step(cFrame);
	}

	[Fact]
	public void ATurnIsSpentOnlyOnceTheCascadeEndsAndAWinOnTheLastTurnIsAWin()
	{
		GameTests.StartGame();
		GameTests.PlayLevel("Map001");
		FWorld world = FApp.World;
		FPlayer player = world.ControlPlayer;
		// Adding the difference sets Turns to exactly 1, whatever the level starts with.
		player.AdjustResourceAmount("Turns", 1 - player.GetResourceAmount("Turns"));
		player.Score = 499; // level 1 is won at 500: any line wins it

		FTile a, b;
		GameTests.FindSwap(true, out a, out b);
		GameTests.Drag(a, b, 0.0f);
		bool cascade = false;
		// Turns is checked on each frame in which the match manager runs: it must still read 1
		// then, and reach 0 only once the game is ending.
		for (int frame = 0; frame < 300 && !world.GameMaybeOver; frame++)
		{
			EngineLoop.Step(cFrame);
			if (world.MatchManager.Running)
			{
				cascade = true;
				Assert.Equal(1, player.GetResourceAmount("Turns"));
			}
		}
		Assert.True(cascade);
		Assert.Equal(0, player.GetResourceAmount("Turns"));
		// The last turn being spent does not turn the cascade's winning score into a loss.
		Assert.Equal(FWorld.OverStates.Win, world.GameFinishState);
	}

	[Fact]
	public void APrizeBoxTapAndAPlacedWildcardCostNoTurnAndAWildcardNeedsOneOwned()
	{
		GameTests.StartGame();
		GameTests.PlayLevel("Map001");
		FWorld world = FApp.World;
		world.GetObjective("Score").Count = int.MaxValue; // no cascade wins the level here
		FPlayer player = world.ControlPlayer;
		FPlayerData data = FApp.PlayerData;
		int turns = player.GetResourceAmount("Turns");

		data.UnlockUnit("PrizeBox");
		data.TaughtPrizeBox = true;
		FItem box = world.SpawnPrizeBox(new FPoint2(1, 3), "CoinsLoot"); // pays gold, not turns
		GameTests.Run(1.0f); // the piece under it dies first
		// The tap removes the box at once; once the board settles, Turns still has its starting
		// value.
		GameTests.Tap((Vector2)world.GetScreenPosition(box.CurrentTile.Point));
		Assert.DoesNotContain(box, world.Items);
		WaitForMove(player);
		Assert.True(player.IsWaitingForMove);
		Assert.Equal(turns, player.GetResourceAmount("Turns"));

		// Adding the negative of the current count brings wildcards to zero, so placing one must
		// fail.
		data.AddConsumable("Wildcard", -data.GetConsumableAmount("Wildcard"), false, false);
		Assert.False(world.AddConsumable("Wildcard"));
		data.AddConsumable("Wildcard", 1, false, false);
		// With one owned, placing succeeds and uses it up, and the wildcard waits for a tile.
		Assert.True(world.AddConsumable("Wildcard"));
		GameTests.Run(0.5f);
		Assert.True(world.WildcardActive);
		Assert.Equal(0, data.GetConsumableAmount("Wildcard"));
		// Tapping a tile places the wildcard; after the board settles, no turn has been spent.
		GameTests.Tap((Vector2)world.GetScreenPosition(new FPoint2(6, 3)));
		Assert.False(world.WildcardActive);
		WaitForMove(player);
		Assert.True(player.IsWaitingForMove);
		Assert.Equal(turns, player.GetResourceAmount("Turns"));
	}

	[Fact]
	public void OnlyGainsAfterTheStartAreCollectedAndABoosterNeedsOneOwned()
	{
		GameTests.StartGame();
		Assert.True(FApp.LoadWorld("Map001"));
		FPlayer player = FApp.World.ControlPlayer;
		// The 5 added before StartGame is not counted as collected; after it, +3 counts and -2
		// does not, giving 5+3-2=6 held and 3 collected.
		player.AdjustResourceAmount("Food", 5);
		FApp.World.StartGame();
		player.AdjustResourceAmount("Food", 3);
		player.AdjustResourceAmount("Food", -2);
		Assert.Equal(6, player.GetResourceAmount("Food"));
		Assert.Equal(3, player.GetCollectedResourceAmount("Food"));

		FPlayerData data = FApp.PlayerData;
		int turns = player.GetResourceAmount("Turns");
		// With BoostTurn at zero, Start fails and Turns is unchanged; with one owned, it adds 3
		// turns and uses the booster up.
		data.AddConsumable("BoostTurn", -data.GetConsumableAmount("BoostTurn"), false, false);
		Assert.False(FApp.ConsumableManager.CreateBooster("BoostTurn").Start());
		Assert.Equal(turns, player.GetResourceAmount("Turns"));
		data.AddConsumable("BoostTurn", 1, false, false);
		Assert.True(FApp.ConsumableManager.CreateBooster("BoostTurn").Start());
		Assert.Equal(turns + 3, player.GetResourceAmount("Turns"));
		Assert.Equal(0, data.GetConsumableAmount("BoostTurn"));
	}

	[Fact]
	public void StartLevelTakesALifeAndWithNoneLeftStartsNothing()
	{
		GameTests.StartGame();
		FPlayerData data = FApp.PlayerData;
		int lives = data.Lives;

		// Level index 0 is Map001, and starting it costs one life.
		Assert.True(FApp.StartLevel(0));
		Assert.Equal(lives - 1, data.Lives);
		Assert.Equal("Map001", FApp.World.Name);

		// The world is destroyed first and every life is then used, so the next start must fail,
		// leave no world and show a dialog.
		FApp.DestroyWorld();
		while (data.Lives > 0) data.UseLife(false);
		Assert.False(FApp.StartLevel(0));
		Assert.Null(FApp.World);
		Assert.IsType<FPageOkDialog>(FApp.HUD.TopPage);
	}

	private class Responder : IAnimTagResponder
	{
		/// <summary>
		/// Tag types in the order FireTag receives them.
		/// </summary>
		public List<AnimTagTypes> Fired = new List<AnimTagTypes>();
		public void FireTag(FAnimTag tag) { Fired.Add(tag.TagType); }
	}

	[Fact]
	public void AnAnimsTagsFireInTimeOrderAndALoopingAnimsTagOncePerLoop()
	{
		XmlDocument doc = new XmlDocument();
		// Attack lasts 1 s with a Sound tag at 0.2 and, at 0.5, Attack then Spawn; Loop lasts 1 s
		// with one Sound at 0.5.
		doc.LoadXml("<AnimDef Name='Test'>" +
			"<Anim Type='Attack' Length='1'><Tag Type='Attack' Time='0.5'/><Tag Type='Spawn' Time='0.5'/><Tag Type='Sound' Time='0.2'/></Anim>" +
			"<Anim Type='Loop' Length='1'><Tag Type='Sound' Time='0.5'/></Anim></AnimDef>");
		FNode node = new FNode();
		FGameObjectNode figure = new FGameObjectNode("Figure");
		figure.AnimDef = new FAnimDef(doc.DocumentElement);
		// The animation definition sits on a child of the node the actions begin on.
		node.AddChild(figure);

		Responder responder = new Responder();
		FNodeActionPlayAnimType attack = new FNodeActionPlayAnimType(AnimTypes.Attack, true, responder);
		attack.Begin(node);
		// Four 0.25 s steps reach the 1 s length, so only the fourth reports done; tags fire by
		// time, and tags at the same time fire in the XML's order.
		for (int i = 0; i < 3; i++) Assert.False(attack.Advance(0.25f));
		Assert.True(attack.Advance(0.25f));
		Assert.Equal(new[] { AnimTagTypes.Sound, AnimTagTypes.Attack, AnimTagTypes.Spawn }, responder.Fired);

		responder.Fired.Clear();
		// The extra true makes it loop: twelve 0.25 s steps make three 1 s loops that never
		// finish, with the 0.5 s tag firing once in each.
		FNodeActionPlayAnimType loop = new FNodeActionPlayAnimType(AnimTypes.Loop, true, responder, true);
		loop.Begin(node);
		for (int i = 0; i < 12; i++) Assert.False(loop.Advance(0.25f));
		Assert.Equal(3, responder.Fired.Count);
	}
}
