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
	internal static void StartGame()
	{
		EngineLoop.Reset();
		string dataPath = Path.Combine(Path.GetTempPath(), "GameTests");
		if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
		Screen.SetResolution(640, 960, false);
		new GameObject("App").AddComponent<FApp>();
		Run(1.0f);
	}

	internal static void Run(float seconds)
	{
		for (float t = 0; t < seconds; t += cFrame) EngineLoop.Step(cFrame);
	}

	/// <summary>Every visible node on the stages, depth first.</summary>
	internal static List<FNode> Visible()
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

	internal static List<string> VisibleTexts()
	{
		return Visible().FindAll(n => n is FLabel).ConvertAll(n => ((FLabel)n).Text);
	}

	internal static FNode VisibleNamed(string name)
	{
		FNode node = Visible().Find(n => n.Name == name);
		Assert.True(node != null, name + " is not on screen");
		return node;
	}

	/// <summary>Touches the screen at a point of the stage (origin at the centre) and lifts, then lets the page react.</summary>
	internal static void Tap(Vector2 stagePoint)
	{
		Vector2 pixel = stagePoint + new Vector2(Screen.width / 2f, Screen.height / 2f);
		Input.QueueFrame(new Touch(0, pixel, TouchPhase.Began));
		Input.QueueFrame(new Touch(0, pixel, TouchPhase.Ended));
		Run(1.5f);
	}

	internal static void Tap(FNode node)
	{
		Rect rect = node.GetScreenRect();
		Tap(new Vector2(rect.center.x - Screen.width / 2f, rect.center.y - Screen.height / 2f));
	}

	/// <summary>Drags a finger from one tile to the next, as the host does, and runs the frames the touch takes.</summary>
	internal static void Drag(FTile from, FTile to, float seconds = 1.0f)
	{
		Vector2 a = (Vector2)FApp.World.GetScreenPosition(from.Point) + new Vector2(Screen.width / 2f, Screen.height / 2f);
		Vector2 b = (Vector2)FApp.World.GetScreenPosition(to.Point) + new Vector2(Screen.width / 2f, Screen.height / 2f);
		Input.QueueFrame(new Touch(0, a, TouchPhase.Began));
		for (int i = 1; i <= 4; i++) Input.QueueFrame(new Touch(0, Vector2.Lerp(a, b, i / 4f), TouchPhase.Moved));
		Input.QueueFrame(new Touch(0, b, TouchPhase.Ended));
		Run(seconds);
	}

	/// <summary>The texts shown in a panel of the game page.</summary>
	private static List<string> PanelTexts(string panel)
	{
		List<string> texts = new List<string>();
		FNode node = VisibleNamed(panel);
		for (int i = 0; i < node.ChildCount; i++)
		{
			FLabel label = node.GetChildAt(i) as FLabel;
			if (label != null) texts.Add(label.Text);
		}
		return texts;
	}

	/// <summary>From the main menu through the meta map and a level's objectives to its board in play.</summary>
	internal static void PlayLevel(string name)
	{
		Tap(VisibleNamed("Campaign"));
		Tap(VisibleNamed(name));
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
		Assert.IsType<FMapLevelGridButton>(VisibleNamed("Map002"));
		Tap(VisibleNamed("Map001"));
		Assert.Contains("Level 1: Green Valley", VisibleTexts());
		Tap(VisibleNamed("Action"));
		Assert.Equal("Map001", FApp.World.Name);
		Assert.True(FApp.HUD.PageObjectives.OnStage);
		Assert.Contains(FApp.World.VisibleName, VisibleTexts());

		Tap(VisibleNamed("PageObjectivesOkButton"));
		Assert.False(FApp.HUD.PageObjectives.OnStage);
		Assert.Same(FApp.HUD.PageGame, FApp.HUD.TopPage);
		FTileMap map = FApp.World.TileMap;
		for (int y = 0; y < map.Size.y; y++)
		{
			for (int x = 0; x < map.Size.x; x++)
			{
				FItem item = map.GetTile(x, y).GetItem();
				Assert.True(item != null && item.CurrentTile == map.GetTile(x, y) && item.Node.OnStage, "an item on tile " + x + "," + y);
			}
		}
		Assert.Contains(FApp.World.ControlPlayer.GetResourceAmount("Turns").ToString(), PanelTexts("TurnPanel"));
		Assert.Contains("0", PanelTexts("ScorePanel"));
		Assert.Contains("500", PanelTexts("ObjectivePanel"));
	}

	[Fact]
	public void ASwapIntoALineScoresAndCostsATurnAndOneWithoutALineSwapsBack()
	{
		StartGame();
		PlayLevel("Map001");
		FWorld world = FApp.World;
		FPlayer player = world.ControlPlayer;
		int turns = player.GetResourceAmount("Turns");

		// A swap that makes no line: the two items go back to their tiles and no turn is spent.
		FTile aTile, bTile;
		FindSwap(false, out aTile, out bTile);
		FItem a = aTile.GetItem(), b = bTile.GetItem();
		Drag(aTile, bTile);
		Assert.Same(a, aTile.GetItem());
		Assert.Same(b, bTile.GetItem());
		Assert.True(player.IsWaitingForMove);
		Assert.Equal(turns, player.GetResourceAmount("Turns"));
		Assert.Equal(0, player.Score);

		// A swap into a line: the line goes, the board fills again, the score rises, a turn is spent.
		List<FItem> line = FindSwap(true, out aTile, out bTile);
		Drag(aTile, bTile);
		for (int frame = 0; frame < 300 && !player.IsWaitingForMove && !world.GameMaybeOver; frame++) EngineLoop.Step(cFrame);
		int score = player.Score - player.BonusScore; // a win adds the turns left as bonus at once
		Assert.True(score > 0);
		Assert.Equal(turns - 1, player.GetResourceAmount("Turns"));
		foreach (FItem item in line) Assert.DoesNotContain(item, world.Items);
		for (int y = 0; y < world.TileMap.Size.y; y++)
			for (int x = 0; x < world.TileMap.Size.x; x++)
				Assert.NotNull(world.TileMap.GetTile(x, y).GetItem());
		Run(0.6f);
		Assert.Contains(score.ToString(), PanelTexts("ScorePanel"));
		Assert.Contains((turns - 1).ToString(), PanelTexts("TurnPanel"));
	}

	/// <summary>
	/// Two neighbouring movable items whose swap makes (or doesn't make) a line of three, found on the
	/// board as it was filled (with at least least items in its lines; with a column, one of the two on
	/// it); returns the items of the line(s) the swap makes.
	/// </summary>
	internal static List<FItem> FindSwap(bool line, out FTile aTile, out FTile bTile, int least = 3, int column = -1)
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
					if (column >= 0 && x != column && x + step.x != column) continue;
					List<FItem> lines = LineThrough(x, y, a, b);
					lines.AddRange(LineThrough(x + step.x, y + step.y, a, b));
					aTile = map.GetTile(x, y);
					bTile = map.GetTile(x + step.x, y + step.y);
					if (line ? lines.Count >= least : lines.Count == 0) return lines;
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

	/// <summary>The items in a line of three or more through (x, y), once a and b have traded places.</summary>
	private static List<FItem> LineThrough(int x, int y, FItem a, FItem b)
	{
		Func<int, int, FItem> at = (px, py) =>
		{
			FItem item = Item(px, py);
			return item == a ? b : item == b ? a : item;
		};
		string type = at(x, y).Name;
		List<FItem> lines = new List<FItem>();
		foreach (FPoint2 dir in new[] { new FPoint2(1, 0), new FPoint2(0, 1) })
		{
			List<FItem> run = new List<FItem> { at(x, y) };
			for (int i = 1; at(x + dir.x * i, y + dir.y * i) != null && at(x + dir.x * i, y + dir.y * i).Name == type; i++) run.Add(at(x + dir.x * i, y + dir.y * i));
			for (int i = 1; at(x - dir.x * i, y - dir.y * i) != null && at(x - dir.x * i, y - dir.y * i).Name == type; i++) run.Add(at(x - dir.x * i, y - dir.y * i));
			if (run.Count >= 3) lines.AddRange(run);
		}
		return lines;
	}
}
