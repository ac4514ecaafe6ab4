/*
 * Exercises the data managers directly, without starting the game. FCampaignManager is queried for
 * level IDs, episodes, star thresholds and medal gold. FLootTable is read from small inline XML
 * and rolled with a seeded FRandom. FLootTableManager registers tables by name, and FTipManager
 * hands out fail tips. Xml parses a string into its root element so each table can be written
 * inline.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Xunit;

/// <summary>
/// The rules of the game's data definitions: the campaign's order and stars, loot rolls and their
/// registry, and fail tips.
/// </summary>
public class CampaignTests
{
	private static XmlElement Xml(string text)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(text);
		return doc.DocumentElement;
	}

	[Fact]
	public void LevelsAreNumberedAcrossEpisodesAndMedalsPayOnlyTheNewStars()
	{
		FCampaignManager campaign = new FCampaignManager();
		Assert.True(campaign.Load());

		// IDs count from zero across all episodes, so Map004 has ID 3 although it belongs to the
		// second episode.
		FCampaignLevel fourth = campaign.GetLevel("Map004");
		Assert.Equal(3, fourth.ID);
		Assert.Same(fourth, campaign.GetLevel(fourth.ID));
		Assert.Equal("Episode2", campaign.GetEpisodeForLevel("Map004").Name);
		Assert.Equal("Episode1", campaign.GetEpisodeForLevel("Map003").Name);
		// An ID one past the last level and an unknown level name both give null.
		Assert.Null(campaign.GetLevel(campaign.NumberLevels));
		Assert.Null(campaign.GetEpisodeForLevel("NoSuchLevel"));

		FCampaignLevel first = campaign.GetLevel(0);
		// On the first level, 999 gives no star, 2499 gives one and 2500 gives two, so the second
		// star starts at exactly 2500.
		Assert.Equal(0, first.ComputeStarCountForScore(999));
		Assert.Equal(1, first.ComputeStarCountForScore(2499));
		Assert.Equal(2, first.ComputeStarCountForScore(2500));
		Assert.Equal(3, first.ComputeStarCountForScore(100000));
		// Going from one star to three pays 15 plus 25 = 40, and the star already held is not paid
		// again.
		Assert.Equal(15 + 25, first.CalculateBonusGold(1, 3));
	}

	[Fact]
	public void LootRollsFollowWeightsAndCountRangesAndReplayFromTheSameSeed()
	{
		FLootTable table = new FLootTable();
		// A has weight 3 and rolls 2 to 4 copies. B has no attributes, and the asserts below show
		// it acts as weight 1 with one copy. Never has weight 0.
		Assert.True(table.LoadXml(Xml("<LootTable Name='T'><Item Name='A' Weight='3' Min='2' Max='4'/>" +
			"<Item Name='B'/><Item Name='Never' Weight='0'/></LootTable>")));

		FRandom random = new FRandom();
		random.SetSeed(7);
		// The state is copied before any roll so that the first roll can be replayed.
		ulong start = random.CopyState();
		int drawsOfA = 0;
		List<string> firstRoll = null;
		for (int i = 0; i < 400; ++i)
		{
			List<string> loot = table.Roll(random);
			firstRoll = firstRoll ?? loot;
			Assert.DoesNotContain("Never", loot);
			if (loot[0] == "A")
			{
				++drawsOfA;
				Assert.InRange(loot.Count, 2, 4);
				Assert.All(loot, name => Assert.Equal("A", name));
			}
			else
			{
				Assert.Equal(new[] { "B" }, loot);
			}
		}
		// Weights of 3 to 1 put A at about 300 of 400 rolls; the range allows for sampling spread.
		Assert.InRange(drawsOfA, 260, 340);

		// Restoring the copied state makes the next roll equal the first one.
		random.SetState(start);
		Assert.Equal(firstRoll, table.Roll(random));
	}

	[Fact]
	public void ALootTableNameIsRegisteredOnceAndAnEmptyTableIsRefused()
	{
		FLootTableManager manager = new FLootTableManager();
		Assert.True(manager.Load());
		FLootTable items = manager.GetLootTable("Items");
		Assert.NotNull(items);
		Assert.NotNull(manager.GetLootTable("PrizeBox1"));

		FLootTable again = new FLootTable();
		Assert.True(again.LoadXml(Xml("<LootTable Name='Items'><Item Name='A'/></LootTable>")));
		// A second table under a name already taken is refused, and the first table stays
		// registered.
		Assert.False(manager.AddLootTable(again));
		Assert.Same(items, manager.GetLootTable("Items"));

		FLootTable unnamed = new FLootTable();
		Assert.True(unnamed.LoadXml(Xml("<LootTable><Item Name='A'/></LootTable>")));
		// A table with no Name loads but is refused by the manager, and looking up null gives
		// null.
		Assert.False(manager.AddLootTable(unnamed));
		Assert.Null(manager.GetLootTable(null));

		// A table whose only entry has weight 0 has nothing to roll, so LoadXml fails.
		Assert.False(new FLootTable().LoadXml(Xml("<LootTable Name='E'><Item Name='A' Weight='0'/></LootTable>")));
	}

	[Fact]
	public void AFailTipIsANewCopySoALevelsThresholdStaysItsOwn()
	{
		FTip tip = FTipManager.GetFailTip("UseBoosters");
		Assert.Equal(2, tip.FailAttempts);
		tip.FailAttempts = 9;
		// Each call builds a new tip, so setting FailAttempts to 9 on one copy leaves the next
		// copy at 2.
		Assert.Equal(2, FTipManager.GetFailTip("UseBoosters").FailAttempts);
		Assert.Null(FTipManager.GetFailTip("NoSuchTip"));
	}
}
