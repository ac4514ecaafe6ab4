using System;
using UnityEngine;

/// <summary>
/// A button on the meta map (Resources/Data/MetaMap.xml), named after a campaign level or an
/// episode. A level's button shows its number, the stars the player has on it, and whether it is
/// locked or the level to play now; an episode's button stands before the episode's first level
/// and shows a lock until the episode opens. A tap (not a drag of the map) opens the level dialog
/// (FPageMetaMapButtonOverlay) for the button's level: for an episode, its first level.
/// </summary>
public class FMapLevelGridButton : FUIButton
{
	protected const string cLevelElement = "MapLevelButton.png";
	protected const string cCurrentLevelElement = "MapLevelButtonCurrent.png";
	protected const string cLockedLevelElement = "MapLevelButtonLocked.png";
	protected const string cEpisodeElement = "MapEpisodeButton.png";
	protected const string cLockElement = "MetaMapLock.png";
	protected const string cStarsElement = "ScoreStar{0}.png";
	protected const float cStarsOffsetY = -44.0f;
	protected const float cStarsScale = 0.5f;
	protected const float cNumberPointSize = 40.0f;

	/// <summary>How far (stage points) a touch may move between press and release and still be a tap.</summary>
	protected const float cTapSlop = 20.0f;

	protected FLabel mNumber;
	protected FSprite mStars;
	protected FSprite mLock;
	protected Vector2 mPressPosition;

	public FMapLevelGridButton(string name) : base(name)
	{
		SetBackground(cLevelElement);

		mNumber = new FLabel(name + "Number", FLabel.Fonts.DimboBodyStroke, string.Empty);
		mNumber.PointSize = cNumberPointSize;
		AddChild(mNumber);

		mStars = new FSprite(name + "Stars", string.Format(cStarsElement, 1));
		mStars.Position = new Vector2(0.0f, cStarsOffsetY);
		mStars.Scale = cStarsScale;
		AddChild(mStars);

		mLock = new FSprite(name + "Lock", cLockElement);
		AddChild(mLock);

		HandlePress += HandleButtonPress;
		HandleRelease += HandleButtonRelease;
	}

	/// <summary>The episode the button stands for, or null for a level's button.</summary>
	public FCampaignEpisode Episode
	{
		get
		{
			for (int id = 0; FApp.CampaignManager.GetEpisode(id) != null; id++)
			{
				if (FApp.CampaignManager.GetEpisode(id).Name == Name) return FApp.CampaignManager.GetEpisode(id);
			}
			return null;
		}
	}

	/// <summary>
	/// The level the button opens: its own, or the first of its episode (null when the name is
	/// neither a level nor an episode of the campaign).
	/// </summary>
	public FCampaignLevel Level
	{
		get
		{
			FCampaignLevel level = FApp.CampaignManager.GetLevel(Name);
			if (level != null) return level;
			for (int id = 0; FApp.CampaignManager.GetLevel(id) != null; id++)
			{
				level = FApp.CampaignManager.GetLevel(id);
				FCampaignEpisode episode = FApp.CampaignManager.GetEpisode(level.EpisodeID);
				if (episode != null && episode.Name == Name) return level;
			}
			return null;
		}
	}

	/// <summary>An episode's button: the episode is open. A level's: the level and its episode are.</summary>
	public bool IsUnlocked
	{
		get
		{
			FCampaignEpisode episode = Episode;
			if (episode != null) return FApp.PlayerData.IsEpisodeUnlocked(episode.Name);
			episode = FApp.CampaignManager.GetEpisodeForLevel(Name);
			return episode != null && FApp.PlayerData.IsLevelUnlocked(Name) && FApp.PlayerData.IsEpisodeUnlocked(episode.Name);
		}
	}

	/// <summary>A point of the button's space in the stage's space.</summary>
	public Vector2 LocalToStage(Vector2 localPoint)
	{
		return LocalToGlobal(localPoint);
	}

	/// <summary>Shows the player's state of the level or episode: number, stars, lock, look.</summary>
	public override void Refresh()
	{
		base.Refresh();

		bool unlocked = IsUnlocked;
		FCampaignLevel level = FApp.CampaignManager.GetLevel(Name);
		int stars = 0;
		if (level == null)
		{
			SetBackground(cEpisodeElement);
			mNumber.Text = string.Empty;
		}
		else
		{
			if (!unlocked) SetBackground(cLockedLevelElement);
			else if (level.ID == FApp.PlayerData.CurrentLevel) SetBackground(cCurrentLevelElement);
			else SetBackground(cLevelElement);
			mNumber.Text = (level.ID + 1).ToString();
			stars = unlocked ? Mathf.Clamp(level.GetStarCount(), 0, 3) : 0;
		}
		mLock.Visible = !unlocked;
		mStars.Visible = stars > 0;
		if (stars > 0) mStars.SetSprite(string.Format(cStarsElement, stars));
	}

	/// <summary>
	/// Opens the level dialog for the button's level over the page the map is on (and takes it away
	/// with that page when a level starts from it). levelStartDialog: the dialog offers to play;
	/// offset: from the button's centre, where the dialog grows from and shrinks back to;
	/// playSound: the dialog's sound plays.
	/// </summary>
	public void ShowPopup(bool levelStartDialog, Vector2 offset, bool playSound)
	{
		FCampaignLevel level = Level;
		if (level == null)
		{
			return;
		}
		if (playSound)
		{
			FApp.SoundManager.PlaySoundSet("UIMenuRise");
		}

		FPageMetaMapButtonOverlay overlay = new FPageMetaMapButtonOverlay("MetaMapButtonOverlay");
		overlay.LevelName = level.Name;
		overlay.LevelStartDialog = levelStartDialog;
		overlay.Initialize();
		overlay.TransitionOutPosition = LocalToStage(Vector2.zero) + offset;

		FUIPage host = null;
		for (FNode node = Container; node != null && host == null; node = node.Container)
		{
			host = node as FUIPage;
		}
		if (host != null)
		{
			Action<FUIPage> closeWithHost = null;
			closeWithHost = delegate(FUIPage page)
			{
				host.SignalTransitionedOut -= closeWithHost;
				FApp.HUD.RemovePage(overlay);
			};
			host.SignalTransitionedOut += closeWithHost;
			overlay.SignalTransitionedOut += delegate(FUIPage page)
			{
				host.SignalTransitionedOut -= closeWithHost;
			};
		}
		FApp.HUD.PushPage(overlay);
	}

	/// <summary>Shows the state, and lets a drag that begins on the button move the map it is on.</summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		for (FNode node = Container; node != null; node = node.Container)
		{
			FScrollNode scroll = node as FScrollNode;
			if (scroll != null)
			{
				Collider.SetParentContainerCollider(scroll.Collider);
				break;
			}
		}
		Refresh();
	}

	protected void HandleButtonPress(FUIButton button, FTouch touch)
	{
		mPressPosition = touch.Position;
	}

	protected void HandleButtonRelease(FUIButton button, FTouch touch)
	{
		if ((touch.Position - mPressPosition).magnitude > cTapSlop)
		{
			return;
		}
		FApp.SoundManager.PlaySoundSet("UIButton");
		ShowPopup(true, Vector2.zero, false);
	}
}
