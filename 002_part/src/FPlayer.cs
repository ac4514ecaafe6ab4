using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// A side in a level: its items and units, resources (what it has, and what it has collected
/// since the game started), score, age and team. Turns: StartTurn puts it on turn, waiting for a
/// move; a move (WaitForMatch) holds the turn until the board settles, then spends one of its
/// Turns and ends the turn. Free actions (powers, wildcard, prize box, consumables) also wait for
/// the board, then it waits for a move again. Subclasses: FPlayerHuman, FPlayerAI, FPlayerWorld.
/// </summary>
public abstract class FPlayer
{
	public enum Types { World, Human, AI };

	protected enum TurnStates { Off, Move, Match, Powers, Refill, Free, Consumables };

	protected TurnStates mTurnState = TurnStates.Off;
	protected List<FItem> mItems = new List<FItem>();
	protected List<FUnit> mUnits = new List<FUnit>();
	protected FItemType[] mTeam;
	protected FUnit mPowerUnit;
	protected bool mGameStarted;
	protected List<FItem> mHintItems = new List<FItem>();
	protected float mHintTimer;
	protected bool mTeaching = true;

	public int ID { get; set; }
	public string Name { get; set; }
	public abstract Types Type { get; }
	public bool IsHuman { get { return Type == Types.Human; } }
	public bool IsAI { get { return Type == Types.AI; } }
	public bool IsWorld { get { return Type == Types.World; } }

	public int Age { get; set; }
	public int Score { get; set; }
	/// <summary>
	/// The score the turns left gave at a win.
	/// </summary>
	public int BonusScore { get; set; }
	public FResourceBucket Resources { get; protected set; }
	/// <summary>
	/// What it gained since the game started (starting amounts do not count).
	/// </summary>
	public FResourceBucket CollectedResources { get; protected set; }
	public int TrainCount { get; protected set; }
	public int TurnDamageTaken { get; set; }

	public bool OnTurn { get { return mTurnState != TurnStates.Off; } }
	public bool IsWaitingForMove { get { return mTurnState == TurnStates.Move; } }

	protected FPlayer()
	{
		Name = string.Empty;
		Resources = new FResourceBucket();
		CollectedResources = new FResourceBucket();
		mTeam = new FItemType[FApp.AgeManager.Ages.Count];
	}

	#region Resources
	public int GetResourceAmount(string name)
	{
		return Resources.GetAmount(name);
	}

	public int GetCollectedResourceAmount(string name)
	{
		return CollectedResources.GetAmount(name);
	}

	public void AdjustResourceAmount(string name, int amount)
	{
		AdjustResourceAmount(FApp.ResourceManager.GetID(name), amount);
	}

	/// <summary>
	/// Adds amount (or takes it, when negative); a gain after StartGame counts as collected.
	/// </summary>
	public void AdjustResourceAmount(int id, int amount)
	{
		Resources.AdjustAmount(id, amount);
		if (mGameStarted && (amount > 0))
		{
			CollectedResources.AdjustAmount(id, amount);
		}
	}

	/// <summary>
	/// A match of three or more of the resource also gives what the player's upgrades add to it
	/// (FPlayerCiv.GetPassiveResourceBonus).
	/// </summary>
	public void AwardPassiveResourceBonus(int id)
	{
		FResourceType type = FApp.ResourceManager.GetType(id);
		if (type == null)
		{
			return;
		}
		int bonus = FApp.PlayerCiv.GetPassiveResourceBonus(type.Name);
		if (bonus > 0)
		{
			AdjustResourceAmount(id, bonus);
		}
	}
	#endregion

	#region Items and team
	public void AddItem(FItem item, FUnit unit)
	{
		if (item != null && !mItems.Contains(item))
		{
			mItems.Add(item);
			item.SetPlayerID(ID);
		}
		if (unit != null && !mUnits.Contains(unit))
		{
			mUnits.Add(unit);
		}
	}

	public void RemoveItem(FItem item)
	{
		mItems.Remove(item);
		mUnits.Remove(item as FUnit);
	}

	public FUnit GetChieftain()
	{
		return mUnits.Find(u => u.IsType("Chieftain"));
	}

	/// <summary>
	/// Reads the team from the player element's children: &lt;TeamMember Age="Stone"
	/// Type="Hunter"/&gt;, one unit type each age may train.
	/// </summary>
	public void ParseTeamMembers(XmlElement element)
	{
		foreach (XmlNode node in element.ChildNodes)
		{
			XmlElement member = node as XmlElement;
			if (member == null || member.Name != "TeamMember")
			{
				continue;
			}
			int age = FApp.AgeManager.GetID(member.GetAttrib("Age"));
			FItemType type = FApp.ItemTypeManager.GetDefaultType(member.GetAttrib("Type"));
			if (age >= 0 && age < mTeam.Length && type != null)
			{
				mTeam[age] = type;
			}
		}
	}

	public FItemType GetTeamMemberForAge(int age)
	{
		return (age >= 0 && age < mTeam.Length) ? mTeam[age] : null;
	}

	/// <summary>
	/// The type is its team member for an age it has reached, not forbidden in the level, and it
	/// can pay the cost.
	/// </summary>
	public bool CanTrain(FItemType type)
	{
		if (type == null || FApp.World.IsItemForbidden(type.Name))
		{
			return false;
		}
		int age = Array.IndexOf(mTeam, type);
		return (age >= 0) && (age <= Age) && Resources.CanPayAmount(type.Cost);
	}

	/// <summary>
	/// Pays for and creates the unit at point; null when it cannot.
	/// </summary>
	public FItem Train(FItemType type, FPoint2 point)
	{
		if (!CanTrain(type))
		{
			return null;
		}
		FItem item = FApp.World.CreateItem(type, point, this);
		if (item == null)
		{
			return null;
		}
		Resources.PayAmount(type.Cost);
		++TrainCount;
		return item;
	}
	#endregion

	#region Turns
	public virtual void StartGame()
	{
		mGameStarted = true;
	}

	public virtual void StartTurn()
	{
		mTurnState = TurnStates.Move;
		mPowerUnit = null;
	}

	/// <summary>
	/// Its move is made: the turn ends once the board settles.
	/// </summary>
	public void WaitForMatch()
	{
		mTurnState = TurnStates.Match;
	}

	/// <summary>
	/// The unit's power is under way: the board refills after it, then a move is awaited again.
	/// </summary>
	public void WaitForPowers(FUnit unit)
	{
		mPowerUnit = unit;
		mTurnState = TurnStates.Powers;
	}

	public void WaitForWildcard()
	{
		mTurnState = TurnStates.Free;
	}

	public void WaitForPrizeBox()
	{
		mTurnState = TurnStates.Free;
	}

	public void WaitForConsumables()
	{
		mTurnState = TurnStates.Consumables;
	}

	protected virtual bool BoardSettled()
	{
		FWorld world = FApp.World;
		return !world.MatchManager.Running && !world.WaitingOnItems && !world.DestroyQueueHasItems &&
			((mPowerUnit == null) || !mPowerUnit.UsingPower) &&
			((mTurnState != TurnStates.Consumables) || !world.HasActiveConsumables());
	}

	/// <summary>
	/// Moves the turn on once what it waits for is done.
	/// </summary>
	public virtual void Update(float deltaTime)
	{
		if (mTurnState == TurnStates.Off || mTurnState == TurnStates.Move || !BoardSettled())
		{
			return;
		}
		switch (mTurnState)
		{
		case TurnStates.Match:
			EndMove();
			break;
		case TurnStates.Powers:
		case TurnStates.Consumables:
			// What a power or a consumable took leaves gaps: the board refills.
			mPowerUnit = null;
			mTurnState = TurnStates.Refill;
			FApp.World.MatchManager.Start(FApp.World.MatchDelayAfterPlayerTurn);
			break;
		default:
			mTurnState = TurnStates.Move;
			FApp.World.CheckObjectives(false, false, false);
			// A finish found by a free action is started by the turn change.
			if (FApp.World.QueuedOver)
			{
				EndTurn();
			}
			break;
		}
	}

	/// <summary>
	/// A move costs one of the Turns (while the level counts them), the tribe may reach a new age;
	/// then the objectives are checked and the turn ends.
	/// </summary>
	protected virtual void EndMove()
	{
		if (FApp.World.TurnsOn)
		{
			AdjustResourceAmount("Turns", -1);
			FApp.HUD.PageGame.UpdateResources = true;
		}
		AdvanceAge();
		FApp.World.CheckObjectives(false, false, false);
		EndTurn();
	}

	/// <summary>
	/// The tribe reaches each next age, up to the level's AgeLimit, once the level has matched that
	/// age's UnlockCount of items (the unit panel then shows it reached).
	/// </summary>
	protected void AdvanceAge()
	{
		List<FAge> ages = FApp.AgeManager.Ages;
		while (Age + 1 < ages.Count && Age + 1 <= FApp.World.AgeLimit && FApp.World.NumberItemsMatched >= ages[Age + 1].UnlockCount)
		{
			++Age;
			FApp.HUD.PageGame.UpdateResources = true;
		}
	}

	protected void EndTurn()
	{
		mTurnState = TurnStates.Off;
		FApp.World.IncrementTurnPlayer = true;
	}

	/// <summary>
	/// The hinted items stop, and the wait for the next hint starts again.
	/// </summary>
	public void ResetHints()
	{
		for (int i = 0; i < mHintItems.Count; ++i)
		{
			mHintItems[i].StopHint();
		}
		mHintItems.Clear();
		mHintTimer = 0.0f;
	}

	/// <summary>
	/// The level's lesson is not shown again until ResetTeaching.
	/// </summary>
	public void StopTeaching()
	{
		mTeaching = false;
		ResetHints();
	}

	public void ResetTeaching()
	{
		mTeaching = true;
		mHintTimer = 0.0f;
	}
	#endregion
}
