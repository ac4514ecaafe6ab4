using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// What the player has and has done, kept in the active profile's save file (see FProfileManager):
/// gold, lives (one comes back every cLifeRegenSeconds up to MaximumLives), the furthest level
/// reached, each level's best score and stars, consumables, upgrades, store purchases and the
/// one-time flags. Save() queues a write that FPluginRelay makes on its next update (RealSave).
/// File format: &lt;PlayerData Guid Gold Lives LifeRegenTime CurrentLevel ...&gt; with children
/// &lt;Level Name Score Stars Attempts Wins/&gt;, &lt;Consumable Name Amount/&gt;,
/// &lt;Upgrade Name Unlocked Owned Viewed/&gt;, &lt;Episode Name/&gt;, &lt;Unit Name/&gt;, &lt;Purchase Name/&gt;.
/// </summary>
public class FPlayerData
{
	/// <summary>
	/// What a store pack gives (FIAPPack.Currency).
	/// </summary>
	public enum Currency
	{
		None,
		Gold,
		Lives,
		Consumable,
	}

	/// <summary>
	/// Seconds without a move before a level shows a hint, for levels that do not say.
	/// </summary>
	public const float DefaultHintDelay = 6.0f;

	/// <summary>
	/// How many times the full (darkened) upgrade flow is shown; after that only its short dialog.
	/// </summary>
	public const int MaxNumTimesInFullUpgradeFlow = 2;

	/// <summary>
	/// The turns that buying more turns on the out-of-turns page gives.
	/// </summary>
	public const int TempRefillTurnsAmount = 5;

	protected const int cMaximumLives = 5;
	protected const int cLifeRegenSeconds = 30 * 60;
	protected const string cRootName = "PlayerData";

	/// <summary>
	/// A level's record: best score, stars of that score, attempts and wins.
	/// </summary>
	protected class LevelRecord
	{
		public int Score;
		public int Stars;
		public FLevelInfo Info = new FLevelInfo();
	}

	/// <summary>
	/// An upgrade's record: made available (by a level, or the forced flow), bought, seen.
	/// </summary>
	protected class UpgradeRecord
	{
		public bool Unlocked;
		public bool Owned;
		public bool Viewed;
	}

	protected FSaveFile mSaveFile;

	protected string mGuid;
	protected int mGold;
	protected int mLives = cMaximumLives;
	protected DateTime mLifeRegenTime = DateTime.MinValue;
	protected int mCurrentLevel;
	protected Dictionary<string, LevelRecord> mLevels = new Dictionary<string, LevelRecord>();
	protected Dictionary<string, int> mConsumables = new Dictionary<string, int>();
	protected Dictionary<string, UpgradeRecord> mUpgrades = new Dictionary<string, UpgradeRecord>();
	protected HashSet<string> mEpisodes = new HashSet<string>();
	protected HashSet<string> mUnits = new HashSet<string>();
	protected HashSet<string> mPurchases = new HashSet<string>();
	protected bool mStarterPackOffered;

	public event Action PlayerGoldChangedEvent;
	public event Action PlayerLivesChangedEvent;
	public event Action LevelsUnlockedChangedEvent;
	public event Action UpgradesOwnedChangedEvent;
	protected Action mEpisodeUnlocked;
	protected bool mEpisodeUnlockUnheard;

	/// <summary>
	/// An episode opened. One opened while nobody listened (the map is off stage during play) reaches
	/// the next listener as it subscribes (the map, when it is next shown).
	/// </summary>
	public event Action EpisodeUnlockedEvent
	{
		add
		{
			mEpisodeUnlocked += value;
			if (mEpisodeUnlockUnheard)
			{
				mEpisodeUnlockUnheard = false;
				value();
			}
		}
		remove { mEpisodeUnlocked -= value; }
	}
	public event Action ConsumablesChangedEvent;

	/// <summary>
	/// Reads the player data of the profile file filename (under Application.persistentDataPath);
	/// a new player when there is none.
	/// </summary>
	public FPlayerData(string filename)
	{
		mSaveFile = new FSaveFile(filename, false, true, true, true, null, cRootName);
		mSaveFile.Load();
		XmlElement root = null;
		if (mSaveFile.DataAsUTF8String != null)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(mSaveFile.DataAsUTF8String);
				root = doc.DocumentElement;
			}
			catch (XmlException e)
			{
				FLog.LogWarning("FPlayerData: " + filename + " is unreadable, starting afresh: " + e.Message);
			}
		}
		if (root != null)
		{
			ReadXml(root);
		}
		if (!FUtil.Valid(mGuid))
		{
			mGuid = Guid.NewGuid().ToString("N");
			NeedSave = true;
		}
	}

	#region Saving

	/// <summary>
	/// Save() was called since the last RealSave.
	/// </summary>
	public bool QueuedSave { get; protected set; }

	/// <summary>
	/// Something changed on its own (a life came back, a purchase arrived, a new player) since the
	/// last RealSave.
	/// </summary>
	public bool NeedSave { get; protected set; }

	/// <summary>
	/// Asks for a save; it is written on the next update (several calls in a frame write once).
	/// </summary>
	public void Save()
	{
		QueuedSave = true;
	}

	/// <summary>
	/// Writes the data now: to the profile's file, or, given a path, to that file (an export; the
	/// pending save is left pending).
	/// </summary>
	public void RealSave(string path = null)
	{
		XmlElement root = ToXml();
		if (path == null)
		{
			mSaveFile.Save(root);
			QueuedSave = false;
			NeedSave = false;
		}
		else
		{
			new FSaveFile(path, false, true, false, false, null, cRootName).Save(root);
		}
	}

	/// <summary>
	/// Starts the player over (gold, lives, levels, consumables, upgrades, flags, switches on), keeping only what
	/// was bought with money: the store purchases and the full game unlock.
	/// </summary>
	public void ClearAllExceptPurchases()
	{
		mGold = 0;
		mLives = cMaximumLives;
		mLifeRegenTime = DateTime.MinValue;
		mCurrentLevel = 0;
		mLevels.Clear();
		mConsumables.Clear();
		mUpgrades.Clear();
		mEpisodes.Clear();
		mUnits.Clear();
		mStarterPackOffered = false;
		NumTimesInUpgradeFlow = 0;
		TaughtPrizeBox = false;
		Acquisition_award = false;
		MusicOn = SoundOn = true;
		Raise(PlayerGoldChangedEvent);
		Raise(PlayerLivesChangedEvent);
		Raise(LevelsUnlockedChangedEvent);
		Raise(UpgradesOwnedChangedEvent);
		Raise(ConsumablesChangedEvent);
	}

	#endregion

	/// <summary>
	/// The player's own ID, made once.
	/// </summary>
	public string PlayerGuid { get { return mGuid; } }

	/// <summary>
	/// The full game is bought (the unlock offered after level 4). Only the billing's paid answer
	/// sets it (FYodo1PayCallback).
	/// </summary>
	public bool Production_Unlock { get; set; }

	/// <summary>
	/// The unlock was offered and not bought: the campaign button asks for it again.
	/// </summary>
	public bool Production_Unlock1 { get; set; }

	public bool TaughtPrizeBox { get; set; }

	/// <summary>
	/// The consumables given on reaching level 8 have been given.
	/// </summary>
	public bool Acquisition_award { get; set; }

	/// <summary>
	/// How many times the full upgrade flow was shown (see MaxNumTimesInFullUpgradeFlow).
	/// </summary>
	public int NumTimesInUpgradeFlow { get; set; }

	/// <summary>
	/// The player's music and sound switches (the options page sets them; FApp gives them to the sound manager).
	/// </summary>
	public bool MusicOn { get; set; } = true;
	public bool SoundOn { get; set; } = true;

	#region Gold

	public int Gold { get { return mGold; } }

	/// <summary>
	/// Adds amount gold (nothing when it is not positive).
	/// </summary>
	public void EarnGold(int amount)
	{
		if (amount <= 0)
		{
			return;
		}
		mGold += amount;
		Raise(PlayerGoldChangedEvent);
	}

	/// <summary>
	/// Takes amount gold; false, taking none, when the player has less.
	/// </summary>
	public bool SpendGold(int amount)
	{
		if (amount < 0 || amount > mGold)
		{
			return false;
		}
		mGold -= amount;
		Raise(PlayerGoldChangedEvent);
		return true;
	}

	#endregion

	#region Lives

	public int MaximumLives { get { return cMaximumLives; } }

	/// <summary>
	/// The lives the player has, counting those that have come back by now.
	/// </summary>
	public int Lives
	{
		get
		{
			RegenerateLives();
			return mLives;
		}
	}

	/// <summary>
	/// When the next life comes back; DateTime.MinValue when the lives are full.
	/// </summary>
	public DateTime LifeRegenTime
	{
		get
		{
			RegenerateLives();
			return mLifeRegenTime;
		}
	}

	/// <summary>
	/// Seconds until the next life comes back (rounded up); 0 when the lives are full.
	/// </summary>
	public int SecondsToNextLife()
	{
		RegenerateLives();
		if (mLifeRegenTime == DateTime.MinValue)
		{
			return 0;
		}
		return Math.Max(1, (int)Math.Ceiling((mLifeRegenTime - Now).TotalSeconds));
	}

	/// <summary>
	/// Takes a life to play a level; false, taking none, when there is none. The first life taken
	/// from full lives starts the clock for its return.
	/// </summary>
	public bool UseLife(bool save)
	{
		RegenerateLives();
		if (mLives <= 0)
		{
			return false;
		}
		--mLives;
		if (mLifeRegenTime == DateTime.MinValue)
		{
			mLifeRegenTime = Now.AddSeconds(cLifeRegenSeconds);
		}
		Raise(PlayerLivesChangedEvent);
		if (save)
		{
			Save();
		}
		return true;
	}

	/// <summary>
	/// Gives back count lives (a won level, a level left on its first round, a bought pack), up to
	/// MaximumLives; at the maximum the clock stops.
	/// </summary>
	public void AddLife(int count)
	{
		RegenerateLives();
		if (count <= 0)
		{
			return;
		}
		mLives = Math.Min(cMaximumLives, mLives + count);
		if (mLives >= cMaximumLives)
		{
			mLifeRegenTime = DateTime.MinValue;
		}
		Raise(PlayerLivesChangedEvent);
	}

	/// <summary>
	/// The time now (a test's subclass may set it).
	/// </summary>
	protected virtual DateTime Now { get { return DateTime.Now; } }

	/// <summary>
	/// Gives the lives whose time has come, one every cLifeRegenSeconds; a return time further
	/// away than one period (the clock was set back) is brought back to one period from now.
	/// </summary>
	protected void RegenerateLives()
	{
		if (mLives >= cMaximumLives)
		{
			mLifeRegenTime = DateTime.MinValue;
			return;
		}
		DateTime now = Now;
		if (mLifeRegenTime == DateTime.MinValue || mLifeRegenTime > now.AddSeconds(cLifeRegenSeconds))
		{
			mLifeRegenTime = now.AddSeconds(cLifeRegenSeconds);
			NeedSave = true;
			return;
		}
		int gained = 0;
		while (mLives < cMaximumLives && now >= mLifeRegenTime)
		{
			++mLives;
			++gained;
			mLifeRegenTime = mLifeRegenTime.AddSeconds(cLifeRegenSeconds);
		}
		if (gained > 0)
		{
			if (mLives >= cMaximumLives)
			{
				mLifeRegenTime = DateTime.MinValue;
			}
			NeedSave = true;
			Raise(PlayerLivesChangedEvent);
		}
	}

	#endregion

	#region Levels

	/// <summary>
	/// The ID of the furthest campaign level the player may play.
	/// </summary>
	public int CurrentLevel
	{
		get
		{
			return mCurrentLevel;
		}
		set
		{
			int level = Math.Max(0, value);
			if (level != mCurrentLevel)
			{
				mCurrentLevel = level;
				Raise(LevelsUnlockedChangedEvent);
			}
		}
	}

	/// <summary>
	/// The stars of all levels.
	/// </summary>
	public int Stars
	{
		get
		{
			int stars = 0;
			foreach (LevelRecord record in mLevels.Values)
			{
				stars += record.Stars;
			}
			return stars;
		}
	}

	/// <summary>
	/// A campaign level up to CurrentLevel.
	/// </summary>
	public bool IsLevelUnlocked(string levelName)
	{
		FCampaignLevel level = FApp.CampaignManager.GetLevel(levelName);
		return level != null && level.ID <= mCurrentLevel;
	}

	public int GetLevelScore(string levelName)
	{
		LevelRecord record = GetLevelRecord(levelName, false);
		return record == null ? 0 : record.Score;
	}

	public int GetLevelStars(string levelName)
	{
		LevelRecord record = GetLevelRecord(levelName, false);
		return record == null ? 0 : record.Stars;
	}

	/// <summary>
	/// Keeps score as the level's best, with the stars it earns in the campaign; returns the number
	/// of stars newly reached (0 when it is no new best: nothing changes).
	/// </summary>
	public int SetLevelScore(string levelName, int score)
	{
		LevelRecord record = GetLevelRecord(levelName, true);
		if (record == null || score <= record.Score)
		{
			return 0;
		}
		int stars = record.Stars;
		record.Score = score;
		FCampaignLevel level = FApp.CampaignManager.GetLevel(levelName);
		if (level != null)
		{
			record.Stars = Math.Max(record.Stars, level.ComputeStarCountForScore(score));
		}
		return record.Stars - stars;
	}

	/// <summary>
	/// The level's attempts and wins; with create, a new record when it has none, else null.
	/// </summary>
	public FLevelInfo GetLevelInfo(string levelName, bool create)
	{
		LevelRecord record = GetLevelRecord(levelName, create);
		return record == null ? null : record.Info;
	}

	/// <summary>
	/// Counts one play of the level (past its first round), and a win.
	/// </summary>
	public void AddLevelAttempt(string levelName, bool win)
	{
		FLevelInfo info = GetLevelInfo(levelName, true);
		if (info == null)
		{
			return;
		}
		++info.Attempts;
		if (win)
		{
			++info.Wins;
		}
	}

	protected LevelRecord GetLevelRecord(string levelName, bool create)
	{
		if (!FUtil.Valid(levelName))
		{
			return null;
		}
		LevelRecord record;
		if (!mLevels.TryGetValue(levelName, out record) && create)
		{
			record = new LevelRecord();
			mLevels.Add(levelName, record);
		}
		return record;
	}

	#endregion

	#region Episodes and units

	/// <summary>
	/// The campaign's first episode is always open; the others once UnlockEpisode opened them.
	/// </summary>
	public bool IsEpisodeUnlocked(string episodeName)
	{
		if (mEpisodes.Contains(episodeName))
		{
			return true;
		}
		FCampaignEpisode first = FApp.CampaignManager.GetEpisode(0);
		return first != null && first.Name == episodeName;
	}

	/// <summary>
	/// Opens the episode; true (and the event) only when it was closed.
	/// </summary>
	public bool UnlockEpisode(string episodeName)
	{
		if (!FUtil.Valid(episodeName) || IsEpisodeUnlocked(episodeName))
		{
			return false;
		}
		mEpisodes.Add(episodeName);
		mEpisodeUnlockUnheard = mEpisodeUnlocked == null;
		Raise(mEpisodeUnlocked);
		return true;
	}

	/// <summary>
	/// An item type a won level has made available (e.g. the prize box).
	/// </summary>
	public bool IsUnitUnlocked(string itemTypeName)
	{
		return mUnits.Contains(itemTypeName);
	}

	public void UnlockUnit(string itemTypeName)
	{
		if (FUtil.Valid(itemTypeName))
		{
			mUnits.Add(itemTypeName);
		}
	}

	#endregion

	#region Consumables

	public int GetConsumableAmount(string name)
	{
		int amount;
		return (name != null && mConsumables.TryGetValue(name, out amount)) ? amount : 0;
	}

	public int GetTotalConsumableAmount()
	{
		int total = 0;
		foreach (int amount in mConsumables.Values)
		{
			total += amount;
		}
		return total;
	}

	/// <summary>
	/// Adds amount of the consumable (a negative amount uses some; the stock never goes below 0).
	/// Every change raises ConsumablesChangedEvent, so what shows the stock shows it, whatever
	/// notify says; save queues a save.
	/// </summary>
	public void AddConsumable(string name, int amount, bool notify, bool save)
	{
		if (!FUtil.Valid(name) || amount == 0)
		{
			return;
		}
		mConsumables[name] = Math.Max(0, GetConsumableAmount(name) + amount);
		Raise(ConsumablesChangedEvent);
		if (save)
		{
			Save();
		}
	}

	#endregion

	#region Upgrades

	public bool IsUpgradeOwned(string name)
	{
		UpgradeRecord record;
		return name != null && mUpgrades.TryGetValue(name, out record) && record.Owned;
	}

	public bool IsUpgradeUnlocked(string name)
	{
		UpgradeRecord record;
		return name != null && mUpgrades.TryGetValue(name, out record) && record.Unlocked;
	}

	public bool IsUpgradeViewed(string name)
	{
		UpgradeRecord record;
		return name != null && mUpgrades.TryGetValue(name, out record) && record.Viewed;
	}

	/// <summary>
	/// Makes the upgrade available to buy.
	/// </summary>
	public void UnlockUpgrade(string name)
	{
		UpgradeRecord record = GetUpgradeRecord(name);
		if (record != null && !record.Unlocked)
		{
			record.Unlocked = true;
			Raise(UpgradesOwnedChangedEvent);
		}
	}

	/// <summary>
	/// Records the upgrade as bought (the gold is taken by FUpgrade.Purchase).
	/// </summary>
	public void OwnUpgrade(string name)
	{
		UpgradeRecord record = GetUpgradeRecord(name);
		if (record != null && !record.Owned)
		{
			record.Unlocked = true;
			record.Owned = true;
			Raise(UpgradesOwnedChangedEvent);
		}
	}

	/// <summary>
	/// The upgrade has been shown to the player: it is no longer marked new.
	/// </summary>
	public void MakeUpgradeViewed(string name)
	{
		UpgradeRecord record = GetUpgradeRecord(name);
		if (record != null)
		{
			record.Viewed = true;
		}
	}

	public int GetUpgradesOwnedCount()
	{
		int count = 0;
		foreach (UpgradeRecord record in mUpgrades.Values)
		{
			if (record.Owned)
			{
				++count;
			}
		}
		return count;
	}

	protected UpgradeRecord GetUpgradeRecord(string name)
	{
		if (!FUtil.Valid(name))
		{
			return null;
		}
		UpgradeRecord record;
		if (!mUpgrades.TryGetValue(name, out record))
		{
			record = new UpgradeRecord();
			mUpgrades.Add(name, record);
		}
		return record;
	}

	#endregion

	#region Purchases

	/// <summary>
	/// A single-purchase store pack has been bought.
	/// </summary>
	public bool HasPurchasedNonConsumableIAP(string packName)
	{
		return packName != null && mPurchases.Contains(packName);
	}

	/// <summary>
	/// Records a bought single-purchase pack (FIAPPack.Apply, after the billing answered paid).
	/// </summary>
	public void AddNonConsumableIAP(string packName)
	{
		if (FUtil.Valid(packName) && mPurchases.Add(packName))
		{
			NeedSave = true;
		}
	}

	/// <summary>
	/// Offers the starter pack once, after the first level is won, when purchases are on and the
	/// pack is not bought: opens its purchase page. True when it was offered now (the map then
	/// holds its own popups back).
	/// </summary>
	public bool CheckForStarterPack()
	{
		if (mStarterPackOffered || mCurrentLevel < 1 || !Production_Unlock)
		{
			return false;
		}
		FIAPPack pack = FIAPManager.GetPack(FIAPManager.cStarterPackName);
		if (pack == null || HasPurchasedNonConsumableIAP(pack.Name))
		{
			return false;
		}
		mStarterPackOffered = true;
		Save();
		FApp.HUD.PagePurchaseItem.SetStoreItemIAP(pack);
		FApp.HUD.PushPage(FApp.HUD.PagePurchaseItem);
		return true;
	}

	#endregion

	protected static void Raise(Action handler)
	{
		if (handler != null)
		{
			handler();
		}
	}

	#region XML

	protected void ReadXml(XmlElement root)
	{
		mGuid = root.GetAttrib("Guid", string.Empty);
		mGold = Math.Max(0, root.GetAttrib("Gold", 0));
		mLives = Mathf.Clamp(root.GetAttrib("Lives", cMaximumLives), 0, cMaximumLives);
		string regen = root.GetAttrib("LifeRegenTime", string.Empty);
		mLifeRegenTime = FUtil.Valid(regen) ? XmlConvert.ToDateTime(regen, XmlDateTimeSerializationMode.Local) : DateTime.MinValue;
		mCurrentLevel = Math.Max(0, root.GetAttrib("CurrentLevel", 0));
		NumTimesInUpgradeFlow = root.GetAttrib("NumTimesInUpgradeFlow", 0);
		TaughtPrizeBox = root.GetAttrib("TaughtPrizeBox", false);
		Acquisition_award = root.GetAttrib("AcquisitionAward", false);
		Production_Unlock = root.GetAttrib("ProductionUnlock", false);
		Production_Unlock1 = root.GetAttrib("ProductionUnlock1", false);
		mStarterPackOffered = root.GetAttrib("StarterPackOffered", false);
		MusicOn = root.GetAttrib("MusicOn", true);
		SoundOn = root.GetAttrib("SoundOn", true);

		foreach (XmlNode node in root.ChildNodes)
		{
			XmlElement element = node as XmlElement;
			if (element == null)
			{
				continue;
			}
			string name = element.GetAttrib("Name", string.Empty);
			if (!FUtil.Valid(name))
			{
				continue;
			}
			switch (element.Name)
			{
			case "Level":
				LevelRecord level = GetLevelRecord(name, true);
				level.Score = element.GetAttrib("Score", 0);
				level.Stars = element.GetAttrib("Stars", 0);
				level.Info.Attempts = element.GetAttrib("Attempts", 0);
				level.Info.Wins = element.GetAttrib("Wins", 0);
				break;
			case "Consumable":
				mConsumables[name] = Math.Max(0, element.GetAttrib("Amount", 0));
				break;
			case "Upgrade":
				UpgradeRecord upgrade = GetUpgradeRecord(name);
				upgrade.Unlocked = element.GetAttrib("Unlocked", false);
				upgrade.Owned = element.GetAttrib("Owned", false);
				upgrade.Viewed = element.GetAttrib("Viewed", false);
				break;
			case "Episode":
				mEpisodes.Add(name);
				break;
			case "Unit":
				mUnits.Add(name);
				break;
			case "Purchase":
				mPurchases.Add(name);
				break;
			}
		}
	}

	protected XmlElement ToXml()
	{
		XmlElement root = new XmlDocument().CreateElement(cRootName);
		root.OwnerDocument.AppendChild(root);
		root.SetAttribute("Guid", mGuid);
		root.SetAttribute("Gold", mGold.ToString());
		root.SetAttribute("Lives", mLives.ToString());
		if (mLifeRegenTime != DateTime.MinValue)
		{
			root.SetAttribute("LifeRegenTime", XmlConvert.ToString(mLifeRegenTime, XmlDateTimeSerializationMode.Local));
		}
		root.SetAttribute("CurrentLevel", mCurrentLevel.ToString());
		root.SetAttribute("NumTimesInUpgradeFlow", NumTimesInUpgradeFlow.ToString());
		root.SetAttribute("TaughtPrizeBox", TaughtPrizeBox.ToString());
		root.SetAttribute("AcquisitionAward", Acquisition_award.ToString());
		root.SetAttribute("ProductionUnlock", Production_Unlock.ToString());
		root.SetAttribute("ProductionUnlock1", Production_Unlock1.ToString());
		root.SetAttribute("StarterPackOffered", mStarterPackOffered.ToString());
		root.SetAttribute("MusicOn", MusicOn.ToString());
		root.SetAttribute("SoundOn", SoundOn.ToString());

		foreach (KeyValuePair<string, LevelRecord> pair in mLevels)
		{
			XmlElement element = AddNamed(root, "Level", pair.Key);
			element.SetAttribute("Score", pair.Value.Score.ToString());
			element.SetAttribute("Stars", pair.Value.Stars.ToString());
			element.SetAttribute("Attempts", pair.Value.Info.Attempts.ToString());
			element.SetAttribute("Wins", pair.Value.Info.Wins.ToString());
		}
		foreach (KeyValuePair<string, int> pair in mConsumables)
		{
			AddNamed(root, "Consumable", pair.Key).SetAttribute("Amount", pair.Value.ToString());
		}
		foreach (KeyValuePair<string, UpgradeRecord> pair in mUpgrades)
		{
			XmlElement element = AddNamed(root, "Upgrade", pair.Key);
			element.SetAttribute("Unlocked", pair.Value.Unlocked.ToString());
			element.SetAttribute("Owned", pair.Value.Owned.ToString());
			element.SetAttribute("Viewed", pair.Value.Viewed.ToString());
		}
		foreach (string name in mEpisodes)
		{
			AddNamed(root, "Episode", name);
		}
		foreach (string name in mUnits)
		{
			AddNamed(root, "Unit", name);
		}
		foreach (string name in mPurchases)
		{
			AddNamed(root, "Purchase", name);
		}
		return root;
	}

	protected static XmlElement AddNamed(XmlElement parent, string tag, string name)
	{
		XmlElement element = parent.OwnerDocument.CreateElement(tag);
		element.SetAttribute("Name", name);
		parent.AppendChild(element);
		return element;
	}

	#endregion
}
