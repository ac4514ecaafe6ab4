/*
 * Reads one game goal from an XML element, tracks it while a game runs, and turns its progress
 * into display text. ReadXml fills the settings. It falls back to defaults for missing attributes
 * and returns false when an enum name is not recognised. StartGame makes the objective Active and
 * sets the cached value to -1. Update is then called each frame: it refreshes Count from
 * CountItemType and dispatches on Type to one per-type method. Each per-type method reads a
 * current number from the world or the control player and returns early when it equals the cached
 * mInternalValue. Otherwise it compares the number with Count through EvaluateCount, sets Progress
 * or completes, and flags the HUD objective display for refresh. GetProgressString and
 * GetNumberProgressString build localized text from State, Count and the cached value.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Defines an individual objective for world.
/// </summary>
public class FObjective 
{
	#region Types

	/// <summary>
	/// The Objective Types.
	/// </summary>
	public enum Types 
	{
		None,
		Score,
		Rounds,
		MatchCount,
		TrainCount,
		ResourceCount,
		ActiveCount,
		KillCount,
		Unlock,
		CollectResource,
		TootsEatCount,
		PowerCount,
	}

	/// <summary>
	/// The Objective States.
	/// </summary>
	public enum States
	{
		None,
		Active,
		Completed,
		Failed,
	}

	/// <summary>
	/// Defines how Objective count is evaluated.
	/// </summary>
	public enum CountTypes
	{
		None,
		Equal,
		LessThan,
		LessThanEqual,
		GreaterThan,
		GreaterThanEqual,
	}

	/// <summary>
	/// The numeric format to use when formatting progress strings.
	/// </summary>
	public enum NumberProgressFormats
	{
		None,
		Number,
		RemainingNumber,
		Percent,
		RemainingPercent,
		Ratio,
	}

	#endregion

	#region Member Variables

	/// <summary>
	/// Last current value seen by a per-type update. Each update compares against it so unchanged
	/// frames skip recalculation, and the number progress strings print it. Initialize sets it to 0
	/// and StartGame sets it to -1.
	/// </summary>
	protected int mInternalValue;

	protected List<FItem> mTempItems;

	/// <summary>
	/// Baseline captured by the first UpdateActiveCount call after Initialize. Less-than progress
	/// is measured from it; -1 means it has not been captured yet.
	/// </summary>
	protected int mOriginalActiveCount = -1;

	/// <summary>
	/// Set by ReadXml when a TrainCount objective's default item type carries the HutUpgrades
	/// abstract type. It enables the early-failure check in UpdateTrainCount.
	/// </summary>
	protected bool mBuildingObjective = false;

	#endregion

	#region Properties

	public string Name { get; set; }

	public FVisualDefinition VisualDefinition { get; set; }

	public string Icon { get; set; }

	public string CategoryIcon { get; set; }

	public Types Type { get; set; }

	public string ItemType { get; set; }

	public string ResourceType { get; set; }

	/// <summary>
	/// Goal value compared with the current value. When CountItemType is set, UpdateCount
	/// overwrites it every frame.
	/// </summary>
	public int Count { get; set; }

	public string CountItemType { get; set; }

	public CountTypes CountType { get; set; }

	public States State { get; set; }

	public bool Active { get { return State == States.Active; } }

	public bool Completed { get { return State == States.Completed; } }

	public bool Failed { get { return State == States.Failed; } }

	public float Progress { get; set; }

	public string ProgressText { get; set; }

	public bool AppendCountToProgress { get; set; }

	public NumberProgressFormats NumberProgressFormat { get; set; }

	/// <summary>
	/// Only UpdateActiveCount reads this. When set, reaching the count marks the objective Failed
	/// instead of Completed.
	/// </summary>
	public bool FailObjective { get; set; }

	/// <summary>
	/// Accessor for if the count is type building.
	/// </summary>
	public bool IsBuildingCountObjective { get { return mBuildingObjective; } }

	#endregion

	#region Loading

	/// <summary>
	/// Constructor.
	/// </summary>
	public FObjective()
	{
		Initialize();
	}

	/// <summary>
	/// Initialize data.
	/// </summary>
	public void Initialize() 
	{
		mInternalValue = 0;
		mTempItems = new List<FItem>();
		mOriginalActiveCount = -1;

		Name = string.Empty;
		Icon = "HintBox.png";
		VisualDefinition = null;
		CategoryIcon = string.Empty;
		Type = Types.None;
		ItemType = string.Empty;
		ResourceType = string.Empty;
		Count = 0;
		CountItemType = string.Empty;
		// Equal is also the fallback ReadXml uses when the CountType attribute is absent.
		CountType = CountTypes.Equal;
		State = States.None;
		Progress = 0.0f;
		ProgressText = "Progress";
		AppendCountToProgress = false;
		NumberProgressFormat = NumberProgressFormats.RemainingNumber;
		FailObjective = false;
	}

	/// <summary>
	/// Reads an Objective as an XmlElement.
	/// </summary>
	/// <param name="root">Root.</param>
	/// <returns><c>true</c>, if the configuration was read successfully, <c>false</c> otherwise.</returns>
	public bool ReadXml(XmlElement root, string stringIDRoot)
	{
		bool result = true;

		Name = root.GetAttribute("Name");

		Icon = root.GetAttribute("Icon");
		// An empty Icon falls back to the default sprite. Otherwise ".png" is appended only when
		// that text appears nowhere in the name, so "Star" becomes "Star.png" while "Star.png" is
		// left as is.
		if (string.IsNullOrEmpty(Icon))
		{
			Icon = "HintBox.png";
		}
		else if (!Icon.Contains(".png"))
		{
			Icon += ".png";
		}

		CategoryIcon = root.GetAttribute("CategoryIcon");
		if (CategoryIcon.Valid() && !CategoryIcon.Contains(".png"))
		{
			CategoryIcon += ".png";
		}

		string type = root.GetAttribute("Type");
		if (!string.IsNullOrEmpty(type))
		{
			// Enum.IsDefined with a string matches exact, case-sensitive member names only, so
			// "score" or "1" is rejected. Reading still continues, but the method will return
			// false.
			if (Enum.IsDefined(typeof(Types), type))
			{
				Type = (Types)Enum.Parse(typeof(Types), type);
			}
			else
			{
				Type = Types.None;
				result = false;
			}
		}
		else
		{
			Type = Types.None;
		}
		
		ItemType = root.GetAttribute("ItemType");
		ResourceType = root.GetAttribute("ResourceType");
		Count = root.GetAttrib("Count", 0);

		string countType = root.GetAttribute("CountType");
		if (!string.IsNullOrEmpty(countType))
		{
			if (Enum.IsDefined(typeof(CountTypes), countType))
			{
				CountType = (CountTypes)Enum.Parse(typeof(CountTypes), countType);
			}
			else
			{
				// With CountType None, EvaluateCount always returns false, so the objective cannot
				// be met through its count.
				CountType = CountTypes.None;
				result = false;
			}
		}
		else
		{
			CountType = CountTypes.Equal;
		}

		CountItemType = root.GetAttribute("CountItemType");
		// The localization key is built from the root and the objective name. For example,
		// stringIDRoot "World1" with Name "Goal" looks up "World1.Goal.ProgressText".
		ProgressText = FLoc.GetString(stringIDRoot + "." + Name + ".ProgressText");
		AppendCountToProgress = root.GetAttrib("AppendCountToProgress", false);

		string numberProgressFormat = root.GetAttribute("NumberProgressFormat");
		if (numberProgressFormat.Valid())
		{
			if (Enum.IsDefined(typeof(NumberProgressFormats), numberProgressFormat))
			{
				NumberProgressFormat = (NumberProgressFormats)Enum.Parse(typeof(NumberProgressFormats), numberProgressFormat);
			}
			else
			{
				NumberProgressFormat = NumberProgressFormats.RemainingNumber;
				result = false;
			}
		}
		else
		{
			NumberProgressFormat = NumberProgressFormats.RemainingNumber;
		}
	
		FailObjective = root.GetAttrib("FailObjective", false);

        // Only element children named "Icon" are used. If several are present, the last one sets
        // VisualDefinition.
        foreach (XmlNode aChild in root.ChildNodes)
        {
            if (aChild.NodeType != XmlNodeType.Element) continue;
            XmlElement child = aChild as XmlElement;

			if (aChild.Name == "Icon")
			{
				VisualDefinition = FVisualDefinition.CreateFromXmlNode(child);
			}
        }

		// mBuildingObjective is assigned only here. Objectives of other types, or ones without an
		// ItemType, keep whatever value the field already had.
		if (Type == Types.TrainCount && !string.IsNullOrEmpty(ItemType))
		{
			mBuildingObjective = false;

			FItemType itemType = FApp.ItemTypeManager.GetDefaultType(ItemType);
			if (itemType != null)
			{
				int upgradesTypeID = FApp.ItemTypeManager.GetAbstractTypeID("HutUpgrades");
				if (itemType.AbstractTypes.Contains(upgradesTypeID)) mBuildingObjective = true;
			}
		}

		return result;
	}

	#endregion

	#region Processing Code

	/// <summary>
	/// Call at start of game.
	/// </summary>
	public void StartGame() 
	{
		State = States.Active;
		// Starting at -1 makes the first Update see a change for any non-negative current value,
		// so progress is computed at least once.
		mInternalValue = -1;
	}

	/// <summary>
	/// Call every frame.
	/// </summary>
	public void Update()
	{
		// Every per-type update reads the world and the control player, so nothing runs until both
		// exist.
		if (FApp.World == null || FApp.World.ControlPlayer == null) return;

		// Runs before the per-type update so that the comparison uses the live goal. Objectives of
		// type None only do this step.
		UpdateCount();

		switch (Type)
		{
			case Types.Score: UpdateScore(); break;
			case Types.Rounds: UpdateRounds(); break;
			case Types.MatchCount: UpdateMatchCount(); break;
			case Types.TrainCount: UpdateTrainCount(); break;
			case Types.PowerCount: UpdatePowerCount(); break;
			case Types.ActiveCount: UpdateActiveCount(); break;
			case Types.KillCount: UpdateKillCount(); break;
			case Types.ResourceCount: UpdateResourceCount(); break;
			case Types.Unlock: UpdateUnlock(); break;
			case Types.CollectResource: UpdateCollectResourceCount(); break;
			case Types.TootsEatCount: UpdateTootsEatCount(); break;
		}
	}

	protected void UpdateCount()
	{
		if (!string.IsNullOrEmpty(CountItemType)) Count = FApp.World.GetAbstractItemActiveCount(CountItemType);
	}

	protected bool EvaluateCount(int current, int goal)
	{
		// CountTypes.None, and any other unmatched value, falls through to false.
		switch (CountType)
		{
			case CountTypes.Equal: return current == goal;
			case CountTypes.LessThan: return current < goal;
			case CountTypes.LessThanEqual: return current <= goal;
			case CountTypes.GreaterThan: return current > goal;
			case CountTypes.GreaterThanEqual: return current >= goal;
		}

		return false;
	}

	protected void Complete()
	{
		// Guards against repeats, so the completion sound plays once per completion.
		if (State == States.Completed) return;

		Progress = 1.0f;
		State = States.Completed;
		FApp.SoundManager.PlaySoundSet("ObjectiveComplete");
	}

	protected void UpdateScore()
	{
		// A goal of zero or less is never evaluated. This also keeps the progress division from
		// dividing by zero.
		if (Count <= 0) return;

		if (mInternalValue == FApp.World.ControlPlayer.Score) return;

		mInternalValue = FApp.World.ControlPlayer.Score;

		if (EvaluateCount(mInternalValue, Count))
		{
			Progress = 1.0f;
			Complete();
		}
		else
		{
			// Example: Count 1000 and score 250 under GreaterThanEqual give Progress 0.25; a score
			// of 1000 completes the objective.
			Progress = (float)mInternalValue / (float)Count;
		}

		FApp.HUD.PageGame.UpdateObjectives = true;
	}

	protected void UpdateRounds()
	{
		if (Count <= 0) return;

		// The value compared is the world's NumberRounds minus one.
		if (mInternalValue == (FApp.World.NumberRounds - 1)) return;

		mInternalValue = FApp.World.NumberRounds - 1;

		if (EvaluateCount(mInternalValue, Count))
		{
			Progress = 1.0f;
			Complete();
		}
		else
		{
			Progress = (float)mInternalValue / (float)Count;
		}

		FApp.HUD.PageGame.UpdateObjectives = true;
	}

	protected void UpdateMatchCount()
	{
		if (Count <= 0) return;

		if (mInternalValue == FApp.World.NumberMatches) return;

		mInternalValue = FApp.World.NumberMatches;

		if (EvaluateCount(mInternalValue, Count))
		{
			Progress = 1.0f;
			Complete();
		}
		else
		{
			Progress = (float)mInternalValue / (float)Count;
		}

		FApp.HUD.PageGame.UpdateObjectives = true;
	}

	protected void UpdateTrainCount()
	{
		if (Count <= 0) return;

		int currentCount = FApp.World.GetAbstractItemTrainCount(ItemType);

		// This runs every frame, before the unchanged-value check. Example: Count 10, 4 trained
		// and 5 active huts gives 6 remaining, which is more than 5, so the objective is marked
		// Failed without a sound.
		if (mBuildingObjective && CountType == CountTypes.GreaterThanEqual)
		{
			int maxHuts = FApp.World.GetAbstractItemActiveCount("Hut");
			int remaining = Count - currentCount;
			if (remaining > maxHuts) State = States.Failed;
		}

		if (mInternalValue == currentCount) return;

		mInternalValue = currentCount;

		if (EvaluateCount(mInternalValue, Count))
		{
			Progress = 1.0f;
			Complete();
		}
		else
		{
			Progress = (float)mInternalValue / (float)Count;
		}

		FApp.HUD.PageGame.UpdateObjectives = true;
	}

	protected void UpdatePowerCount()
	{
		if (Count <= 0) return;

		int currentCount = FApp.World.GetAbstractItemPowerCount(ItemType);

		if (mInternalValue == currentCount) return;

		mInternalValue = currentCount;

		if (EvaluateCount(mInternalValue, Count))
		{
			Progress = 1.0f;
			Complete();
		}
		else
		{
			Progress = (float)mInternalValue / (float)Count;
		}

		FApp.HUD.PageGame.UpdateObjectives = true;
	}

	protected void UpdateActiveCount()
	{
		int currentCount = FApp.World.GetAbstractItemActiveCount(ItemType);

		// Records the count at the first evaluation. Later less-than progress measures how far the
		// count has dropped from this value.
		if (mOriginalActiveCount < 0) mOriginalActiveCount = currentCount;

		if (mInternalValue == currentCount) return;

		mInternalValue = currentCount;

		if (EvaluateCount(mInternalValue, Count))
		{
			// A fail objective is met when the count condition becomes true, which turns the
			// objective Failed rather than Completed.
			if (FailObjective)
			{
				State = States.Failed;
			}
			else
			{
				Complete();
			}
		}
		else if (CountType == CountTypes.GreaterThan || CountType == CountTypes.GreaterThanEqual)
		{
			Progress = (float)mInternalValue / (float)Count;
		}
		else if (CountType == CountTypes.LessThan || CountType == CountTypes.LessThanEqual)
		{
			// Example: baseline 8 and current 2 under LessThanEqual with goal 0 give (8 - 2) / 8 =
			// 0.75. The result is clamped to 0 when the count has grown above the baseline. An
			// Equal type leaves Progress unchanged here.
			if (mOriginalActiveCount > 0)
			{
				Progress = ((float)mOriginalActiveCount - mInternalValue) / mOriginalActiveCount;
				if (Progress < 0) Progress = 0.0f;
			}
			else
			{
				Progress = 0.0f;
			}
		}

		FApp.HUD.PageGame.UpdateObjectives = true;
	}

	protected void UpdateKillCount()
	{
		int currentCount = FApp.World.GetAbstractItemKillCount(ItemType);
		if (mInternalValue == currentCount) return;

		mInternalValue = currentCount;

		if (EvaluateCount(mInternalValue, Count))
		{
			Complete();
		}
		else
		{
			Progress = (float)mInternalValue / (float)Count;
		}

		FApp.HUD.PageGame.UpdateObjectives = true;
	}

	protected void UpdateCollectResourceCount()
	{
		// The player is read once into a local variable and then queried for the collected total
		// of ResourceType.
		FPlayer player = FApp.World.ControlPlayer;
		if (player == null) return;
		
		int currentCount = player.GetCollectedResourceAmount(ResourceType);
		if (mInternalValue == currentCount) return;
		
		mInternalValue = currentCount;
		
		if (EvaluateCount(mInternalValue, Count))
		{
			Complete();
		}
		else
		{
			Progress = (float)mInternalValue / (float)Count;
		}
		
		FApp.HUD.PageGame.UpdateObjectives = true;		
	}

	protected void UpdateResourceCount()
	{
		FPlayer player = FApp.World.ControlPlayer;
		if (player == null) return;
		
		// Uses the player's current amount of ResourceType, as opposed to the collected total used
		// by UpdateCollectResourceCount.
		int currentCount = player.GetResourceAmount(ResourceType);
		if (mInternalValue == currentCount) return;
		
		mInternalValue = currentCount;
		
		if (EvaluateCount(mInternalValue, Count))
		{
			Complete();
		}
		else
		{
			Progress = (float)mInternalValue / (float)Count;
		}
		
		FApp.HUD.PageGame.UpdateObjectives = true;
	}

	protected void UpdateUnlock()
	{
		if (Count <= 0) return;

		// Follows the same guard, cache and compare pattern as UpdateScore, using the world's
		// unlocked-item count.
		if (mInternalValue == FApp.World.NumberItemsUnlocked) return;

		mInternalValue = FApp.World.NumberItemsUnlocked;

		if (EvaluateCount(mInternalValue, Count))
		{
			Progress = 1.0f;
			Complete();
		}
		else
		{
			Progress = (float)mInternalValue / (float)Count;
		}

		FApp.HUD.PageGame.UpdateObjectives = true;
	}

	protected void UpdateTootsEatCount()
	{
		if (Count <= 0) return;

		// Follows the same guard, cache and compare pattern, using the world's NumberTootsEat.
		if (mInternalValue == FApp.World.NumberTootsEat) return;

		mInternalValue = FApp.World.NumberTootsEat;

		if (EvaluateCount(mInternalValue, Count))
		{
			Progress = 1.0f;
			Complete();
		}
		else
		{
			Progress = (float)mInternalValue / (float)Count;
		}

		FApp.HUD.PageGame.UpdateObjectives = true;
	}

	#endregion

	#region Utility

	/// <summary>
	/// Returns appropriately formatted progress string.
	/// </summary>
	public string GetProgressString()
	{
		// Without AppendCountToProgress only the plain text is shown. Otherwise one of three
		// format keys is chosen by state; Active and None both use the incomplete form.
		if (!AppendCountToProgress)
		{
			return ProgressText;
		}
		else
		{
			if (Failed)
			{
				return FLoc.Format("ObjectiveProgressFailed", ProgressText, GetNumberProgressString());
			}
			else if (!Completed)
			{
				return FLoc.Format("ObjectiveProgressIncomplete", ProgressText, GetNumberProgressString());
			}
			else
			{
				return FLoc.Format("ObjectiveProgressComplete", ProgressText, GetNumberProgressString());
			}
		}
	}

	/// <summary>
	/// Appends the Number State list to the Progress Text.
	/// </summary>
	/// <returns>The number progress string.</returns>
	public string GetNumberProgressString()
	{
		if (NumberProgressFormat == NumberProgressFormats.None) return string.Empty;

		// A finished objective shows a fixed localized word instead of any number, whatever the
		// format.
		if (Completed) return FLoc.GetString("ObjectiveNumberProgressComplete");
		else if (Failed) return FLoc.GetString("ObjectiveNumberProgressFailed");

		switch (NumberProgressFormat)
		{
			// "{00:0}" prints the integer with no decimals. Example: Count 10 and value 3 give "3"
			// for Number, "7" for RemainingNumber and "3/10" for Ratio. Right after StartGame the
			// value is -1, so Number shows "-1".
			case NumberProgressFormats.Number: return string.Format("{00:0}", mInternalValue);
			case NumberProgressFormats.RemainingNumber: return string.Format("{00:0}", Count - mInternalValue);
			case NumberProgressFormats.Ratio: return string.Format("{00:0}", mInternalValue) + "/" + Count;

			case NumberProgressFormats.Percent:
				if (Count > 0)
				{
					// Example: 2 of 3 gives 66.67, which is floored to "66%". RemainingPercent for
					// the same values gives 33.33, shown as "33%".
					float percent = ((float)mInternalValue / Count) * 100.0f;
					return Mathf.FloorToInt(percent) + "%";
				}
				// A Count of zero or less skips the percentage and ends with an empty string.
				break;

			case NumberProgressFormats.RemainingPercent:
				if (Count > 0)
				{
					float percent = ((float)(Count - mInternalValue) / Count) * 100.0f;
					return Mathf.FloorToInt(percent) + "%";
				}
				break;
		}

		return string.Empty;
	}

	#endregion
}
