using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// A level of the campaign, as read from a &lt;Level&gt; of Resources/Data/Campaign.xml:
/// &lt;Level Name="Map001" RequiresLife="true" UnlockUpgrade="..." UnlockItemType="..."&gt;&lt;Star Score="1000" Gold="10"/&gt;...
/// Its ID is its place in the whole campaign (0 first); each Star is a score to reach, in rising
/// order, and the gold its medal pays. Its name on screen is "Level.&lt;Name&gt;.VisibleName".
/// </summary>
public class FCampaignLevel
{
	protected List<int> mStarScores = new List<int>();
	protected List<int> mStarGold = new List<int>();
	protected string mUnlockUpgrade;
	protected string mUnlockItemType;

	public int ID { get; protected set; }

	public string Name { get; protected set; }

	/// <summary>
	/// The ID of the episode the level belongs to.
	/// </summary>
	public int EpisodeID { get; protected set; }

	/// <summary>
	/// Playing it costs a life.
	/// </summary>
	public bool RequiresLife { get; protected set; }

	public string VisibleName
	{
		get { return FLoc.GetString("Level." + Name + ".VisibleName"); }
	}

	public FCampaignLevel(int id, int episodeID, XmlElement element)
	{
		ID = id;
		EpisodeID = episodeID;
		Name = element.GetAttrib("Name", string.Empty);
		RequiresLife = element.GetAttrib("RequiresLife", true);
		mUnlockUpgrade = element.GetAttrib("UnlockUpgrade", string.Empty);
		mUnlockItemType = element.GetAttrib("UnlockItemType", string.Empty);
		foreach (XmlElement star in element.GetElementsByTagName("Star"))
		{
			mStarScores.Add(star.GetAttrib("Score", 0));
			mStarGold.Add(star.GetAttrib("Gold", 0));
		}
	}

	/// <summary>
	/// How many of the level's stars score reaches.
	/// </summary>
	public int ComputeStarCountForScore(int score)
	{
		int stars = 0;
		while (stars < mStarScores.Count && score >= mStarScores[stars])
		{
			++stars;
		}
		return stars;
	}

	/// <summary>
	/// The medal gold of the stars after the first fromStars, up to toStars: what newly reaching
	/// them pays.
	/// </summary>
	public int CalculateBonusGold(int fromStars, int toStars)
	{
		int gold = 0;
		for (int i = Math.Max(0, fromStars); i < toStars && i < mStarGold.Count; ++i)
		{
			gold += mStarGold[i];
		}
		return gold;
	}

	/// <summary>
	/// The upgrade that winning the level makes available, or null when it gives none.
	/// </summary>
	public FUpgrade GetUnlockUpgrade()
	{
		return FUpgradeManager.GetUpgrade(mUnlockUpgrade);
	}

	/// <summary>
	/// The item type that winning the level makes available (e.g. the prize box), or null.
	/// </summary>
	public FItemType GetUnlockItemType()
	{
		return FUtil.Valid(mUnlockItemType) ? FApp.ItemTypeManager.GetDefaultType(mUnlockItemType) : null;
	}

	/// <summary>
	/// The player's stars on this level (those of the best score).
	/// </summary>
	public int GetStarCount()
	{
		return FApp.PlayerData.GetLevelStars(Name);
	}

	/// <summary>
	/// What winning the level gives for good: its item type becomes available in play and its
	/// upgrade can be bought.
	/// </summary>
	public void ApplyWinEffects()
	{
		if (FUtil.Valid(mUnlockItemType))
		{
			FApp.PlayerData.UnlockUnit(mUnlockItemType);
		}
		FUpgrade upgrade = GetUnlockUpgrade();
		if (upgrade != null)
		{
			upgrade.Unlock();
		}
	}
}
