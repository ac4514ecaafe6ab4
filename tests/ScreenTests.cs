using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Where the pages put what they show and what a tap there does: the dialogs that scale in, the
/// store's list and a tile of it filled again, the news list, the options' switches and a board
/// wider than the screen's design.
/// </summary>
public class ScreenTests : AppTest
{
	/// <summary>On the pay callback's scene object: keeps the callback billing last answered unpaid.</summary>
	private class BillingAnswers : MonoBehaviour
	{
		public string Unpaid;

		public void Yodo1CallbackFailed(string callback) { Unpaid = callback; }
	}

	/// <summary>Touches at one point, moves the finger by the offset in four steps, lifts; then a second of frames.</summary>
	private static void Drag(Vector2 from, Vector2 offset)
	{
		Input.QueueFrame(new Touch(0, from, TouchPhase.Began));
		for (int i = 1; i <= 4; i++) Input.QueueFrame(new Touch(0, from + offset * (i / 4f), TouchPhase.Moved));
		Input.QueueFrame(new Touch(0, from + offset, TouchPhase.Ended));
		Run(1.0f);
	}

	/// <summary>No node's rect holds another's centre, and each has a size.</summary>
	private static void AssertApart(params FNode[] nodes)
	{
		foreach (FNode a in nodes)
		{
			Assert.True(a.GetScreenRect().width > 0 && a.GetScreenRect().height > 0, a.Name + " has no size");
			foreach (FNode b in nodes)
			{
				Assert.True(a == b || !a.GetScreenRect().Contains(b.GetScreenRect().center), a.Name + " lies over " + b.Name);
			}
		}
	}

	/// <summary>Whether the rect lies within the screen (to half a pixel).</summary>
	private static bool OnScreen(Rect rect)
	{
		return rect.xMin > -0.5f && rect.yMin > -0.5f && rect.xMax < Screen.width + 0.5f && rect.yMax < Screen.height + 0.5f;
	}

	[Fact]
	public void TheRateAppPagesThreeButtonsLieApartOnScreenAndEachClosesIt()
	{
		StartGame();
		FHUD hud = FApp.HUD;
		foreach (string name in new[] { "LaterButton", "NeverButton", "YesButton" })
		{
			hud.PushPage(hud.PageRateApp);
			Run(1.0f);
			List<FNode> buttons = new List<FNode> { hud.GetNodeByName("LaterButton"), hud.GetNodeByName("NeverButton"), hud.GetNodeByName("YesButton") };
			AssertApart(buttons.ToArray());
			foreach (FNode button in buttons) Assert.True(OnScreen(button.GetScreenRect()), button.Name + " is off the screen");

			Tap(hud.GetNodeByName(name));
			Assert.False(hud.PageRateApp.OnStage, name + " left the page open");
			Assert.Same(hud.PageMainMenu, hud.TopPage);
		}
	}

	[Fact]
	public void TheLevelDialogShowsTitleStarsPlayAndCloseApartAndPlayOpensTheObjectives()
	{
		StartGame();
		FHUD hud = FApp.HUD;
		FApp.PlayerData.CurrentLevel = 1; // level 1 played: its dialog shows its stars
		Tap(hud.GetNodeByName("Campaign"));
		Tap(hud.GetNodeByName("Map001"));
		FPageMetaMapButtonOverlay dialog = (FPageMetaMapButtonOverlay)hud.TopPage;

		FNode stars = Named(dialog, "").Find(n => n is FSprite && ((FSprite)n).Element.Name.StartsWith("ScoreStar"));
		AssertApart(hud.GetNodeByName("MMBOTitle"), stars, hud.GetNodeByName("Action"), hud.GetNodeByName("BackButton"));

		Tap(hud.GetNodeByName("Action"));
		Assert.Equal("Map001", FApp.World.Name);
		Assert.True(hud.PageObjectives.OnStage);
	}

	[Fact]
	public void TheStoreListScrollsByADragAndAGoldPouchFurtherDownAsksBillingWhichGrantsNothing()
	{
		StartGame();
		FHUD hud = FApp.HUD;
		// The full game, asked for by the campaign button: billing answers unpaid, then the test's own
		// call pays the very callback it answered, and the map opens.
		BillingAnswers billing = GameObject.Find("zFYodo1PayCallback").AddComponent<BillingAnswers>();
		FApp.PlayerData.Production_Unlock1 = true;
		Tap(hud.GetNodeByName("Campaign"));
		FYodo1PayCallback.Instance.Yodo1CallbackSuccess(billing.Unpaid);
		Run(1.0f);
		Tap(hud.GetNodeByName("StoreButton"));
		Assert.True(hud.PageStore.OnStage);

		// A drag up on the first pack scrolls the list with it.
		FUIScrollList list = hud.PageStore.FindNodeOfType<FUIScrollList>();
		FIAPPack pack = FIAPManager.GetPack("Miniproduction");
		FNode pouch = list.ListItems[FIAPManager.Packs.IndexOf(pack)];
		Assert.False(pouch.Visible);
		float before = pouch.GetScreenRect().y;
		Rect first = list.GetItem(0).GetScreenRect();
		Drag(new Vector2(first.center.x, first.yMax - 20), new Vector2(0, 400));
		Drag(new Vector2(first.center.x, first.yMax - 20), new Vector2(0, 400));
		Assert.Equal(before + 800, pouch.GetScreenRect().y, 1);
		Assert.True(pouch.Visible);

		// Its price asks billing for it, which answers unpaid: no gold.
		Tap(Named(pouch, "StoreItemButton")[0]);
		Assert.Equal(pack.StoreID, billing.Unpaid);
		Assert.Equal(0, FApp.PlayerData.Gold);
	}

	[Fact]
	public void AStoreTileFilledAgainShowsOnlyItsNewItem()
	{
		StartGame();
		Vector2 size = new Vector2(640, 260);
		FStoreItem tile = new FStoreItem();
		tile.Name = "Tile";
		// Locked until level 4, the upgrade shows the checkmark.
		tile.InitializeUpgrade(FUpgradeManager.GetUpgrade("ExtraTurns1"), size);
		FNode panel = Named(tile, "StoreItemPanel")[0];
		Assert.Contains("Checkmark.png", FlowTests.Elements(panel));

		tile.InitializeConsumable(FApp.ConsumableManager.GetConsumableProto("Meteor"), size);
		Assert.Equal(new[] { "ButtonInternal.png", "IconMeteor.png" }, FlowTests.Elements(panel));
		tile.InitializeIAP(FIAPManager.GetPack("Miniproduction"), size);
		Assert.Equal(new[] { "ButtonInternal.png", "PurchaseGold02.png" }, FlowTests.Elements(panel));
	}

	[Fact]
	public void TheNewsDialogListsItsItemsOneUnderTheOther()
	{
		StartGame();
		// A second item besides the one of the data (read on first use).
		FNewsManager.GetNumNewsItems();
		List<FNewsItem> news = (List<FNewsItem>)typeof(FNewsManager).GetField("sItems", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		news.Add(new FNewsItem("Second", "More news.", string.Empty));
		try
		{
			FPageNews page = new FPageNews();
			page.Initialize();
			FApp.HUD.PushPage(page);
			Run(1.0f);

			FUIScrollList list = page.FindNodeOfType<FUIScrollList>();
			Assert.Equal(2, list.GetNumItems());
			Assert.True(list.GetItem(1).Visible);
			Assert.True(list.GetItem(1).GetScreenRect().yMax < list.GetItem(0).GetScreenRect().yMin + 0.5f, "the second item lies under the first");
		}
		finally
		{
			news.RemoveAt(news.Count - 1);
		}
	}

	[Fact]
	public void TappingMusicShowsItOffAndTappingAgainOn()
	{
		StartGame();
		FHUD hud = FApp.HUD;
		Tap(hud.GetNodeByName("Options"));
		FNode music = hud.GetNodeByName("OptionsMusic");
		FNode check = hud.GetNodeByName("OptionsMusicForeground");
		Assert.True(check.Visible);

		Tap(music);
		Assert.False(FApp.SoundManager.MusicOn);
		Assert.False(check.Visible);
		Tap(music);
		Assert.True(FApp.SoundManager.MusicOn);
		Assert.True(check.Visible);
	}

	[Fact]
	public void Level2sEightWideBoardLiesOnTheScreenAndASwapOnItsOuterColumnWorks()
	{
		StartGame();
		FHUD hud = FApp.HUD;
		FApp.PlayerData.CurrentLevel = 1;
		GameTests.PlayLevel("Map002");
		FWorld world = FApp.World;
		Assert.Equal("Map002", world.Name);
		Assert.Equal(8, world.TileMap.Size.x);

		for (int y = 0; y < world.TileMap.Size.y; y++)
		{
			for (int x = 0; x < world.TileMap.Size.x; x++)
			{
				Rect rect = world.TileMap.GetTile(x, y).Visual.GetScreenRect();
				Assert.True(OnScreen(rect), "tile " + x + "," + y + " at " + rect);
			}
		}

		FPlayer player = world.ControlPlayer;
		int turns = player.GetResourceAmount("Turns");
		FTile a, b;
		List<FItem> line = GameTests.FindSwap(true, out a, out b, column: world.TileMap.Size.x - 1);
		GameTests.Drag(a, b);
		for (int frame = 0; frame < 300 && !player.IsWaitingForMove; frame++) EngineLoop.Step(1.0f / 30.0f);
		Assert.Equal(turns - 1, player.GetResourceAmount("Turns"));
		foreach (FItem item in line) Assert.DoesNotContain(item, world.Items);
	}
}
