/*
 * Checks the board's data and undo through the running game. The first test reads a small
 * hand-built tile map and writes it back, then does the same for every campaign level's map. The
 * second gathers every loot table named by item types and level rules and looks each one up. The
 * third plays one swap and undoes it. Each test starts the game through GameTests.StartGame, so
 * FApp's managers and world exist before they are read. Rows and Board turn a map into a list of
 * strings, so a whole map compares with one Assert.Equal.
 */
using System.Collections.Generic;
using System.Xml;
using Xunit;

/// <summary>
/// The rules of the board: the levels' maps and the data they roll from, the tile map's format,
/// and undo.
/// </summary>
public class BoardTests
{
	/// <summary>
	/// GetElementsByTagName finds Row elements at any depth, and each row's text is trimmed, so
	/// indentation in an asset does not affect the comparison.
	/// </summary>
	private static List<string> Rows(XmlElement tiles)
	{
		List<string> rows = new List<string>();
		foreach (XmlElement row in tiles.GetElementsByTagName("Row")) rows.Add(row.InnerText.Trim());
		return rows;
	}

	[Fact]
	public void EveryLevelLoadsItsTilesAsWrittenFilledWithoutALineAndItsHolesEmpty()
	{
		GameTests.StartGame();

		// The format's three kinds of tile come back as they were read.
		XmlDocument doc = new XmlDocument();
		XmlElement tiles = doc.CreateElement("Tiles");
		foreach (string text in new[] { "#.|", "..." }) tiles.AddChild("Row", text);
		FTileMap map = new FTileMap();
		map.Allocate(3, 2, 0);
		map.ReadXml(tiles);
		// The first Row becomes y = 1 and the second y = 0, so the '#' that opens the first row is
		// tile (0, 1) and the '|' that ends it is tile (2, 1).
		Assert.True(map.GetTile(0, 1).Impassable && map.GetTile(2, 1).Slide && !map.GetTile(1, 1).Impassable);
		XmlElement root = doc.CreateElement("Map");
		map.WriteXml(doc, root);
		Assert.Equal(Rows(tiles), Rows(root["Tiles"]));

		// For each campaign level, in ID order, the map written back must match its asset row for
		// row.
		for (int id = 0; id < FApp.CampaignManager.NumberLevels; id++)
		{
			string name = FApp.CampaignManager.GetLevel(id).Name;
			Assert.True(FApp.LoadWorld(name), name);
			map = FApp.World.TileMap;
			root = doc.CreateElement("Map");
			map.WriteXml(doc, root);
			Assert.Equal(Rows(FUtil.LoadXmlAsset("Maps/" + name)["Tiles"]), Rows(root["Tiles"]));
			// Impassable must equal having no item: a hole that holds an item fails, and so does a
			// playable tile left empty; the message names the tile's coordinates.
			for (int y = 0; y < map.Size.y; y++)
				for (int x = 0; x < map.Size.x; x++)
					Assert.True(map.GetTile(x, y).Impassable == (map.GetTile(x, y).GetItem() == null), name + " tile " + x + "," + y);
			Assert.False(FApp.World.HasMatches(), name + " starts with a line");
		}
	}

	[Fact]
	public void EveryLootEntryIsAnItemTypeAndEveryLootTableNamedExists()
	{
		GameTests.StartGame();

		// Every Item entry in the loot tables must name a type that the ItemTypeManager knows.
		foreach (XmlElement item in FUtil.LoadXmlAsset("Data/LootTables").GetElementsByTagName("Item"))
		{
			Assert.True(FApp.ItemTypeManager.GetDefaultType(item.GetAttribute("Name")) != null, item.GetAttribute("Name"));
		}
		// The list starts with two table names that must exist, then gets the names from each item
		// type and from each level's rules.
		List<string> named = new List<string> { "Items", "PrizeBox1" };
		foreach (XmlElement type in FUtil.LoadXmlAsset("Data/ItemTypes").GetElementsByTagName("ItemType"))
		{
			FItemType itemType = FApp.ItemTypeManager.GetDefaultType(type.GetAttribute("Name"));
			named.Add(itemType.LootTable);
			named.Add(itemType.DeathPrizeBoxLootTable);
		}
		for (int id = 0; id < FApp.CampaignManager.NumberLevels; id++)
		{
			XmlElement rules = FUtil.LoadXmlAsset("Maps/" + FApp.CampaignManager.GetLevel(id).Name)["Rules"];
			named.Add(rules.GetAttribute("LootTable"));
			named.Add(rules.GetAttribute("PrizeBoxLootTable"));
		}
		foreach (string table in named)
		{
			// A name that FUtil.Valid rejects counts as no table asked for. Any other name must
			// resolve, and the name is the assert message when it does not.
			Assert.True(!FUtil.Valid(table) || FApp.LootTableManager.GetLootTable(table) != null, table);
		}
	}

	[Fact]
	public void UndoPutsBackTheBoardTheScoreAndTheTurns()
	{
		GameTests.StartGame();
		GameTests.PlayLevel("Map001");
		FWorld world = FApp.World;
		world.GetObjective("Score").Count = int.MaxValue; // no cascade wins the level here
		FPlayer player = world.ControlPlayer;
		int turns = player.GetResourceAmount("Turns");
		List<string> before = Board();

		FTile a, b;
		GameTests.FindSwap(true, out a, out b);
		GameTests.Drag(a, b);
		// Frames are stepped until the player waits for a move again, so the cascade has settled.
		// 300 frames at 1/30 s caps the wait at ten seconds.
		for (int frame = 0; frame < 300 && !player.IsWaitingForMove; frame++) UnityEngine.EngineLoop.Step(1.0f / 30.0f);
		Assert.True(player.Score > 0 && player.IsWaitingForMove);

		// One undo must roll back the whole move with its cascade: the board from before the swap,
		// a zero score and the turn count from then.
		world.UndoState();
		Assert.Equal(before, Board());
		Assert.Equal(0, player.Score);
		Assert.Equal(turns, player.GetResourceAmount("Turns"));
	}

	/// <summary>Each tile's item type, row by row.</summary>
	private static List<string> Board()
	{
		FTileMap map = FApp.World.TileMap;
		List<string> types = new List<string>();
		// Rows are read from y = 0 upward. A tile with no item is '-', so holes take part in the
		// comparison as well as items.
		for (int y = 0; y < map.Size.y; y++)
			for (int x = 0; x < map.Size.x; x++)
				types.Add(map.GetTile(x, y).GetItem() == null ? "-" : map.GetTile(x, y).GetItem().Name);
		return types;
	}
}
