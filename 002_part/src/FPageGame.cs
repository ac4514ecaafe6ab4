using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The page in play, under the board's stage. It shows the panels (score, turns, resources, power,
/// objectives, units and consumables), the flyoffs and popups the world asks for and the teaching
/// prompts, and passes touches on the board to FWorld.TapStart / TapInProgress / TapEnd. The world
/// and the items mark what changed (UpdateScore, UpdateResources, UpdateObjectives, UpdateTips); the
/// page brings those panels up to date on its next update.
/// </summary>
public class FPageGame : FUIPage
{
	/// <summary>Seconds between two prize boxes popping at the end of a won level.</summary>
	public const float cPrizeboxPopTimer = 0.5f;
	/// <summary>How much the panels grow on a widescreen.</summary>
	public const float cWidescreenUpScale = 1.5f;
	/// <summary>Power icons on the power panel (PowerIcon1..N: lit while the player holds that much power).</summary>
	public const int cPowerIcons = 5;
	/// <summary>Seconds between two queued resource flyoffs leaving.</summary>
	public const float cFlyoffInterval = 0.1f;
	public const float cFlyoffTravelTime = 0.4f;
	public const float cTipTimeout = 5.0f;

	protected static readonly Vector2 cPanelSize = new Vector2(150, 70);
	protected static readonly Vector2 cIconSize = new Vector2(40, 40);
	protected const float cPointSize = 32;

	/// <summary>A resource or consumable flyoff waiting for its turn to leave.</summary>
	protected class Flyoff
	{
		public int ResourceID;
		public int ConsumableID;
		public int Amount;
		public Vector2 From;
		public Vector2 Hold;
	}

	protected FUICollider mBoardCollider;
	protected FUIButton mPauseButton;
	protected FUIButton mTipButton;
	protected FNode mScorePanel;
	protected FUIPinballText mScoreLabel;
	protected FNode mTurnPanel;
	protected FUIPinballText mTurnLabel;
	protected FNode mResourcePanel;
	protected Dictionary<int, FNode> mResourceEntries = new Dictionary<int, FNode>();
	protected Dictionary<int, FLabel> mResourceLabels = new Dictionary<int, FLabel>();
	protected Dictionary<int, FLabel> mBoostLabels = new Dictionary<int, FLabel>();
	protected FNode mPowerPanel;
	protected List<FSprite> mPowerIcons = new List<FSprite>();
	protected FNode mObjectivePanel;
	protected List<FLabel> mObjectiveLabels = new List<FLabel>();
	protected FUIUnitPanel mUnitPanel;
	/// <summary>The unit panel centres itself in its container: this strip puts it at the bottom.</summary>
	protected FNode mUnitPanelHolder;
	/// <summary>The unit panel has been laid out for a level (it cannot come on stage before: its parts are made there).</summary>
	protected bool mUnitPanelReady;
	protected FSprite mDarkenBoard;
	protected FSprite mFlashSprite;
	protected FLabel mWildcardBanner;
	protected FNode mTrainCursor;
	protected FSprite mSwipeHand;
	protected FUIPopup mTeachingPopup;

	protected bool mTurnPanelOn = true;
	protected bool mResourcePanelOn = true;
	protected bool mUnitPanelOn = true;
	protected bool mPowerPanelOn = true;
	protected int mLastTurns = -1;
	protected int mLastAge = -1;
	protected List<Flyoff> mFlyoffQueue = new List<Flyoff>();
	protected float mFlyoffTimer;
	protected List<FBonusItemEntry> mItemBonus = new List<FBonusItemEntry>();
	protected FWildcardTeachingStates mTeachingWildcardState = FWildcardTeachingStates.None;
	/// <summary>The level teaches the wildcard (it has the lesson's target), which starts once the player owns one.</summary>
	protected bool mWildcardLessonDue;
	/// <summary>The level teaches training (FWorld.TeachTrain) and no unit has been trained yet.</summary>
	protected bool mTrainLessonDue;

	/// <summary>The item a level's wildcard lesson has the wildcard replace (its TriggerName on the map).</summary>
	public const string cWildcardLessonTarget = "WildcardTarget";

	public FPageGame() : base("PageGame")
	{
		DarkenLowerPages = false;
		FullScreen = true;
	}

	public bool UpdateScore { get; set; }
	public bool UpdateResources { get; set; }
	public bool UpdateObjectives { get; set; }
	public bool UpdateTips { get; set; }

	/// <summary>The wildcard lesson is running (TeachingWildcardState is its step).</summary>
	public bool TeachingWildcard { get { return mTeachingWildcardState != FWildcardTeachingStates.None; } }

	public FWildcardTeachingStates TeachingWildcardState
	{
		get { return mTeachingWildcardState; }
		set { mTeachingWildcardState = value; }
	}

	#region Building and layout

	public override void Initialize()
	{
		base.Initialize();

		// Touches that reach no panel fall on the board.
		mBoardCollider = new FUICollider("BoardCollider");
		mBoardCollider.SignalPress += HandleBoardPress;
		mBoardCollider.SignalMove += HandleBoardMove;
		mBoardCollider.SignalRelease += HandleBoardRelease;
		mBoardCollider.SignalCancel += HandleBoardCancel;
		AddChild(mBoardCollider);

		mDarkenBoard = new FSprite("GameDarken", "WhiteSquare.png");
		mDarkenBoard.Color = Color.black;
		mDarkenBoard.Alpha = 0.0f;

		mScorePanel = MakePanel("ScorePanel");
		FLabel scoreTitle = new FLabel(FLabel.Fonts.DimboBody, FLoc.GetString("Game.Score"));
		scoreTitle.PointSize = 24;
		scoreTitle.AddSimpleConstraintX(cPanelSize.x, null, Sides.CenterX, Sides.CenterX);
		scoreTitle.AddSimpleConstraintY(24, null, Sides.Top, Sides.Top, -6);
		mScorePanel.AddChild(scoreTitle);
		mScoreLabel = new FUIPinballText(FLabel.Fonts.DimboBodyStroke, "0");
		mScoreLabel.PointSize = cPointSize;
		mScoreLabel.AddSimpleConstraintX(cPanelSize.x, null, Sides.CenterX, Sides.CenterX);
		mScoreLabel.AddSimpleConstraintY(36, null, Sides.Bottom, Sides.Bottom, 6);
		mScorePanel.AddChild(mScoreLabel);

		mTurnPanel = MakePanel("TurnPanel");
		FSprite turnIcon = new FSprite("TurnIcon", "IconTurnsStroked.png");
		turnIcon.AddSimpleConstraintX(cIconSize.x, null, Sides.Left, Sides.Left, 10);
		turnIcon.AddSimpleConstraintY(cIconSize.y, null, Sides.CenterY, Sides.CenterY);
		mTurnPanel.AddChild(turnIcon);
		mTurnLabel = new FUIPinballText(FLabel.Fonts.DimboBodyStroke, "0");
		mTurnLabel.PointSize = cPointSize;
		mTurnLabel.AddSimpleConstraintX(cPanelSize.x - cIconSize.x - 20, turnIcon, Sides.Right, Sides.Left, 4);
		mTurnLabel.AddSimpleConstraintY(cPanelSize.y, null, Sides.CenterY, Sides.CenterY);
		mTurnPanel.AddChild(mTurnLabel);

		mResourcePanel = new FNode("ResourcePanel");
		mPowerPanel = new FNode("PowerPanel");
		for (int i = 1; i <= cPowerIcons; i++)
		{
			FSprite icon = new FSprite("PowerIcon" + i, "IconPower.png");
			icon.AddSimpleConstraintX(cIconSize.x, null, Sides.Left, Sides.Left, (i - 1) * (cIconSize.x + 4));
			icon.AddSimpleConstraintY(cIconSize.y, null, Sides.CenterY, Sides.CenterY);
			mPowerPanel.AddChild(icon);
			mPowerIcons.Add(icon);
		}

		mObjectivePanel = MakePanel("ObjectivePanel");

		mPauseButton = new FUIButton("PauseButton");
		mPauseButton.SetBackground("ButtonConfirm.png", 72, 72);
		mPauseButton.SetForeground("UIPause.png", 48, 48, 1.0f);
		mPauseButton.HandleRelease += HandlePauseButton;

		mTipButton = new FUIButton("TipButton");
		mTipButton.SetBackground("ButtonConfirm.png", 72, 72);
		mTipButton.SetText("?", FLabel.Fonts.DimboBodyStroke, 40);
		mTipButton.HandleRelease += HandleTipButton;

		mUnitPanelHolder = new FNode("UnitPanelHolder");
		mUnitPanel = new FUIUnitPanel();
		mUnitPanelHolder.AddChild(mUnitPanel);

		mFlashSprite = new FSprite("GameFlash", "WhiteSquare.png");
		mFlashSprite.Alpha = 0.0f;

		mWildcardBanner = new FLabel(FLabel.Fonts.DimboBodyStroke, FLoc.GetString("Game.PlaceWildcard"));
		mWildcardBanner.PointSize = cPointSize;

		Layout(LayoutStyles.Portrait);
	}

	protected FNode MakePanel(string name)
	{
		FNode panel = new FNode(name);
		FSlicedSprite back = new FSlicedSprite("HudPanel.png");
		back.AddConstraint(Sides.Left, null, Sides.Left, 0);
		back.AddConstraint(Sides.Right, null, Sides.Right, 0);
		back.AddConstraint(Sides.Top, null, Sides.Top, 0);
		back.AddConstraint(Sides.Bottom, null, Sides.Bottom, 0);
		panel.AddChild(back);
		return panel;
	}

	/// <summary>
	/// Lays the panels out for the screen: Wide when it is wider than tall (panels down the left
	/// side), else Portrait (panels along the top, units along the bottom). The style asked for is
	/// only a hint: the screen decides, as the unit panel and the board follow the page's style.
	/// </summary>
	public override void Layout(LayoutStyles style)
	{
		style = (Futile.Screen.Width > Futile.Screen.Height) ? LayoutStyles.Wide : LayoutStyles.Portrait;
		base.Layout(style);

		float w = Futile.Screen.Width;
		float h = Futile.Screen.Height;
		FillScreen(mBoardCollider);
		mBoardCollider.SetSize(w, h);
		FillScreen(mDarkenBoard);
		FillScreen(mFlashSprite);

		bool wide = (style == LayoutStyles.Wide);
		if (wide)
		{
			PlacePanel(mScorePanel, cPanelSize, Sides.Left, 10, Sides.Top, -10);
			PlacePanel(mTurnPanel, cPanelSize, Sides.Left, 10, Sides.Top, -90);
			PlacePanel(mResourcePanel, new Vector2(cPanelSize.x, 4 * (cIconSize.y + 6)), Sides.Left, 10, Sides.Top, -170);
			PlacePanel(mPowerPanel, new Vector2(cPowerIcons * (cIconSize.x + 4), cIconSize.y), Sides.Left, 10, Sides.Bottom, 100);
			PlacePanel(mObjectivePanel, new Vector2(cPanelSize.x, 120), Sides.Right, -10, Sides.Top, -10);
			PlacePanel(mUnitPanelHolder, new Vector2(w * 0.6f, 100), Sides.CenterX, 0, Sides.Bottom, 10);
		}
		else
		{
			PlacePanel(mScorePanel, cPanelSize, Sides.Left, 90, Sides.Top, -10);
			PlacePanel(mTurnPanel, cPanelSize, Sides.Right, -10, Sides.Top, -10);
			PlacePanel(mResourcePanel, new Vector2(w - 20, cIconSize.y + 6), Sides.CenterX, 0, Sides.Top, -90);
			PlacePanel(mPowerPanel, new Vector2(cPowerIcons * (cIconSize.x + 4), cIconSize.y), Sides.Right, -10, Sides.Top, -140);
			PlacePanel(mObjectivePanel, new Vector2(cPanelSize.x * 1.4f, cPanelSize.y), Sides.Left, 250, Sides.Top, -10);
			PlacePanel(mUnitPanelHolder, new Vector2(w - 20, 100), Sides.CenterX, 0, Sides.Bottom, 10);
		}
		PlacePanel(mPauseButton, new Vector2(72, 72), Sides.Left, 10, Sides.Top, -10);
		// In portrait the tip button sits under the resource panel, clear of the top row's tiles: the
		// unit panel's consumables take the bottom-left corner.
		PlacePanel(mTipButton, new Vector2(72, 72), Sides.Left, 10, Sides.Top, -136);
		if (wide)
		{
			mPauseButton.AddSimpleConstraintY(72, null, Sides.Bottom, Sides.Bottom, 10);
			mTipButton.AddSimpleConstraintY(72, null, Sides.Bottom, Sides.Bottom, 90);
		}
		mWildcardBanner.AddSimpleConstraintX(w, null, Sides.CenterX, Sides.CenterX);
		mWildcardBanner.AddSimpleConstraintY(48, null, Sides.Top, Sides.Top, -200);

		// Off stage the level may still be loading (the world reaches this page while it reads its
		// map): the board and the unit panel are laid out once the page comes on stage.
		if (FApp.World != null && OnStage)
		{
			// The board follows the screen's shape too.
			FApp.World.HandleOrientationChange();
			if (mUnitPanelOn)
			{
				mUnitPanel.Layout(style);
				mUnitPanelReady = true;
			}
		}
		BuildResourceEntries();
		ShowPanels();
		ResizeChildren();
		if (FApp.World != null && OnStage)
		{
			FitBoard(wide);
		}
	}

	/// <summary>
	/// Scales the world's stage about its centre, down only, so the board fits the space the shown
	/// panels leave it: over the unit panel, and under the top panels (Portrait) or between the left
	/// panels and the objectives (Wide).
	/// </summary>
	protected void FitBoard(bool wide)
	{
		FWorld world = FApp.World;
		float left = -Futile.Screen.HalfWidth, right = Futile.Screen.HalfWidth;
		float top = Futile.Screen.HalfHeight, bottom = -Futile.Screen.HalfHeight;
		foreach (FNode panel in new FNode[] { mScorePanel, mTurnPanel, mResourcePanel, mPowerPanel, mObjectivePanel, mUnitPanelHolder, mTipButton })
		{
			if (panel.Container != this) continue;
			if (panel == mUnitPanelHolder) bottom = Mathf.Max(bottom, panel.Extents.yMax);
			else if (!wide) top = Mathf.Min(top, panel.Extents.yMin);
			else if (panel == mObjectivePanel) right = Mathf.Min(right, panel.Extents.xMin);
			else left = Mathf.Max(left, panel.Extents.xMax);
		}
		Vector2 centre = world.RenderStage.Position;
		Vector2 half = 0.5f * new Vector2(world.TileMap.Size.x * world.TileSize.x, world.TileMap.Size.y * world.TileSize.y);
		float fitX = Mathf.Min(right - centre.x, centre.x - left) / half.x;
		float fitY = Mathf.Min(top - centre.y, centre.y - bottom) / half.y;
		world.RenderStage.Scale = Mathf.Min(1.0f, Mathf.Min(fitX, fitY));
	}

	protected void FillScreen(FNode node)
	{
		node.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.CenterX, Sides.CenterX);
		node.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.CenterY, Sides.CenterY);
	}

	protected void PlacePanel(FNode panel, Vector2 size, Sides sideX, float offsetX, Sides sideY, float offsetY)
	{
		panel.AddSimpleConstraintX(size.x, null, sideX, sideX, offsetX);
		panel.AddSimpleConstraintY(size.y, null, sideY, sideY, offsetY);
	}

	/// <summary>One icon, amount and boost badge a resource the player collects (not turns or power: they have their panels).</summary>
	protected void BuildResourceEntries()
	{
		if (FApp.ResourceManager == null || mResourceEntries.Count > 0)
		{
			return;
		}
		int index = 0;
		foreach (FResourceType rt in FApp.ResourceManager.ResourceTypes)
		{
			if (rt.Name == "Turns" || rt.Name == "Power")
			{
				continue;
			}
			FNode entry = new FNode("Resource" + rt.Name);
			entry.AddSimpleConstraintX(cPanelSize.x, null, Sides.Left, Sides.Left, index * (cPanelSize.x + 6));
			entry.AddSimpleConstraintY(cIconSize.y, null, Sides.Top, Sides.Top);
			FSprite icon = new FSprite(rt.StrokedIcon);
			icon.AddSimpleConstraintX(cIconSize.x, null, Sides.Left, Sides.Left);
			icon.AddSimpleConstraintY(cIconSize.y, null, Sides.CenterY, Sides.CenterY);
			entry.AddChild(icon);
			FLabel amount = new FLabel(FLabel.Fonts.DimboBodyStroke, "0");
			amount.PointSize = cPointSize;
			amount.AddSimpleConstraintX(cPanelSize.x - cIconSize.x - 40, icon, Sides.Right, Sides.Left, 4);
			amount.AddSimpleConstraintY(cIconSize.y, null, Sides.CenterY, Sides.CenterY);
			entry.AddChild(amount);
			FLabel boost = new FLabel(FLabel.Fonts.DimboBodyStroke, string.Empty);
			boost.PointSize = 22;
			boost.Color = Color.green;
			boost.AddSimpleConstraintX(40, null, Sides.Right, Sides.Right);
			boost.AddSimpleConstraintY(cIconSize.y, null, Sides.CenterY, Sides.CenterY, 10);
			entry.AddChild(boost);
			mResourcePanel.AddChild(entry);
			mResourceEntries[rt.ID] = entry;
			mResourceLabels[rt.ID] = amount;
			mBoostLabels[rt.ID] = boost;
			index++;
		}
	}

	/// <summary>Puts on the page the panels the level has on, in drawing order (board first, popups last).</summary>
	protected void ShowPanels()
	{
		Show(mTurnPanel, mTurnPanelOn);
		Show(mResourcePanel, mResourcePanelOn);
		Show(mPowerPanel, mPowerPanelOn);
		Show(mUnitPanelHolder, mUnitPanelOn && mUnitPanelReady);
		AddChild(mScorePanel);
		AddChild(mObjectivePanel);
		AddChild(mPauseButton);
		RefreshTipButton();
	}

	protected void Show(FNode panel, bool on)
	{
		if (on)
		{
			AddChild(panel);
		}
		else
		{
			RemoveChild(panel);
		}
	}

	public void EnableTurnPanel(bool on)
	{
		mTurnPanelOn = on;
		Show(mTurnPanel, on);
	}

	public void EnableResourcePanel(bool on)
	{
		mResourcePanelOn = on;
		Show(mResourcePanel, on);
	}

	public void EnablePowerPanel(bool on)
	{
		mPowerPanelOn = on;
		Show(mPowerPanel, on);
	}

	/// <summary>The unit panel is laid out for the level (its entries follow the level's ages) when it goes on.</summary>
	public void EnableUnitPanel(bool on)
	{
		mUnitPanelOn = on;
		if (on && FApp.World != null && OnStage)
		{
			mUnitPanel.Layout(LayoutStyle);
			mUnitPanelReady = true;
		}
		Show(mUnitPanelHolder, on && mUnitPanelReady);
	}

	#endregion

	#region Stage and update

	/// <summary>
	/// On stage with a level loaded and not yet started: the panels are brought up to date and the
	/// level's objectives page opens over the board with its boosters; dismissing it starts play (ObjectivePageDismissed).
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		if (FApp.World == null)
		{
			return;
		}
		Layout(LayoutStyle);
		ClearBoardEffects();
		mLastTurns = -1;
		mLastAge = -1;
		SyncAll();
		if (FApp.World.Pregame)
		{
			FApp.HUD.PageObjectives.ShowBoosters = true;
			FApp.HUD.PageObjectives.Layout(FApp.HUD.PageObjectives.LayoutStyle);
			FApp.HUD.PushPage(FApp.HUD.PageObjectives);
		}
	}

	public override void HandleRemovedFromStage()
	{
		ClearBoardEffects();
		ClearPopups(null, true);
		base.HandleRemovedFromStage();
	}

	/// <summary>Takes off what the last level left on the page: teaching, cursor, darkening, queued flyoffs.</summary>
	protected void ClearBoardEffects()
	{
		StopTapAndSwipeTeaching();
		StopTrainCursor();
		mTeachingWildcardState = FWildcardTeachingStates.None;
		mWildcardLessonDue = false;
		mTrainLessonDue = false;
		CloseTeachingPopup();
		RemoveChild(mWildcardBanner);
		RemoveChild(mDarkenBoard);
		mDarkenBoard.Alpha = 0.0f;
		mFlyoffQueue.Clear();
		mItemBonus.Clear();
	}

	protected void SyncAll()
	{
		UpdateScore = true;
		UpdateResources = true;
		UpdateObjectives = true;
		UpdateTips = true;
		HandleUpdate();
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		FWorld world = FApp.World;
		if (world == null || world.ControlPlayer == null)
		{
			return;
		}
		FPlayer player = world.ControlPlayer;

		if (UpdateScore)
		{
			UpdateScore = false;
			mScoreLabel.SetNumber(player.Score, 0.5f);
		}
		if (UpdateResources)
		{
			UpdateResources = false;
			SyncResources(player);
		}
		if (UpdateObjectives)
		{
			UpdateObjectives = false;
			SyncObjectives(world);
		}
		if (UpdateTips)
		{
			UpdateTips = false;
			RefreshTipButton();
		}

		// The wildcard waits for its tile: the banner says so until TapStart places it.
		if (world.WildcardActive && mWildcardBanner.Container == null)
		{
			AddChild(mWildcardBanner);
			if (TeachingWildcard)
			{
				TeachWildcardTarget();
			}
		}
		// The wildcard lesson waits for a wildcard and the board on top: the objectives page gives
		// the first one as play begins, under the page that shows it.
		if (mWildcardLessonDue && world.Active && FApp.HUD.TopPage == this && FApp.PlayerData.GetConsumableAmount("Wildcard") > 0)
		{
			mWildcardLessonDue = false;
			StartTeachingWildcard();
		}
		if (TeachingWildcard)
		{
			UpdateWildcardLesson();
		}
		// The training lesson points at its unit's entry whenever the player can pay for that unit.
		FUIUnitPanelEntry trainEntry = mTrainLessonDue ? mUnitPanel.GetEntry(world.TeachTrainIndex) as FUIUnitPanelEntry : null;
		if (trainEntry != null && !mPopups.Contains(mTeachingPopup) && FApp.HUD.TopPage == this && player.CanTrain(trainEntry.ItemType))
		{
			ShowTeachingPopup(trainEntry, "Game.Lesson.Train", 0.0f);
		}

		UpdateFlyoffs(Time.deltaTime);
	}

	protected void SyncResources(FPlayer player)
	{
		int turns = player.GetResourceAmount("Turns");
		mTurnLabel.SetNumber(turns, 0.25f);
		mTurnLabel.Color = (turns <= FApp.World.TurnWarnThreshold) ? Color.red : Color.white;
		if (mLastTurns >= 0 && turns < mLastTurns && mUnitPanelReady)
		{
			mUnitPanel.TurnPassed();
		}
		mLastTurns = turns;

		foreach (KeyValuePair<int, FLabel> pair in mResourceLabels)
		{
			pair.Value.Text = player.GetResourceAmount(FApp.ResourceManager.GetType(pair.Key).Name).ToString();
		}
		SyncBoost();

		int power = player.GetResourceAmount("Power");
		for (int i = 0; i < mPowerIcons.Count; i++)
		{
			mPowerIcons[i].Alpha = (i < power) ? 1.0f : 0.3f;
		}

		if (mUnitPanelOn && mUnitPanel.OnStage)
		{
			mUnitPanel.SyncResources();
			if (player.Age != mLastAge)
			{
				mLastAge = player.Age;
				mUnitPanel.SyncAge();
			}
		}
	}

	/// <summary>The boost a booster gave a resource this level shows beside it (after the objectives page started one).</summary>
	public void SyncBoost()
	{
		foreach (KeyValuePair<int, FLabel> pair in mBoostLabels)
		{
			int boost = FApp.ResourceManager.BoostAmount(pair.Key);
			pair.Value.Text = (boost > 0) ? ("+" + boost) : string.Empty;
		}
	}

	/// <summary>One line an objective: its progress in numbers, ticked once done.</summary>
	protected void SyncObjectives(FWorld world)
	{
		int count = world.Objectives.Count;
		while (mObjectiveLabels.Count < count)
		{
			FLabel label = new FLabel(FLabel.Fonts.DimboBodyStroke, string.Empty);
			label.PointSize = 26;
			mObjectiveLabels.Add(label);
		}
		float lineHeight = 30;
		for (int i = 0; i < mObjectiveLabels.Count; i++)
		{
			FLabel label = mObjectiveLabels[i];
			if (i >= count)
			{
				mObjectivePanel.RemoveChild(label);
				continue;
			}
			FObjective objective = world.Objectives[i];
			label.Text = objective.GetNumberProgressString();
			label.Color = objective.Failed ? Color.red : (objective.Completed ? Color.green : Color.white);
			label.AddSimpleConstraintX(cPanelSize.x * 1.4f, null, Sides.CenterX, Sides.CenterX);
			label.AddSimpleConstraintY(lineHeight, null, Sides.Top, Sides.Top, -6 - i * lineHeight);
			mObjectivePanel.AddChild(label);
		}
		mObjectivePanel.ResizeChildren();
	}

	#endregion

	#region Play

	/// <summary>
	/// The objectives page was closed: play begins (the world starts, the unit panel takes the
	/// level's ages), with the level's music and its lessons.
	/// </summary>
	public void ObjectivePageDismissed()
	{
		FWorld world = FApp.World;
		if (world == null || !world.Pregame)
		{
			return;
		}
		world.StartGame();
		Yodo1Manage.Yodo1_Pause = true;
		// The objectives start unevaluated (FObjective.StartGame); weigh them now, so the panel shows
		// what is left from the start (500 to score, not 501).
		world.CheckObjectives(false, false);
		if (mUnitPanelOn)
		{
			mUnitPanel.StartGame();
		}
		mLastAge = -1;
		SyncAll();
		FApp.SoundManager.PlayMusic(FUtil.Valid(world.Music) ? world.Music : "AmbientTheme", 1, 0.25f);

		if (world.TeachMovement)
		{
			StartTapAndSwipeTeaching(world.GetItemByTriggerName(world.TeachMovementTarget1), world.GetItemByTriggerName(world.TeachMovementTarget2));
		}
		mWildcardLessonDue = world.GetItemByTriggerName(cWildcardLessonTarget) != null && mUnitPanelOn && mUnitPanelReady;
		mTrainLessonDue = world.TeachTrain && mUnitPanelOn && mUnitPanelReady;
		// The power lesson: only the named unit can be pressed (FWorld), until its power is used.
		FItem powerUnit = world.TeachPower ? world.GetItemByTriggerName(world.TeachPowerTarget1) : null;
		if (powerUnit != null)
		{
			ShowTeachingPopup(powerUnit.MainVisual, "Game.Lesson.Power", 0.5f);
		}
	}

	/// <summary>The level is over: nothing more is taught or placed, and the panels show the last of it.</summary>
	public void FinishGame()
	{
		ClearPopups(null, true);
		StopTapAndSwipeTeaching();
		StopTrainCursor();
		if (TeachingWildcard)
		{
			StopTeachingWildcard();
		}
		TurnOffWildcardFX();
		if (mUnitPanel.OnStage)
		{
			mUnitPanel.CloseConsumables(true, true);
		}
		SyncAll();
	}

	/// <summary>
	/// An objective failed outright: a popup says so, and the finish sequence starts when it closes.
	/// </summary>
	public void ShowObjectiveFailed(FWorld.OverStates reason)
	{
		ClearPopups(null, true);
		FUIPopup popup = StartPopup(null);
		if (popup == null)
		{
			FApp.World.StartFinishSequence(reason);
			return;
		}
		popup.Modal = true;
		popup.DoTimeout = false;
		popup.SetString(Vector2.zero, Vector2.zero, FLoc.GetString("GameOverObjective"), FLoc.GetString("GameOverFailedObjective"), FLoc.GetString("OkButton"));
		popup.SignalClosed += p =>
		{
			if (FApp.World != null)
			{
				FApp.World.StartFinishSequence(reason);
			}
		};
		FinishPopup(popup);
		FApp.SoundManager.PlaySoundSet("UIMenuRise");
	}

	/// <summary>The board darkens over that many seconds (a lost level).</summary>
	public void Darken(float duration)
	{
		AddChild(mDarkenBoard);
		mDarkenBoard.MoveToBottom();
		mDarkenBoard.StopAllActions();
		mDarkenBoard.AddAction(new FNodeActionTweenPropertyToFloat(duration, "Alpha", 0.5f, GoEaseType.Linear));
	}

	/// <summary>The screen flashes white once (a press the lesson does not allow).</summary>
	public void Flash()
	{
		AddChild(mFlashSprite);
		mFlashSprite.Alpha = 0.5f;
		mFlashSprite.StopAllActions();
		mFlashSprite.AddAction(new FNodeActionSequence(
			new FNodeActionTweenPropertyToFloat(0.25f, "Alpha", 0.0f, GoEaseType.QuadOut),
			new FNodeActionCallMethod(mFlashSprite.RemoveFromContainer)));
		FApp.SoundManager.PlaySoundSet("UIFail");
	}

	protected void HandlePauseButton(FUIButton button, FTouch touch)
	{
		if (FApp.World == null || !FApp.World.Active)
		{
			return;
		}
		FApp.SoundManager.PlaySoundSet("UIButton");
		ClearPopups(null, false);
		FApp.World.PauseGame();
		FApp.HUD.PushPage(FApp.HUD.PagePause);
	}

	/// <summary>
	/// Keeps the pause button usable while that (modal) popup is open: the button is raised above
	/// the popup, whose blocker covers the rest of the page.
	/// </summary>
	public void AddPauseButtonToPopup(FUIPopup popup)
	{
		if (popup != null && popup.Container == this)
		{
			AddChild(mPauseButton);
			mPauseButton.MoveToTop();
		}
	}

	#endregion

	#region Touches on the board

	/// <summary>A touch's point as the world reads it: stage space, undoing the board stage's scale around its centre.</summary>
	protected Vector2 BoardPoint(FTouch touch)
	{
		Vector2 p = touch.Position;
		FStage stage = FApp.World.RenderStage;
		if (stage != null && Mathf.Abs(stage.Scale) > FUtil.Epsilon)
		{
			p = stage.Position + (p - stage.Position) / stage.Scale;
		}
		return p;
	}

	protected bool BoardTakesTouches()
	{
		return FApp.World != null && FApp.World.Active && FApp.HUD.TopPage == this;
	}

	protected void HandleBoardPress(FUICollider collider, FTouch touch)
	{
		if (!BoardTakesTouches())
		{
			return;
		}
		if (!TeachingWildcard && !FApp.World.TeachPower)
		{
			ClearPopups(null, false);
		}
		int power = FApp.World.ControlPlayer.GetResourceAmount("Power");
		FApp.World.TapStart(BoardPoint(touch));
		if (FApp.World.TeachPower && FApp.World.ControlPlayer.GetResourceAmount("Power") < power)
		{
			FApp.World.TeachPower = false;
			CloseTeachingPopup();
		}
	}

	protected void HandleBoardMove(FUICollider collider, FTouch touch)
	{
		if (BoardTakesTouches())
		{
			FApp.World.TapInProgress(BoardPoint(touch));
		}
	}

	protected void HandleBoardRelease(FUICollider collider, FTouch touch)
	{
		if (BoardTakesTouches())
		{
			FApp.World.TapEnd(BoardPoint(touch));
		}
	}

	protected void HandleBoardCancel(FUICollider collider, FTouch touch)
	{
		if (FApp.World != null)
		{
			FApp.World.ClearAllSelection(false);
		}
	}

	#endregion

	#region Training units from the unit panel

	/// <summary>A unit dragged off the unit panel follows the finger over the board.</summary>
	public void StartTrainCursor(FTouch touch, FItemType itemType)
	{
		StopTrainCursor();
		if (itemType == null || FApp.World == null)
		{
			return;
		}
		mTrainCursor = itemType.CreateVisual(null, FApp.World.TileSize);
		mTrainCursor.Alpha = 0.75f;
		AddChild(mTrainCursor);
		UpdateTrainCursor(touch);
	}

	public void UpdateTrainCursor(FTouch touch)
	{
		if (mTrainCursor != null)
		{
			mTrainCursor.Position = GlobalToLocal(touch.Position);
		}
	}

	public void StopTrainCursor()
	{
		if (mTrainCursor != null)
		{
			mTrainCursor.Dispose();
			mTrainCursor = null;
		}
	}

	/// <summary>The unit is dropped: trained on the tile under the finger when it is one of the highlighted tiles; the panel's entry is let go.</summary>
	public void TrainTeamMember(FItemType itemType, FTouch touch)
	{
		StopTrainCursor();
		mUnitPanel.ClearSelection();
		FWorld world = FApp.World;
		if (world == null || itemType == null)
		{
			return;
		}
		FTile tile = world.GetTileFromTouch(BoardPoint(touch));
		if (tile == null || !world.PotentialVillagerTiles.Contains(tile) || !world.TrainUnit(world.ControlPlayer, itemType, tile.Point))
		{
			FApp.SoundManager.PlaySoundSet("UIFail");
			return;
		}
		FApp.SoundManager.PlaySoundSet("UITrainUnit");
		UpdateResources = true;
		if (mTrainLessonDue)
		{
			mTrainLessonDue = false;
			CloseTeachingPopup();
		}
	}

	#endregion

	#region Popups

	/// <summary>A popup about an item or unit (null while a modal popup is open); FinishPopup shows it.</summary>
	public FUIPopupUnit StartUnitPopup()
	{
		foreach (FUIPopup open in mPopups)
		{
			if (open.Modal)
			{
				return null;
			}
		}
		FUIPopupUnit popup = new FUIPopupUnit(Name + "UnitPopup");
		AddPopup(popup, null);
		return popup;
	}

	/// <summary>Whether a popup about that item is open.</summary>
	public bool HasPopups(FItem item)
	{
		return item != null && item.MainVisual != null && HasPopupsThatContain(item.MainVisual);
	}

	/// <summary>Shows a tip at the tip button; false (nothing shown) while another popup is open.</summary>
	public bool DoFancyTipDisplay(FTip tip)
	{
		if (tip == null || HasPopups())
		{
			return false;
		}
		FUIPopup popup = StartPopup(null);
		if (popup == null)
		{
			return false;
		}
		popup.DoTimeout = true;
		popup.Timeout = cTipTimeout;
		popup.SetString(mTipButton, true, Vector2.zero, FLoc.GetString("Game.Tip"), tip.Text, string.Empty, true, false);
		FinishPopup(popup);
		FApp.SoundManager.PlaySoundSet("UIMenuRise");
		FApp.World.TipsShown++;
		return true;
	}

	/// <summary>The tip button is there while the level has an active tip.</summary>
	protected void RefreshTipButton()
	{
		bool any = false;
		if (FApp.World != null)
		{
			foreach (FTip tip in FApp.World.Tips)
			{
				any |= tip.Active;
			}
		}
		Show(mTipButton, any);
	}

	protected void HandleTipButton(FUIButton button, FTouch touch)
	{
		if (FApp.World == null)
		{
			return;
		}
		ClearPopups(null, false);
		List<FTip> active = FApp.World.Tips.FindAll(t => t.Active);
		if (active.Count > 0)
		{
			FApp.World.TipsTapped++;
			DoFancyTipDisplay(active[FApp.World.TipsTapped % active.Count]);
		}
	}

	#endregion

	#region Flyoffs and celebrations

	/// <summary>Where a node's local point is on this page.</summary>
	public Vector2 LocalToLocal(FNode node, Vector2 point)
	{
		return GlobalToLocal(node.LocalToGlobal(point));
	}

	/// <summary>A label that rises from a point and fades.</summary>
	protected FLabel RiseText(string text, Vector2 from, Color color, float pointSize)
	{
		FLabel label = new FLabel(FLabel.Fonts.DimboBodyStroke, text);
		label.PointSize = pointSize;
		label.Color = color;
		label.Position = GlobalToLocal(from);
		AddChild(label);
		label.AddAction(new FNodeActionSequence(
			new FNodeActionSpawn(
				new FNodeActionTweenPropertyToVector2(1.0f, "Position", label.Position + new Vector2(0, 60), GoEaseType.QuadOut),
				new FNodeActionSequence(new FNodeActionDelay(0.6f), new FNodeActionTweenPropertyToFloat(0.4f, "Alpha", 0.0f, GoEaseType.Linear))),
			new FNodeActionCallMethod(label.Dispose)));
		return label;
	}

	/// <summary>The score a match or a unit earned rises from where it was earned (stage space).</summary>
	public void FlyoffScore(int score, Vector2 position)
	{
		if (score > 0)
		{
			RiseText(score.ToString(), position, Color.white, cPointSize);
		}
	}

	/// <summary>A text moving from one stage point to another, its colour going from start to end.</summary>
	public void FlyoffText2(string text, Vector3 from, Vector3 to, Color start, Color end, float duration)
	{
		FLabel label = new FLabel(FLabel.Fonts.DimboBodyStroke, text);
		label.PointSize = cPointSize;
		label.Color = start;
		label.Position = GlobalToLocal(from);
		AddChild(label);
		Go.to(label, duration, new GoTweenConfig().colorProp("Color", end));
		label.AddAction(new FNodeActionSequence(
			new FNodeActionTweenPropertyToVector2(duration, "Position", GlobalToLocal(to), GoEaseType.QuadOut),
			new FNodeActionCallMethod(label.Dispose)));
	}

	/// <summary>
	/// An effect that travels from one stage point to another after a delay; where it lands the end
	/// effect plays, and with celebratePower the power icon just earned is celebrated.
	/// </summary>
	public void FlyoffFX(string fx, Vector2 from, Vector2 to, string endFx, float delay, bool celebratePower)
	{
		FGameObjectNode node = new FGameObjectNode(fx);
		node.Position = GlobalToLocal(from);
		AddChild(node);
		Vector2 target = GlobalToLocal(to);
		node.AddAction(new FNodeActionSequence(
			new FNodeActionDelay(delay),
			new FNodeActionTweenPropertyToVector2(cFlyoffTravelTime, "Position", target, GoEaseType.QuadIn),
			new FNodeActionCallMethod(() =>
			{
				if (FUtil.Valid(endFx))
				{
					FGameObjectNode end = new FGameObjectNode(endFx);
					end.Position = target;
					AddChild(end);
					end.BeginLifespan(0.5f);
				}
				if (celebratePower && FApp.World != null && FApp.World.ControlPlayer != null)
				{
					CelebratePower(FApp.World.ControlPlayer.GetResourceAmount("Power") - 1);
				}
				node.Dispose();
			})));
	}

	/// <summary>The power icon at that index (0: the first) swells once and the panel is brought up to date.</summary>
	public void CelebratePower(int index)
	{
		UpdateResources = true;
		if (index >= 0 && index < mPowerIcons.Count)
		{
			Pulse(mPowerIcons[index]);
		}
		FApp.SoundManager.PlaySoundSet("PowerCollectEnd");
	}

	/// <summary>The consumable button swells once: the player has been given consumables.</summary>
	public void CelebrateConsumables()
	{
		if (!mUnitPanelReady)
		{
			return;
		}
		if (mUnitPanel.ConsumableButton != null)
		{
			Pulse(mUnitPanel.ConsumableButton);
		}
		mUnitPanel.Refresh();
	}

	protected void Pulse(FNode node)
	{
		Go.killAllTweensWithTarget(node);
		node.Scale = 1.0f;
		Go.to(node, 0.15f, new GoTweenConfig().floatProp("Scale", 1.3f).setIterations(2, GoLoopType.PingPong));
	}

	/// <summary>
	/// A resource (resourceID) or consumable (consumableID; the other is -1) the player collected
	/// flies from where it was collected to its panel. Flyoffs leave one after another.
	/// </summary>
	public void QueueFlyoffResource(int resourceID, int consumableID, int amount, Vector3 from)
	{
		QueueFlyoffResource(resourceID, consumableID, amount, from, from + new Vector3(0, 40, 0));
	}

	/// <summary>As above, the flyoff first sliding from one point to another and waiting there (along a match's line).</summary>
	public void QueueFlyoffResource(int resourceID, int consumableID, int amount, Vector3 from, Vector3 hold)
	{
		if (amount <= 0)
		{
			return;
		}
		Flyoff f = new Flyoff();
		f.ResourceID = resourceID;
		f.ConsumableID = consumableID;
		f.Amount = amount;
		f.From = from;
		f.Hold = hold;
		mFlyoffQueue.Add(f);
	}

	protected void UpdateFlyoffs(float deltaTime)
	{
		mFlyoffTimer -= deltaTime;
		if (mFlyoffQueue.Count == 0 || mFlyoffTimer > 0.0f)
		{
			return;
		}
		mFlyoffTimer = cFlyoffInterval;
		Flyoff f = mFlyoffQueue[0];
		mFlyoffQueue.RemoveAt(0);
		LaunchFlyoff(f);
	}

	protected void LaunchFlyoff(Flyoff f)
	{
		FNode visual = null;
		FNode target = null;
		if (f.ResourceID >= 0)
		{
			FResourceType rt = FApp.ResourceManager.GetType(f.ResourceID);
			if (rt == null)
			{
				return;
			}
			visual = new FSprite(rt.StrokedIcon);
			target = FlyoffTarget(rt);
		}
		else
		{
			FConsumableProto proto = FApp.ConsumableManager.GetConsumableProto(f.ConsumableID);
			if (proto == null)
			{
				return;
			}
			visual = (proto.VisualDefinition != null) ? proto.VisualDefinition.AllocateNode() : new FSprite("ConsumableIcon.png");
			target = mUnitPanel.ConsumableButton;
		}
		FNode flyoff = new FNode("Flyoff");
		flyoff.AddChild(visual);
		FLabel amount = new FLabel(FLabel.Fonts.DimboBodyStroke, "+" + f.Amount);
		amount.PointSize = 26;
		amount.Position = new Vector2(0, -30);
		flyoff.AddChild(amount);
		flyoff.Position = GlobalToLocal(f.From);
		AddChild(flyoff);

		float move = (FApp.World != null) ? FApp.World.ResourceFlyoffMoveDuration : 0.2f;
		float hold = (FApp.World != null) ? FApp.World.ResourceFlyoffHoldDuration : 0.55f;
		// A panel that is not shown: the flyoff only rises and fades where it was collected.
		bool toPanel = target != null && target.OnStage;
		Vector2 end = toPanel ? LocalToLocal(target, Vector2.zero) : GlobalToLocal(f.Hold) + new Vector2(0, 60);
		flyoff.AddAction(new FNodeActionSequence(
			new FNodeActionTweenPropertyToVector2(move, "Position", GlobalToLocal(f.Hold), GoEaseType.QuadOut),
			new FNodeActionDelay(hold),
			new FNodeActionSpawn(
				new FNodeActionTweenPropertyToVector2(cFlyoffTravelTime, "Position", end, GoEaseType.QuadIn),
				new FNodeActionTweenPropertyToFloat(cFlyoffTravelTime, "Scale", toPanel ? 0.6f : 1.0f, GoEaseType.Linear)),
			new FNodeActionCallMethod(() =>
			{
				UpdateResources = true;
				if (toPanel)
				{
					Pulse(target);
				}
				flyoff.Dispose();
			})));
	}

	/// <summary>The panel a resource flies to.</summary>
	protected FNode FlyoffTarget(FResourceType rt)
	{
		if (rt.Name == "Turns")
		{
			return mTurnPanel;
		}
		if (rt.Name == "Power")
		{
			return mPowerPanel;
		}
		FNode entry;
		return mResourceEntries.TryGetValue(rt.ID, out entry) ? entry : mResourcePanel;
	}

	/// <summary>
	/// What a prize box gave: the text pops up over the box (stage point from), then the thing's
	/// picture flies to its panel (to, in this page's space; far off the screen when it has none).
	/// </summary>
	public void TextCelebration(string text, FVisualDefinition visual, int amount, Vector3 from, Vector2 to, Color color)
	{
		FLabel label = new FLabel(FLabel.Fonts.DimboBodyStroke, text);
		label.PointSize = 40;
		label.Color = color;
		label.Position = GlobalToLocal(from) + new Vector2(0, 40);
		label.Scale = 0.0f;
		AddChild(label);
		label.AddAction(new FNodeActionSequence(
			new FNodeActionTweenPropertyToFloat(0.25f, "Scale", 1.0f, GoEaseType.BackOut),
			new FNodeActionDelay(1.0f),
			new FNodeActionTweenPropertyToFloat(0.3f, "Alpha", 0.0f, GoEaseType.Linear),
			new FNodeActionCallMethod(label.Dispose)));

		if (visual == null)
		{
			return;
		}
		// One picture for each one given, at most five, leaving one after another.
		for (int i = 0; i < Mathf.Min(Mathf.Max(amount, 1), 5); i++)
		{
			FNode picture = visual.AllocateNode();
			picture.Position = GlobalToLocal(from);
			AddChild(picture);
			picture.AddAction(new FNodeActionSequence(
				new FNodeActionDelay(0.5f + i * 0.1f),
				new FNodeActionTweenPropertyToVector2(cFlyoffTravelTime * 2, "Position", to, GoEaseType.QuadIn),
				new FNodeActionCallMethod(() =>
				{
					UpdateResources = true;
					FVisualDefinition.ReleaseNode(picture);
				})));
		}
	}

	/// <summary>The bonus rows of a won level (FWorld.CalculateBonusGold): ClearItemBonus, AppendItemBonus each, ApplyItemBonus shows them.</summary>
	public void ClearItemBonus()
	{
		mItemBonus.Clear();
	}

	public void AppendItemBonus(FBonusItemEntry entry)
	{
		if (entry != null)
		{
			mItemBonus.Add(entry);
		}
	}

	/// <summary>The bonus rows rise one after another in the middle of the board: score in white, gold in gold.</summary>
	public void ApplyItemBonus()
	{
		for (int i = 0; i < mItemBonus.Count; i++)
		{
			FBonusItemEntry entry = mItemBonus[i];
			if (entry.Amount <= 0)
			{
				continue;
			}
			string text = entry.Info + ": +" + entry.Amount;
			Color color = (entry.BonusType == FBonusItemTypes.BIT_Gold) ? new Color(1.0f, 0.85f, 0.2f, 1.0f) : Color.white;
			Vector2 at = new Vector2(0, 60 - i * 50);
			FLabel label = new FLabel(FLabel.Fonts.DimboBodyStroke, text);
			label.PointSize = 36;
			label.Color = color;
			label.Position = GlobalToLocal(at);
			label.Alpha = 0.0f;
			AddChild(label);
			label.AddAction(new FNodeActionSequence(
				new FNodeActionDelay(i * cPrizeboxPopTimer),
				new FNodeActionTweenPropertyToFloat(0.2f, "Alpha", 1.0f, GoEaseType.Linear),
				new FNodeActionDelay(1.5f),
				new FNodeActionTweenPropertyToFloat(0.4f, "Alpha", 0.0f, GoEaseType.Linear),
				new FNodeActionCallMethod(label.Dispose)));
		}
		mItemBonus.Clear();
	}

	#endregion

	#region Teaching

	/// <summary>A hand sweeps from one item to the other, again and again, until the player selects an item.</summary>
	protected void StartTapAndSwipeTeaching(FItem a, FItem b)
	{
		StopTapAndSwipeTeaching();
		if (a == null || b == null)
		{
			return;
		}
		Vector2 from = GlobalToLocal(a.GetScreenPosition());
		Vector2 to = GlobalToLocal(b.GetScreenPosition());
		mSwipeHand = new FSprite("SwipeHand", "TutorialHand.png");
		mSwipeHand.Position = from;
		AddChild(mSwipeHand);
		mSwipeHand.AddAction(new FNodeActionRepeat(-1, new FNodeActionSequence(
			new FNodeActionCallMethod(() => { mSwipeHand.Position = from; mSwipeHand.Alpha = 1.0f; }),
			new FNodeActionDelay(0.3f),
			new FNodeActionTweenPropertyToVector2(0.6f, "Position", to, GoEaseType.QuadInOut),
			new FNodeActionTweenPropertyToFloat(0.3f, "Alpha", 0.0f, GoEaseType.Linear),
			new FNodeActionDelay(0.5f))));
	}

	public void StopTapAndSwipeTeaching()
	{
		if (mSwipeHand != null)
		{
			mSwipeHand.Dispose();
			mSwipeHand = null;
		}
	}

	/// <summary>
	/// The wildcard lesson of a level with an item named WildcardTarget, for a player who owns a
	/// wildcard: they open the consumable panel, press the wildcard, use it, and place it on that
	/// item. Presses elsewhere flash the screen (the unit panel's teaching colliders).
	/// </summary>
	protected void StartTeachingWildcard()
	{
		if (FApp.PlayerData.GetConsumableAmount("Wildcard") <= 0)
		{
			return;
		}
		FApp.World.ForcedSelectionItem = cWildcardLessonTarget;
		mTeachingWildcardState = mUnitPanel.ConsumablePanelOpen ? FWildcardTeachingStates.WildcardPanelStartedOpen : FWildcardTeachingStates.WildcardPanelClosed;
		mUnitPanel.CheckForTeachingWildcardColliders();
		if (mTeachingWildcardState == FWildcardTeachingStates.WildcardPanelStartedOpen)
		{
			TeachWildcardInitialPopupDelayed(0.2f);
		}
		else
		{
			ShowTeachingPopup(mUnitPanel.ConsumableButton, "Game.Lesson.OpenConsumables", 0.5f);
		}
	}

	/// <summary>After that delay, a popup points at the wildcard in the open consumable panel, raised above the blocking collider.</summary>
	public void TeachWildcardInitialPopupDelayed(float delay)
	{
		if (mTeachingWildcardState == FWildcardTeachingStates.WildcardPanelStartedOpen)
		{
			mTeachingWildcardState = FWildcardTeachingStates.WildcardPanelOpen;
		}
		mUnitPanel.CheckForTeachingWildcardColliders();
		ShowTeachingPopup(mUnitPanel.GetWildcard(false), "Game.Lesson.PickWildcard", delay);
	}

	/// <summary>Follows the lesson: once the wildcard's entry is open, its use button is pointed at.</summary>
	protected void UpdateWildcardLesson()
	{
		if (mTeachingWildcardState == FWildcardTeachingStates.WildcardPanelOpen)
		{
			FNode use = mUnitPanel.GetWildcard(true);
			if (use != null && use != mUnitPanel.GetWildcard(false))
			{
				mTeachingWildcardState = FWildcardTeachingStates.WildcardUseButton;
				ShowTeachingPopup(use, "Game.Lesson.UseWildcard", 0.0f);
			}
		}
	}

	/// <summary>The wildcard is waiting for its tile: the item it must replace is pointed at.</summary>
	protected void TeachWildcardTarget()
	{
		FItem target = FApp.World.GetItemByTriggerName(cWildcardLessonTarget);
		CloseTeachingPopup();
		if (target != null)
		{
			target.StartHint();
			ShowTeachingPopup(target.MainVisual, "Game.Lesson.PlaceWildcard", 0.0f);
		}
	}

	/// <summary>The wildcard has been placed: the lesson is over, and the consumable panel closes as after any use (the lesson kept it open).</summary>
	public void StopTeachingWildcard()
	{
		mTeachingWildcardState = FWildcardTeachingStates.None;
		CloseTeachingPopup();
		if (FApp.World != null)
		{
			FApp.World.ForcedSelectionItem = string.Empty;
		}
		if (mUnitPanel.OnStage)
		{
			mUnitPanel.CheckForTeachingWildcardColliders();
			mUnitPanel.CloseConsumables(false, LayoutStyle != LayoutStyles.Wide);
		}
	}

	/// <summary>The wildcard has been put down: the banner asking for its tile goes.</summary>
	public void TurnOffWildcardFX()
	{
		RemoveChild(mWildcardBanner);
	}

	protected void ShowTeachingPopup(FNode node, string key, float delay)
	{
		CloseTeachingPopup();
		if (node == null)
		{
			return;
		}
		FUIPopup popup = StartPopup(null);
		if (popup == null)
		{
			return;
		}
		mTeachingPopup = popup;
		popup.DoTimeout = false;
		popup.FlashNode = true;
		popup.SetString(node, true, Vector2.zero, string.Empty, FLoc.GetString(key), string.Empty, true, false);
		// Shown after the delay unless the lesson moved on (or the popups were cleared) meanwhile.
		AddAction(new FNodeActionSequence(new FNodeActionDelay(delay), new FNodeActionCallMethod(() =>
		{
			if (mTeachingPopup == popup && mPopups.Contains(popup))
			{
				FinishPopup(popup);
			}
		})));
	}

	protected void CloseTeachingPopup()
	{
		if (mTeachingPopup != null)
		{
			mTeachingPopup.Close();
			mTeachingPopup = null;
		}
	}

	#endregion
}
