using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's jobs from the start, through the start class as the host puts it on the scene: the
/// main menu, the way from the menu to a board in play, and a move on the board.
/// </summary>
public class GameTests
{
	private const float cFrame = 1.0f / 30.0f;

	/// <summary>A fresh start: new save folder, the design screen, FApp on the scene, a second of frames.</summary>
	private static void StartGame()
	{
		EngineLoop.Reset();
		string dataPath = Path.Combine(Path.GetTempPath(), "GameTests-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
		Screen.SetResolution(640, 960, false);
		new GameObject("App").AddComponent<FApp>();
		Run(1.0f);
	}

	private static void Run(float seconds)
	{
		for (float t = 0; t < seconds; t += cFrame) EngineLoop.Step(cFrame);
	}

	/// <summary>Every visible node on the stages, depth first.</summary>
	private static List<FNode> Visible()
	{
		List<FNode> nodes = new List<FNode>();
		Stack<FNode> open = new Stack<FNode>();
		foreach (FStage stage in Futile.Stages) open.Push(stage);
		while (open.Count > 0)
		{
			FNode node = open.Pop();
			if (!node.Visible || node.Alpha <= 0.0f) continue;
			nodes.Add(node);
			for (int i = 0; i < node.ChildCount; i++) open.Push(node.GetChildAt(i));
		}
		return nodes;
	}

	private static List<string> VisibleTexts()
	{
		return Visible().FindAll(n => n is FLabel).ConvertAll(n => ((FLabel)n).Text);
	}

	private static FNode VisibleNamed(string name)
	{
		FNode node = Visible().Find(n => n.Name == name);
		Assert.True(node != null, name + " is not on screen");
		return node;
	}

	/// <summary>Touches the screen at a point of the stage (origin at the centre) and lifts, then lets the page react.</summary>
	private static void Tap(Vector2 stagePoint)
	{
		Vector2 pixel = stagePoint + new Vector2(Screen.width / 2f, Screen.height / 2f);
		Input.QueueFrame(new Touch(0, pixel, TouchPhase.Began));
		Input.QueueFrame(new Touch(0, pixel, TouchPhase.Ended));
		Run(1.5f);
	}

	private static void Tap(FNode node)
	{
		Rect rect = node.GetScreenRect();
		Tap(new Vector2(rect.center.x - Screen.width / 2f, rect.center.y - Screen.height / 2f));
	}

	private static void Drag(FTile from, FTile to)
	{
		Vector2 a = (Vector2)FApp.World.GetScreenPosition(from.Point) + new Vector2(Screen.width / 2f, Screen.height / 2f);
		Vector2 b = (Vector2)FApp.World.GetScreenPosition(to.Point) + new Vector2(Screen.width / 2f, Screen.height / 2f);
		Input.QueueFrame(new Touch(0, a, TouchPhase.Began));
		for (int i = 1; i <= 4; i++) Input.QueueFrame(new Touch(0, Vector2.Lerp(a, b, i / 4f), TouchPhase.Moved));
		Input.QueueFrame(new Touch(0, b, TouchPhase.Ended));
		Run(4.0f);
	}

	/// <summary>From the main menu through the meta map and level 1's objectives to the board in play.</summary>
	private static void PlayLevel1()
	{
		Tap(VisibleNamed("Campaign"));
		Tap(VisibleNamed("Level1"));
		Tap(VisibleNamed("Action"));
		Tap(VisibleNamed("PageObjectivesOkButton"));
	}

	[Fact]
	public void TheProgramStartsOnTheMainMenuWithItsButtons()
	{
		StartGame();

		Assert.Same(FApp.HUD.PageMainMenu, FApp.HUD.TopPage);
		foreach (string button in new[] { "Campaign", "Options", "Help", "About", "Yodo1Exit" })
		{
			Assert.IsType<FUIButton>(VisibleNamed(button));
		}
		List<string> texts = VisibleTexts();
		foreach (string text in new[] { "Play", "Options", "Help", "About", "Exit", "More Games" })
		{
			Assert.Contains(text, texts);
		}
		Assert.Null(FApp.World);
	}

	[Fact]
	public void TheMenuLeadsThroughTheMapAndObjectivesToLevel1sBoard()
	{
		StartGame();

		Tap(VisibleNamed("Campaign"));
		Assert.True(FApp.HUD.PageMetaMap.OnStage);
		Assert.IsType<FMapLevelGridButton>(VisibleNamed("Level2"));
		Tap(VisibleNamed("Level1"));
		Assert.Contains("Level 1: Green Valley", VisibleTexts());
		Tap(VisibleNamed("Action"));
		Assert.Equal("Level1", FApp.World.Name);
		Assert.True(FApp.HUD.PageObjectives.OnStage);
		Assert.Contains(FApp.World.VisibleName, VisibleTexts());

		Tap(VisibleNamed("PageObjectivesOkButton"));
		Assert.False(FApp.HUD.PageObjectives.OnStage);
		Assert.True(FApp.HUD.PageGame.OnStage);
		int items = 0;
		for (int y = 0; y < FApp.World.TileMap.Size.y; y++)
			for (int x = 0; x < FApp.World.TileMap.Size.x; x++)
				if (FApp.World.TileMap.GetTile(x, y).GetItem() != null) items++;
		Assert.Equal(FApp.World.TileMap.Size.x * FApp.World.TileMap.Size.y, items);
		List<string> texts = VisibleTexts();
		Assert.Contains(FApp.World.ControlPlayer.GetResourceAmount("Turns").ToString(), texts);
		Assert.Contains("0", texts);
	}

	[Fact]
	public void ASwapIntoALineScoresAndCostsATurnAndOneWithoutALineSwapsBack()
	{
		StartGame();
		PlayLevel1();
		FWorld world = FApp.World;
		FPlayer player = world.ControlPlayer;

		// A swap that makes no line: the two items go back to their tiles and no turn is spent.
		FTile aTile, bTile;
		FindSwap(false, out aTile, out bTile);
		FItem a = aTile.GetItem(), b = bTile.GetItem();
		int turns = player.GetResourceAmount("Turns");
		Drag(aTile, bTile);
		Assert.Same(a, aTile.GetItem());
		Assert.Same(b, bTile.GetItem());
		Assert.Equal(turns, player.GetResourceAmount("Turns"));
		Assert.Equal(0, player.Score);

		// A swap into a line: the line goes, the board fills again, the score rises, a turn is spent.
		FindSwap(true, out aTile, out bTile);
		a = aTile.GetItem();
		b = bTile.GetItem();
		Drag(aTile, bTile);
		Assert.True(player.Score > 0);
		Assert.Equal(turns - 1, player.GetResourceAmount("Turns"));
		Assert.False(world.Items.Contains(a) && world.Items.Contains(b), "the line's items are gone");
		for (int y = 0; y < world.TileMap.Size.y; y++)
			for (int x = 0; x < world.TileMap.Size.x; x++)
				Assert.NotNull(world.TileMap.GetTile(x, y).GetItem());
		Assert.Contains(player.Score.ToString(), VisibleTexts());
	}

	/// <summary>Two neighbouring movable items whose swap makes (or doesn't make) a line of three.</summary>
	private static void FindSwap(bool line, out FTile aTile, out FTile bTile)
	{
		FTileMap map = FApp.World.TileMap;
		for (int y = 0; y < map.Size.y; y++)
		{
			for (int x = 0; x < map.Size.x; x++)
			{
				foreach (FPoint2 step in new[] { new FPoint2(1, 0), new FPoint2(0, 1) })
				{
					FItem a = Item(x, y);
					FItem b = Item(x + step.x, y + step.y);
					if (a == null || b == null || !a.CanMove || !b.CanMove || a.Name == b.Name) continue;
					bool makesLine = LineThrough(x, y, b.Name, a, b) || LineThrough(x + step.x, y + step.y, a.Name, a, b);
					aTile = map.GetTile(x, y);
					bTile = map.GetTile(x + step.x, y + step.y);
					if (makesLine == line) return;
				}
			}
		}
		throw new InvalidOperationException("no such swap on the board");
	}

	private static FItem Item(int x, int y)
	{
		FTile tile = FApp.World.TileMap.GetTile(x, y);
		return tile == null ? null : tile.GetItem();
	}

	/// <summary>Whether an item of that type at (x, y) would stand in a line of three, after a and b trade places.</summary>
	private static bool LineThrough(int x, int y, string type, FItem a, FItem b)
	{
		Func<int, int, string> typeAt = (px, py) =>
		{
			FItem item = Item(px, py);
			if (item == a) return b.Name;
			if (item == b) return a.Name;
			return item == null ? null : item.Name;
		};
		foreach (FPoint2 dir in new[] { new FPoint2(1, 0), new FPoint2(0, 1) })
		{
			int run = 1;
			for (int i = 1; typeAt(x + dir.x * i, y + dir.y * i) == type; i++) run++;
			for (int i = 1; typeAt(x - dir.x * i, y - dir.y * i) == type; i++) run++;
			if (run >= 3) return true;
		}
		return false;
	}
}
