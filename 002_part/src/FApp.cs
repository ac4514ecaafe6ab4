using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The start class, put on the scene's object. On start it makes the stages (the world under the
/// interface), loads the game's data into its managers, the active profile's player data, the
/// plug-in relay and the billing callback, then the HUD with its pages, shows the main menu and
/// tells the relay it is ready for URLs. Everything else reaches the managers, the player's data,
/// the HUD and the level in play through its statics.
/// </summary>
public class FApp : MonoBehaviour
{
	/// <summary>The user's config file (under Application.persistentDataPath) read by FConfig.</summary>
	public const string cUserConfigFilename = "UserConfig.xml";

	public static FApp Instance { get; protected set; }
	public static FHUD HUD { get; protected set; }
	/// <summary>The level in play; set by the world itself when it wakes, cleared by DestroyWorld.</summary>
	public static FWorld World { get; set; }
	public static FPlayerData PlayerData { get; protected set; }
	public static FPlayerCiv PlayerCiv { get; protected set; }
	public static FSoundManager SoundManager { get; protected set; }
	public static FCampaignManager CampaignManager { get; protected set; }
	public static FItemTypeManager ItemTypeManager { get; protected set; }
	public static FConsumableManager ConsumableManager { get; protected set; }
	public static FResourceManager ResourceManager { get; protected set; }
	public static FLootTableManager LootTableManager { get; protected set; }
	public static FAgeManager AgeManager { get; protected set; }
	public static FTerrainTypeManager TerrainTypeManager { get; protected set; }

	/// <summary>The name of the level last started, so it can be replayed after its world is gone.</summary>
	public static string LastLevelName { get; protected set; }

	public static string UserConfigFilename { get { return cUserConfigFilename; } }

	/// <summary>Names of the events tracked so far, with their counts.</summary>
	protected static Dictionary<string, int> sTrackedEvents = new Dictionary<string, int>();

	private void Awake()
	{
		Instance = this;
		HUD = null;
		PlayerData = null;
		World = null;
		LastLevelName = null;
		sTrackedEvents.Clear();
	}

	private void Start()
	{
		// The world's stage is made first so it draws under the interface.
		Futile.GetStage("World");
		Futile.GetStage("UI");

		FConfig.Load(UserConfigFilename);

		SoundManager = new FSoundManager();
		LoadManagers();

		// The profile list is read once a process (a second read would add the same profiles again).
		if (FProfileManager.Profiles.Count == 0)
		{
			FProfileManager.Init();
		}
		ReloadPlayerData();

		FPluginRelay.Init();
		FYodo1PayCallback.Init();

		HUD = new FHUD();
		HUD.PushPage(HUD.PageMainMenu);

		FPluginRelay.Instance.AppInitComplete();
	}

	/// <summary>The device's back key (the engine's Escape) goes to the page on top.</summary>
	private void Update()
	{
		if (HUD != null && Input.GetKeyDown(KeyCode.Escape))
		{
			HUD.HandleAndroidBackButton();
		}
	}

	/// <summary>The game's data, each manager from its file under Resources/Data.</summary>
	protected static void LoadManagers()
	{
		ResourceManager = new FResourceManager();
		Check(ResourceManager.Load(), "resources");
		AgeManager = new FAgeManager();
		Check(AgeManager.Load(), "ages");
		TerrainTypeManager = new FTerrainTypeManager();
		Check(TerrainTypeManager.Load(), "terrain types");
		ItemTypeManager = new FItemTypeManager();
		Check(ItemTypeManager.Load(), "item types");
		LootTableManager = new FLootTableManager();
		Check(LootTableManager.Load(), "loot tables");
		ConsumableManager = new FConsumableManager();
		Check(ConsumableManager.Load(), "consumables");
		CampaignManager = new FCampaignManager();
		Check(CampaignManager.Load(), "campaign");
	}

	protected static void Check(bool loaded, string what)
	{
		if (!loaded)
		{
			Debug.LogError("FApp: the " + what + " data did not load");
		}
	}

	/// <summary>
	/// The active profile's player data, read again (on start, and when the profile changes: what the
	/// previous profile had is written out first); its music and sound switches go to the sound manager.
	/// </summary>
	public static void ReloadPlayerData()
	{
		if (PlayerData != null)
		{
			PlayerData.RealSave();
		}
		PlayerData = new FPlayerData(FProfileManager.ActiveProfile.Filename);
		SoundManager.MusicOn = PlayerData.MusicOn;
		SoundManager.SoundOn = PlayerData.SoundOn;
		PlayerCiv = new FPlayerCiv();
		if (HUD != null)
		{
			HUD.RefreshPages();
		}
	}

	/// <summary>Starts the campaign level with that ID (see StartLevel(FCampaignLevel)).</summary>
	public static bool StartLevel(int levelID)
	{
		return StartLevel(CampaignManager.GetLevel(levelID));
	}

	/// <summary>
	/// Starts a campaign level: a level that costs a life takes one first, and without one nothing
	/// starts (the player is told, or offered lives when purchases are on). Then the level's world is
	/// made (see LoadWorld). The caller pushes the game page when this returns true.
	/// </summary>
	public static bool StartLevel(FCampaignLevel level)
	{
		if (level == null)
		{
			return false;
		}

		if (level.RequiresLife && !PlayerData.UseLife(true))
		{
			if (!PlayerData.Production_Unlock)
			{
				HUD.OpenOkDialog(FLoc.GetString("YODO1.NoPay.Lives.Title"), FLoc.Format("YODO1.NoPay"), null, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Fade);
			}
			else
			{
				FIAPPack pack = FIAPManager.GetPack("Storelives");
				if (pack != null)
				{
					HUD.PagePurchaseItem.SetStoreItemIAP(pack);
					HUD.PushPage(HUD.PagePurchaseItem);
				}
			}
			return false;
		}

		return LoadWorld(level.Name);
	}

	/// <summary>
	/// Makes the world object of a level and loads its map (Maps/&lt;levelName&gt;); the level becomes
	/// LastLevelName. No life is taken here (replays take it before). A level
	/// whose map does not load leaves no world and returns false.
	/// </summary>
	public static bool LoadWorld(string levelName)
	{
		if (World != null)
		{
			DestroyWorld();
		}

		GameObject worldObject = new GameObject("World");
		FWorld world = worldObject.AddComponent<FWorld>();
		if (!world.Initialize(levelName))
		{
			Debug.LogError("FApp: level " + levelName + " did not load");
			World = null;
			Object.Destroy(worldObject);
			return false;
		}

		LastLevelName = levelName;
		return true;
	}

	/// <summary>Removes the level in play: its world object and everything it put on the stage.</summary>
	public static void DestroyWorld()
	{
		if (World == null)
		{
			return;
		}
		FWorld world = World;
		World = null;
		FStage stage = Futile.GetStage("World");
		while (stage.ChildCount > 0)
		{
			stage.GetChildAt(stage.ChildCount - 1).RemoveFromContainer();
		}
		Object.Destroy(world.gameObject);
	}

	/// <summary>The app goes to the background: what the player has is written out now.</summary>
	public static void WillResignActive()
	{
		if (PlayerData != null)
		{
			PlayerData.RealSave();
		}
	}

	/// <summary>The app is back: the config is read again and the pages show what time changed (lives).</summary>
	public static void DidBecomeActive()
	{
		FConfig.Load(UserConfigFilename);
		if (HUD != null)
		{
			HUD.RefreshPages();
		}
	}

	/// <summary>The user's config file was edited and saved: its switches are read again.</summary>
	public static void ConfigSaved()
	{
		FConfig.Load(UserConfigFilename);
	}

	/// <summary>Counts an analytics event (the analytics service is not part of this build) and logs it.</summary>
	public static void TrackEvent(string eventName)
	{
		int count;
		sTrackedEvents.TryGetValue(eventName, out count);
		sTrackedEvents[eventName] = count + 1;
		FLog.Log("Event: " + eventName);
	}

	/// <summary>Whether the game's server can be reached.</summary>
	public static bool IsInternetReachable()
	{
		return FComboServer.IsReachable;
	}

	/// <summary>
	/// Called where the main menu and the meta map come on screen: the place where the publisher's
	/// cross-promotion (of its other apps) is offered.
	/// </summary>
	public static void IddictionPromoHack()
	{
		FAdManager.ShowCrossPromotion();
	}
}
