using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The campaign of Resources/Data/Campaign.xml: &lt;Episode Name="..."&gt; elements in order, each
/// holding its &lt;Level&gt; elements (see FCampaignLevel). Levels are numbered through the whole
/// campaign, so level N+1 follows level N even across episodes; episodes are numbered in order.
/// </summary>
public class FCampaignManager
{
	private const string cAsset = "Data/Campaign";

	protected List<FCampaignEpisode> mEpisodes = new List<FCampaignEpisode>();
	protected List<FCampaignLevel> mLevels = new List<FCampaignLevel>();

	public int NumberLevels { get { return mLevels.Count; } }

	public bool Load()
	{
		return LoadXml(FUtil.LoadXmlAsset(cAsset));
	}

	/// <summary>
	/// Adds the episodes and levels under root; an unnamed or repeated name is skipped (an
	/// episode with its levels). False when root is null.
	/// </summary>
	public bool LoadXml(XmlElement root)
	{
		if (root == null)
		{
			return false;
		}
		foreach (XmlElement episodeElement in root.GetElementsByTagName("Episode"))
		{
			string episodeName = episodeElement.GetAttrib("Name");
			if (!FUtil.Valid(episodeName) || mEpisodes.Exists(e => e.Name == episodeName))
			{
				FLog.LogWarning("FCampaignManager: skipped an episode without a name or named twice: " + episodeName);
				continue;
			}
			int episodeID = mEpisodes.Count;
			mEpisodes.Add(new FCampaignEpisode(episodeName));

			foreach (XmlElement levelElement in episodeElement.GetElementsByTagName("Level"))
			{
				FCampaignLevel level = new FCampaignLevel(mLevels.Count, episodeID, levelElement);
				if (!FUtil.Valid(level.Name) || GetLevel(level.Name) != null)
				{
					FLog.LogWarning("FCampaignManager: skipped a level without a name or named twice: " + level.Name);
					continue;
				}
				mLevels.Add(level);
			}
		}
		return true;
	}

	/// <summary>
	/// The level with this ID, or null when it is out of range.
	/// </summary>
	public FCampaignLevel GetLevel(int id)
	{
		return (id >= 0 && id < mLevels.Count) ? mLevels[id] : null;
	}

	/// <summary>
	/// The level named name, or null (a level played outside the campaign has none).
	/// </summary>
	public FCampaignLevel GetLevel(string name)
	{
		return FUtil.Valid(name) ? mLevels.Find(l => l.Name == name) : null;
	}

	/// <summary>
	/// The episode with this ID, or null when it is out of range.
	/// </summary>
	public FCampaignEpisode GetEpisode(int id)
	{
		return (id >= 0 && id < mEpisodes.Count) ? mEpisodes[id] : null;
	}

	/// <summary>
	/// The episode of the level named levelName, or null when there is no such level.
	/// </summary>
	public FCampaignEpisode GetEpisodeForLevel(string levelName)
	{
		FCampaignLevel level = GetLevel(levelName);
		return level == null ? null : GetEpisode(level.EpisodeID);
	}

	/// <summary>
	/// After level was won: when it is the last level of its episode, the next episode opens
	/// (FPlayerData.UnlockEpisode raises EpisodeUnlockedEvent).
	/// </summary>
	public void CheckForEpisodeAchievements(FCampaignLevel level)
	{
		if (level == null)
		{
			return;
		}
		FCampaignLevel next = GetLevel(level.ID + 1);
		if (next == null || next.EpisodeID == level.EpisodeID)
		{
			return;
		}
		FCampaignEpisode episode = GetEpisode(next.EpisodeID);
		if (episode != null)
		{
			FApp.PlayerData.UnlockEpisode(episode.Name);
		}
	}

	/// <summary>
	/// The player's stars over the whole campaign.
	/// </summary>
	public int GetStarsInCampaign()
	{
		int stars = 0;
		foreach (FCampaignLevel level in mLevels)
		{
			stars += level.GetStarCount();
		}
		return stars;
	}

	/// <summary>
	/// The player's best scores added over the whole campaign.
	/// </summary>
	public long GetScoreForCampaign()
	{
		long score = 0;
		foreach (FCampaignLevel level in mLevels)
		{
			score += FApp.PlayerData.GetLevelScore(level.Name);
		}
		return score;
	}
}
