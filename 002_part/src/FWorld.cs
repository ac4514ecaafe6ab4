/*
 * Holds the whole state of one match-three level and drives it. Map XML is read into players,
 * rules, tiles, objectives and tips, and then the board is filled. Each frame, Update advances
 * turns, the match manager, triggers, consumables, players and units, then flushes the items
 * queued for destruction. Taps flow through TapStart, TapInProgress and TapEnd into DoSwap and the
 * match manager; board scans land in CheckForMatch and DoMatchCollect for resources, score and
 * power. CheckObjectives feeds a queued or immediate finish sequence that ends in RegisterGame.
 * Many scratch lists are shared fields, so these methods are not reentrant with one another.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using UnityEngine;

/// <summary>
/// Main container for game. Everything in the flowchain relates back to FWorld.
/// </summary>
public class FWorld : MonoBehaviour
{
	/// <summary>
	/// Number of tiles a full-strength bounce is scaled against in SlideItemToTile. The fall
	/// distance is divided by cMaxTiles times the tile width, so with 80 px tiles a 360 px fall
	/// gives 360 / 720 = 0.5, a bounce halfway between the minimum and maximum height and time.
	/// </summary>
	public const int cMaxTiles = 9;
	/// <summary>
	/// Peak horizontal skew used by DoSwap and FauxSwap. A move to the left uses its negative, and
	/// the partner item uses the opposite sign, so the two items lean away from each other.
	/// </summary>
	public const float cSwapSkew = 20.0f;
	/// <summary>
	/// Peak scale reached halfway through a vertical swap, where there is no horizontal direction
	/// to skew along. The node tweens up to this value and back to 1 in two equal halves of the
	/// move time.
	/// </summary>
	public const float cSwapScale = 1.8f;
	/// <summary>
	/// Easing for both halves of the skew pulse; cScaleEase plays the same role for the scale pulse
	/// of vertical swaps.
	/// </summary>
	public const GoEaseType cSkewEase = GoEaseType.QuintInOut;
	public const GoEaseType cScaleEase = GoEaseType.Linear;

	// These are used to define placement mode colors
	public static Color PlacementValidTint = new Color( 0.0f, 0.0f, 0.0f, 0.0f );
	/// <summary>
	/// Applied with ColorTiles to tiles where the chosen type cannot be placed. Valid tiles get
	/// PlacementValidTint as an additive tint of all zeros, which leaves them unchanged.
	/// </summary>
	public static Color PlacementInvalidTint = new Color( 0.50f, 0.50f, 0.50f, 1.0f );
	/// <summary>
	/// HighlightRange adds RangeTint to the power range of a unit owned by the control player and
	/// EnemyRangeTint to that of any other unit.
	/// </summary>
	public static Color RangeTint = new Color( 0.05f, 0.05f, 0.40f, 0.00f );
	public static Color EnemyRangeTint = new Color( 0.40f, 0.05f, 0.05f, 0.00f );
	public static Color HintTint = new Color( 0.20f, 0.30f, 0.20f, 0.00f );
	public static Color SelectionTint = new Color( 0.30f, 0.30f, 0.00f, 0.00f );
	/// <summary>
	/// DoTipAutoPopCheck pops a tip only on a level never won and tried at least this many times.
	/// </summary>
	public static int cMinAttemptsBeforeAutoTip = 3;
	/// <summary>
	/// Seeds mNextTipRound in Awake. Since the check is NumberRounds greater than mNextTipRound,
	/// the first automatic tip can appear no earlier than round 4.
	/// </summary>
	public static int cMinTurnsBeforeFirstAutoTip = 3;
	/// <summary>
	/// After a tip is shown, mNextTipRound becomes the current round plus this value, so a tip
	/// shown in round 4 blocks the next one until round 8.
	/// </summary>
	public static int cMinTurnsBetweenAutoTip = 3;
	/// <summary>
	/// Starting tile size set in Awake and the reference width for TileScaleFactor.
	/// SetTileSizeAndCenter replaces it with the portrait or landscape size, both of which differ
	/// from 80.
	/// </summary>
	public static Vector2 cDefaultTileSize = new Vector2( 80.0f, 80.0f );
	public static Vector2 cPortaitTileSize = new Vector2( 80.0f, 80.0f );
	/// <summary>
	/// Tile size chosen by SetTileSizeAndCenter when the HUD reports portrait; cLandscapeTileSize
	/// is used otherwise.
	/// </summary>
	public static Vector2 cTallPortaitTileSize = new Vector2( 84.0f, 84.0f );
	public static Vector2 cLandscapeTileSize = new Vector2( 74.0f, 74.0f );
	/// <summary>
	/// Render stage position in portrait. GetTileFromTouch adds the same offset when locating the
	/// map under a touch, so the stage position and hit testing stay aligned.
	/// </summary>
	public static Vector2 cPortraitStageCenter = new Vector2( 0.0f, -24.0f );
	public static Vector2 cLandscapeStageCenter = new Vector2( 24.0f, 46.0f );

	public Vector3 DefaultWorldSize;
	public string DefaultTerrainType;

	protected States mState;
	protected OverStates mOverState;
	/// <summary>
	/// Player IDs come from this counter, and players are appended to mPlayers in the same order,
	/// so each ID equals the player's list index. GetPlayer(int) and TurnPlayer index the list
	/// directly on that basis.
	/// </summary>
	protected int mNextPlayerID;
	protected List<FPlayer> mPlayers;
	/// <summary>
	/// Increments for every created item and is not part of the undo snapshot, so item IDs stay
	/// unique for the level after destruction or undo.
	/// </summary>
	protected int mNextItemID;
	/// <summary>
	/// Frame counter bumped at the top of Update; UpdateLogMessage prefixes it to log lines.
	/// </summary>
	protected int mUpdateNumber;
	protected FPather mPather;
	protected FTileMap mTileMap;
	protected List<FItem> mItems;
	protected List<FUnit> mUnits;
	/// <summary>
	/// Index of the player whose turn it is. It is -1 before the first turn, which makes Update
	/// call SetNextTurnPlayer and start player 0.
	/// </summary>
	protected int mTurnPlayerID;
	protected string mName;
	protected FUnit mSelectedUnit;
	protected FUnit.FPowerResults mSelectedUnitPowerResult;
	protected FItem mSelectedItem;
	/// <summary>
	/// Item on the tile the drag has moved into. It is null while the finger is still on the
	/// starting tile or over an empty tile.
	/// </summary>
	protected FItem mTargetItem;
	/// <summary>
	/// Tap tracking for drags. TapStart records the initial tile and point, TapInProgress records
	/// the latest ones, and (-1, -1) marks no tap.
	/// </summary>
	protected FTile mLastTappedTile;
	protected FTile mInitialTappedTile;
	protected bool mIgnoreTapEnd;
	protected Vector2 mInitialTapPoint;
	protected Vector2 mLastTapPoint;
	/// <summary>
	/// Futile stage named World that item nodes are drawn on; SetTileSizeAndCenter moves it to
	/// mRenderStageCenter.
	/// </summary>
	protected FStage mRenderStage;
	protected Vector2 mRenderStageCenter;
	/// <summary>
	/// Scratch lists reused across calls to avoid allocation. mTempTargets and mMatchedTargets are
	/// shared by CheckForMatch and CheckForMatchLimitedScope, and each of those clears them, so
	/// neither may run while the other's results are still being read.
	/// </summary>
	protected List<FItem> mTempTargets;
	protected List<FItem> mMatchedTargets;
	/// <summary>
	/// Per-method scratch lists: mCollectTileTargets for CollectItemOnTile,
	/// mUnlockNearbyTempTargets for UnlockNearbyItemsOnMatch, mDMCTempTargets for DoMatchCollect
	/// and mTrainTempTargets for TrainUnit.
	/// </summary>
	protected List<FItem> mCollectTileTargets;
	protected List<FItem> mUnlockNearbyTempTargets;
	protected List<FItem> mDMCTempTargets;
	protected List<FItem> mTrainTempTargets;
	/// <summary>
	/// mTempTiles is shared by GetRandomTile and CalculatePotentialTilesForVillagers;
	/// mTempHighlightRangeTiles holds the tiles tinted by HighlightRange.
	/// </summary>
	protected List<FTile> mTempTiles;
	protected List<FTile> mTempHighlightRangeTiles;
	protected List<FObjective> mObjectives;
	protected List<FTip> mTips;
	/// <summary>
	/// Fail tips are looked up by name from FTipManager when the map is read. CheckFailAttempts
	/// offers them once the player has failed often enough.
	/// </summary>
	protected List<FTip> mFailTips;
	protected List<FItem> mGetDirectionTempTargets;
	/// <summary>
	/// Resources gathered by ApplyTool during one DoMatchCollect call. The collector is cleared at
	/// the start of that call and then read back group by group.
	/// </summary>
	protected FResourceCollector mCollectedResources;
	protected List<string> mTempStrings;
	/// <summary>
	/// Per abstract item type tallies, indexed by abstract type ID and sized in Awake to
	/// NumberAbstractTypes. Any ID in an item type's AbstractTypes list must be below that size.
	/// </summary>
	protected int[] mAbstractItemCounts;
	protected int[] mAbstractItemTrainCounts;
	protected int[] mAbstractItemPowerCounts;
	protected int[] mAbstractItemSpawnCounts;
	protected int[] mAbstractItemKillCounts;
	protected int[] mAbstractItemActiveCounts;
	/// <summary>
	/// For each abstract type, the live items of that type. TrackAbstractItemActive and
	/// UntrackAbstractItemActive keep it in step with mAbstractItemActiveCounts, and GetMapItems
	/// reads it.
	/// </summary>
	protected List<List<FItem>> mAbstractItemLists;
	protected FMatchManager mMatchManager;
	/// <summary>
	/// Tiles a unit may be trained onto. CalculatePotentialTilesForVillagers fills it and
	/// ClearAllSelection empties it; TrainUnit with passability checks rejects any tile not in this
	/// list.
	/// </summary>
	protected List<FTile> mPotentialVillagerTiles;
	/// <summary>
	/// Count of pending item holds from WaitOnItem. While it is above zero, Update does not hand
	/// the turn to the next player.
	/// </summary>
	protected int mWaitingOnItemCount;
	/// <summary>
	/// Items waiting for removal. QueueForDestroy adds each item once and the end of Update
	/// destroys them all, so items can be flagged mid-tween or mid-iteration without changing
	/// mItems under a loop.
	/// </summary>
	protected List<FItem> mDestroyQueue;
	/// <summary>
	/// Game random source. FillState and ApplyState save and restore its state, so rolls made after
	/// an undo repeat the same sequence.
	/// </summary>
	protected FRandom mRandom;
	/// <summary>
	/// Undo snapshots, oldest first, capped at UndoLimit entries by AddStateLayer. The last entry
	/// stands for the current state.
	/// </summary>
	protected List<FStateLayer> mUndoStates;
	/// <summary>
	/// Finish reason recorded by QueueFinishGame and acted on at the next turn change in
	/// SetNextTurnPlayer; None means nothing is queued.
	/// </summary>
	protected OverStates mQueueFinishState;
	/// <summary>
	/// Seconds left before Update pushes the game over or out-of-turns page; set from the length of
	/// the finish sequence.
	/// </summary>
	protected float mGameFinishTimer;
	/// <summary>
	/// Reason of the finish sequence that has started. StartFinishSequence sets it once and
	/// ResurrectGame clears it.
	/// </summary>
	protected OverStates mGameFinishState;
	/// <summary>
	/// Countdown to the next firework while a won game finishes; a value at or below zero means no
	/// fireworks.
	/// </summary>
	protected float mFireworkTimer;
	/// <summary>
	/// Countdown to the units' victory or defeat animation. The finish sequences set it to 0.1, and
	/// it becomes -1 once the animation has played.
	/// </summary>
	protected float mCheerTimer;
	/// <summary>
	/// Stays null unless the map has a Triggers element; Update checks for null before updating it.
	/// </summary>
	protected FTriggerManager mTriggers;
	/// <summary>
	/// Items removed for a shuffle; only their Type is read afterwards.
	/// GenerateItemTypeThatWillNotMatch draws from this pool and removes each entry it places.
	/// </summary>
	protected List<FItem> mShuffleItems;
	/// <summary>
	/// Extra item types from loot rolls that returned more than one type. Fills take the first
	/// queued type that can stand on the tile before rolling again.
	/// </summary>
	protected List<FItemType> mQueuedSpawns;
	protected List<List<FItemType>> mQueuedColumnSpawns;
	/// <summary>
	/// Tiles that were empty before a shuffle removed items, stored as (x, y); FillTiles2 in
	/// shuffle mode leaves these tiles empty.
	/// </summary>
	protected List<Vector2> mEmptyTilesForShuffle;
	/// <summary>
	/// Item type names from ForbiddenItem elements, without duplicates; IsItemForbidden checks
	/// against them.
	/// </summary>
	protected List<string> mForbiddenItems;
	protected int mBonusGold;
	protected string mBackground;
	/// <summary>
	/// Prize boxes on the board, each with the loot table it opens with. DoPrizeboxTap removes an
	/// entry when its box is opened.
	/// </summary>
	protected List<FPrizeBox> mPrizeBoxes;
	protected List<FConsumable> mConsumables;
	/// <summary>
	/// Round after which the next automatic tip may be shown; see cMinTurnsBeforeFirstAutoTip.
	/// </summary>
	protected int mNextTipRound;
	/// <summary>
	/// Guards ShuffleBoard from the moment its dialog opens until DelayedShuffleBoard finishes, so
	/// a second request during a shuffle is ignored.
	/// </summary>
	protected bool mAlreadyShuffling;
	/// <summary>
	/// Callback run after a shuffle: true when the new board has a move, false when every attempt
	/// failed.
	/// </summary>
	protected System.Action<bool> mPostShuffleAction;
	/// <summary>
	/// Text built by CalculateBonusGold describing the collected gold and the bonus gold.
	/// </summary>
	protected string mBonusGoldReason = string.Empty;

	// Indicates the state the world is in. pregame, paused, playing (and ADDING)
	public enum States { None, Pregame, Active, Paused, Over };
	public States State { get { return mState; } }
	public bool Pregame { get { return ( mState == States.Pregame ); } }
	public bool Active { get { return ( mState == States.Active ); } }
	public bool Paused { get { return ( mState == States.Paused ); } }
	public bool GameOver { get { return ( mState == States.Over ); } }
	/// <summary>
	/// True from the moment a finish sequence starts, which can be well before RegisterGame sets
	/// the state to Over. Update runs the finish timers under either flag.
	/// </summary>
	public bool GameMaybeOver { get { return ( mGameFinishState != OverStates.None ); } }
	public OverStates GameFinishState { get { return mGameFinishState; } }
	// Why is the game over?
	public enum OverStates { None, Win, LoseTurns, LoseBoardLock, LoseObjective, Quit };
	public OverStates OverState { get { return mOverState; } }
	public OverStates QueueFinishState { get { return mQueueFinishState; } }
	/// <summary>
	/// True when a finish has been queued but not started; SetNextTurnPlayer starts it at the next
	/// turn change.
	/// </summary>
	public bool QueuedOver { get { return ( mQueueFinishState != OverStates.None ); } }
	public bool Won { get { return ( mOverState == OverStates.Win ); } }
	/// <summary>
	/// Quit and None count as neither Won nor Loss.
	/// </summary>
	public bool Loss {
		get {
			return ( ( mOverState == OverStates.LoseTurns ) || 
				( mOverState == OverStates.LoseBoardLock ) || 
				( mOverState == OverStates.LoseObjective ) );
		}
	}
	
	public int UpdateNumber { get { return mUpdateNumber; } }
	public string Name { get { return mName; } }
	/// <summary>
	/// Localized by a key built from the map name, such as Map.&lt;name&gt;.VisibleName. Intro uses
	/// the .Intro key the same way.
	/// </summary>
	public string VisibleName { get { return FLoc.GetString( "Map." + mName + ".VisibleName" ); } }
	public string Intro { get { return FLoc.GetString( "Map." + mName + ".Intro" ); } }
	public FPather Pather { get { return mPather; } }
	public FTileMap TileMap { get { return mTileMap; } }
	public Vector3 CenterOfWorld { get; set; }
	public List<FItem> Items { get { return mItems; } }
	public List<FUnit> Units { get { return mUnits; } }
	
	/// <summary>
	/// Null before the first turn, while mTurnPlayerID is -1.
	/// </summary>
	public FPlayer TurnPlayer {
		get {
			if ( ( mTurnPlayerID >= 0 ) && ( mTurnPlayerID < mPlayers.Count ) ) {
				return mPlayers[mTurnPlayerID];
			}
			return null;
		}
	}
	
	public int TurnPlayerID { get { return mTurnPlayerID; } }
	public bool IncrementTurnPlayer { get; set; }
	public int NumberRounds { get; set; }
	public int LastMobSpawnRound { get; set; }
	/// <summary>
	/// Rounds since the AI last received an item with threat above zero. For example, round 7 with
	/// a last spawn in round 4 gives 3.
	/// </summary>
	public int MobSpawnInterval { get { return ( NumberRounds - LastMobSpawnRound ); } }
	/// <summary>
	/// NumberRounds starts at 1 and grows when the turn order wraps, so this stays true through the
	/// whole first round. RegisterGame uses it to refund a life and to skip recording the attempt
	/// for a game ended that early.
	/// </summary>
	public bool OnFirstRound { get { return ( NumberRounds <= 1 ); } }

	public FUnit SelectedUnit { get { return mSelectedUnit; } }
	public FItem SelectedItem { get { return mSelectedItem; } }
	public int ControlPlayerID { get; set; }
	
	public FPlayer ControlPlayer {
		// Null while ControlPlayerID is -1, that is, until AddPlayer has added a human player.
		get { return GetPlayer( ControlPlayerID ); }
	}
	
	public FPlayer AIPlayer {
		// The first player of AI type, or null.
		get { return GetPlayer( FPlayer.Types.AI ); }
	}

	public FStage RenderStage { get { return mRenderStage; } }
	public Vector2 RenderStageCenter { get { return mRenderStageCenter; } }
	public Vector2 TileSize { get; set; }
	/// <summary>
	/// Ratio of the current tile width to the default 80; for example 74 / 80 = 0.925 in landscape.
	/// </summary>
	public float TileScaleFactor { get { return ( TileSize.x / cDefaultTileSize.x ); } }
	public int NumberTrains { get; set; }
	public FMatchManager MatchManager { get { return mMatchManager; } }
	public int NumberItemsUnlocked { get; set; }
	public int NumberTootsEat { get; set; }
	public List<FTile> PotentialVillagerTiles { get { return mPotentialVillagerTiles; } }
	public FRandom Random { get { return mRandom; } }
	public List<FStateLayer> UndoStates { get { return mUndoStates; } }
	public int NumberPlayers { get { return mPlayers.Count; } }
	public int NumberItemsMatched { get; set; }
	public int NumberMatches { get; set; }
	public int NumberManualPowers { get; set; }
	public List<FObjective> Objectives { get { return mObjectives; } }
	public List<FTip> Tips { get { return mTips; } }
	public FTriggerManager Triggers { get { return mTriggers; } }
	public string ForcedSelectionItem { get; set; }
	public int BonusGold { get { return mBonusGold; } }
	public string BonusGoldReason { get { return mBonusGoldReason; } }
	public string Background { get { return mBackground; } }
	public bool WildcardActive { get; set; }
	public bool WildcardTriggered { get; set; }
	public string StartLootTable { get; set; }
	public string LootTable { get; set; }
	public string PrizeBoxLootTable { get; set; }
	public bool RequireMatches { get; set; }
	public bool AllowDiagonals { get; set; }
	public int MinimumMatchCount { get; set; }
	public bool AllowMultipleMatchTypes { get; set; }
	public bool MatchContiguous { get; set; }
	public int MinimumInitialSlideDistanceInPixels { get; set; }
	public float SwapTime { get; set; }
	public float FauxSwapTime { get; set; }
	public float MatchTimeBuffer { get; set; }
	public int LockHitpoints { get; set; }
	public int TurnWarnThreshold { get; set; }
	public float FallSpeed { get; set; }
	public int CascadeLimit { get; set; }
	public float MinimumBounceHeight { get; set; }
	public float MaximumBounceHeight { get; set; }
	public float MinimumBounceTime { get; set; }
	public float MaximumBounceTime { get; set; }
	public float SlideDelay { get; set; }
	public float MatchDelayAfterPlayerTurn { get; set; }
	public float SwipeDuration { get; set; }
	public float ResourceFlyoffMoveDuration { get; set; }
	public float ResourceFlyoffHoldDuration { get; set; }
	public int UndoLimit { get; set; }
	public float StunDamageMultiplier { get; set; }
	public bool AllowShuffles { get; set; }
	public bool TurnsOn { get; set; }
	public bool ResourcePanelOn { get; set; }
	public bool PowerPanelOn { get; set; }
	public bool UnitPanelOn { get; set; }
	public bool IntroPopupOn { get; set; }
	public string TootsEatType { get; set; }
	public string MobBaseName { get; set; }
	public int MobIncrement { get; set; }
	public bool ForceAutomaticHints { get; set; }
	public int HintDelay { get; set; }
	public bool HintMatching { get; set; }
	public int TeachingDelay { get; set; }
	public bool TeachMovement { get; set; }
	public string TeachMovementTarget1 { get; set; }
	public string TeachMovementTarget2 { get; set; }
	public bool TeachMatching { get; set; }
	public bool TeachAgeUp { get; set; }
	public bool TeachTrain { get; set; }
	public int TeachTrainIndex { get; set; }
	public bool TeachTapTap { get; set; }
	public string TeachTapTapTarget1 { get; set; }
	public string TeachTapTapTarget2 { get; set; }
	public bool TeachPower { get; set; }
	public string TeachPowerTarget1 { get; set; }
	public string TeachPowerTarget2 { get; set; }
	public bool ManualUnitPowersEnabled { get; set; }
	public int AgeLimit { get; set; }
	public string Music { get; set; }
	public string FacebookLevelObjectID { get; set; }
	public bool AllowAutoPopTips { get; set; }
	public int BonusGoldChieftain { get; set; }
	public int BonusScorePerTurn { get; set; }
	public int WaitingOnItemCount { get { return mWaitingOnItemCount; } }
	/// <summary>
	/// True while any WaitOnItem call has not been matched by StopWaitOnItem.
	/// </summary>
	public bool WaitingOnItems { get { return ( WaitingOnItemCount > 0 ); } }
	public bool DestroyQueueHasItems { get { return ( ( mDestroyQueue != null ) && ( mDestroyQueue.Count > 0 ) ); } }
	public List<FConsumable> Consumables { get { return mConsumables; } }
	public bool GameRegistered { get; set; }
	public int TipsShown { get; set; }
	public int TipsTapped { get; set; }
	
	/// <summary>
	/// Runs before Initialize. Without an FApp instance it returns at once and leaves every field
	/// unset. Otherwise it registers this object as FApp.World, hooks log prefixing and sets
	/// defaults; many rule values are replaced again when the map's Rules element is read.
	/// </summary>
	private void Awake()
	{
		if ( FApp.Instance == null ) {
			return;
		}
		
		FApp.World = this;
		
		name = "World";
		
		// Removed again in OnDestroy.
		FLog.AddUpdateLogHandler( UpdateLogMessage );
		
		mState = States.Pregame;
		mOverState = OverStates.None;
		mQueueFinishState = OverStates.None;
		mNextPlayerID = 0;
		mPlayers = new List<FPlayer>();
		mNextItemID = 0;
		mUpdateNumber = 0;
		CenterOfWorld = Vector3.zero;

		mItems = new List<FItem>();
		mUnits = new List<FUnit>();
		
		// -1 means no turn has started. The first Update in the Active state advances it to player
		// 0 without counting a new round.
		mTurnPlayerID = -1;
		mName = "World";
		IncrementTurnPlayer = false;
		NumberRounds = 1;
		LastMobSpawnRound = 1;
		ControlPlayerID = -1;
		
		mLastTappedTile = null;
		mInitialTappedTile = null;
		// (-1, -1) is the no-tap marker, also used by ClearAllSelection.
		mInitialTapPoint = new Vector2( -1.0f, -1.0f );
		mIgnoreTapEnd = false;
		mLastTapPoint = new Vector2( -1.0f, -1.0f );
		
		// Looked up by name; SetTileSizeAndCenter skips positioning the stage when this is null.
		mRenderStage = Futile.GetStage( "World" );
		mRenderStageCenter = Vector2.zero;
		
		NumberTrains = 0;
		NumberItemsMatched = 0;
		NumberMatches = 0;
		NumberManualPowers = 0;
		
		mMatchManager = new FMatchManager();
		
		mPotentialVillagerTiles = new List<FTile>();
		NumberItemsUnlocked = 0;
		NumberTootsEat = 0;
		
		mDestroyQueue = new List<FItem>();
		
		mRandom = new FRandom();
		
		mUndoStates = new List<FStateLayer>();
		
		mGameFinishTimer = 0.0f;
		mGameFinishState = OverStates.None;
		mBonusGold = 0;
		mBackground = "BackgroundSummer";
		
		mPrizeBoxes = new List<FPrizeBox>();
		
		WildcardActive = false;
		WildcardTriggered = false;
		
		// All six tally arrays share the abstract type count, and FillState and ApplyState copy
		// exactly that many entries.
		mAbstractItemCounts = new int[FApp.ItemTypeManager.NumberAbstractTypes];
		mAbstractItemTrainCounts = new int[FApp.ItemTypeManager.NumberAbstractTypes];
		mAbstractItemPowerCounts = new int[FApp.ItemTypeManager.NumberAbstractTypes];
		mAbstractItemSpawnCounts = new int[FApp.ItemTypeManager.NumberAbstractTypes];
		mAbstractItemKillCounts = new int[FApp.ItemTypeManager.NumberAbstractTypes];
		mAbstractItemActiveCounts = new int[FApp.ItemTypeManager.NumberAbstractTypes];
		mAbstractItemLists = new List<List<FItem>>();
		// Adds one empty list per abstract type, so mAbstractItemLists indices line up with the
		// tally arrays.
		for ( int i = 0; i < FApp.ItemTypeManager.NumberAbstractTypes; ++i ) {
			mAbstractItemCounts[i] = 0;
			mAbstractItemTrainCounts[i] = 0;
			mAbstractItemPowerCounts[i] = 0;
			mAbstractItemSpawnCounts[i] = 0;
			mAbstractItemKillCounts[i] = 0;
			mAbstractItemActiveCounts[i] = 0;
			List<FItem> ail = new List<FItem>();
			mAbstractItemLists.Add( ail );
		}
		
		// Placeholder until InitializeXml calls SetTileSizeAndCenter, which picks the portrait or
		// landscape size.
		TileSize = cDefaultTileSize;
		
		mSelectedUnit = null;
		mTempTargets = new List<FItem>();
		mMatchedTargets = new List<FItem>();
		mCollectTileTargets = new List<FItem>();
		mGetDirectionTempTargets = new List<FItem>();
		mUnlockNearbyTempTargets = new List<FItem>();
		mDMCTempTargets = new List<FItem>();
		mTrainTempTargets = new List<FItem>();
		mTempTiles = new List<FTile>();
		mTempHighlightRangeTiles = new List<FTile>();
		mCollectedResources = new FResourceCollector();
		mTempStrings = new List<string>();
		mObjectives = new List<FObjective>();
		mTips = new List<FTip>();
		mFailTips = new List<FTip>();
		mTriggers = null;
		ForcedSelectionItem = string.Empty;
		mShuffleItems = new List<FItem>();
		mQueuedSpawns = new List<FItemType>();
		mEmptyTilesForShuffle = new List<Vector2>();
		mForbiddenItems = new List<string>();
		
		LootTable = string.Empty;
		StartLootTable = string.Empty;
		PrizeBoxLootTable = string.Empty;
		// Rule defaults for a world with no Rules element. A Rules element supplies its own
		// defaults for missing attributes, and these differ in places, such as SwapTime 0.125
		// there against 0.2 here.
		RequireMatches = true;
		AllowDiagonals = false;
		MinimumMatchCount = 3;
		AllowMultipleMatchTypes = false;
		MatchContiguous = false;
		MinimumInitialSlideDistanceInPixels = 10;
		SwapTime = 0.2f;
		FauxSwapTime = 0.2f;
		MatchTimeBuffer = 0.2f;
		LockHitpoints = 3;
		TurnWarnThreshold = 5;
		FallSpeed = 1000.0f;
		CascadeLimit = 2;
		MinimumBounceHeight = 1.0f;
		MaximumBounceHeight = 1.0f;
		MinimumBounceTime = 1.0f;
		MaximumBounceTime = 1.0f;
		SlideDelay = 0.02f;
		MatchDelayAfterPlayerTurn = 0.05f;
		SwipeDuration = 0.35f;
		ResourceFlyoffMoveDuration = 0.2f;
		ResourceFlyoffHoldDuration = 0.55f;
		UndoLimit = 3;
		StunDamageMultiplier = 1.5f;
		AllowShuffles = true;
		TurnsOn = true;
		ResourcePanelOn = true;
		PowerPanelOn = true;
		UnitPanelOn = true;
		TootsEatType = string.Empty;
		MobBaseName = string.Empty;
		MobIncrement = 1;
		ForceAutomaticHints = false;
		HintDelay = 6;
		HintMatching = true;
		TeachingDelay = 3;
		TeachMovement = false;
		TeachMovementTarget1 = string.Empty;
		TeachMovementTarget2 = string.Empty;
		TeachMatching = false;
		TeachAgeUp = false;
		TeachTrain = false;
		TeachTrainIndex = 0;
		TeachTapTap = false;
		TeachTapTapTarget1 = string.Empty;
		TeachTapTapTarget2 = string.Empty;
		TeachPower = false;
		TeachPowerTarget1 = string.Empty;
		TeachPowerTarget2 = string.Empty;
		ManualUnitPowersEnabled = true;
		AllowAutoPopTips = true;

		AgeLimit = 4;	// # of ages
		BonusGoldChieftain = 50;
		BonusScorePerTurn = 1000;
		Music = string.Empty;

		mConsumables = new List<FConsumable>();
		// The first automatic tip becomes possible once NumberRounds passes this value.
		mNextTipRound = cMinTurnsBeforeFirstAutoTip;
		
		// Reset boosters back to the correct number
		FApp.ResourceManager.ResetBoosters();
	}

	/// <summary>
	/// Tags each bonus line that CalculateBonusGold appends to the game page.
	/// </summary>
	public enum BonusItemReasons { ChieftainAlive, TurnsRemaining, NewStars, GoldMultiplier };

	/// <summary>
	/// Loads Maps/&lt;filename&gt; as an XML asset and builds the level from it. An empty name, or
	/// an asset that fails to load, returns false with the world unchanged. Otherwise the level
	/// start is recorded and the Hut type ID is cached for the destroy flush in Update.
	/// </summary>
	public bool Initialize( string filename = "" )
	{
		if ( string.IsNullOrEmpty( filename ) ) {
			return false;
		}

		string path = "Maps/" + filename;
		
		XmlElement xmlRoot = FUtil.LoadXmlAsset( path );

		if ( xmlRoot == null ) {
			return false;
		}

		InitializeXml( xmlRoot );
		
		FStat.LevelStart();
		
		// Update compares destroyed items against this ID, and passes triggerSpecialLoss to
		// CheckObjectives when a hut is removed.
		sHutID = FApp.ItemTypeManager.GetDefaultType( "Hut" ).ID;

		return true;
	}
	
	/// <summary>
	/// Fill seed kept across world instances, so a replayed level rolls the same initial board
	/// until ClearRandomKeyForLevel resets it to -1.
	/// </summary>
	protected static int sLevelRandomSeed = -1;
	/// <summary>
	/// Static random used for loot rolls in GenerateItemTypeThatWillNotMatch; it is reseeded from
	/// sLevelRandomSeed at each map load.
	/// </summary>
	protected static FRandom sFillRandom = new FRandom();
	protected static int LargePrizeboxRounds = 20;
	protected static int MediumPrizeboxRounds = 8;
	protected static int sHutID = -1;
	
	/// <summary>
	/// Reads the map's child elements in document order, so order matters. Name must come before
	/// Objective, Tip and LootTable, which build keys and table names from mName. Size and
	/// DefaultTerrain must come before Tiles, which allocates the map from them. After the loop the
	/// pather is created, the board is filled with matches prevented, the HUD panels are set, and
	/// missing loot table names get fallbacks.
	/// </summary>
	protected bool InitializeXml( XmlElement root )
	{
		int sizeX = 1;
		int sizeY = 1;
		int defaultTerrainTypeID = 0;
		
		LootTable = string.Empty;
		StartLootTable = string.Empty;
		PrizeBoxLootTable = string.Empty;
		
		// Sets tile size and stage center first, so every position computed during the fill uses
		// the current orientation.
		SetTileSizeAndCenter();

		// A new seed is drawn from the world random only when none is kept from an earlier load of
		// the level.
		if ( sLevelRandomSeed < 0 ) {
			sLevelRandomSeed = Random.RangeInt( 0, 65535 );
		}
		
		sFillRandom.SetSeed( sLevelRandomSeed );
		
		foreach ( XmlNode node in root.ChildNodes ) {
			// only care about the elements
			if ( node.NodeType != XmlNodeType.Element ) {
                continue;
			}

			XmlElement element = node as XmlElement;

			if ( element.Name == "Name" ) {
				mName = element.GetAttribute( "Name" );
			}
			else if ( element.Name == "Background" ) {
				mBackground = element.GetAttribute( "File" );
			}
			else if ( element.Name == "Player" ) {
				// World takes precedence over Human; a Player element with neither attribute
				// becomes an AI player.
				bool isWorld = element.HasAttribute( "World" );
				bool isHuman = element.HasAttribute( "Human" );

				FPlayer player = null;

				if ( isWorld ) {
					player = AddPlayer( element.GetAttribute( "Name" ), FPlayer.Types.World );
				}
				else if ( isHuman ) {
					player = AddPlayer( element.GetAttribute( "Name" ), FPlayer.Types.Human );
				}
				else {
					player = AddPlayer( element.GetAttribute( "Name" ), FPlayer.Types.AI );
				}

				// Every resource type name is tried as an attribute and added to the player's
				// current amount. A Player element with a Gold attribute of 100 starts that player
				// with 100 more gold.
				for ( int j = 0; j < FApp.ResourceManager.ResourceTypes.Count; ++j ) {
					FResourceType type = FApp.ResourceManager.GetType( j );

					if ( element.HasAttribute( type.Name ) ) {
						player.AdjustResourceAmount( type.Name, element.GetAttrib( type.Name, 0 ) );
						FApp.HUD.PageGame.UpdateResources = true;
					}
				}
				
				// The human player also gets the civilization's extra turns and starting power,
				// rounded to whole numbers.
				if ( player.IsHuman ) {
					player.AdjustResourceAmount( "Turns", Mathf.RoundToInt( FApp.PlayerCiv.NumberOfExtraTurns ) );
					player.AdjustResourceAmount( "Power", Mathf.RoundToInt( FApp.PlayerCiv.StartGameWithAPower ) );
					FApp.HUD.PageGame.UpdateResources = true;
				}

				string age = element.GetAttrib( "StartingAge" );
				// An unknown or missing StartingAge gives a negative index and leaves the player's
				// age as it was.
				int index = FApp.AgeManager.GetID( age );
				if ( index >= 0 ) {
					player.Age = index;
				}
				
				// -1 is the no-value marker; any score from 0 up replaces the player's score.
				int score = element.GetAttrib( "StartingScore", -1 );
				if ( score > -1 ) {
					player.Score = score;
				}
				
				player.ParseTeamMembers( element );
			}
			else if ( element.Name == "Size" ) {
				// Missing dimensions default to 1. CenterOfWorld is half the size, so a 9 by 9 map
				// gets (4.5, 4.5), and GetVisualPosition places that point, the middle of tile (4,
				// 4), at visual (0, 0).
				sizeX = element.GetAttrib( "X", 1 );
				sizeY = element.GetAttrib( "Y", 1 );
				CenterOfWorld = new Vector3( sizeX / 2.0f, sizeY / 2.0f, 0.0f );
			}
			else if ( element.Name == "Music" ) {
				Music = element.GetAttrib( "Name" );
			}
			else if ( element.Name == "DefaultTerrain" ) {
				// Defaults to Grass; a name the terrain manager does not know falls back to
				// terrain ID 0.
				string name = element.GetAttrib( "Name", "Grass" );
				
				FTerrainType type = FApp.TerrainTypeManager.GetType( name );
				
				if ( type != null ) {
					defaultTerrainTypeID = type.ID;
				}
				else {
					defaultTerrainTypeID = 0;
				}
			}
			else if ( element.Name == "Tiles" ) {
				// Allocates with the size and default terrain read so far, then lets the element
				// override individual tiles.
				mTileMap = new FTileMap();
				mTileMap.Allocate( sizeX, sizeY, defaultTerrainTypeID );
				mTileMap.ReadXml( element );
			}
			else if ( element.Name == "Rules" ) {
				// Loot table attributes replace the current names only when non-empty, so a Rules
				// element without one does not blank a name set by an earlier LootTable element.
				string tmpStr = element.GetAttrib( "LootTable", string.Empty );
				if ( FUtil.Valid( tmpStr ) ) {
					LootTable = tmpStr;
				}
				
				tmpStr = element.GetAttrib( "StartLootTable", string.Empty );
				if ( FUtil.Valid( tmpStr ) ) {
					StartLootTable = tmpStr;
				}
				
				tmpStr = element.GetAttrib( "PrizeBoxLootTable", string.Empty );
				if ( FUtil.Valid( tmpStr ) ) {
					PrizeBoxLootTable = tmpStr;
				}
				
				// Each missing attribute resets the rule to the default given here, not to the
				// value set in Awake.
				RequireMatches = element.GetAttrib( "RequireMatches", true );
				AllowDiagonals = element.GetAttrib( "AllowDiagonals", false );
				MinimumMatchCount = element.GetAttrib( "MinimumMatchCount", 3 );
				AllowMultipleMatchTypes = element.GetAttrib( "AllowMultipleMatchTypes", false );
				MatchContiguous = element.GetAttrib( "MatchContiguous", false );
				MinimumInitialSlideDistanceInPixels = element.GetAttrib( "MinimumInitialSlideDistanceInPixels", 10 );
				SwapTime = element.GetAttrib( "SwapTime", 0.125f );
				// The attribute name differs from the property: FauxSwapTime is read from
				// FailSwapTime, and TeachingDelay from TeachDelay.
				FauxSwapTime = element.GetAttrib( "FailSwapTime", 0.2f );
				MatchTimeBuffer = element.GetAttrib( "MatchTimeBuffer", 0.05f );
				LockHitpoints = element.GetAttrib( "LockHitpoints", 5 );
				TurnWarnThreshold = element.GetAttrib( "TurnWarnThreshold", 5 );
				FallSpeed = element.GetAttrib( "FallSpeed", 1000 );
				CascadeLimit = element.GetAttrib( "CascadeLimit", 0 );
				MinimumBounceHeight = element.GetAttrib( "MinimumBounceHeight", 15 );
				MaximumBounceHeight = element.GetAttrib( "MaximumBounceHeight", 45 );
				MinimumBounceTime = element.GetAttrib( "MinimumBounceTime", 0.04f );
				MaximumBounceTime = element.GetAttrib( "MaximumBounceTime", 0.2f );
				SlideDelay = element.GetAttrib( "SlideDelay", 0.01f );
				MatchDelayAfterPlayerTurn = element.GetAttrib( "MatchDelayAfterPlayerTurn", 0.05f );
				SwipeDuration = element.GetAttrib( "SwipeDuration", 0.35f );
				ResourceFlyoffMoveDuration = element.GetAttrib( "ResourceFlyoffMoveDuration", 0.20f );
				ResourceFlyoffHoldDuration = element.GetAttrib( "ResourceFlyoffHoldDuration", 0.55f );
				UndoLimit = element.GetAttrib( "UndoLimit", 5 );
				StunDamageMultiplier = element.GetAttrib( "StunDamageMultiplier", 1.5f );
				AllowShuffles = element.GetAttrib( "AllowShuffles", true );
				TurnsOn = element.GetAttrib( "TurnsOn", true );
				ResourcePanelOn = element.GetAttrib( "ResourcePanelOn", true );
				PowerPanelOn = element.GetAttrib( "PowerPanelOn", true );
				UnitPanelOn = element.GetAttrib( "UnitPanelOn", true );
				IntroPopupOn = element.GetAttrib( "IntroPopupOn", true );
				TootsEatType = element.GetAttrib( "TootsEatType", string.Empty );
				MobBaseName = element.GetAttrib( "MobBaseName", string.Empty );
				ForceAutomaticHints = element.GetAttrib( "ForceAutomaticHints", false );
				// The default hint delay comes from FPlayerData and is truncated to int by the
				// cast.
				HintDelay = element.GetAttrib( "HintDelay", (int) FPlayerData.DefaultHintDelay );
				HintMatching = element.GetAttrib( "HintMatching", true );
				TeachingDelay = element.GetAttrib( "TeachDelay", 3 );
				TeachMovement = element.GetAttrib( "TeachMovement", false );
				TeachMovementTarget1 = element.GetAttrib( "TeachMovementTarget1", string.Empty );
				TeachMovementTarget2 = element.GetAttrib( "TeachMovementTarget2", string.Empty );
				TeachMatching = element.GetAttrib( "TeachMatching", false );
				TeachAgeUp = element.GetAttrib( "TeachAgeUp", false );
				TeachTrain = element.GetAttrib( "TeachTrain", false );
				TeachTrainIndex = element.GetAttrib( "TeachTrainIndex", 0 );
				TeachPower = element.GetAttrib( "TeachPower", false );
				TeachPowerTarget1 = element.GetAttrib( "TeachPowerTarget1", string.Empty );
				ManualUnitPowersEnabled = element.GetAttrib( "ManualUnitPowersEnabled", true );
				AllowAutoPopTips = element.GetAttrib( "AllowAutoPopTips", true );

				// A valid name that the age manager does not know leaves AgeLimit unchanged; a
				// missing attribute sets it to 4.
				string ageLimitName = element.GetAttrib( "AgeLimit", string.Empty );
				if ( FUtil.Valid( ageLimitName ) ) {
					FAge ageType = FApp.AgeManager.GetAge( ageLimitName );
					if ( ageType != null ) {
						AgeLimit = ageType.ID;
					}
				}
				else {
					AgeLimit = 4;
				}
				
				BonusGoldChieftain = element.GetAttrib( "BonusGoldChieftain", 50 );
				BonusScorePerTurn = element.GetAttrib( "BonusScorePerTurn", 1000 );
			}
			else if ( element.Name == "Objective" ) {
				// Information/win objective
				FObjective obj = new FObjective();
				// Objective texts are keyed under Map.<name>, so the Name element must already
				// have been read.
				obj.ReadXml( element, "Map." + mName );

				mObjectives.Add( obj );
			}
			else if ( element.Name == "Tip" ) {
				// Each tip's ID is its index in mTips at the time it is read.
				FTip tip = new FTip( mTips.Count );

				tip.ReadXml( element, "Map." + mName );
				
				mTips.Add( tip );
			}
			else if ( element.Name == "FailTip" ) {
				string tmpStr = element.GetAttribute( "Name" );
				// -1 when the attribute is absent; the tip then keeps its own FailAttempts.
				int tmpInt = element.GetAttrib( "FailAttempts", -1 );
				
				// An unknown tip name is skipped without error.
				FTip tip = FTipManager.GetFailTip( tmpStr );
				if ( tip != null ) {
					if ( tmpInt >= 0 ) {
						tip.FailAttempts = tmpInt;
					}
					mFailTips.Add( tip );
				}
			}
			else if ( element.Name == "Triggers" ) {
				mTriggers = FTriggerManager.CreateFromXml( element );
			}
			else if ( element.Name == "LootTable" ) {
				// An unnamed LootTable element is named <map>Loot and becomes this level's
				// LootTable. If a table of that name is already registered, for example from an
				// earlier load of the same map, that one is reused. Otherwise the new one is
				// added, and applied only if registration succeeds. Named tables are registered
				// but not applied to the level.
				FLootTable newLootTable = new FLootTable();
				
				if ( newLootTable.LoadXml( element ) ) {
					bool applyToLevel = false;
					if ( FUtil.Valid( newLootTable.Name ) == false ) {
						newLootTable.Name = mName + "Loot";
						applyToLevel = true;
					}
					
					if ( FApp.LootTableManager.GetLootTable( newLootTable.Name ) != null ) {
						if ( applyToLevel == true ) {
							LootTable = newLootTable.Name;
						}
					}
					else {
						bool result = FApp.LootTableManager.AddLootTable( newLootTable );
						
						if ( ( result == true ) && ( applyToLevel == true ) ) {
							LootTable = newLootTable.Name;
						}
					}
				}
			}
			else if ( element.Name == "StartLootTable" ) {
				// Same handling as LootTable, except the <map>StartLoot name feeds StartLootTable,
				// which GetLootTableForFill uses for the first fill.
				FLootTable newLootTable = new FLootTable();
				
				if ( newLootTable.LoadXml( element ) ) {
					bool applyToLevel = false;
					if ( FUtil.Valid( newLootTable.Name ) == false ) {
						newLootTable.Name = mName + "StartLoot";
						applyToLevel = true;
					}
					
					if ( FApp.LootTableManager.GetLootTable( newLootTable.Name ) != null ) {
						if ( applyToLevel == true ) {
							StartLootTable = newLootTable.Name;
						}
					}
					else {
						bool result = FApp.LootTableManager.AddLootTable( newLootTable );
						
						if ( ( result == true ) && ( applyToLevel == true ) ) {
							StartLootTable = newLootTable.Name;
						}
					}
				}
			}
			else if ( element.Name == "ForbiddenItem" ) {
				string tmpStr = element.GetAttrib( "Name", string.Empty );
				// Empty names and repeats are ignored.
				if ( FUtil.Valid( tmpStr ) && !mForbiddenItems.Contains( tmpStr ) ) {
					mForbiddenItems.Add( tmpStr );
				}
			}
			else if ( element.Name == "Facebook" ) {
				FacebookLevelObjectID = element.GetAttrib( "ObjectID" );
			}
		}
		
		// Used for finding paths
		mPather = new FPather();
		
		// We need this to fill in the tile contents
		FillTiles2( string.Empty, true, true, false );
		
		// Show/hide the panels
		FApp.HUD.PageGame.EnableTurnPanel( TurnsOn );
		FApp.HUD.PageGame.EnableResourcePanel( ResourcePanelOn );
		FApp.HUD.PageGame.EnableUnitPanel( UnitPanelOn );
		FApp.HUD.PageGame.EnablePowerPanel( PowerPanelOn );
		
		// Take care of any missing tags
		if ( FUtil.Valid( LootTable ) == false ) {
			// These fallbacks come after the initial fill. That fill already fell back through
			// StartLootTable, LootTable and then Items inside GetLootTableForFill.
			LootTable = "Items";
		}
		
		if ( FUtil.Valid( StartLootTable ) == false ) {
			StartLootTable = "Items";
		}
		
		if ( FUtil.Valid( PrizeBoxLootTable ) == false ) {
			PrizeBoxLootTable = "PrizeBox1";
		}

		return true;
	}
	
	/// <summary>
	/// Makes the next map load draw a fresh fill seed instead of reusing this level's seed.
	/// </summary>
	public void ClearRandomKeyForLevel()
	{
		sLevelRandomSeed = -1;
	}
	
	/// <summary>
	/// Lets each item release what it holds, while leaving all items in the world's lists.
	/// </summary>
	public void ReleaseStuff()
	{
		for ( int i = 0; i < mItems.Count; ++i ) {
			mItems[i].ReleaseStuff();
		}
	}

	#region Players Management Methods

	/// <summary>
	/// Creates the subclass for the type, gives it the next ID and appends it. The first human
	/// added becomes the control player. A type outside the three handled returns null without
	/// using up an ID.
	/// </summary>
	protected FPlayer AddPlayer( string name, FPlayer.Types type )
	{
		FPlayer retVal = null;

		switch ( type ) {
		case FPlayer.Types.World:
			retVal = new FPlayerWorld();
			break;
		case FPlayer.Types.Human:
			retVal = new FPlayerHuman();
			break;
		case FPlayer.Types.AI:
			retVal = new FPlayerAI();
			break;
		}

		if ( retVal == null ) {
			return null;
		}

		retVal.ID = mNextPlayerID;
		retVal.Name = name;

		if ( ( ControlPlayerID < 0 ) && retVal.IsHuman ) {
			ControlPlayerID = retVal.ID;
		}

		mPlayers.Add( retVal );

		++mNextPlayerID;

		return ( retVal );
	}

	/// <summary>
	/// Linear search; returns the first player with that name, or null.
	/// </summary>
	public FPlayer GetPlayer( string name )
	{
		for ( int i = 0; i < mPlayers.Count; ++i ) {
			if ( mPlayers[i].Name == name ) {
				return ( mPlayers[i] );
			}
		}

		return ( null );
	}
	
	/// <summary>
	/// Valid because IDs equal list positions; an out-of-range ID returns null.
	/// </summary>
	public FPlayer GetPlayer( int id )
	{
		if ( ( id >= 0 ) && ( id < mPlayers.Count ) ) {
			return ( mPlayers[id] );
		}
		
		return ( null );
	}
	
	/// <summary>
	/// Returns the first player of that type, so with two AI players only the earlier one is found.
	/// </summary>
	public FPlayer GetPlayer( FPlayer.Types type )
	{
		for ( int i = 0; i < mPlayers.Count; ++i ) {
			if ( mPlayers[i].Type == type ) {
				return ( mPlayers[i] );
			}
		}
		
		return ( null );
	}

	#endregion

	#region XML Save Methods

	/// <summary>
	/// Writes the size, default terrain and tiles to &lt;persistentDataPath&gt;/&lt;name&gt;.xml.
	/// An existing file is loaded and its root emptied, keeping its root element name; otherwise a
	/// new ComboMap root is created. Players, rules, objectives and tips are not written here.
	/// </summary>
	public void SaveMap( string name = "ComboMap" )
	{
		string path = Application.persistentDataPath + "/" + name + ".xml";
		XmlDocument doc = new XmlDocument();
		XmlElement root = null;

		if ( File.Exists( path ) ) {
			doc.Load( path );
			root = doc.DocumentElement;
			root.RemoveAll();
		}
		else {
			root = doc.CreateElement( "ComboMap" );
			doc.AppendChild( root );
		}

		// Write size
		XmlElement size = doc.CreateElement( "Size" );

		// Dimensions go into X and Y attributes, the same names InitializeXml reads from Size.
		XmlAttribute attr = doc.CreateAttribute( "X" );
		attr.Value = mTileMap.Size.x.ToString();
		size.Attributes.Append( attr );

		attr = doc.CreateAttribute( "Y" );
		attr.Value = mTileMap.Size.y.ToString();
		size.Attributes.Append( attr );

		root.AppendChild( size );
		
		// Save default terrain
		FTerrainType terrainType = FApp.TerrainTypeManager.GetType( mTileMap.DefaultTerrainTypeID );
		// Omitted when the terrain ID has no type. A reload without a DefaultTerrain element then
		// uses terrain ID 0.
		if ( terrainType != null ) {
			XmlElement tt = doc.CreateElement( "DefaultTerrain" );
			XmlAttribute a = doc.CreateAttribute( "Name" );
			a.Value = terrainType.Name;
			tt.Attributes.Append( a );
			root.AppendChild( tt );
		}

		mTileMap.WriteXml( doc, root );

		// A null encoding lets the writer use its default; output is indented four spaces per
		// level.
		XmlTextWriter writer = new XmlTextWriter( path, null );
		writer.Formatting = Formatting.Indented;
		writer.Indentation = 4;
		doc.Save( writer );
		writer.Close();
	}
	#endregion

	#region Coordinate Methods

	/// <summary>
	/// Converts board coordinates, in tiles, to pixel offsets from the board's middle: (p -
	/// CenterOfWorld) * TileSize. With center (4.5, 4.5) and 80 px tiles, the middle of tile (0, 0)
	/// at (0.5, 0.5) maps to (-320, -320).
	/// </summary>
	public Vector2 GetVisualPosition( Vector2 p )
	{
		float dx = p.x - CenterOfWorld.x;
		float dy = p.y - CenterOfWorld.y;
		float x = dx * TileSize.x;
		float y = dy * TileSize.y;

		return ( new Vector2( x, y ) );
	}
	
	/// <summary>
	/// Same as the Vector2 overload; z is ignored.
	/// </summary>
	public Vector2 GetVisualPosition( Vector3 p )
	{
		float dx = p.x - CenterOfWorld.x;
		float dy = p.y - CenterOfWorld.y;
		float x = dx * TileSize.x;
		float y = dy * TileSize.y;
		
		return ( new Vector2( x, y ) );
	}
	
	/// <summary>
	/// Inverse of GetVisualPosition, keeping z. With 80 px tiles and center (4.5, 4.5), (-320,
	/// -320) gives back (0.5, 0.5).
	/// </summary>
	public Vector3 GetWorldPositionFromVisualPosition( Vector3 p )
	{
		float wx = ( p.x / TileSize.x ) + CenterOfWorld.x;
		float wy = ( p.y / TileSize.y ) + CenterOfWorld.y;
		
		return ( new Vector3( wx, wy, p.z ) );
	}
	
	/// <summary>
	/// Offsets the integer point by 0.5 by default, so the result is the tile's middle.
	/// </summary>
	public Vector3 GetScreenPosition( FPoint2 point, float offset = 0.5f )
	{
		return ( GetScreenPosition( point.ToVector3( offset ) ) );
	}
	
	/// <summary>
	/// Applies the World stage scale and then its position to the visual position. At scale 1 with
	/// the stage at (0, -24), (-320, -320) becomes (-320, -344). Without the stage, the visual
	/// position is returned as is.
	/// </summary>
	public Vector3 GetScreenPosition( Vector3 position )
	{
		Vector3 visPos = GetVisualPosition( position );
		
		FStage worldStage = Futile.GetStage( "World" );
		
		if ( worldStage != null ) {
			visPos *= worldStage.Scale;
			visPos.x += worldStage.Position.x;
			visPos.y += worldStage.Position.y;
		}
		
		return ( visPos );
	}
	
	/// <summary>
	/// Converts screen pixels to tiles by undoing the stage scale and then the tile width: 160 px
	/// at scale 1 with 80 px tiles is 2 tiles.
	/// </summary>
	public float ScreenToWorldDistance( float d )
	{
		float retVal = d;
		
		FStage worldStage = Futile.GetStage( "World" );
		if ( worldStage != null ) {
			retVal /= worldStage.Scale;
		}
		
		retVal /= TileSize.x;
		
		return ( retVal );
	}
	#endregion

	#region Abstract Items

	/// <summary>
	/// An unknown type name gives a negative ID and a count of 0; every Get...Count method in this
	/// region follows the same pattern.
	/// </summary>
	public int GetAbstractItemCount( string typeName )
	{
		int typeID = FApp.ItemTypeManager.GetAbstractTypeID( typeName );

		if ( typeID < 0 ) {
			return ( 0 );
		}

		return ( mAbstractItemCounts[typeID] );
	}

	/// <summary>
	/// Adds count to every abstract type the item type belongs to, so a type listed under two
	/// abstract types raises both tallies. CreateItem calls this with 1.
	/// </summary>
	public void TrackAbstractItem( FItemType t, int count = 1 )
	{
		if ( t == null ) {
			return;
		}

		for ( int i = 0; i < t.AbstractTypes.Count; ++i ) {
			mAbstractItemCounts[t.AbstractTypes[i]] += count;
		}
	}

	public int GetAbstractItemTrainCount( string typeName )
	{
		int typeID = FApp.ItemTypeManager.GetAbstractTypeID( typeName );

		if ( typeID < 0 ) {
			return ( 0 );
		}

		return ( mAbstractItemTrainCounts[typeID] );
	}

	/// <summary>
	/// Adds one to each abstract type of the item type.
	/// </summary>
	public void TrackAbstractItemTrain( FItemType t, int count = 1 )
	{
		if ( t == null ) {
			return;
		}

		for ( int i = 0; i < t.AbstractTypes.Count; ++i ) {
			mAbstractItemTrainCounts[t.AbstractTypes[i]]++;
		}
	}

	public int GetAbstractItemPowerCount( string typeName )
	{
		int typeID = FApp.ItemTypeManager.GetAbstractTypeID( typeName );

		if ( typeID < 0 ) {
			return ( 0 );
		}

		return ( mAbstractItemPowerCounts[typeID] );
	}

	public void TrackAbstractItemPower( FItemType t, int count = 1 )
	{
		if ( t == null ) {
			return;
		}

		for ( int i = 0; i < t.AbstractTypes.Count; ++i ) {
			mAbstractItemPowerCounts[t.AbstractTypes[i]]++;
		}
	}

	public int GetAbstractItemSpawnCount( string typeName )
	{
		int typeID = FApp.ItemTypeManager.GetAbstractTypeID( typeName );

		if ( typeID < 0 ) {
			return ( 0 );
		}

		return ( mAbstractItemSpawnCounts[typeID] );
	}

	/// <summary>
	/// Called by FillTiles2 for each item placed by a fill.
	/// </summary>
	public void TrackAbstractItemSpawn( FItemType t, int count = 1 )
	{
		if ( t == null ) {
			return;
		}
		
		for ( int i = 0; i < t.AbstractTypes.Count; ++i ) {
			mAbstractItemSpawnCounts[t.AbstractTypes[i]] += count;
		}
	}

	public int GetAbstractItemKillCount( string typeName )
	{
		int typeID = FApp.ItemTypeManager.GetAbstractTypeID( typeName );
		
		if ( typeID < 0 ) {
			return ( 0 );
		}
		
		return ( mAbstractItemKillCounts[typeID] );
	}
	
	/// <summary>
	/// DoPrizeboxTap counts an opened box here.
	/// </summary>
	public void TrackAbstractItemKill( FItemType t, int count = 1 )
	{
		if ( t == null ) {
			return;
		}
		
		for ( int i = 0; i < t.AbstractTypes.Count; ++i ) {
			mAbstractItemKillCounts[t.AbstractTypes[i]] += count;
		}
	}

	public int GetAbstractItemActiveCount( string typeName )
	{
		int typeID = FApp.ItemTypeManager.GetAbstractTypeID( typeName );
		
		if ( typeID < 0 ) {
			return ( 0 );
		}
		
		return ( mAbstractItemActiveCounts[typeID] );
	}
	
	/// <summary>
	/// Called by CreateItem for each new item. For each of the item's abstract types, it raises the
	/// live count and adds the item to the per-type list. DestroyItem undoes this through
	/// UntrackAbstractItemActive.
	/// </summary>
	public void TrackAbstractItemActive( FItem item )
	{
		if ( item == null ) {
			return;
		}
		
		if ( item.Type == null ) {
			return;
		}
		
		for ( int i = 0; i < item.Type.AbstractTypes.Count; ++i ) {
			int index = item.Type.AbstractTypes[i];
			mAbstractItemActiveCounts[index]++;
			mAbstractItemLists[index].Add( item );
		}
	}
	
	/// <summary>
	/// Lowers each live count, clamping at zero, and removes the item from each per-type list;
	/// removing an item that is not in a list changes nothing.
	/// </summary>
	public void UntrackAbstractItemActive( FItem item )
	{
		if ( item == null ) {
			return;
		}
		
		if ( item.Type == null ) {
			return;
		}

		for ( int i = 0; i < item.Type.AbstractTypes.Count; ++i ) {
			int index = item.Type.AbstractTypes[i];
			--mAbstractItemActiveCounts[index];

			if ( mAbstractItemActiveCounts[index] < 0 ) {
				mAbstractItemActiveCounts[index] = 0;
			}

			mAbstractItemLists[index].Remove( item );
		}
	}

	#endregion

	#region Destroy Methods

	/// <summary>
	/// Destruction is deferred to the end of Update, so callers may flag items while iterating
	/// lists or mid-tween. An item already queued is not added twice.
	/// </summary>
	public void QueueForDestroy( FItem item )
	{
		if ( !mDestroyQueue.Contains( item ) ) {
			mDestroyQueue.Add( item );
		}
	}
	
	/// <summary>
	/// Removes an item from every place it is registered. Untracking comes first because it reads
	/// the item's type. The item is then released and taken off its owning player (when it has
	/// one), its tile, the unit list for mobs, and the item list.
	/// </summary>
	protected void DestroyItem( FItem item )
	{
		if ( item == null ) {
			return;
		}

		UntrackAbstractItemActive( item );

		item.ReleaseStuff();

		if ( item.PlayerID >= 0 ) {
			GetPlayer( item.PlayerID ).RemoveItem( item );
		}

		if ( item.CurrentTile != null ) {
			item.CurrentTile.RemoveItem( item );
		}

		if ( item.IsMob ) {
			mUnits.Remove( item as FUnit );
		}

		mItems.Remove( item );
	}

	/// <summary>
	/// Copies mItems first because DestroyItem removes entries from it.
	/// </summary>
	public void DestroyItems()
	{
		List<FItem> destroyList = new List<FItem>();

		for ( int i = 0; i < mItems.Count; ++i ) {
			destroyList.Add( mItems[i] );
		}

		for ( int i = 0; i < destroyList.Count; ++i ) {
			DestroyItem( destroyList[i] );
		}
	}
	#endregion

	#region Item Management Methods

	/// <summary>
	/// Trains a unit of type it for player at point. With passability checks, the tile must exist,
	/// be passable for the type, be one of the potential villager tiles and hold nothing that
	/// prevents training. Items already on it are collected first, and their score is added to the
	/// unit's own: 30 from collected items plus a unit score of 50 gives 80, which is added to the
	/// player's score and shown as a flyoff.
	/// </summary>
	public bool TrainUnit( FPlayer player, FItemType it, FPoint2 point, bool checkPassability = true )
	{
		if ( null == player || null == it ) {
			return ( false );
		}

		if ( !player.CanTrain( it ) ) {
			return ( false );
		}
		
		int matchScore = 0;
		if ( checkPassability ) {
			FTile tile = mTileMap.GetTile( point );

			if ( tile == null ) {
				return ( false );
			}
			
			if ( !tile.IsPassableFor( it ) ) {
				return ( false );
			}
			
			// Requires CalculatePotentialTilesForVillagers to have run for this placement.
			if ( !mPotentialVillagerTiles.Contains( tile ) ) {
				return false;
			}
			
			if ( tile.ContainsItemsThatPreventTraining() ) {
				return false;
			}
			
			mTrainTempTargets.Clear();
			tile.GetItems( mTrainTempTargets, true, true );
			// With awardScore false, DoMatchCollect returns the score without adding it to the
			// player, so it is counted once, in itemScore.
			matchScore = DoMatchCollect( mTrainTempTargets, 1, false );
		}

		FItem item = player.Train( it, point );

		if ( null == item ) {
			return ( false );
		}

		// Raises the train tally for each of the new item's abstract types, as
		// TrackAbstractItemTrain would.
		for ( int i = 0; i < item.Type.AbstractTypes.Count; ++i ) {
			mAbstractItemTrainCounts[item.Type.AbstractTypes[i]]++;
		}

		ClearAllSelection();

		NumberTrains++;

		int itemScore = matchScore + it.Score;

		player.Score += itemScore;
		FApp.HUD.PageGame.UpdateScore = true;
		FApp.HUD.PageGame.FlyoffScore( itemScore, GetVisualPosition( item.Position ) );

		if ( it.Score > 0 ) {
			item.AwardedScore = true;
		}
		
		FApp.HUD.PageGame.UpdateResources = true;
		// Both flags are immediate, so training that completes the objectives starts the win
		// sequence at once, and having no turns left ends the game at once.
		CheckObjectives( true, true, false );
		item.TurnOnHitpointBar();

		return ( true );
	}
	
	/// <summary>
	/// Collects whatever is on the tile as a single-item match. Returns false for a null tile, and
	/// also when the collection yields a score of 0, even if something was collected.
	/// </summary>
	public bool CollectItemOnTile( FTile tile )
	{
		if ( tile == null ) {
			return ( false );
		}

		mCollectTileTargets.Clear();
		tile.GetItems( mCollectTileTargets, true, true );

		if ( DoMatchCollect( mCollectTileTargets, 1, false ) == 0 ) {
			return ( false );
		}
		
		return true;
	}
	
	/// <summary>
	/// Creates an item of the named type on a tile, owned according to the type's spawn flags. The
	/// tile must be passable for the type. When the tile holds an obstructing item and the new type
	/// obstructs too, force kills the tile's items first; otherwise the spawn fails. A positive
	/// spawnTime plays a pop: after spawnDelay, the node scales from 0 to 1.25 and back to 1 in two
	/// halves, so 0.4 gives two 0.2 s steps.
	/// </summary>
	public FItem SpawnItem( FPoint2 point, string typeName, float spawnDelay, float spawnTime, bool force = false )
	{
		FItemType type = FApp.ItemTypeManager.GetDefaultType( typeName );

		if ( type == null ) {
			return ( null );
		}

		FPlayer player = null;

		if ( type.SpawnAsHuman ) {
			player = GetPlayer( FPlayer.Types.Human );
		}
		else if ( type.SpawnAsAI ) {
			player = GetPlayer( FPlayer.Types.AI );
		}
		else {
			player = GetPlayer( FPlayer.Types.World );
		}

		FTile tile = mTileMap.GetTile( point );

		if ( tile == null ) {
			return ( null );
		}

		if ( !tile.IsPassableFor( type ) ) {
			return ( null );
		}

		if ( tile.ContainsItemsThatObstruct() && type.Obstructs ) {
			if ( force ) {
				tile.KillItems();
			}
			else {
				return ( null );
			}
		}

		FItem item = CreateItem( type, tile.Point, player );
		
		if ( ( item != null ) && ( item.Node != null ) && ( spawnTime > 0.0f ) ) {
			item.Node.Scale = 0.0f;
			
			GoTween t1 = new GoTween( item.Node, spawnTime / 2.0f, new GoTweenConfig().floatProp( "Scale", 1.25f ) );
			GoTween t2 = new GoTween( item.Node, spawnTime / 2.0f, new GoTweenConfig().floatProp( "Scale", 1.0f ) );
			
			GoTweenChain c = new GoTweenChain();
			c.appendDelay( spawnDelay );
			c.append( t1 );
			c.append( t2 );
			
			c.play();
		}
		
		FApp.SoundManager.PlaySoundSet( type.SpawnSoundSet );

		return ( item );
	}
	
	/// <summary>
	/// Like SpawnItem, but without the obstruction check. Any item already on the tile is queued
	/// for destruction and shares the tile with the new item until Update flushes the queue.
	/// </summary>
	public FItem SwitchItem( FPoint2 point, string typeName, float spawnDelay, float spawnTime )
	{
		FItemType type = FApp.ItemTypeManager.GetDefaultType( typeName );
		
		if ( type == null ) {
			return ( null );
		}
		
		FPlayer player = null;
		
		if ( type.SpawnAsHuman ) {
			player = GetPlayer( FPlayer.Types.Human );
		}
		else if ( type.SpawnAsAI ) {
			player = GetPlayer( FPlayer.Types.AI );
		}
		else {
			player = GetPlayer( FPlayer.Types.World );
		}
		
		FTile tile = mTileMap.GetTile( point );
		
		if ( tile == null ) {
			return ( null );
		}
		
		if ( !tile.IsPassableFor( type ) ) {
			return ( null );
		}
		
		FItem cur = tile.GetItem();
		if ( cur != null ) {
			QueueForDestroy( cur );
		}
		
		FItem item = CreateItem( type, tile.Point, player );
		
		if ( ( item != null ) && ( item.Node != null ) && ( spawnTime > 0.0f ) ) {
			item.Node.Scale = 0.0f;
			
			GoTween t1 = new GoTween( item.Node, spawnTime / 2.0f, new GoTweenConfig().floatProp( "Scale", 1.25f ) );
			GoTween t2 = new GoTween( item.Node, spawnTime / 2.0f, new GoTweenConfig().floatProp( "Scale", 1.0f ) );
			
			GoTweenChain c = new GoTweenChain();
			c.appendDelay( spawnDelay );
			c.append( t1 );
			c.append( t2 );
			
			c.play();
		}
		
		FApp.SoundManager.PlaySoundSet( type.SpawnSoundSet );
		
		return ( item );
	}
	
	/// <summary>
	/// Builds and registers an item. A missing owner is chosen from the type's spawn flags, and the
	/// call returns null if that player does not exist. Mob types create an FMob that is both the
	/// unit and the item; classes other than Item and Mob return null. The item gets the next ID,
	/// its type and owner, then its position, and is added to the lists, its owner and the abstract
	/// tallies. Locked types start locked.
	/// </summary>
	public FItem CreateItem( FItemType newType, float x, float y, FPlayer player = null )
	{
		if ( newType == null ) {
			return ( null );
		}

		FPlayer owner = player;
		
		if ( owner == null ) {
			if ( newType.SpawnAsHuman ) {
				owner = GetPlayer( FPlayer.Types.Human );
			}
			else if ( newType.SpawnAsAI ) {
				owner = GetPlayer( FPlayer.Types.AI );
			}
			else {
				owner = GetPlayer( FPlayer.Types.World );
			}
			
			if ( owner == null ) {
				return ( null );
			}
		}

		FItem newItem = null;
		FUnit newUnit = null;
		FMob newMob = null;

		switch ( newType.Class ) {
		case FItemType.Classes.Item:
			newItem = new FItem();
			break;
		case FItemType.Classes.Mob:
			newMob = new FMob();
			newUnit = newMob;
			newItem = newMob;
			
			// With MobBaseName set, each new Mobs item gets a numbered trigger name: base Raid
			// with MobIncrement 1 gives Raid1, and the next one gets Raid2.
			if ( FUtil.Valid( MobBaseName ) && newType.IsType( "Mobs" ) ) {
				newItem.TriggerName = MobBaseName + MobIncrement;
				MobIncrement++;
			}
			
			break;
		}

		if ( newItem == null ) {
			return ( null );
		}

		newItem.Initialize();
		newItem.ID = mNextItemID;
		++mNextItemID;
		newItem.SetType( newType, owner );
		newItem.SetPosition( x, y );

		mItems.Add( newItem );

		if ( newUnit != null ) {
			mUnits.Add( newUnit );
		}

		owner.AddItem( newItem, newUnit );

		// Resets the mob spawn interval whenever the AI gains an item with threat above zero.
		if ( owner.IsAI && ( newItem.Type.Threat > 0 ) ) {
			LastMobSpawnRound = NumberRounds;
		}

		TrackAbstractItem( newType );
		TrackAbstractItemActive( newItem );

		if ( newItem.Type.Locked ) {
			newItem.Lock( newItem.Type.LockPoints );
		}

		return ( newItem );
	}
	
	/// <summary>
	/// Uses the position as given. The FPoint2 overload adds 0.5 to place the item in the middle of
	/// its tile, so (3, 2) becomes (3.5, 2.5).
	/// </summary>
	public FItem CreateItem( FItemType newType, Vector3 position, FPlayer owner = null )
	{
		return ( CreateItem( newType, position.x, position.y, owner ) );
	}

	public FItem CreateItem( FItemType newType, FPoint2 position, FPlayer owner = null )
	{
		return ( CreateItem( newType, position.x + 0.5f, position.y + 0.5f, owner ) );
	}
	
	/// <summary>
	/// Linear search over all items; a negative ID returns null without searching.
	/// </summary>
	public FItem GetItemByID( int id )
	{
		if ( id < 0 ) {
			return null;
		}
		
		for ( int i = 0; i < mItems.Count; ++i ) {
			if ( mItems[i].ID == id ) {
				return mItems[i];
			}
		}
		
		return null;
	}
	#endregion

	#region Update Method
	
	/// <summary>
	/// Per-frame driver. Once a finish has started, it runs the finish timers; while Active, it
	/// advances turns and updates the match manager. Triggers, consumables, players and units are
	/// updated in every state, including Paused. Queued destructions run last, so items flagged
	/// this frame are gone before the next one.
	/// </summary>
	void Update()
	{
		float deltaTime = Time.deltaTime;
		mUpdateNumber++;

		// If game is over see if we should display the game over message
		if ( GameOver || GameMaybeOver ) {
			// When the countdown crosses zero the page is pushed once. After that the timer stays
			// at or below zero, and this block does nothing more.
			if ( mGameFinishTimer > 0.0f ) {
				mGameFinishTimer -= deltaTime;

				if ( mGameFinishTimer <= 0.0f ) {
					// Running out of turns gets its own page; every other reason shows the general
					// game over page.
					if ( GameFinishState == OverStates.LoseTurns ) {
						FApp.HUD.PushPage( FApp.HUD.PageGameOutOfTurns );
					}
					else {
						FApp.HUD.PushPage( FApp.HUD.PageGameOver );
					}
				}
				else {
					// Only a won game sets a positive firework timer; each firework schedules the
					// next one 0.15 to 0.35 s later.
					if ( mFireworkTimer > 0.0f ) {
						mFireworkTimer -= deltaTime;

						if ( mFireworkTimer <= 0.0f ) {
							CreateRandomFirework();
							mFireworkTimer = FRandom.Generic.RangeFloat( 0.15f, 0.35f );
						}
					}

					// Fires once, 0.1 s into the sequence, playing Victory or Defeat on the
					// control player's units, then disables itself with -1.
					if ( mCheerTimer > 0.0f ) {
						mCheerTimer -= deltaTime;

						if ( mCheerTimer <= 0.0f ) {
							if ( Won ) {
								PlayAnimationOnUnits( ControlPlayer.ID, "Victory", false );
							}
							else {
								PlayAnimationOnUnits( ControlPlayer.ID, "Defeat", false );
							}

							mCheerTimer = -1.0f;
						}
					}
				}
			}
		}
		else if ( Active ) {
			// A turn change waits until every WaitOnItem hold has been released.
			if ( !WaitingOnItems ) {	// only while we are not waiting on any items
				if ( ( mTurnPlayerID < 0 ) || IncrementTurnPlayer ) {	// or because we are switching
					SetNextTurnPlayer();
				}
			}
			
			// Do the match process
			mMatchManager.Update( deltaTime );
		}
		
		// Triggers exist only when the map defined them.
		if ( mTriggers != null ) {
			mTriggers.Update( deltaTime );
		}
		
		UpdateConsumables( deltaTime );

		// Update the items that have movement and whatnot
		for ( int i = 0; i < mPlayers.Count; ++i ) {
			mPlayers[i].Update( deltaTime );
		}

		for ( int i = 0; i < mUnits.Count; ++i ) {
			mUnits[i].Update( deltaTime );
		}

		// Flushes the destroy queue. Destroying a hut makes the objective check run with
		// triggerSpecialLoss, which, if an objective has failed, shows the objective failed popup
		// instead of finishing the game.
		if ( mDestroyQueue.Count > 0 ) {
			bool hutKilled = false;
			
			for ( int i = 0; i < mDestroyQueue.Count; ++i ) {
				if ( mDestroyQueue[i].TypeID == sHutID ) {
					hutKilled = true;
				}
				DestroyItem( mDestroyQueue[i] );
			}

			mDestroyQueue.Clear();

			CheckObjectives( false, false, hutKilled );
		}
	}
	
	/// <summary>
	/// Toggles between Paused and Active; in any other state, PauseGame and ResumeGame do nothing.
	/// </summary>
	public void TogglePause()
	{
		if ( Paused ) {
			ResumeGame();
		}
		else {
			PauseGame();
		}
	}

	public void PauseGame()
	{
		if ( mState != States.Active ) {
			return;
		}

		mState = States.Paused;
	}

	public void ResumeGame()
	{
		if ( mState != States.Paused ) {
			return;
		}

		mState = States.Active;
	}

	/// <summary>
	/// Moves from Pregame to Active once, then tells the objectives and then the players that play
	/// has begun.
	/// </summary>
	public void StartGame()
	{
		if ( mState != States.Pregame ) {
			return;
		}

		mState = States.Active;

		// Notify the objectives that the game has really started
		for ( int i = 0; i < mObjectives.Count; ++i ) {
			mObjectives[i].StartGame();
		}
		
		// Notify the players that the game has really started
		for ( int i = 0; i < mPlayers.Count; ++i ) {
			mPlayers[i].StartGame();
		}
	}

	/// <summary>
	/// Updates every objective and decides whether the game ends. Objectives flagged FailObjective
	/// need not be completed, so all the others complete is a win, and a win takes priority over a
	/// failed objective. Otherwise a failed objective is a loss, and otherwise, with turns on,
	/// having no turns left is a loss. Each outcome starts the finish at once or queues it, as the
	/// flags ask. A level without objectives returns first, skipping even the turns check.
	/// </summary>
	public void CheckObjectives( bool winImmediate, bool loseImmediate, bool triggerSpecialLoss = false )
	{
		if ( mObjectives.Count <= 0 ) {
			return;
		}
		
		FApp.HUD.PageGame.UpdateObjectives = true;

		bool allComplete = true;
		bool fail = false;

		for ( int i = 0; i < mObjectives.Count; ++i ) {
			mObjectives[i].Update();

			// Example: objective A completed, and B marked FailObjective and not failed, gives
			// allComplete true and a win.
			if ( !mObjectives[i].Completed && ( mObjectives[i].FailObjective == false ) ) {
				allComplete = false;
			}

			if ( mObjectives[i].Failed ) {
				fail = true;
			}
		}

		if ( allComplete ) {
			if ( winImmediate ) {
				StartFinishSequence( OverStates.Win );
			}
			else {
				QueueFinishGame( OverStates.Win );
			}
			
			return;
		}
		else if ( fail ) {
			// A special loss only shows the objective failed popup; the game state and finish
			// reason are left unchanged.
			if ( triggerSpecialLoss ) {
				StartSpecialFinishSequence( OverStates.LoseObjective );
			}
			else if ( loseImmediate ) {
				StartFinishSequence( OverStates.LoseObjective );
			}
			else {
				QueueFinishGame( OverStates.LoseObjective );
			}

			return;
		}
		else {
			// The turns check runs only when nothing was won or failed.
			if ( TurnsOn && ( ControlPlayer.GetResourceAmount( "Turns" ) <= 0 ) ) {
				if ( loseImmediate ) {
					StartFinishSequence( OverStates.LoseTurns );
				}
				else {
					QueueFinishGame( OverStates.LoseTurns );
				}
				
				return;
			}
		}
	}

	/// <summary>
	/// Continues a game that is finishing but not yet registered as Over. It adds turns, clears the
	/// queued and started finish, stops the rain from the lose sequence and restarts play with
	/// player 0 directly, so no round is counted. Returns false when there are no players or after
	/// RegisterGame has run.
	/// </summary>
	public bool ResurrectGame( int turns )
	{
		if ( ( null == mPlayers ) || ( mPlayers.Count <= 0 ) ) {
			return ( false );
		}

		if ( mState == States.Over ) {
			return ( false );
		}
		
		FApp.SoundManager.PlaySoundSet( "ResurrectGame" );
		PlayAnimationOnUnits( ControlPlayer.ID, "Victory", true );
		
		ControlPlayer.AdjustResourceAmount( "Turns", turns );
		
		mQueueFinishState = OverStates.None;
		
		mGameFinishState = OverStates.None;
		mGameFinishTimer = 0.0f;
		
		mTurnPlayerID = 0;
		mPlayers[mTurnPlayerID].StartTurn();
		FApp.HUD.StopRain();
		
		return ( true );
	}

	/// <summary>
	/// The first reason wins; later requests are ignored until ResurrectGame clears it.
	/// </summary>
	public void QueueFinishGame( OverStates reason )
	{
		if ( mQueueFinishState != OverStates.None ) {	// only once
			return;
		}

		mQueueFinishState = reason;
	}

	public void StartSpecialFinishSequence( OverStates reason )
	{
		FApp.HUD.PageGame.ShowObjectiveFailed( reason );
	}

	/// <summary>
	/// Starts the end of the game once. Losses other than running out of turns are registered at
	/// once; a win is registered after the prize boxes have popped, through PopPrizebox. LoseTurns
	/// is not registered here, so the game stays short of Over and ResurrectGame can still continue
	/// it. The timer set here is how long Update waits before pushing the result page.
	/// </summary>
	public void StartFinishSequence( OverStates reason )
	{
		if ( mGameFinishState != OverStates.None ) {	// only once
			return;
		}

		mGameFinishState = reason;
		FApp.HUD.PageGame.FinishGame();
		
		if ( ( reason != OverStates.LoseTurns ) && ( reason != OverStates.Win ) ) {
			RegisterGame( reason );
		}
		
		if ( reason == OverStates.Win ) {
			// The win sequence length depends on the prize boxes and the chieftain; fireworks
			// start almost at once.
			mGameFinishTimer = StartFinishSequenceWin();
			mFireworkTimer = 0.01f;
		}
		else {
			mGameFinishTimer = StartFinishSequenceLose();
			mFireworkTimer = -1.0f;
		}
	}
	
	/// <summary>
	/// Records the result once and sets the state to Over. A win adds BonusScorePerTurn for each
	/// turn left (3 turns at 1000 adds 3000), advances the current level when this is the player's
	/// current level and not the last, applies the level's win effects and refunds a life; a loss
	/// in the first round also refunds a life. Stars, high score and bonus gold are then worked
	/// out, analytics data is built, and finally gold is earned and player data saved.
	/// </summary>
	public void RegisterGame( OverStates reason )
	{
		if ( mState == States.Over ) {
			return;
		}
		
		mState = States.Over;
		mOverState = reason;
		FApp.HUD.StopRain();
		
		FCampaignLevel levelStat = FApp.CampaignManager.GetLevel( mName );

		if ( reason == OverStates.Win ) {
			int turnsRemaining = ControlPlayer.Resources.GetAmount( "Turns" );
			if ( turnsRemaining > 0 ) {
				int bonusScore = Mathf.FloorToInt( BonusScorePerTurn * turnsRemaining );
				ControlPlayer.Score += bonusScore;
				ControlPlayer.BonusScore = bonusScore;
			}

			if ( levelStat != null ) {
				if ( ( levelStat.ID == FApp.PlayerData.CurrentLevel ) && ( levelStat.ID < ( FApp.CampaignManager.NumberLevels - 1 ) ) ) {
					++FApp.PlayerData.CurrentLevel;
				}

				levelStat.ApplyWinEffects();
			}

			FApp.PlayerData.AddLife( 1 );
		}
		else if ( OnFirstRound ) {
			FApp.PlayerData.AddLife( 1 );
		}
		
		// Games ended in the first round are not counted as attempts.
		if ( ( OnFirstRound == false ) && ( levelStat != null ) ) {
			FApp.PlayerData.AddLevelAttempt( levelStat.Name, reason == OverStates.Win );
		}
		
		int newHighScore = 0;
		int starCount = 0;
		int newStars = 0;

		if ( reason == OverStates.Win ) {
			if ( levelStat != null ) {
				starCount = levelStat.ComputeStarCountForScore( ControlPlayer.Score );
			}

			// SetLevelScore is called only for a better score, so otherwise newHighScore stays 0
			// and no new stars are reported.
			if ( ControlPlayer.Score > FApp.PlayerData.GetLevelScore( mName ) ) {
				newHighScore = FApp.PlayerData.SetLevelScore( mName, ControlPlayer.Score );
			}

			if ( newHighScore > 0 ) {
				newStars = starCount;
			}
			
			if ( levelStat != null ) {
				FApp.CampaignManager.CheckForEpisodeAchievements( levelStat );
			}
			
			FLeaderboardManager.ReportScore( FLeaderboardManager.LeaderboardTypes.TotalStars, FApp.CampaignManager.GetStarsInCampaign() );
			FLeaderboardManager.ReportScore( FLeaderboardManager.LeaderboardTypes.TotalScore, FApp.CampaignManager.GetScoreForCampaign() );
		}

		// Computed for every outcome; non-wins get 0 but still set the reason text.
		mBonusGold = CalculateBonusGold( reason, starCount, newHighScore, levelStat );
		
		// Set up the data
		if ( ( OnFirstRound == false ) && ( levelStat != null ) ) {
			// This block runs only for campaign levels ended after the first round. Raw values are
			// grouped into ranges by FBucketer category.
			int turnsRemaining = ControlPlayer.Resources.GetAmount( "Turns" );
			string TurnsBucket = FBucketer.Bucket( "Turns", turnsRemaining );
			string UnitCountBucket = FBucketer.Bucket( "UnitCount", ControlPlayer.TrainCount );
			
			int goldCollected = ControlPlayer.CollectedResources.GetAmount( "Gold" );
			string GoldCollectedBucket = FBucketer.Bucket( "GameResources", goldCollected );
			
			int foodCollected = ControlPlayer.CollectedResources.GetAmount( "Food" );
			string FoodCollectedBucket = FBucketer.Bucket( "GameResources", foodCollected );
			
			int woodCollected = ControlPlayer.CollectedResources.GetAmount( "Wood" );
			string WoodCollectedBucket = FBucketer.Bucket( "GameResources", woodCollected );
			
			int stoneCollected = ControlPlayer.CollectedResources.GetAmount( "Stone" );
			string StoneCollectedBucket = FBucketer.Bucket( "GameResources", stoneCollected );
			
			string DamageTakenBucket = FBucketer.Bucket( "TurnDamageTaken", ControlPlayer.TurnDamageTaken );

			Dictionary<string, string> data = new Dictionary<string, string>();
			data["TurnsLeft"] = TurnsBucket;
			data["TrainCount"] = UnitCountBucket;
			data["Gold"] = GoldCollectedBucket;
			data["Food"] = FoodCollectedBucket;
			data["Wood"] = WoodCollectedBucket;
			data["Stone"] = StoneCollectedBucket;
			data["TurnDamageTaken"] = DamageTakenBucket;
			
			for ( int i = 0; i < FApp.AgeManager.Ages.Count; ++i ) {
				FItemType team = ControlPlayer.GetTeamMemberForAge( i );
				
				if ( null == team ) {
					continue;
				}

				data[FApp.AgeManager.Ages[i].Name + "_UnitPick"] = team.Name;
			}
			
			Dictionary<string, object> complexData = new Dictionary<string, object>();
			
			if ( mOverState.ToString() != "Win" ) {
				complexData["win"] = 0;
				
				switch ( reason ) {
				case OverStates.LoseTurns:
					complexData["loss_type"] = "TURNS";
					break;
				case OverStates.LoseObjective:
					complexData["loss_type"] = "OBJECTIVE";
					break;
				case OverStates.Quit:
					complexData["loss_type"] = "QUIT";
					break;
				default:
					complexData["loss_type"] = "UNKNOWN";
					break;
				}
			}
			else {
				complexData["win"] = 1;
			}
			
			complexData["turns_remaining"] = turnsRemaining;
			complexData["turns_taken"] = NumberRounds;
			complexData["level"] = ( levelStat.ID + 1 );
			complexData["level_name"] = levelStat.Name;
			complexData["train_count"] = ControlPlayer.TrainCount;
			complexData["score"] = ControlPlayer.Score;

			complexData["gold_earned"] = goldCollected + mBonusGold;
			complexData["gold_collected"] = goldCollected;
			complexData["gold_bonus"] = mBonusGold;

			complexData["stone_earned"] = stoneCollected;
			complexData["wood_earned"] = woodCollected;
			complexData["food_earned"] = foodCollected;

			complexData["stars_unlocked"] = newStars;
			complexData["stars"] = starCount;
			complexData["turn_damage_taken"] = ControlPlayer.TurnDamageTaken;
			complexData["match4"] = FStat.Match4.Current;
			complexData["match5_raw"] = FStat.Match5.Current;
			complexData["match_special"] = FStat.MatchSpecial.Current;
			complexData["match5"] = ( FStat.Match5.Current + FStat.MatchSpecial.Current );
			complexData["crystals_used"] = FStat.PowersUsed.Current;
			complexData["lives_remaining"] = FApp.PlayerData.Lives;
			complexData["shuffles_forced"] = FStat.ForcedShuffles.Current;

			complexData["tips_shown"] = TipsShown;
			complexData["tips_tapped"] = TipsTapped;

			FApp.ConsumableManager.AddLevelStats( complexData );
			
			FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo( levelStat.Name, true );
			if ( levelInfo != null ) {
				if ( ( levelInfo.Wins == 1 ) && ( mOverState == OverStates.Win ) ) {
					complexData["first_win"] = 1;
				}
				else {
					complexData["first_win"] = 0;
				}
				
				complexData["win_number"] = levelInfo.Wins;
				complexData["attempt_number"] = levelInfo.Attempts;
			}

			for ( int i = 0; i < FApp.AgeManager.Ages.Count; ++i ) {
				FItemType team = ControlPlayer.GetTeamMemberForAge( i );
				
				if ( null == team ) {
					continue;
				}
				
				complexData[FApp.AgeManager.Ages[i].Name + "_UnitPick"] = team.Name;
			}
			
			// Each objective is reported as -1 when failed, or otherwise as a percent clamped to
			// 0..100, with 100 kept for completed objectives. Progress of 0.996 rounds to 100 and
			// is cut to 99 if the objective is not completed.
			for ( int i = 0; i < mObjectives.Count; ++i ) {
				// -1 means the objective failed,
				// 0 - 100 is the percent of progress toward completion.
				if ( mObjectives[i].Failed ) {
					complexData["objective_" + i] = -1;
				}
				else {
					int percent = ( int ) Mathf.Round( 100.0f * mObjectives[i].Progress );

					if ( percent < 0 ) {
						percent = 0;
					}

					if ( percent > 100 ) {
						percent = 100;
					}
					
					if ( mObjectives[i].Completed ) {
						percent = 100;
					}
					else if ( percent > 99 ) {
						percent = 99;
					}

					complexData["objective_" + i] = percent;
				}
			}
		}
		
		GameRegistered = true;
		
		// Gold earned is the gold held at the end plus the bonus.
		FApp.PlayerData.EarnGold( ControlPlayer.Resources.GetAmount( "Gold" ) + mBonusGold );
		FApp.PlayerData.Save();
	}

	/// <summary>
	/// Builds the gold bonus and the HUD bonus lines. On a win it adds medal gold for newly gained
	/// stars, the gold multiplier's share, a score line for turns left, and the chieftain bonus if
	/// the chieftain is alive; mBonusGoldReason gains a text line for each. Other outcomes return
	/// 0, with the reason text holding only the collected gold.
	/// </summary>
	public int CalculateBonusGold( FWorld.OverStates reason, int starCount, int starDifference, FCampaignLevel level )
	{
		int retVal = 0;

		FApp.HUD.PageGame.ClearItemBonus();
		mBonusGoldReason = FLoc.Format( "GoldCollected", ControlPlayer.Resources.GetAmount( "Gold" ) );

		if ( reason == OverStates.Win ) {
			int turnsRemaining = ControlPlayer.Resources.GetAmount( "Turns" );
			int gMedals = 0;

			// Medals
			if ( ( starDifference > 0 ) && ( level != null ) ) {
				// Medal gold covers the star range from starCount - starDifference up to
				// starCount. It is skipped when starDifference is not positive or the level is
				// unknown.
				gMedals = level.CalculateBonusGold( starCount - starDifference, starCount );
				retVal += gMedals;
			}

			// Chieftain
			FUnit theChief = ControlPlayer.GetChieftain();

			// Gold Multiplier
			int gMultiGold = 0;
			// Only a multiplier above 1 by more than epsilon adds gold: 120 gold at 1.25 adds
			// (int)(120 * 0.25) = 30.
			if ( ( FApp.PlayerCiv.GoldMultiplier - 1.0f ) > FUtil.Epsilon ) {
				gMultiGold += (int) ( ControlPlayer.Resources.GetAmount( "Gold" ) * ( FApp.PlayerCiv.GoldMultiplier - 1.0f ) );
				retVal += gMultiGold;
			}
			
			// NOW the Bonus stuff
			FBonusItemEntry itemEntry = new FBonusItemEntry();
			// The turns line is a score entry of BonusScorePerTurn per turn left, so 2 turns give
			// 2000. The singular text key is used for exactly one turn.
			itemEntry.BonusType = FBonusItemTypes.BIT_Score;
			itemEntry.BonusReason = FWorld.BonusItemReasons.TurnsRemaining;
			itemEntry.Amount = BonusScorePerTurn * turnsRemaining;
			
			if ( turnsRemaining == 1 ) {
				itemEntry.Info = FLoc.Format( "TurnsLeftShort1", turnsRemaining.ToString() );
			}
			else {
				itemEntry.Info = FLoc.Format( "TurnsLeftShort", turnsRemaining.ToString() );
			}
			
			FApp.HUD.PageGame.AppendItemBonus( itemEntry );
			
			if ( ( starDifference > 0 ) && gMedals > 0 ) {
				if ( starCount == 1 ) {
					mBonusGoldReason += FLoc.Format( "NewMedalGoldSingular", starCount, gMedals.ToString() );
				}
				else {
					mBonusGoldReason += FLoc.Format( "NewMedalGold", starCount, starDifference, gMedals.ToString() );
				}
				
				itemEntry = new FBonusItemEntry();
				itemEntry.BonusType = FBonusItemTypes.BIT_Gold;
				itemEntry.BonusReason = FWorld.BonusItemReasons.NewStars;
				itemEntry.Amount = gMedals;
				
				if ( starCount == 1 ) {
					itemEntry.Info = FLoc.Format( "NewMedalGoldShortSingular", starCount );
				}
				else {
					itemEntry.Info = FLoc.Format( "NewMedalGoldShort", starCount );
				}

				FApp.HUD.PageGame.AppendItemBonus( itemEntry );
			}
			
			// The chieftain bonus needs a chieftain with hitpoints above zero.
			if ( ( theChief != null ) && ( theChief.Hitpoints > 0 ) ) {
				retVal += BonusGoldChieftain;
				mBonusGoldReason += FLoc.Format( "ChieftainAlive", BonusGoldChieftain.ToString() );
				
				itemEntry = new FBonusItemEntry();
				itemEntry.BonusType = FBonusItemTypes.BIT_Gold;
				itemEntry.BonusReason = FWorld.BonusItemReasons.ChieftainAlive;
				itemEntry.Amount = BonusGoldChieftain;
				itemEntry.Info = FLoc.GetString( "ChieftainAliveShort" );

				FApp.HUD.PageGame.AppendItemBonus( itemEntry );
			}

			if ( gMultiGold > 0 ) {
				mBonusGoldReason += FLoc.Format( "GoldMultiplierBonusGold", gMultiGold.ToString() );

				itemEntry = new FBonusItemEntry();
				itemEntry.BonusType = FBonusItemTypes.BIT_Gold;
				itemEntry.BonusReason = FWorld.BonusItemReasons.GoldMultiplier;
				itemEntry.Amount = gMultiGold;
				itemEntry.Info = FLoc.Format( "GoldMultiplierBonusGoldShort", FApp.PlayerCiv.GoldMultiplier.ToString() );

				FApp.HUD.PageGame.AppendItemBonus( itemEntry );
			}
			// The total line includes the collected gold as well as the bonus.
			mBonusGoldReason += FLoc.Format( "GameOverTotalBonusGold", ( retVal + ControlPlayer.Resources.GetAmount( "Gold" ) ).ToString() );

			// Applies the entries appended since ClearItemBonus at the top of this method.
			FApp.HUD.PageGame.ApplyItemBonus();			
		}
		else {
			mBonusGoldReason += " ";
		}

		return ( retVal );
	}

	/// <summary>
	/// Starts the lose effects and returns 3 s, the wait before the result page.
	/// </summary>
	protected float StartFinishSequenceLose()
	{
		mCheerTimer = 0.1f;

		FApp.SoundManager.PlaySoundSet( "FinishLose" );

		FApp.HUD.MakeItRain( 30.0f );
		FApp.HUD.PageGame.Darken( 2.0f );

		return ( 3.0f );
	}
	
	/// <summary>
	/// Returns the wait before the result page: 1 s plus one pop interval, one more interval if the
	/// chieftain is alive, and one per prize box. With two boxes and a living chieftain that is 1 s
	/// plus 4 pop intervals. Popping the boxes starts here.
	/// </summary>
	protected float StartFinishSequenceWin()
	{
		mCheerTimer = 0.1f;

		FApp.SoundManager.PlaySoundSet( "FinishWin" );

		float timeComputed = 1.0f + FPageGame.cPrizeboxPopTimer;

		FUnit chief = ControlPlayer.GetChieftain();

		if ( ( chief != null ) && ( chief.Hitpoints > 0 ) ) {
			timeComputed += FPageGame.cPrizeboxPopTimer;
		}

		timeComputed += FPageGame.cPrizeboxPopTimer * mPrizeBoxes.Count;
		PopPrizebox();

		return ( timeComputed );
	}
	
	/// <summary>
	/// Opens the first prize box without starting a match, waits one pop interval and repeats.
	/// DoPrizeboxTap removes each box from the list, so the chain ends and registers the win once
	/// none remain. mOverState is set to Win first, so Won reads true while the boxes open.
	/// </summary>
	protected void PopPrizebox()
	{
		if ( mPrizeBoxes.Count > 0 ) {
			mOverState = OverStates.Win;
			DoPrizeboxTap( mPrizeBoxes[0].Box, false );
			Futile.Instance.StartCoroutine( DoWaitForNextPrizebox( FPageGame.cPrizeboxPopTimer ) );
		}
		else {
			RegisterGame( OverStates.Win );
		}
	}
	
	/// <summary>
	/// Waits the given seconds, then pops the next box.
	/// </summary>
	protected IEnumerator DoWaitForNextPrizebox( float timeInSeconds )
	{
		yield return new WaitForSeconds( timeInSeconds );
		PopPrizebox();
	}
	
	/// <summary>
	/// Picks one of two firework prefabs and places it at a random point within the screen's half
	/// extents. It is drawn above other UI with sortZ 1000 and given a 1.5 s lifespan.
	/// </summary>
	protected void CreateRandomFirework()
	{
		FNode prefab = null;

		if ( FRandom.Generic.RangeInt( 0, 1 ) == 0 ) {
			prefab = new FGameObjectNode( "Prefabs/FX/FXFireworks01" );
		}
		else {
			prefab = new FGameObjectNode( "Prefabs/FX/FXFireworks02" );
		}

		prefab.sortZ = 1000;
		
		Vector2 pos = new Vector2( FRandom.Generic.RangeFloat( -Futile.Screen.HalfWidth, Futile.Screen.HalfWidth ),
			FRandom.Generic.RangeFloat( -Futile.Screen.HalfHeight, Futile.Screen.HalfHeight ) );
		
		prefab.Position = pos;
		prefab.BeginLifespan( 1.5f );

		FApp.HUD.UIStage.AddChild( prefab );

		FApp.SoundManager.PlaySoundSet( "Firework" );
	}
	#endregion

	#region Logger Method

	/// <summary>
	/// Prefixes the frame number for log targets other than the Unity console, for example UN: 42:
	/// followed by the message.
	/// </summary>
	public void UpdateLogMessage( ref string text, bool forUnityConsole )
	{
		if ( forUnityConsole == false ) {
			text = "UN: " + UpdateNumber + ":  " + text;
		}
	}
	#endregion

	#region Get Tile Methods

	public FTile GetTileFromPoint( FPoint2 point )
	{
		return ( mTileMap.GetTile( point ) );
	}

	public FTile GetTileFromPoint( int x, int y )
	{
		return ( mTileMap.GetTile( x, y ) );
	}

	/// <summary>
	/// Floors each coordinate, so (3.7, 2.2) is tile (3, 2).
	/// </summary>
	public FTile GetTileFromPoint( Vector3 point )
	{
		return ( mTileMap.GetTile( Mathf.FloorToInt( point.x ), Mathf.FloorToInt( point.y ) ) );
	}

	/// <summary>
	/// Maps a stage point to a tile. The map is centered on mRenderStageCenter. For a 9 by 9 map
	/// with 84 px tiles in portrait, mapStart is (-378, -402), so a touch at (0, 0) lands at (378,
	/// 402), which is tile (4, 4). Points left of or below the map, or past its far edges, return
	/// null.
	/// </summary>
	public FTile GetTileFromTouch( Vector2 point, float scale = 1.0f )
	{
		Vector2 mapSize = new Vector2( mTileMap.Size.x * TileSize.x, mTileMap.Size.y * TileSize.y );
		Vector2 mapStart = new Vector2( -mapSize.x / 2.0f + mRenderStageCenter.x, -mapSize.y / 2.0f + mRenderStageCenter.y  );

		Vector2 nPoint = point - mapStart;
		if ( ( nPoint.x < 0.0f ) || ( nPoint.y < 0.0f ) ) {
			return ( null );
		}

		int x = Mathf.FloorToInt( nPoint.x / TileSize.x );
		int y = Mathf.FloorToInt( nPoint.y / TileSize.y );
		
		if ( ( x < 0 ) || ( y < 0 ) || ( x >= mTileMap.Size.x ) || ( y >= mTileMap.Size.y ) ) {
			return ( null );
		}
		
		return ( mTileMap.GetTile( x, y ) );
	}
	#endregion

	#region Selection Methods

	/// <summary>
	/// Changes the selected item; selecting the current item does nothing. While power teaching
	/// holds its target selected, nothing else replaces it. Otherwise the old selection and any
	/// unit range tints are cleared before the new item is checked, so a new item rejected by the
	/// forced selection or teaching rules leaves nothing selected. A selected item opens the popup
	/// or picker that fits its owner and type.
	/// </summary>
	protected void SelectItem( FItem item, bool playSound )
	{
		if ( mSelectedItem == item ) {
			return;
		}
		
		if ( mSelectedItem != null ) {
			if ( TeachPower && ( mSelectedItem.TriggerName == TeachPowerTarget1 ) ) {
				return;
			}
			
			mSelectedItem.Select( false, Color.white, false, false );
			mSelectedItem = null;
			
			if ( playSound ) {
				FApp.SoundManager.PlaySoundSet( "UIUnselectUnit" );
			}
		}
		
		if ( mSelectedUnit != null ) {
			// Stop showing the power range
			mTileMap.ClearAdditiveTileTints();
			mSelectedUnit = null;
		}
		
		if ( item != null ) {
			if ( FUtil.Valid( ForcedSelectionItem ) && ( item.TriggerName != ForcedSelectionItem ) ) {
				return;
			}
			
			if ( TeachPower && ( item.TriggerName != TeachPowerTarget1 ) ) {
				return;
			}

			mSelectedItem = item;
			item.Select( true, Color.white );
			
			if ( playSound ) {
				FApp.SoundManager.PlaySoundSet( "UISelectUnit" );
			}

			// Only an unlocked mob becomes the selected unit, and selecting one also shows
			// hitpoint bars.
			if ( item.IsMob && !item.Locked ) {
				mSelectedUnit = item as FUnit;
				TurnOnHitpointBars();
			}
			
			FPlayer player = GetPlayer( ControlPlayerID );

			if ( player != null ) {
				player.ResetHints();
				player.StopTeaching();
			}

			FApp.HUD.PageGame.StopTapAndSwipeTeaching();

			// Unlocked AI items, victory flags, totems and buildings other than huts get an info
			// popup; other items with in-game upgrades open the building picker.
			if ( item.Player.IsAI ) {
				if ( !item.Locked ) {
					FUIPopupUnit po = FApp.HUD.PageGame.StartUnitPopup();

					if ( po != null ) {
						po.SetItem( item, FUnit.FPowerResults.None );
						FApp.HUD.PageGame.FinishPopup( po );
					}
				}
			}
			else if ( ( item.Type.Name == "VictoryFlag" ) ||
				( item.Type.Name == "Totem" ) ||
				( ( item.IsType( "Buildings" ) ) && ( item.Type.Name != "Hut" ) ) ) {
				FUIPopupUnit po = FApp.HUD.PageGame.StartUnitPopup();
				
				if ( po != null ) {
					po.SetItem( item, FUnit.FPowerResults.None );
					FApp.HUD.PageGame.FinishPopup( po );
				}
			}
			else if ( item.Type.HasIngameUpgrades ) {
				FApp.HUD.OpenBuildingPicker( item );
			}
		}
	}
	
	/// <summary>
	/// Tints the tiles a unit's power can reach, using the manual power if the unit has one and the
	/// automatic one otherwise. The reach comes from the power's target shape and its tool's
	/// maximum range.
	/// </summary>
	protected void HighlightRange( FUnit unit )
	{
		if ( unit == null ) {
			return;
		}
		
		FPowerEntry pe = unit.GetPower( FPowerEntry.Modes.Manual );
		
		if ( pe == null ) {
			pe = unit.GetPower( FPowerEntry.Modes.Automatic );
		}
		
		if ( pe == null ) {
			return;
		}
		
		FItemType tool = pe.GetToolType( unit );
		
		if ( tool != null ) {
			mTempHighlightRangeTiles.Clear();
			CalculatePowerTiles( pe.Target, mTempHighlightRangeTiles, unit.CurrentTile.Point, tool.MaximumRange );
			
			if ( unit.Player == ControlPlayer ) {
				TileMap.AdditiveTintTiles( mTempHighlightRangeTiles, RangeTint, false );
			}
			else {
				TileMap.AdditiveTintTiles( mTempHighlightRangeTiles, EnemyRangeTint, false );
			}
		}
	}
		
	/// <summary>
	/// Only records the drag target and plays sounds; no visual selection is applied.
	/// </summary>
	protected void TargetItem( FItem item, bool playSound )
	{
		if ( mTargetItem == item ) {
			return;
		}

		if ( mTargetItem != null ) {
			mTargetItem = null;

			if ( playSound ) {
				FApp.SoundManager.PlaySoundSet( "UIUnselectUnit" );
			}
		}

		if ( item != null ) {
			mTargetItem = item;

			if ( playSound ) {
				FApp.SoundManager.PlaySoundSet( "UISelectUnit" );
			}
		}
	}

	/// <summary>
	/// Resets all selection and tap state. The call is ignored while power teaching has its target
	/// unit selected. Power target effects are cleared before SelectItem sets mSelectedUnit to
	/// null, since after that the unit can no longer be reached here.
	/// </summary>
	public void ClearAllSelection( bool playSound = true )
	{
		if ( TeachPower && ( mSelectedUnit != null ) && ( mSelectedUnit.TriggerName == TeachPowerTarget1 ) ) {
			return;
		}

		if ( mSelectedUnit != null ) {
			mSelectedUnit.ClearPowerTargetEffects( FPowerEntry.Modes.Manual );
		}

		SelectItem( null, playSound );
		mSelectedUnitPowerResult = FUnit.FPowerResults.None;

		TargetItem( null, false );
		
		mLastTappedTile = null;
		mInitialTappedTile = null;
		mInitialTapPoint = new Vector2( -1.0f, -1.0f );
		mIgnoreTapEnd = false;
		mLastTapPoint = new Vector2( -1.0f, -1.0f );

		// Also drops the villager placement tiles and every tile color and tint.
		mPotentialVillagerTiles.Clear();
		mTileMap.ClearTileColors();
		mTileMap.ClearAdditiveTileTints();
		
		FApp.HUD.PageGame.StopTrainCursor();
		ControlPlayer.ResetHints();
		ControlPlayer.ResetTeaching();
	}
	#endregion

	#region Input Methods

	/// <summary>
	/// Handles touch-down on the control player's turn while it waits for a move. In wildcard mode,
	/// the touched tile's item is replaced by a Wildcard, which then acts as the touched item.
	/// Touching a prize box opens it. A primed manual power that needs a target uses the touched
	/// item if it is valid and is cancelled otherwise. Touching one's own unlocked unit with a
	/// manual power primes it and fires it when possible. Otherwise the item is selected and the
	/// tap recorded for dragging.
	/// </summary>
	public void TapStart( Vector2 point )
	{
		FPlayer controlPlayer = GetPlayer( ControlPlayerID );

		if ( ( controlPlayer == null ) || !controlPlayer.OnTurn ) {
			return;
		}
		
		if ( !controlPlayer.IsWaitingForMove ) {
			return;
		}
		
		FTile tile = GetTileFromTouch( point );
		
		if ( tile == null ) {
			return;
		}
		
		FItem item = tile.GetItem();
		
		if ( WildcardActive ) {
			// Wildcards cannot go on tiles holding items that prevent training.
			if ( tile.ContainsItemsThatPreventTraining() ) {
				FApp.SoundManager.PlaySoundSet( "UIConsumablePurchaseFail" );
				return;
			}

			// While the wildcard is being taught, only the forced item's tile is accepted; any
			// other tile hints the forced item instead.
			if ( FApp.HUD.PageGame.TeachingWildcard ) {
				if ( FUtil.Valid( ForcedSelectionItem ) ) {
					if ( ( item == null ) || ( item.TriggerName != ForcedSelectionItem ) ) {
						FApp.SoundManager.PlaySoundSet( "UIConsumablePurchaseFail" );

						FItem forcedItem = GetItemByTriggerName( ForcedSelectionItem );
						forcedItem.StartHint();

						return;
					}
				}

				ForcedSelectionItem = string.Empty;
				FApp.HUD.PageGame.StopTeachingWildcard();
			}
			
			FItem wc = SwitchItem( tile.Point, "Wildcard", 0.0f, 0.0f );
			FApp.SoundManager.PlaySoundSet( "ConsumableWildcard" );
			FApp.HUD.PageGame.TurnOffWildcardFX();
			
			if ( wc == null ) {
				FApp.SoundManager.PlaySoundSet( "UIConsumablePurchaseFail" );
				return;
			}
			
			// WildcardTriggered makes the next TapEnd start a match check instead of a swap.
			WildcardActive = false;
			WildcardTriggered = true;
			item = wc;
		}
		else if ( ( item != null ) && ( item.Type.ID == FApp.ItemTypeManager.GetDefaultType( "PrizeBox" ).ID ) ) {
			if ( DoPrizeboxTap( item ) ) {
				return;
			}
		}
		
		// A primed power waiting for a target claims this tap.
		if ( ( item != null ) && ( mSelectedUnit != null ) && ( mSelectedUnit.IsPowerPrimed( FPowerEntry.Modes.Manual ) ) ) {
			FPowerEntry pe = mSelectedUnit.GetPower( FPowerEntry.Modes.Manual );
			
			if ( ( pe != null ) && ( pe.PickTarget ) ) {
				FPowerReadyEntry pre = mSelectedUnit.GetPowerReadyExternal( FPowerEntry.Modes.Manual );
				
				if ( pre.ContainsTarget( item ) && mSelectedUnit.UseManualPower( item, null ) ) {
					controlPlayer.WaitForPowers( mSelectedUnit );
					ClearAllSelection();
					return;
				}
				else {
					// While powers are being taught, a wrong target leaves the power primed so the
					// lesson can continue.
					if ( !TeachPower ) {
						mSelectedUnit.CancelPower( FPowerEntry.Modes.Manual );
						FApp.SoundManager.PlaySoundSet( "UIFail" );
						ClearAllSelection();
					}
					
					return;
				}
			}
		}
		
		FUnit unit = tile.GetUnit( controlPlayer.ID );
		
		// Touching one's own unit with a manual power fires it at once when priming succeeds. The
		// prime result is kept for the popup that TapEnd may show.
		if ( ( unit != null ) && !unit.Locked && unit.Type.HasPower( FPowerEntry.Modes.Manual ) ) {
			FPowerEntry pe = unit.GetPower( FPowerEntry.Modes.Manual );

			if ( pe != null ) {
				mSelectedUnitPowerResult = unit.PrimePower( FPowerEntry.Modes.Manual );
				
				if ( ( mSelectedUnitPowerResult == FUnit.FPowerResults.Success ) && unit.UseManualPower( null, null ) ) {
					controlPlayer.WaitForPowers( unit );
					ClearAllSelection();
					return;
				}
			}
		}
		
		// Touching the selected item again deselects it, unless its type is an Item, which stays
		// selected.
		if ( ( item != null ) && ( mSelectedItem == item ) ) {
			if ( !item.Type.IsItem ) {
				ClearAllSelection();
			}
			
			return;
		}
		
		if ( ( item != null ) && !WildcardActive ) {
			SelectItem( item, true );
		}
		else {
			// An empty tile clears any selection and records no tap, so the rest of the gesture
			// has nothing to act on.
			if ( mSelectedItem != null ) {
				SelectItem( null, true );
			}
			
			return;
		}
		
		// Shows the unit's power range as it is selected.
		if ( ( unit != null ) && !unit.Locked ) {
			HighlightRange( unit );
		}
		
		mLastTappedTile = tile;
		mInitialTappedTile = tile;
		mInitialTapPoint = point;
		mLastTapPoint = point;
	}

	/// <summary>
	/// Tracks a drag. The move snaps to an axis when one component is more than twice the other: 30
	/// px across and 10 px up gives 3 &gt; 2, so y is held at its start. Staying on the starting
	/// tile or leaving the map clears the target, and entering a tile more than one step away
	/// cancels the selection. Entering a neighbouring tile sets it as the target and calls TapEnd
	/// at once, so a swipe completes without waiting for the finger to lift.
	/// </summary>
	public void TapInProgress( Vector2 point )
	{
		if ( mIgnoreTapEnd ) {
			return;
		}

		if ( TeachPower ) {
			return;
		}
		
		if ( ( mSelectedItem == null ) || ( mInitialTappedTile == null ) ) {
			return;
		}
		
		if ( WildcardActive ) {
			return;
		}

		float dx = Mathf.Abs( point.x - mInitialTapPoint.x );
		float dy = Mathf.Abs( point.y - mInitialTapPoint.y );
		
		if ( ( dy > FUtil.Epsilon ) && ( dx / dy > 2.0f ) ) {
			point.y = mInitialTapPoint.y;
		}
		else if ( ( dx > FUtil.Epsilon ) && ( dy / dx > 2.0f ) ) {
			point.x = mInitialTapPoint.x;
		}

		FTile tile = GetTileFromTouch( point );
		
		if ( ( tile == null ) || ( tile == mInitialTappedTile ) ) { // check bounds
			mLastTappedTile = tile;
			mLastTapPoint = point;
			TargetItem( null, false );

			return;
		}
		
		if ( tile == mLastTappedTile ) {
			return;
		}
		
		int distance = tile.Point.ManhattanDistanceTo( mInitialTappedTile.Point );
		
		// A Manhattan distance of 1 allows only orthogonal neighbours; a diagonal neighbour is 2
		// away.
		if ( distance > 1 ) { // just 1 step allowed
			ClearAllSelection();
			return;
		}
		
		// Dragging a unit cancels its primed power and selects it again.
		if ( ( mSelectedUnit != null ) && mSelectedUnit.IsPowerPrimed( FPowerEntry.Modes.Manual ) ) {
			mSelectedUnit.CancelPower( FPowerEntry.Modes.Manual );
			mSelectedUnit.Select( true, Color.white, true, true );
		}
		
		FItem item = tile.GetItem();	// may be null;
		
		TargetItem( item, false );
		
		mLastTappedTile = tile;
		mLastTapPoint = point;

		TapEnd( point );
	}

	/// <summary>
	/// Finishes a gesture. Without a selected item, or outside the control player's turn, it clears
	/// the selection. After a wildcard it starts the match check. A tap that did not leave its tile
	/// may show the unit popup and ends there. Otherwise it decides whether the move must make a
	/// match and tests that with a trial swap. It then swaps for real over SwapTime and starts the
	/// match manager, or plays a faux swap when the move is refused.
	/// </summary>
	public void TapEnd( Vector2 point )
	{
		if ( mIgnoreTapEnd ) {
			return;
		}
		
		if ( TeachPower ) {
			return;
		}
		
		if ( ( ControlPlayer == null ) || !ControlPlayer.OnTurn || ( mSelectedItem == null ) ) {
			ClearAllSelection();
			return;
		}
		
		if ( WildcardActive ) {
			return;
		}
		
		// TapStart placed the wildcard; the match manager starts after the swap time plus the
		// post-turn delay.
		if ( WildcardTriggered ) {
			if ( mMatchManager.Start( SwapTime + MatchDelayAfterPlayerTurn ) ) {
				ControlPlayer.WaitForWildcard();
			}
			
			WildcardTriggered = false;
			
			return;
		}
		
		if ( ( mTargetItem == null ) && !WildcardTriggered ) {
			// A tap on the selected unit's own tile shows its popup when the power cannot be used:
			// the unit is locked, has no power or no target, or manual powers are disabled.
			if ( ( mSelectedUnit != null ) && !FApp.HUD.PageGame.HasPopups( mSelectedUnit ) && ( mLastTappedTile == mInitialTappedTile ) ) {
				FPowerEntry pe = mSelectedUnit.GetPower( FPowerEntry.Modes.Manual );
				
				if ( pe != null ) {
					if ( mSelectedUnit.Locked || ( mSelectedUnitPowerResult == FUnit.FPowerResults.FailNoPower )
						  || ( mSelectedUnitPowerResult == FUnit.FPowerResults.FailNoTarget ) || !FApp.World.ManualUnitPowersEnabled ) {
						FUIPopupUnit po = FApp.HUD.PageGame.StartUnitPopup();
						
						if ( po != null ) {
							po.SetItem( mSelectedUnit, mSelectedUnitPowerResult );
							FApp.HUD.PageGame.FinishPopup( po );
						}
					}
				}
			}
			
			// With no target item, an item that cannot move has nothing to swap with.
			if ( !mSelectedItem.CanMove ) { // for i.e. trees
				return;
			}
			
			if ( mLastTappedTile == mInitialTappedTile ) { // a tap touch end
				return;
			}
		}

		bool requireMatches = RequireMatches;

		// Moves involving the control player's own items need no match.
		if ( ( mSelectedItem.Player == ControlPlayer ) || ( ( mTargetItem != null ) && ( mTargetItem.Player == ControlPlayer ) ) ) {
			requireMatches = false;
		}
		else if ( mTargetItem == null ) {
			// Moving into an empty tile: a null last tile means the finger left the map, so the
			// move is refused.
			if ( mLastTappedTile == null ) {
				FApp.SoundManager.PlaySoundSet( "UIFauxSwap" );
				ClearAllSelection();
				return;
			}
			
			// No match is needed to move sideways or downward, or for types that cannot slide.
			// Moving upward into an empty tile must make a match, tested by moving the item,
			// checking the whole board and moving it back with no animation.
			if ( mSelectedItem.CurrentTile.Point.y >= mLastTappedTile.Point.y ) {
				requireMatches = false;
			}
			else if ( !mSelectedItem.Type.Slideable ) {
				requireMatches = false;
			}
			else {
				FTile saveTile = mSelectedItem.CurrentTile;
				
				if ( !DoSwap( mSelectedItem, mTargetItem, mLastTappedTile, 0.0f ) ) {
					FApp.SoundManager.PlaySoundSet( "UIFail" );
					ClearAllSelection();
					return;
				}
				
				float timeToDelay = 0.0f;
				bool matchCheck = CheckForMatch( false, 0, out timeToDelay, null );
				
				DoSwap( mSelectedItem, mTargetItem, saveTile, 0.0f );
				
				// No match: the item bumps toward the empty tile and back.
				if ( !matchCheck ) {
					FauxSwap( mSelectedItem, null, mLastTappedTile, FauxSwapTime );
					FApp.SoundManager.PlaySoundSet( "UIFauxSwap" );
					ClearAllSelection();
					return;
				}
			}
		}

		FApp.HUD.ClearPopups( null, false );
		
		// A Toots item on either side of the move gets its own swap handling.
		if ( mSelectedItem.Type.Name == "Toots" ) {
			TootsSwap( mSelectedItem, mTargetItem, mLastTappedTile );
			return;
		}
		else if ( ( mTargetItem != null ) && ( mTargetItem.Type.Name == "Toots" ) ) {
			TootsSwap( mTargetItem, mSelectedItem, mSelectedItem.CurrentTile );
			return;
		}
		
		// A trial swap with zero move time changes only logical positions. The reversed DoSwap
		// restores both items before the real, animated swap below.
		if ( requireMatches ) {
			if ( !DoSwap( mSelectedItem, mTargetItem, mLastTappedTile, 0.0f ) ) {
				FApp.SoundManager.PlaySoundSet( "UIFail" );
				ClearAllSelection();
				return;
			}
			
			float timeToDelay = 0.0f;
			bool matchedCheck = CheckForMatch( false, 0, out timeToDelay, null );
			
			DoSwap( mTargetItem, mSelectedItem, mLastTappedTile, 0.0f );
			
			if ( !matchedCheck ) {
				FauxSwap( mSelectedItem, mTargetItem, mLastTappedTile, FauxSwapTime );
				FApp.SoundManager.PlaySoundSet( "UIFauxSwap" );
				ClearAllSelection();
				return;
			}
		}
		
		// If a plain swap is refused, an item that cannot move may still swap with a partner of
		// the type it is moveable with.
		if ( !DoSwap( mSelectedItem, mTargetItem, mLastTappedTile, SwapTime ) ) {
			if ( DoSwapMoveableWithType( mSelectedItem, mTargetItem, SwapTime ) ) {
				if ( mMatchManager.Start( SwapTime + MatchDelayAfterPlayerTurn ) ) {
					ControlPlayer.WaitForMatch();
				}

				ClearAllSelection();
				return;
			}
			
			FApp.SoundManager.PlaySoundSet( "UIFail" );
			ClearAllSelection();
			return;
		}
		
		// The match manager waits for the swap to finish, plus a short delay, before scanning.
		if ( mMatchManager.Start( SwapTime + MatchDelayAfterPlayerTurn ) ) {
			ControlPlayer.WaitForMatch();
		}

		ClearAllSelection();
	}
	
	/// <summary>
	/// Swaps a Toots item into the target tile. When the target is TootsFood, the eat is counted,
	/// the food is killed, and one of three gas items spawns on the tile Toots left, forcing out
	/// anything obstructing it. A match scan then starts as for a normal move.
	/// </summary>
	protected void TootsSwap( FItem toots, FItem target, FTile targetTile )
	{
		if ( ( toots == null ) || ( ( target == null ) && ( targetTile == null ) ) ) {
			FApp.SoundManager.PlaySoundSet( "UIFail" );
			ClearAllSelection();
			return;
		}
		
		FTile tootsTile = toots.CurrentTile;
		
		if ( !DoSwap( toots, target, targetTile, SwapTime ) ) {
			FApp.SoundManager.PlaySoundSet( "UIFail" );
			ClearAllSelection();
			return;
		}
		
		if ( ( target != null ) && target.IsType( "TootsFood" ) ) {
			IncrementTootsEats( target );
			target.Kill( ControlPlayer );
			
			if ( tootsTile != null ) {
				int value = Random.RangeIntExclusive( 0, 3 );
				
				switch ( value ) {
				case 0:
					SpawnItem( tootsTile.Point, "GasCarrot", 0.0f, 0.0f, true );
					break;
				case 1:
					SpawnItem( tootsTile.Point, "GasApple", 0.0f, 0.0f, true );
					break;
				case 2:
					SpawnItem( tootsTile.Point, "GasGoldOre", 0.0f, 0.0f, true );
					break;
				}
			}
			
			toots.PlaySoundSet( "TootsFart" );
		}

		if ( mMatchManager.Start( SwapTime + MatchDelayAfterPlayerTurn ) ) {
			ControlPlayer.WaitForMatch();
		}

		ClearAllSelection();
	}

	/// <summary>
	/// Moves a onto bTile, and b, if given, onto a's tile. Logical positions change at once through
	/// SetPosition. With moveTime above zero, the nodes tween across from their old spots with a
	/// skew pulse for horizontal moves or a scale pulse for vertical ones; with moveTime 0 nothing
	/// animates, which trial swaps use to test and undo moves. validateMove false skips the CanMove
	/// checks. Types destroyed when moved are queued for destruction.
	/// </summary>
	public bool DoSwap( FItem a, FItem b, FTile bTile, float moveTime, bool validateMove = true )
	{
		if ( ( a == null ) || ( a.Node == null ) ) {
			return ( false );
		}

		if ( bTile == null ) {
			return ( false );
		}

		if ( b != null ) {
			if ( b.Node == null ) {
				return ( false );
			}
		}

		FTile aTile = a.CurrentTile;

		if ( aTile == null ) {
			return ( false );
		}

		if ( b != null ) {
			if ( !aTile.IsPassableFor( b ) ) {
				return ( false );
			}
		}

		if ( !bTile.IsPassableFor( a ) ) {
			return ( false );
		}

		if ( validateMove ) {
			if ( !a.CanMove ) {
				return ( false );
			}
			
			if ( ( b != null ) && !b.CanMove ) {
				return ( false );
			}
		}

		Vector3 startPosition = a.Position;
		Vector2 startLoc = a.Node.Position;

		Vector3 swapPosition;
		Vector2 swapLoc;

		if ( b != null ) {
			swapPosition = b.Position;
			swapLoc = b.Node.Position;
		}
		else {
			swapPosition = new Vector3( bTile.Point.x + 0.5f, bTile.Point.y + 0.5f, 0.0f );
			swapLoc = GetVisualPosition( swapPosition );
		}
		
		a.SetPosition( swapPosition );
		
		if ( b != null ) {
			b.SetPosition( startPosition );
		}

		if ( moveTime > 0.0f ) {
			bool vertical = false;
			float skew = 0.0f;
			
			// Leftward moves skew negatively and rightward moves positively; equal x means a
			// vertical move.
			if ( startLoc.x > swapLoc.x ) {
				skew = -cSwapSkew;
			}
			else if ( startLoc.x < swapLoc.x ) {
				skew = cSwapSkew;
			}
			else {
				vertical = true;
			}

			// The node is reset to its start so the tween runs from the old spot to the new one.
			a.Node.Position = startLoc;
			GoTween t = new GoTween( a.Node, moveTime, new GoTweenConfig().vector2Prop( "Position", swapLoc ).setEaseType( GoEaseType.QuadInOut ) );
			GoTweenChain c = new GoTweenChain();
			c.append( t );
			c.play();
			
			if ( vertical ) {
				GoTween t1 = new GoTween( a.Node, 0.5f * moveTime,
					new GoTweenConfig().floatProp( "Scale", cSwapScale ).setEaseType( cScaleEase ) );
				GoTween t2 = new GoTween( a.Node, 0.5f * moveTime,
					new GoTweenConfig().floatProp( "Scale", 1.0f ).setEaseType( cScaleEase ) );
				
				c = new GoTweenChain();
				c.append( t1 ).append( t2 );
				c.play();
			}
			else {
				GoTween t1 = new GoTween( a.Node, 0.5f * moveTime,
					new GoTweenConfig().floatProp( "SkewX", skew ).setEaseType( cSkewEase ) );
				GoTween t2 = new GoTween( a.Node, 0.5f * moveTime,
					new GoTweenConfig().floatProp( "SkewX", 0.0f ).setEaseType( cSkewEase ) );
				
				c = new GoTweenChain();
				c.append( t1 ).append( t2 );
				c.play();
			}

			if ( b != null ) {
				b.Node.Position = swapLoc;

				t = new GoTween( b.Node, moveTime, new GoTweenConfig().vector2Prop( "Position", startLoc ).setEaseType( GoEaseType.QuadInOut ) );
				c = new GoTweenChain();
				c.append( t );
				c.play();
				
				if ( vertical ) {
					GoTween t1 = new GoTween( b.Node, 0.5f * moveTime,
						new GoTweenConfig().floatProp( "Scale", cSwapScale ).setEaseType( cScaleEase ) );
					GoTween t2 = new GoTween( b.Node, 0.5f * moveTime,
						new GoTweenConfig().floatProp( "Scale", 1.0f ).setEaseType( cScaleEase ) );
					
					c = new GoTweenChain();
					c.append( t1 ).append( t2 );
					c.play();
				}
				else {
					GoTween t1 = new GoTween( b.Node, 0.5f * moveTime,
						new GoTweenConfig().floatProp( "SkewX", -skew ).setEaseType( cSkewEase ) );
					GoTween t2 = new GoTween( b.Node, 0.5f * moveTime,
						new GoTweenConfig().floatProp( "SkewX", 0.0f ).setEaseType( cSkewEase ) );
					
					c = new GoTweenChain();
					c.append( t1 ).append( t2 );
					c.play();
				}
			}
		}

		// Checked after the move, so such items leave only when Update flushes the queue.
		if ( a.Type.DestroyWhenMoved ) {
			QueueForDestroy( a );
		}
		
		if ( ( b != null ) && b.Type.DestroyWhenMoved ) {
			QueueForDestroy( b );
		}

		return ( true );
	}
	
	/// <summary>
	/// Lets an item that cannot move swap with one whose type matches its MoveableWithType. The
	/// immovable item must not be locked, and if its partner cannot move either, each must name the
	/// other's type. Move checks are skipped in those swaps. When both items can move, this is a
	/// normal validated DoSwap.
	/// </summary>
	public bool DoSwapMoveableWithType( FItem a, FItem b, float moveTime )
	{
		if ( ( a == null ) || ( b == null ) ) {
			return ( false );
		}
		
		if ( !a.CanMove ) {
			if ( !FUtil.Valid( a.Type.MoveableWithType ) ) {
				return ( false );
			}
			
			if ( a.Locked ) {
				return ( false );
			}
			
			if ( !b.Type.IsType( a.Type.MoveableWithType ) ) {
				return ( false );
			}
			
			if ( b.CanMove ) {
				return ( DoSwap( a, b, b.CurrentTile, moveTime, false ) );
			}
			
			if ( !FUtil.Valid( b.Type.MoveableWithType ) ) {
				return ( false );
			}
			
			if ( !a.Type.IsType( b.Type.MoveableWithType ) ) {
				return ( false );
			}
			
			return ( DoSwap( a, b, b.CurrentTile, moveTime, false ) );
		}
		
		if ( !b.CanMove ) {
			if ( !FUtil.Valid( b.Type.MoveableWithType ) ) {
				return ( false );
			}
			
			if ( b.Locked ) {
				return ( false );
			}
			
			if ( !a.Type.IsType( b.Type.MoveableWithType ) ) {
				return ( false );
			}
			
			if ( a.CanMove ) {
				return ( DoSwap( a, b, b.CurrentTile, moveTime, false ) );
			}
			
			if ( !FUtil.Valid( a.Type.MoveableWithType ) ) {
				return ( false );
			}
			
			if ( !b.Type.IsType( a.Type.MoveableWithType ) ) {
				return ( false );
			}
			
			return ( DoSwap( a, b, b.CurrentTile, moveTime, false ) );
		}
		
		return ( DoSwap( a, b, b.CurrentTile, moveTime ) );
	}
	
	/// <summary>
	/// Plays a refused move without changing any positions. Each node moves toward the other
	/// position and back, each leg taking moveTime, so the bump lasts twice moveTime, with two skew
	/// or scale pulses of opposite sign. With b null, bTile gives the target position. A moveTime
	/// of 0 or less does nothing.
	/// </summary>
	public bool FauxSwap( FItem a, FItem b, FTile bTile, float moveTime )
	{
		if ( ( a == null ) || ( moveTime <= 0.0f ) ) {
			return ( false );
		}

		Vector2 aLoc = a.Node.Position;
		Vector2 bLoc;
		
		if ( b != null ) {
			bLoc = b.Node.Position;
		}
		else {
			bLoc = GetVisualPosition( new Vector3( bTile.Point.x + 0.5f, bTile.Point.y + 0.5f, 0.0f ) );
		}

		bool vertical = false;
		float skew = 0.0f;
		
		if ( aLoc.x > bLoc.x ) {
			skew = -cSwapSkew;
		}
		else if ( aLoc.x < bLoc.x ) {
			skew = cSwapSkew;
		}
		else {
			vertical = true;
		}

		GoTween ta = new GoTween( a.Node, moveTime, new GoTweenConfig().vector2Prop( "Position", bLoc ).setEaseType( GoEaseType.QuadInOut ) );
		GoTween tb = new GoTween( a.Node, moveTime, new GoTweenConfig().vector2Prop( "Position", aLoc ).setEaseType( GoEaseType.QuadInOut ) );
		GoTweenChain c = new GoTweenChain();
		c.append( ta ).append( tb );
		c.play();

		if ( vertical ) {
			GoTween t1 = new GoTween( a.Node, 0.5f * moveTime,
				new GoTweenConfig().floatProp( "Scale", cSwapScale ).setEaseType( cScaleEase ) );
			GoTween t2 = new GoTween( a.Node, 0.5f * moveTime,
				new GoTweenConfig().floatProp( "Scale", 1.0f ).setEaseType( cScaleEase ) );
			GoTween t3 = new GoTween( a.Node, 0.5f * moveTime,
				new GoTweenConfig().floatProp( "Scale", cSwapScale ).setEaseType( cScaleEase ) );
			GoTween t4 = new GoTween( a.Node, 0.5f * moveTime,
				new GoTweenConfig().floatProp( "Scale", 1.0f ).setEaseType( cScaleEase ) );
			
			c = new GoTweenChain();
			c.append( t1 ).append( t2 ).append( t3 ).append( t4 );
			c.play();
		}
		else {
			GoTween t1 = new GoTween( a.Node, 0.5f * moveTime,
				new GoTweenConfig().floatProp( "SkewX", skew ).setEaseType( cSkewEase ) );
			GoTween t2 = new GoTween( a.Node, 0.5f * moveTime,
				new GoTweenConfig().floatProp( "SkewX", 0.0f ).setEaseType( cSkewEase ) );
			GoTween t3 = new GoTween( a.Node, 0.5f * moveTime,
				new GoTweenConfig().floatProp( "SkewX", -skew ).setEaseType( cSkewEase ) );
			GoTween t4 = new GoTween( a.Node, 0.5f * moveTime,
				new GoTweenConfig().floatProp( "SkewX", 0.0f ).setEaseType( cSkewEase ) );
			
			c = new GoTweenChain();
			c.append( t1 ).append( t2 ).append( t3 ).append( t4 );
			c.play();
		}

		if ( b != null ) {
			ta = new GoTween( b.Node, moveTime, new GoTweenConfig().vector2Prop( "Position", aLoc ).setEaseType( GoEaseType.QuadInOut ) );
			tb = new GoTween( b.Node, moveTime, new GoTweenConfig().vector2Prop( "Position", bLoc ).setEaseType( GoEaseType.QuadInOut ) );
			c = new GoTweenChain();
			c.append( ta ).append( tb );
			c.play();
			
			if ( vertical ) {
				GoTween t1 = new GoTween( b.Node, 0.5f * moveTime,
					new GoTweenConfig().floatProp( "Scale", cSwapScale ).setEaseType( cScaleEase ) );
				GoTween t2 = new GoTween( b.Node, 0.5f * moveTime,
					new GoTweenConfig().floatProp( "Scale", 1.0f ).setEaseType( cScaleEase ) );
				GoTween t3 = new GoTween( b.Node, 0.5f * moveTime,
					new GoTweenConfig().floatProp( "Scale", cSwapScale ).setEaseType( cScaleEase ) );
				GoTween t4 = new GoTween( b.Node, 0.5f * moveTime,
					new GoTweenConfig().floatProp( "Scale", 1.0f ).setEaseType( cScaleEase ) );
				
				c = new GoTweenChain();
				c.append( t1 ).append( t2 ).append( t3 ).append( t4 );
				c.play();
			}
			else {
				GoTween t1 = new GoTween( b.Node, 0.5f * moveTime,
					new GoTweenConfig().floatProp( "SkewX", -skew ).setEaseType( cSkewEase ) );
				GoTween t2 = new GoTween( b.Node, 0.5f * moveTime,
					new GoTweenConfig().floatProp( "SkewX", 0.0f ).setEaseType( cSkewEase ) );
				GoTween t3 = new GoTween( b.Node, 0.5f * moveTime,
					new GoTweenConfig().floatProp( "SkewX", skew ).setEaseType( cSkewEase ) );
				GoTween t4 = new GoTween( b.Node, 0.5f * moveTime,
					new GoTweenConfig().floatProp( "SkewX", 0.0f ).setEaseType( cSkewEase ) );
				
				c = new GoTweenChain();
				c.append( t1 ).append( t2 ).append( t3 ).append( t4 );
				c.play();
			}
		}

		return ( true );
	}
	#endregion

	#region Turn Management Methods
	/// <summary>
	/// Shows the round number when no turn player is set, otherwise the turn player's name.
	/// </summary>
	public void GetTurnString( out string s )
	{
		if ( TurnPlayer == null ) {
			s = "Round: " + FApp.World.NumberRounds;
		}
		else {
			s = TurnPlayer.Name;
		}
	}

	/// <summary>
	/// Hands the turn to the next player. A queued finish takes precedence and starts instead. When
	/// the order wraps to player 0, the round count grows and, unless the round check then finishes
	/// the game, once-per-round upkeep for prize boxes and tips runs before the new round starts.
	/// </summary>
	public void SetNextTurnPlayer()
	{
		IncrementTurnPlayer = false;

		if ( mPlayers.Count <= 0 ) {
			return;
		}
		
		// Check for queued end game
		if ( mQueueFinishState != OverStates.None ) {
			StartFinishSequence( mQueueFinishState );
			return;
		}
		
		++mTurnPlayerID;
		
		if ( mTurnPlayerID >= mPlayers.Count ) {
			mTurnPlayerID = 0;
			++NumberRounds;
			// The round just finished counts now: a rounds objective may end the level on its last turn.
			CheckObjectives( false, false );
			// A finish queued by the round check starts now, and the next player does not get a
			// turn.
			if ( QueuedOver ) {
				StartFinishSequence( mQueueFinishState );
				return;
			}
			UpdatePrizeboxes();
			UpdateTips();
			DoTipAutoPopCheck();
		}

		mPlayers[mTurnPlayerID].StartTurn();
	}
	#endregion

	#region Slide Methods

	/// <summary>
	/// Fills gaps by dropping items straight down. In each column, every empty passable tile below
	/// the top row takes the first item above it, looking through Slide tiles and stopping at other
	/// impassable tiles. An item that cannot slide, or cannot stand on the gap, blocks the search.
	/// Each moved item starts SlideDelay after the previous one, and the return value is the
	/// longest slide time.
	/// </summary>
	public float SlideTiles2()
	{
		float retVal = 0.0f;
		float totalDelay = 0.0f;

		for ( int x = 0; x < mTileMap.Size.x; ++x ) {
			// Only the first slide in each column plays the impact sound.
			bool first = true;

			// The top row is skipped because nothing above it could fall in.
			for ( int y = 0; y < ( mTileMap.Size.y - 1 ); ++y ) {
				FTile tile = mTileMap.GetTile( x, y );

				if ( tile == null ) {
					continue;
				}

				if ( tile.Impassable ) {
					continue;
				}

				FItem item = tile.GetItem();

				if ( item != null ) {
					continue;
				}

				for ( int j = y + 1; j < mTileMap.Size.y; ++j ) {
					FTile aboveTile = mTileMap.GetTile( x, j );

					if ( ( aboveTile == null ) || ( aboveTile.Impassable && !aboveTile.Slide ) ) {
						break;
					}

					FItem aboveItem = aboveTile.GetItem();

					if ( aboveItem != null ) {
						if ( aboveItem.CanSlide() && tile.IsPassableFor( aboveItem ) ) {
							float tempSlideTime = SlideItemToTile( aboveItem, tile, null, totalDelay, first, false );
							first = false;

							if ( tempSlideTime > 0.0f ) {
								totalDelay += SlideDelay;
							}

							if ( tempSlideTime > retVal ) {
								retVal = tempSlideTime;
							}
						}

						break;
					}

					// An empty Slide tile is passed through: the search continues above it for an
					// item that can fall through.
					if ( aboveTile.Slide ) {
						bool foundSlidePiece = false;

						for ( int k = j + 1; k < mTileMap.Size.y; ++k ) {
							FTile beyondTile = mTileMap.GetTile( x, k );

							if ( ( beyondTile == null ) || ( beyondTile.Impassable && !beyondTile.Slide ) ) {
								break;
							}

							FItem beyondItem = beyondTile.GetItem();

							if ( beyondItem != null ) {
								if ( beyondItem.CanSlide() && tile.IsPassableFor( beyondItem ) ) {
									float tempSlideTime = SlideItemToTile( beyondItem, tile, null, totalDelay, first, false );
									first = false;

									if ( tempSlideTime > 0.0f ) {
										totalDelay += SlideDelay;
									}

									if ( tempSlideTime > retVal ) {
										retVal = tempSlideTime;
									}

									foundSlidePiece = true;
								}

								break;
							}
						}

						if ( foundSlidePiece ) {
							break;
						}
					}
				}
			}
		}

		return ( retVal );
	}
	
	/// <summary>
	/// Moves at most one item per call, diagonally. Scanning from the top row down, each slidable
	/// item tries down-left, then down-right. It steps diagonally while the tile under each step is
	/// filled; once a tile under a step is empty, it continues straight down. mainTile is the last
	/// diagonal tile and secondaryTile the last straight-down tile. The first item that finds a
	/// mainTile slides and its time is returned; 0 means nothing moved.
	/// </summary>
	public float SlideTilesDiagonal2()
	{
		float totalDelay = 0.0f;
		
		for ( int y = ( mTileMap.Size.y - 1 ); y >= 0; --y ) {
			for ( int x = 0; x < mTileMap.Size.x; ++x ) {
				FTile tile = mTileMap.GetTile( x, y );
				
				if ( tile == null ) {
					continue;
				}
				
				if ( tile.Impassable ) {
					continue;
				}
				
				FItem item = tile.GetItem();
				
				if ( item == null ) {
					continue;
				}
				
				if ( !item.CanSlide() ) {
					continue;
				}
				
				int nx = x - 1;
				int ny = y - 1;
				FTile mainTile = null;
				FTile secondaryTile = null;
				bool gap = false;
				
				// Example: an item at (3, 5), with (2, 4) empty and (2, 3) filled, stops at
				// mainTile (2, 4). If (2, 3) were empty, it would go to (2, 4) and then fall to
				// (2, 3) and below as secondaryTile.
				while ( true ) {
					FTile currentTile = mTileMap.GetTile( nx, ny );
					
					if ( ( currentTile == null ) || !currentTile.IsPassableFor( item ) ) {
						break;
					}
					
					if ( currentTile.ContainsItemsThatObstruct() ) {
						break;
					}
					
					if ( gap ) {
						secondaryTile = currentTile;
					}
					else {
						mainTile = currentTile;
					}
					
					FTile supportingTile = mTileMap.GetTile( nx, ny - 1 );
					
					if ( supportingTile == null ) {
						break;
					}
					
					if ( !supportingTile.ContainsItemsThatObstruct() && !gap ) {
						gap = true;
					}
					
					if ( !gap ) {
						--nx;
					}
					
					--ny;
				}
				
				if ( mainTile != null ) {
					float tempSlideTime = SlideItemToTile( item, mainTile, secondaryTile, totalDelay, false, false );
					
					if ( tempSlideTime > 0.0f ) {
						totalDelay += SlideDelay;
					}
					
					return ( tempSlideTime );
				}
				
				nx = x + 1;
				ny = y - 1;
				mainTile = null;
				secondaryTile = null;
				gap = false;
				
				while ( true ) {
					FTile currentTile = mTileMap.GetTile( nx, ny );
					
					if ( ( currentTile == null ) || !currentTile.IsPassableFor( item ) ) {
						break;
					}
					
					if ( currentTile.ContainsItemsThatObstruct() ) {
						break;
					}
					
					if ( gap ) {
						secondaryTile = currentTile;
					}
					else {
						mainTile = currentTile;
					}
					
					FTile supportingTile = mTileMap.GetTile( nx, ny - 1 );
					
					if ( supportingTile == null ) {
						break;
					}
					
					if ( !supportingTile.ContainsItemsThatObstruct() && !gap ) {
						gap = true;
					}
					
					if ( !gap ) {
						++nx;
					}
					
					--ny;
				}
				
				if ( mainTile != null ) {
					float tempSlideTime = SlideItemToTile( item, mainTile, secondaryTile, totalDelay, false, false );

					if ( tempSlideTime > 0.0f ) {
						totalDelay += SlideDelay;
					}
					
					return ( tempSlideTime );
				}
			}
		}
		
		return ( 0.0f );
	}
	
	/// <summary>
	/// Animates a fall. The item's logical position is set to the final tile at once and its node
	/// put back where it was. Fall time is distance / FallSpeed, so 160 px at 1000 px/s takes 0.16
	/// s; the first leg eases in and the straight-down second leg is linear. A bounce follows,
	/// scaled by fall distance over cMaxTiles tiles: with 80 px tiles a 360 px fall is halfway,
	/// giving 30 px and 0.12 s under the Rules defaults. The returned time covers delay and fall,
	/// not the bounce.
	/// </summary>
	protected float SlideItemToTile( FItem item, FTile tile1, FTile tile2, float slideDelay, bool playImpactSound, bool playMobSpawnFX )
	{
		if ( ( item == null ) || ( tile1 == null ) || ( item.Node == null ) ) {
			return ( 0.0f );
		}

		float secondsPerPixel = 1.0f / FallSpeed;

		Vector2 oldPos = item.Node.Position;
		
		if ( tile2 != null ) {
			item.SetPosition( new FPoint2( tile2.Point.x, tile2.Point.y ) );
		}
		else {
			item.SetPosition( new FPoint2( tile1.Point.x, tile1.Point.y ) );
		}

		Vector2 newPos = item.Node.Position;
		item.Node.Position = oldPos;
		
		Vector2 tileVec1 = GetVisualPosition( new Vector2( tile1.Point.x + 0.5f, tile1.Point.y + 0.5f ) );
		
		float distance1 = ( oldPos - tileVec1 ).magnitude;
		float fallDistance = distance1;
		
		float t1Time = secondsPerPixel * distance1;
		
		float totalTime = slideDelay;
		
		GoTween onMainTile = null;
		
		if ( tile2 == null ) {
			GoTweenConfig gtc = new GoTweenConfig().vector2Prop( "Position", tileVec1 ).setEaseType( GoEaseType.QuadIn );
			
			// The impact sound, or for fills the mob arrival effect, runs when the item reaches
			// its last tile.
			if ( playImpactSound ) {
				gtc.onComplete( tween => OnSlideComplete( tween, item ) );
			}
			else if ( playMobSpawnFX && item.Player.IsAI ) {	// a newly spawned mob can only be AI
				gtc.onComplete( tween => OnMobSlideComplete( tween, item ) );
			}

			onMainTile = new GoTween( item.Node, t1Time, gtc );
		}
		else {
			onMainTile = new GoTween( item.Node, t1Time, new GoTweenConfig().vector2Prop( "Position", tileVec1 ).setEaseType( GoEaseType.QuadIn ) );
		}

		GoTweenFlow flow = new GoTweenFlow();
		flow.insert( totalTime, onMainTile );
		
		totalTime += t1Time;
		
		if ( tile2 != null ) {
			Vector2 tileVec2 = GetVisualPosition( new Vector2( tile2.Point.x + 0.5f, tile2.Point.y + 0.5f ) );
			float distance2 = ( tileVec1 - tileVec2 ).magnitude;
			
			fallDistance += distance2;
			
			float t2Time = secondsPerPixel * distance2;
			GoTweenConfig gtc = new GoTweenConfig().vector2Prop( "Position", tileVec2 );

			if ( playImpactSound ) {
				gtc.onComplete( tween => OnSlideComplete( tween, item ) );
			}
			else if ( playMobSpawnFX && item.Player.IsAI ) {	// a newly spawned mob can only be AI
				gtc.onComplete( tween => OnMobSlideComplete( tween, item ) );
			}

			GoTween onSecondTile = new GoTween( item.Node, t2Time, gtc );	// no easing
			flow.insert( totalTime, onSecondTile );
			
			totalTime += t2Time;
		}
		
		float bounceHeight = MinimumBounceHeight;
		bounceHeight += ( MaximumBounceHeight - MinimumBounceHeight ) * fallDistance / ( cMaxTiles * TileSize.x );
		
		float bounceTime = MinimumBounceTime;
		bounceTime += ( MaximumBounceTime - MinimumBounceTime ) * fallDistance / ( cMaxTiles * TileSize.x );
		
		// The bounce rises above newPos, the node position that SetPosition produced, and settles
		// back there, scaling to 1.15 and back.
		Vector2 upBouncePosition = new Vector2( newPos.x, newPos.y + bounceHeight );
		
		GoTween linearUp = new GoTween( item.Node, bounceTime,
			new GoTweenConfig().floatProp( "Scale", 1.15f ).vector2Prop( "Position", upBouncePosition ).setEaseType( GoEaseType.QuadOut ) );
		GoTween linearDown = new GoTween( item.Node, bounceTime,
			new GoTweenConfig().floatProp( "Scale", 1.0f ).vector2Prop( "Position", newPos ).setEaseType( GoEaseType.QuadIn ) );
		
		flow.insert( totalTime, linearUp );
		flow.insert( totalTime + bounceTime, linearDown );

		flow.play();
		
		return ( totalTime );
	}

	/// <summary>
	/// Plays the impact sound on landing; AI items also announce themselves.
	/// </summary>
	protected void OnSlideComplete( AbstractGoTween tween, FItem item )
	{
		FApp.SoundManager.PlaySoundSet( item.Type.ImpactSoundSet );

		if ( item.Player.IsAI ) {
			PlayMobAnnounceAnimAndEffects( item, true );
		}
	}

	protected void OnMobSlideComplete( AbstractGoTween tween, FItem item )
	{
		PlayMobAnnounceAnimAndEffects( item, true );
	}

	/// <summary>
	/// Does nothing for types without MobAnnounce. Otherwise it plays the spawn impact effect when
	/// asked, the Announce animation, and the type's announce sound if one is set.
	/// </summary>
	public void PlayMobAnnounceAnimAndEffects( FItem item, bool playMobSpawnImpactEffect )
	{
		if ( item == null ) {
			return;
		}
		
		if ( !item.Type.MobAnnounce ) {
			return;
		}
		
		if ( playMobSpawnImpactEffect ) {
			FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect( "MobSpawn" );
			if ( impactEffect != null ) {
				impactEffect.SpawnOnTarget( item );
			}
		}
		
		item.PlayAnimation( "Announce", false, true, true );
		
		if ( ( item.Type.AnnounceSoundSet != null ) && ( item.Type.AnnounceSoundSet.Length > 0 ) ) {
			item.PlaySoundSet( item.Type.AnnounceSoundSet );
		}
	}

	/// <summary>
	/// Returns true as soon as any tile can be filled.
	/// </summary>
	public bool HasEmptyFillableTiles()
	{
		for ( int y = 0; y < mTileMap.Size.y; ++y ) {
			for ( int x = 0; x < mTileMap.Size.x; ++x ) {
				FTile tile = mTileMap.GetTile( x, y );
				
				if ( tile != null ) {
					if ( tile.CanFill2() ) {
						return ( true );
					}
				}
			}
		}
		
		return ( false );
	}
	#endregion

	#region Fill Methods

	/// <summary>
	/// Looks up the loot table by name; an unknown name gives null.
	/// </summary>
	public FItemType GenerateItemTypeThatWillNotMatch( string lootTableName, int x, int y, bool checkForward = true )
	{
		return ( GenerateItemTypeThatWillNotMatch( FApp.LootTableManager.GetLootTable( lootTableName ), x, y, checkForward ) );
	}
	
	/// <summary>
	/// Picks an item type for tile (x, y) that does not complete a line of three with matching
	/// neighbours. Candidates come from the shuffle pool when useShuffleItems is set, else from
	/// queued spawns, else from a loot roll; a roll's extra types are queued even when its first
	/// type is rejected. Up to 1000 candidates are tried. A queued spawn that fits the tile is
	/// returned without the match test, and a pool entry is removed only when accepted. Null means
	/// no table or tile, an empty pool or roll, or no acceptable candidate.
	/// </summary>
	public FItemType GenerateItemTypeThatWillNotMatch( FLootTable lootTable, int x, int y, bool checkForward = true, bool useShuffleItems = false )
	{
		if ( null == lootTable ) {
			return ( null );
		}
		
		FTile tile = GetTileFromPoint( x, y );
		
		if ( tile == null ) {
			return ( null );
		}
		
		FItemType candidate = null;
		int shuffleIndex = -1;

		// Each attempt draws a new candidate.
		for ( int attempt = 0; attempt < 1000; ++attempt ) {
			// Each rejected candidate loops back for a fresh draw.
			candidate = null;
			
			if ( useShuffleItems ) {
				if ( mShuffleItems.Count <= 0 ) {
					return null;
				}
				
				shuffleIndex = Random.RangeIntExclusive( 0, mShuffleItems.Count );
				candidate = mShuffleItems[shuffleIndex].Type;
			}
			else if ( mQueuedSpawns.Count > 0 ) {
				// Queued types that cannot stand on this tile stay queued, and a roll is made
				// instead.
				for ( int i = 0; i < mQueuedSpawns.Count; ++i ) {
					if ( tile.IsPassableFor( mQueuedSpawns[i] ) ) {
						candidate = mQueuedSpawns[i];
						mQueuedSpawns.RemoveAt( i );
						
						return ( candidate );
					}
				}
			}
            
            List<FItemType> newSps = null;
            
			if ( candidate == null ) {
				// Rolls with the level-seeded fill random, so the same seed and sequence of fills
				// give the same candidates.
				newSps = FApp.ItemTypeManager.RollItems( ControlPlayer, lootTable, sFillRandom );

				if ( ( newSps == null ) || ( newSps.Count <= 0 ) ) {
					return ( null );
				}
				
				candidate = newSps[0];
				
				for ( int i = 1; i < newSps.Count; ++i ) {
					mQueuedSpawns.Add( newSps[i] );
				}
			}
			
			if ( !tile.IsPassableFor( candidate ) ) {
				continue;
			}
			
			// Only matchable candidates are tested. A pair of neighbours sharing the candidate's
			// key, neither of them match-any, rejects it. The pairs checked are the two tiles to
			// the left and the two below, and with checkForward also the two right, one on each
			// side horizontally, the two above, and one on each side vertically. For example, key
			// A with A items at (x-1, y) and (x-2, y) is rejected.
			if ( candidate.Matchable ) {
				FItem match1 = GetItemOnTile( x - 1, y );
				FItem match2 = GetItemOnTile( x - 2, y );
				
				if ( ( match1 != null ) && ( match2 != null )
					&& ( match1.Type.MatchKey == candidate.MatchKey ) && ( match2.Type.MatchKey == candidate.MatchKey )
					&& ( match1.Type.MatchKey != FItemType.MatchAnyMatchKey ) && ( match2.Type.MatchKey != FItemType.MatchAnyMatchKey ) ) {
					continue;
				}
				
				match1 = GetItemOnTile( x, y - 1 );
				match2 = GetItemOnTile( x, y - 2 );
				
				if ( ( match1 != null ) && ( match2 != null )
					&& ( match1.Type.MatchKey == candidate.MatchKey ) && ( match2.Type.MatchKey == candidate.MatchKey )
					&& ( match1.Type.MatchKey != FItemType.MatchAnyMatchKey ) && ( match2.Type.MatchKey != FItemType.MatchAnyMatchKey ) ) {
					continue;
				}
				
				if ( checkForward ) {
					match1 = GetItemOnTile( x + 1, y );
					match2 = GetItemOnTile( x + 2, y );
					
					if ( ( match1 != null ) && ( match2 != null )
						&& ( match1.Type.MatchKey == candidate.MatchKey ) && ( match2.Type.MatchKey == candidate.MatchKey )
						&& ( match1.Type.MatchKey != FItemType.MatchAnyMatchKey ) && ( match2.Type.MatchKey != FItemType.MatchAnyMatchKey ) ) {
						continue;
					}
					
					match1 = GetItemOnTile( x - 1, y );
					match2 = GetItemOnTile( x + 1, y );
					
					if ( ( match1 != null ) && ( match2 != null )
						&& ( match1.Type.MatchKey == candidate.MatchKey ) && ( match2.Type.MatchKey == candidate.MatchKey )
						&& ( match1.Type.MatchKey != FItemType.MatchAnyMatchKey ) && ( match2.Type.MatchKey != FItemType.MatchAnyMatchKey ) ) {
						continue;
					}
					
					match1 = GetItemOnTile( x, y + 1 );
					match2 = GetItemOnTile( x, y + 2 );
					
					if ( ( match1 != null ) && ( match2 != null )
						&& ( match1.Type.MatchKey == candidate.MatchKey ) && ( match2.Type.MatchKey == candidate.MatchKey )
						&& ( match1.Type.MatchKey != FItemType.MatchAnyMatchKey ) && ( match2.Type.MatchKey != FItemType.MatchAnyMatchKey ) ) {
						continue;
					}
					
					match1 = GetItemOnTile( x, y - 1 );
					match2 = GetItemOnTile( x, y + 1 );
					
					if ( ( match1 != null ) && ( match2 != null )
						&& ( match1.Type.MatchKey == candidate.MatchKey ) && ( match2.Type.MatchKey == candidate.MatchKey )
						&& ( match1.Type.MatchKey != FItemType.MatchAnyMatchKey ) && ( match2.Type.MatchKey != FItemType.MatchAnyMatchKey ) ) {
						continue;
					}
				}
			}
			
			if ( useShuffleItems ) {
				mShuffleItems.RemoveAt( shuffleIndex );
			}
			
			return ( candidate );
		}
		
		return ( null );
	}

	/// <summary>
	/// Creates items on empty fillable tiles. With dropTiles, only the run of fillable or Slide
	/// tiles at the top of each column is filled, and new items fall in from above; otherwise every
	/// fillable tile gets an item that pops in place. preventMatches draws through
	/// GenerateItemTypeThatWillNotMatch; otherwise queued spawns and loot rolls are used directly.
	/// Shuffle mode leaves unfilled the tiles that were empty before the shuffle. Returns the
	/// longest fall time.
	/// </summary>
	public float FillTiles2( string lootTableName, bool preventMatches, bool initialFill = false, bool dropTiles = true, bool doingShuffle = false )
	{
		FLootTable lootTable = GetLootTableForFill( lootTableName, initialFill );
	
		if ( lootTable == null ) {
			return ( 0.0f );
		}

		float retVal = 0.0f;
		float fallTime = ( 1.0f / FallSpeed );

		if ( dropTiles ) {
			fallTime /= 2.0f;
		}

		float totalDelay = 0.0f;
		
		for ( int x = 0; x < mTileMap.Size.x; ++x ) {
			bool first = true;
			int skipTiles = mTileMap.Size.y;
			
			// Counts the top tiles that can be filled or slid through. In a 9-high column whose
			// top three tiles are empty and fourth is filled, skipTiles is 3 and rows 6 to 8 are
			// filled.
			if ( dropTiles ) {
				skipTiles = 0;

				for ( int y = ( mTileMap.Size.y - 1 ); y >= 0; --y ) {
					FTile tile = mTileMap.GetTile( x, y );

					if ( tile == null ) {
						break;
					}

					if ( !tile.CanFill2() && !tile.Slide ) {
						break;
					}

					++skipTiles;
				}

				// A column whose top tile is filled gets nothing from this fill.
				if ( skipTiles <= 0 ) {
					continue;
				}
			}

			for ( int y = ( mTileMap.Size.y - skipTiles ); y < mTileMap.Size.y; ++y ) {
				FTile tile = mTileMap.GetTile( x, y );
				
				if ( tile == null ) {
					continue;
				}
				
				if ( !tile.CanFill2() ) {
					continue;
				}
				
				// Shuffle mode refills only the tiles emptied by RemoveWorldItemsForShuffle.
				if ( doingShuffle ) {
					int tileCount = mEmptyTilesForShuffle.Count;
					bool emptyTile = false;
					
					for ( int i = 0; i < tileCount; ++i ) {
						Vector2 emptyTileVec = mEmptyTilesForShuffle[i];
						
						if ( ( x == (int)emptyTileVec.x ) && ( y == (int)emptyTileVec.y ) ) {
							emptyTile = true;
							break;
						}
					}
					
					if ( emptyTile ) {
						continue;
					}
				}
				
				FItemType newSp = null;
				
				if ( preventMatches ) {
					newSp = GenerateItemTypeThatWillNotMatch( lootTable, tile.Point.x, tile.Point.y, true, doingShuffle );
				}
				else {
					if ( mQueuedSpawns.Count > 0 ) {
						for ( int i = 0; i < mQueuedSpawns.Count; ++i ) {
							if ( tile.IsPassableFor( mQueuedSpawns[i] ) ) {
								newSp = mQueuedSpawns[i];
								mQueuedSpawns.RemoveAt( i );
								
								break;
							}
						}
					}

                    // Rolls until the first rolled type can stand on the tile; the accepted roll's
                    // extra types are queued.
                    if ( newSp == null ) {
                        while ( true ) {
                            List<FItemType> newSps = FApp.ItemTypeManager.RollItems( ControlPlayer, lootTable );
                            
                            if ( ( newSps == null ) || ( newSps.Count <= 0 ) ) {
                                newSp = null;
                                break;
                            }

                            if ( !tile.IsPassableFor( newSps[0] ) ) {
                                continue;
                            }
                            
                            newSp = newSps[0];

                            for ( int i = 1; i < newSps.Count; ++i ) {
                                mQueuedSpawns.Add( newSps[i] );
                            }
                            
                            break;
                        }
                    }
				}

				if ( newSp == null ) {
					continue;
				}
				
				FItem item = null;
				
				if ( newSp.SpawnAsHuman ) {
					item = CreateItem( newSp, tile.Point, GetPlayer( FPlayer.Types.Human ) );
				}
				else if ( newSp.SpawnAsAI ) {
					item = CreateItem( newSp, tile.Point, GetPlayer( FPlayer.Types.AI ) );
				}
				else {
					item = CreateItem( newSp, tile.Point, GetPlayer( FPlayer.Types.World ) );
				}
				
				if ( ( item != null ) && ( item.Node != null ) ) {
					float tempSlideTime = 0.0f;
					if ( dropTiles ) {
						// New items start skipTiles rows above their tile, so every item in a
						// column falls the same distance. An item for row 6 with skipTiles 3
						// starts at the height of row 9.
						Vector2 newTileVec = new Vector2( item.CurrentTile.Point.x + 0.5f, item.CurrentTile.Point.y + 0.5f + skipTiles );
						Vector2 itemLoc = GetVisualPosition( newTileVec );
						item.Node.Position = itemLoc;

						tempSlideTime = SlideItemToTile( item, item.CurrentTile, null, totalDelay, first, true );
						first = false;

						if ( tempSlideTime > 0.0f ) {
							totalDelay += SlideDelay;
						}
					}
					else {
						// Without dropping, items pop by scaling to 1.25 and back, 0.1 s each way.
						GoTween t1 = new GoTween( item.Node, 0.1f, new GoTweenConfig().floatProp( "Scale", 1.25f ) );
						GoTween t2 = new GoTween( item.Node, 0.1f, new GoTweenConfig().floatProp( "Scale", 1.0f ) );
						
						GoTweenChain c = new GoTweenChain();
						c.append( t1 );
						c.append( t2 );
						c.play();
					}

					if ( tempSlideTime > retVal ) {
						retVal = tempSlideTime;
					}

					TrackAbstractItemSpawn( newSp );
				}
			}
		}

		return ( retVal );
	}
	
	/// <summary>
	/// Picks the loot table for a fill: the named table if it exists, else StartLootTable on the
	/// first fill, else LootTable, else Items. The result can still be null.
	/// </summary>
	protected FLootTable GetLootTableForFill( string lootTableName, bool firstRound )
	{
		FLootTable retVal = FApp.LootTableManager.GetLootTable( lootTableName );
		
		if ( retVal != null ) {
			return ( retVal );
		}
		
		if ( firstRound ) {
			retVal = FApp.LootTableManager.GetLootTable( StartLootTable );
		}
		
		if ( retVal == null ) {
			retVal = FApp.LootTableManager.GetLootTable( LootTable );
			
			if ( retVal == null ) {
				retVal = FApp.LootTableManager.GetLootTable( "Items" );
			}
		}
		
		return ( retVal );
	}
	#endregion

	#region Check For Match Methods

	/// <summary>
	/// Checks for a match around one swap only. The swap's two tiles must differ and share a row or
	/// column; otherwise the result is false. Callers here swap toward +x or +y, so the start tile
	/// is the lower one and the other swap tile lies one column or row further on. The line along
	/// the swap is scanned within MinimumMatchCount tiles of the start, and for each of the two
	/// tiles, the line across the swap. The first long-enough run returns true and is appended to
	/// matchedItems.
	/// </summary>
	public bool CheckForMatchLimitedScope( FItem a, FItem b, List<FItem> matchedItems = null, FTile aTile = null )
	{
		bool horizontal = true;
		
		// With a null, aTile gives the start tile; this case is used when the swap was into an
		// empty tile.
		int startX = ( ( a == null ) ? aTile.Point.x : a.CurrentTile.Point.x );
		int startY = ( ( a == null ) ? aTile.Point.y : a.CurrentTile.Point.y );
		
		int endX = b.CurrentTile.Point.x;
		int endY = b.CurrentTile.Point.y;
		
		if ( ( ( startX == endX ) && ( startY == endY ) ) || ( ( startX != endX ) && ( startY != endY ) ) ) {
			return ( false );
		}
		
		if ( startX == endX ) {
			horizontal = false;
		}
		else if ( startY == endY ) {
			horizontal = true;
		}
		
		int tileX = startX;
		int tileY = startY;

		mMatchedTargets.Clear();
		
		if ( horizontal ) {
			int tileY1 = tileY;
			int minX = Math.Max( 0, tileX - MinimumMatchCount );
			int maxX = Math.Min( mTileMap.Size.x - 1, tileX + MinimumMatchCount );
			mTempTargets.Clear();

			for ( tileX = minX; tileX <= maxX; ++tileX ) {
				FItem item = GetItemOnTile( tileX, tileY1 );
				
				if ( ( item == null ) || !item.CanMatch ) {
					if ( CheckForMatchInternal( mMatchedTargets, mTempTargets ) ) {
						if ( matchedItems != null ) {
							for ( int i = 0; i < mTempTargets.Count; ++i ) {
								matchedItems.Add( mTempTargets[i] );
							}
						}
						
						return ( true );
					}

					mTempTargets.Clear();
				}
				else {
					// Runs are built as in CheckForMatch. A match-any item at the head is moved
					// behind the next item, so the run takes that item's key. A mismatch ends the
					// run, and a wildcard just before the new item is kept as part of the next
					// run.
					if ( mTempTargets.Count <= 0 ) {
						mTempTargets.Add( item );
					}
					else if ( mTempTargets[0].Type.MatchKey == FItemType.MatchAnyMatchKey ) {
						mTempTargets.Insert( 0, item );
					}
					else if ( ( item.Type.MatchKey == mTempTargets[0].Type.MatchKey ) || ( item.Type.MatchKey == FItemType.MatchAnyMatchKey ) ) {
						mTempTargets.Add( item );

						if ( mTempTargets.Count >= MinimumMatchCount ) {
							if ( CheckForMatchInternal( mMatchedTargets, mTempTargets ) ) {
								if ( matchedItems != null ) {
									for ( int i = 0; i < mTempTargets.Count; ++i ) {
										matchedItems.Add( mTempTargets[i] );
									}
								}
								return ( true );
							}
						}
					}
					else {
						if ( CheckForMatchInternal( mMatchedTargets, mTempTargets ) ) {
							if ( matchedItems != null ) {
								for ( int i = 0; i < mTempTargets.Count; ++i ) {
									matchedItems.Add( mTempTargets[i] );
								}
							}
							
							return ( true );
						}

						FItem other = GetItemOnTile( tileX - 1, tileY1 );
						mTempTargets.Clear();
						mTempTargets.Add( item );
						
						if ( ( other != null ) && ( other.Type == FApp.ItemTypeManager.WildcardItemType ) ) {
							mTempTargets.Add( other );
						}
					}
				}
			}

			// Look vertically
			mTempTargets.Clear();
			tileX = startX;
			int minY = Math.Max( 0, tileY - MinimumMatchCount );
			int maxY = Math.Min( mTileMap.Size.y - 1, tileY + MinimumMatchCount );
			List<FItem> otherTargets = new List<FItem>();
			
			for ( tileY = minY; tileY <= maxY; ++tileY ) {
				FItem item = GetItemOnTile( tileX, tileY );
				
				if ( ( item != null ) && item.CanMatch ) {
					if ( mTempTargets.Count <= 0 ) {
						mTempTargets.Add( item );
					}
					else if ( mTempTargets[0].Type.MatchKey == FItemType.MatchAnyMatchKey ) {
						mTempTargets.Insert( 0, item );
					}
					else if ( ( item.Type.MatchKey == mTempTargets[0].Type.MatchKey ) || ( item.Type.MatchKey == FItemType.MatchAnyMatchKey ) ) {
						mTempTargets.Add( item );

						if ( mTempTargets.Count >= MinimumMatchCount ) {
							if ( CheckForMatchInternal( mMatchedTargets, mTempTargets ) ) {
								if ( matchedItems != null ) {
									for ( int i = 0; i < mTempTargets.Count; ++i ) {
										matchedItems.Add( mTempTargets[i] );
									}
								}
								
								return ( true );
							}
						}
					}
					else {
						if ( CheckForMatchInternal( mMatchedTargets, mTempTargets ) ) {
							if ( matchedItems != null ) {
								for ( int i = 0; i < mTempTargets.Count; ++i ) {
									matchedItems.Add( mTempTargets[i] );
								}
							}
							
							return ( true );
						}

						FItem other = GetItemOnTile( tileX, tileY - 1 );
						mTempTargets.Clear();
						mTempTargets.Add( item );
						
						if ( ( other != null ) && ( other.Type == FApp.ItemTypeManager.WildcardItemType ) ) {
							mTempTargets.Add( other );
						}
					}
				}
				else {
					if ( CheckForMatchInternal( mMatchedTargets, mTempTargets ) ) {
						if ( matchedItems != null ) {
							for ( int i = 0; i < mTempTargets.Count; ++i ) {
								matchedItems.Add( mTempTargets[i] );
							}
						}
						
						return ( true );
					}

					mTempTargets.Clear();
				}
				
				// The column one to the right, which holds the other item of the swap, is tracked
				// in otherTargets during the same pass.
				FItem item2 = GetItemOnTile( tileX + 1, tileY );
				
				if ( ( item2 != null ) && item2.CanMatch ) {
					if ( otherTargets.Count <= 0 ) {
						otherTargets.Add( item2 );
					}
					else if ( otherTargets[0].Type.MatchKey == FItemType.MatchAnyMatchKey ) {
						otherTargets.Insert( 0, item2 );
					}
					else if ( ( item2.Type.MatchKey == otherTargets[0].Type.MatchKey ) || ( item2.Type.MatchKey == FItemType.MatchAnyMatchKey ) ) {
						otherTargets.Add( item2 );

						if ( otherTargets.Count >= MinimumMatchCount ) {
							if ( CheckForMatchInternal( mMatchedTargets, otherTargets ) ) {
								if ( matchedItems != null ) {
									for ( int i = 0; i < otherTargets.Count; ++i ) {
										matchedItems.Add( otherTargets[i] );
									}
								}
								return ( true );
							}
						}
					}
					else {
						if ( CheckForMatchInternal( mMatchedTargets, otherTargets ) ) {
							if ( matchedItems != null ) {
								for ( int i = 0; i < otherTargets.Count; ++i ) {
									matchedItems.Add( otherTargets[i] );
								}
							}
							
							return true;
						}

						FItem other = GetItemOnTile( tileX + 1, tileY - 1 );
						otherTargets.Clear();
						otherTargets.Add( item2 );
						
						if ( ( other != null ) && ( other.Type == FApp.ItemTypeManager.WildcardItemType ) ) {
							otherTargets.Add( other );
						}
					}
				}
				else {
					if ( CheckForMatchInternal( mMatchedTargets, otherTargets ) ) {
						if ( matchedItems != null ) {
							for ( int i = 0; i < otherTargets.Count; ++i ) {
								matchedItems.Add( otherTargets[i] );
							}
						}
						
						return ( true );
					}

					otherTargets.Clear();
				}
			}
		}
		else {
			tileY = startY;
			int minY = Math.Max( 0, tileY - MinimumMatchCount );
			int maxY = Math.Min( mTileMap.Size.y - 1, tileY + MinimumMatchCount );
			mTempTargets.Clear();
			
			for ( tileY = minY; tileY <= maxY; ++tileY ) {
				FItem item = GetItemOnTile( tileX, tileY );
				
				if ( ( item == null ) || !item.CanMatch ) {
					if ( CheckForMatchInternal( mMatchedTargets, mTempTargets ) ) {
						if ( matchedItems != null ) {
							for ( int i = 0; i < mTempTargets.Count; ++i ) {
								matchedItems.Add( mTempTargets[i] );
							}
						}
						
						return ( true );
					}

					mTempTargets.Clear();
				}
				else {
					if ( mTempTargets.Count <= 0 ) {
						mTempTargets.Add( item );
					}
					else if ( mTempTargets[0].Type.MatchKey == FItemType.MatchAnyMatchKey ) {
						mTempTargets.Insert( 0, item );
					}
					else if ( ( item.Type.MatchKey == mTempTargets[0].Type.MatchKey ) || ( item.Type.MatchKey == FItemType.MatchAnyMatchKey ) ) {
						mTempTargets.Add( item );

						if ( mTempTargets.Count >= MinimumMatchCount ) {
							if ( CheckForMatchInternal( mMatchedTargets, mTempTargets ) ) {
								if ( matchedItems != null ) {
									for ( int i = 0; i < mTempTargets.Count; ++i ) {
										matchedItems.Add( mTempTargets[i] );
									}
								}
								return ( true );
							}
						}
					}
					else {
						if ( CheckForMatchInternal( mMatchedTargets, mTempTargets ) ) {
							if ( matchedItems != null ) {
								for ( int i = 0; i < mTempTargets.Count; ++i ) {
									matchedItems.Add( mTempTargets[i] );
								}
							}
							
							return ( true );
						}

						FItem other = GetItemOnTile( tileX, tileY - 1 );
						mTempTargets.Clear();
						mTempTargets.Add( item );
						
						if ( ( other != null ) && ( other.Type == FApp.ItemTypeManager.WildcardItemType ) ) {
							mTempTargets.Add( other );
						}
					}
				}
			}
			
			// Look horizontally
			mTempTargets.Clear();
			tileY = startY;
			int minX = Math.Max( 0, tileX - MinimumMatchCount );
			int maxX = Math.Min( mTileMap.Size.x - 1, tileX + MinimumMatchCount );
			List<FItem> otherTargets = new List<FItem>();
			
			for ( tileX = minX; tileX <= maxX; ++tileX ) {
				FItem item = GetItemOnTile( tileX, tileY );
				
				if ( ( item != null ) && item.CanMatch ) {
					if ( mTempTargets.Count <= 0 ) {
						mTempTargets.Add( item );
					}
					else if ( mTempTargets[0].Type.MatchKey == FItemType.MatchAnyMatchKey ) {
						mTempTargets.Insert( 0, item );
					}
					else if ( ( item.Type.MatchKey == mTempTargets[0].Type.MatchKey ) || ( item.Type.MatchKey == FItemType.MatchAnyMatchKey ) ) {
						mTempTargets.Add( item );

						if ( mTempTargets.Count >= MinimumMatchCount ) {
							if ( CheckForMatchInternal( mMatchedTargets, mTempTargets ) ) {
								if ( matchedItems != null ) {
									for ( int i = 0; i < mTempTargets.Count; ++i ) {
										matchedItems.Add( mTempTargets[i] );
									}
								}
								
								return ( true );
							}
						}
					}
					else {
						if ( CheckForMatchInternal( mMatchedTargets, mTempTargets ) ) {
							if ( matchedItems != null ) {
								for ( int i = 0; i < mTempTargets.Count; ++i ) {
									matchedItems.Add( mTempTargets[i] );
								}
							}
							
							return ( true );
						}

						FItem other = GetItemOnTile( tileX - 1, tileY );
						mTempTargets.Clear();
						mTempTargets.Add( item );
						
						if ( ( other != null ) && ( other.Type == FApp.ItemTypeManager.WildcardItemType ) ) {
							mTempTargets.Add( other );
						}
					}
				}
				else {
					if ( CheckForMatchInternal( mMatchedTargets, mTempTargets ) ) {
						if ( matchedItems != null ) {
							for ( int i = 0; i < mTempTargets.Count; ++i ) {
								matchedItems.Add( mTempTargets[i] );
							}
						}
						
						return ( true );
					}

					mTempTargets.Clear();
				}
				
				// The row above, which holds the other item of the swap, is tracked in
				// otherTargets during the same pass.
				FItem item2 = GetItemOnTile( tileX, tileY + 1 );
				
				if ( ( item2 != null ) && item2.CanMatch ) {
					if ( otherTargets.Count <= 0 ) {
						otherTargets.Add( item2 );
					}
					else if ( otherTargets[0].Type.MatchKey == FItemType.MatchAnyMatchKey ) {
						otherTargets.Insert( 0, item2 );
					}
					else if ( ( item2.Type.MatchKey == otherTargets[0].Type.MatchKey ) || ( item2.Type.MatchKey == FItemType.MatchAnyMatchKey ) ) {
						otherTargets.Add( item2 );

						if ( otherTargets.Count >= MinimumMatchCount ) {
							if ( CheckForMatchInternal( mMatchedTargets, otherTargets ) ) {
								if ( matchedItems != null ) {
									for ( int i = 0; i < otherTargets.Count; ++i ) {
										matchedItems.Add( otherTargets[i] );
									}
								}
								return ( true );
							}
						}
					}
					else {
						if ( CheckForMatchInternal( mMatchedTargets, otherTargets ) ) {
							if ( matchedItems != null ) {
								for ( int i = 0; i < otherTargets.Count; ++i ) {
									matchedItems.Add( otherTargets[i] );
								}
							}
							
							return ( true );
						}

						FItem other = GetItemOnTile( tileX - 1, tileY + 1 );
						otherTargets.Clear();
						otherTargets.Add( item2 );
						
						if ( ( other != null ) && ( other.Type == FApp.ItemTypeManager.WildcardItemType ) ) {
							otherTargets.Add( other );
						}
					}
				}
				else {
					if ( CheckForMatchInternal( mMatchedTargets, otherTargets ) ) {
						if ( matchedItems != null ) {
							for ( int i = 0; i < otherTargets.Count; ++i ) {
								matchedItems.Add( otherTargets[i] );
							}
						}
						
						return ( true );
					}

					otherTargets.Clear();
				}
			}
		}

		if ( mMatchedTargets.Count <= 0 ) {
			return ( false );
		}

		if ( matchedItems != null ) {
			for ( int i = 0; i < mMatchedTargets.Count; ++i ) {
				matchedItems.Add( mMatchedTargets[i] );
			}
		}
		
		return ( true );
	}
	
	/// <summary>
	/// Scans every row and then every column for runs of at least MinimumMatchCount items sharing
	/// one match key. With doMatch false, it returns true at the first run, putting its items in
	/// matchedItems and setting timeToDelay. With doMatch true, it gathers all runs without
	/// duplicates, reports them to matchedItems, collects them through DoMatchCollect with
	/// scoreMultiplier, and sets timeToDelay to the longest delay any run asked for.
	/// horizontalValid and verticalValid turn the passes off.
	/// </summary>
	public bool CheckForMatch( bool doMatch, int scoreMultiplier, out float timeToDelay, List<FItem> matchedItems = null, bool horizontalValid = true, bool verticalValid = true )
	{
		mMatchedTargets.Clear();
	
		timeToDelay = 0.0f;
		
		if ( horizontalValid ) {
			for ( int tileY = 0; tileY < mTileMap.Size.y; ++tileY ) {
				mTempTargets.Clear();
				
				for ( int tileX = 0; tileX < mTileMap.Size.x; ++tileX ) {
					FItem item = GetItemOnTile( tileX, tileY );
					
					if ( ( item == null ) || !item.CanMatch ) {
						if ( CheckForMatchInternal( mMatchedTargets, mTempTargets ) && !doMatch ) {
							if ( matchedItems != null ) {
								for ( int i = 0; i < mTempTargets.Count; ++i ) {
									matchedItems.Add( mTempTargets[i] );
								}
							}
							
							timeToDelay = MatchTimeBuffer;
							return ( true );
						}
						
						mTempTargets.Clear();
					}
					else {
						// Example with a minimum of 3 and W the wildcard: the row A A W B B B
						// first makes the run A A W. It ends at the first B, and since W sits just
						// left of that B, the next run starts as B W and grows to B W B B, so W
						// counts in both runs.
						if ( mTempTargets.Count <= 0 ) {
							mTempTargets.Add( item );
						}
						else if ( mTempTargets[0].Type.MatchKey == FItemType.MatchAnyMatchKey ) {
							mTempTargets.Insert( 0, item );
						}
						else if ( ( item.Type.MatchKey == mTempTargets[0].Type.MatchKey ) || ( item.Type.MatchKey == FItemType.MatchAnyMatchKey ) ) {
							mTempTargets.Add( item );
						}
						else {
							if ( CheckForMatchInternal( mMatchedTargets, mTempTargets ) && !doMatch ) {
								if ( matchedItems != null ) {
									for ( int i = 0; i < mTempTargets.Count; ++i ) {
										matchedItems.Add( mTempTargets[i] );
									}
								}
								
								timeToDelay = MatchTimeBuffer;
								return ( true );
							}

							FItem other = GetItemOnTile( tileX - 1, tileY );
							mTempTargets.Clear();
							mTempTargets.Add( item );
							
							if ( ( other != null ) && ( other.Type == FApp.ItemTypeManager.WildcardItemType ) ) {
								mTempTargets.Add( other );
							}
						}
					}
				}
				
				if ( CheckForMatchInternal( mMatchedTargets, mTempTargets ) ) {
					if ( !doMatch ) {
						if ( matchedItems != null ) {
							for ( int i = 0; i < mTempTargets.Count; ++i ) {
								matchedItems.Add( mTempTargets[i] );
							}
						}
						
						timeToDelay = MatchTimeBuffer;
						return true;
					}

					// Clearing after a row run stops the leftover from leaking into the vertical
					// pass. mMatchedTargets keeps the run.
					mTempTargets.Clear();
				}
			}
			
			// Row matches delay by MatchTimeBuffer; column matches may raise the delay.
			if ( mMatchedTargets.Count > 0 ) {
				timeToDelay = MatchTimeBuffer;
			}
		}
		
		if ( verticalValid ) {
			for ( int tileX = 0; tileX < mTileMap.Size.x; ++tileX ) {
				mTempTargets.Clear();
				
				for ( int tileY = 0; tileY < mTileMap.Size.y; ++tileY ) {
					FItem item = GetItemOnTile( tileX, tileY );
					
					if ( ( item == null ) || !item.CanMatch ) {
						if ( CheckForMatchInternal( mMatchedTargets, mTempTargets ) ) {
							// Longer vertical runs delay longer; see GetVerticalDelayTime.
							float tempTime = GetVerticalDelayTime( mTempTargets.Count );

							if ( timeToDelay < tempTime ) {
								timeToDelay = tempTime;
							}

							if ( !doMatch ) {
								if ( matchedItems != null ) {
									for ( int i = 0; i < mTempTargets.Count; ++i ) {
										matchedItems.Add( mTempTargets[i] );
									}
								}
								
								return ( true );
							}
						}
						
						mTempTargets.Clear();
					}
					else {
						if ( mTempTargets.Count <= 0 ) {
							mTempTargets.Add( item );
						}
						else if ( mTempTargets[0].Type.MatchKey == FItemType.MatchAnyMatchKey ) {
							mTempTargets.Insert( 0, item );
						}
						else if ( ( item.Type.MatchKey == mTempTargets[0].Type.MatchKey ) || ( item.Type.MatchKey == FItemType.MatchAnyMatchKey ) ) {
							mTempTargets.Add( item );
						}
						else {
							if ( CheckForMatchInternal( mMatchedTargets, mTempTargets ) ) {
								float tempTime = GetVerticalDelayTime( mTempTargets.Count );
								
								if ( timeToDelay < tempTime ) {
									timeToDelay = tempTime;
								}

								if ( !doMatch ) {
									if ( matchedItems != null ) {
										for ( int i = 0; i < mTempTargets.Count; ++i ) {
											matchedItems.Add( mTempTargets[i] );
										}
									}
									
									return true;
								}
							}

							FItem other = GetItemOnTile( tileX, tileY - 1 );
							mTempTargets.Clear();
							mTempTargets.Add( item );
							
							if ( ( other != null ) && ( other.Type == FApp.ItemTypeManager.WildcardItemType ) ) {
								mTempTargets.Add( other );
							}
						}
					}
				}
				
				if ( CheckForMatchInternal( mMatchedTargets, mTempTargets ) ) {
					float tempTime = GetVerticalDelayTime( mTempTargets.Count );
					
					if ( timeToDelay < tempTime ) {
						timeToDelay = tempTime;
					}
					
					if ( !doMatch ) {
						if ( matchedItems != null ) {
							for ( int i = 0; i < mTempTargets.Count; ++i ) {
								matchedItems.Add( mTempTargets[i] );
							}
						}
						
						return ( true );
					}

					mTempTargets.Clear();
				}
			}
		}

		if ( mMatchedTargets.Count <= 0 ) {
			return ( false );
		}

		if ( matchedItems != null ) {
			for ( int i = 0; i < mMatchedTargets.Count; ++i ) {
				matchedItems.Add( mMatchedTargets[i] );
			}
		}

		// Score and resources are awarded here only when doMatch was set, since the early returns
		// handle doMatch false.
		DoMatchCollect( mMatchedTargets, scoreMultiplier, true );

		return ( true );
	}
	
	/// <summary>
	/// Sums MatchTimeBuffer, halving it at each step. With 0.05 and 3 items this is 0.05 + 0.025 +
	/// 0.0125 = 0.0875; longer runs approach twice the buffer.
	/// </summary>
	protected float GetVerticalDelayTime( int number )
	{
		float retVal = 0.0f;
		float subTime = MatchTimeBuffer;
		
		for ( int i = 0; i < number; ++i ) {
			retVal += subTime;
			subTime /= 2.0f;
		}
		
		return ( retVal );
	}

	/// <summary>
	/// A run shorter than MinimumMatchCount is ignored. A long-enough run is merged into
	/// matchedList without duplicates, and the method returns true.
	/// </summary>
	protected bool CheckForMatchInternal( List<FItem> matchedList, List<FItem> run )
	{
		if ( run.Count < MinimumMatchCount ) {
			return ( false );
		}

		for ( int i = 0; i < run.Count; ++i ) {
			if ( !matchedList.Contains( run[i] ) ) {
				matchedList.Add( run[i] );
			}
		}
		
		return ( true );
	}

	/// <summary>
	/// Collects a set of matched items and returns the score they earn. The generic tool is applied
	/// to each item, gathering resources into mCollectedResources and triggering its tile's match
	/// effect; wildcards go last. Each resource is then paid out: a T or L shape of two groups as a
	/// single bonus, otherwise each group by its size. Groups of four or more, and T or L shapes,
	/// also earn power. The total is multiplied by overallScoreMultiplier and added to the player's
	/// score only when awardScore is set.
	/// </summary>
	public int DoMatchCollect( List<FItem> targets, int overallScoreMultiplier, bool awardScore )
	{
		if ( targets.Count <= 0 ) {
			return ( 0 );
		}
		
		NumberItemsMatched += targets.Count;
		
		// Neighbouring locked items can be freed only by matches of three or more.
		if ( targets.Count >= 3 ) {
			UnlockNearbyItemsOnMatch( targets );
		}

		mTempStrings.Clear();

		// Collect the resources (without applying them)
		mCollectedResources.Clear();

		FItemType tool = FApp.ItemTypeManager.GetDefaultType( "ToolGeneric" );
		
		List<FItem> wildcardMatch = new List<FItem>();
		for ( int i = 0; i < targets.Count; ++i ) {
			if ( !string.IsNullOrEmpty( targets[i].Type.CollectSoundSet ) ) {
				if ( !mTempStrings.Contains( targets[i].Type.CollectSoundSet ) ) {
					mTempStrings.Add( targets[i].Type.CollectSoundSet );
				}
			}
			
			// Wildcards are collected after all ordinary items.
			if ( targets[i].Type == FApp.ItemTypeManager.WildcardItemType ) {
				wildcardMatch.Add( targets[i] );
				continue;
			}
			
			FTile currentTile = targets[i].CurrentTile;
			targets[i].ApplyTool( ControlPlayer, mCollectedResources, null, tool );
			currentTile.DoTileMatch( ControlPlayer, null, tool);
		}

		for ( int i = 0; i < wildcardMatch.Count; ++i ) {
			FTile currentTile = wildcardMatch[i].CurrentTile;

			wildcardMatch[i].ApplyTool( ControlPlayer, mCollectedResources, null, tool );
			currentTile.DoTileMatch( ControlPlayer, null, tool);
		}
		
		int numberLargerMatches4 = 0;
		int numberLargerMatches5 = 0;
		int numberTootsMatches = 0;
		int totalScore = 0;
		
		Vector2 powerFX = Vector2.zero;
		bool powerRewardApplied = false;

		for ( int i = 0; i < mCollectedResources.NumberEntries; ++i ) {
			FResourceCollectorEntry cEntry = mCollectedResources.GetEntryByIndex( i );

			if ( ( cEntry == null ) || ( cEntry.Count <= 0 ) ) {
				continue;
			}
			
			List<FResourceCollectorGrouping> groupsForTorL = new List<FResourceCollectorGrouping>();
			int idxForTorL = -1;
			
			// A T or L shape pays both groups' amounts times the five-match multiplier, plus any
			// booster, scores five times both groups' score, and counts as one match.
			if ( cEntry.CheckForTorL( groupsForTorL, out idxForTorL ) == FResourceCollectorEntry.MatchResult.Success ) {
				++NumberMatches;
				++numberTootsMatches;
				
				float multiplyforL = FApp.PlayerCiv.FiveMatchResourceMultiplier;
				
				int adjAmount = Mathf.RoundToInt( ( groupsForTorL[0].Amount + groupsForTorL[1].Amount ) * multiplyforL );
				adjAmount += FApp.ResourceManager.BoostAmount( cEntry.ID );
				
				ControlPlayer.AdjustResourceAmount( cEntry.ID, adjAmount );
				ControlPlayer.AwardPassiveResourceBonus( cEntry.ID );
				
				int scoreWeight = 5;
				
				totalScore += ( groupsForTorL[0].Score + groupsForTorL[1].Score ) * scoreWeight;
				
				if ( awardScore ) {
					FItem spawn = groupsForTorL[0].Entries[idxForTorL].Item;
					
					if ( spawn == null ) {
						spawn = groupsForTorL[0].GetFirstValidItem();
					}
					
					if ( spawn != null ) {
						FApp.HUD.PageGame.FlyoffScore( totalScore, GetScreenPosition( spawn.Position ) );
					}
				}

				ShowSwipe( groupsForTorL[0], 5 );
				ShowSwipe( groupsForTorL[1], 5 );
				
				Vector3 resourcePosition1 = groupsForTorL[0].GetMidPoint();
				Vector3 resourcePosition2 = groupsForTorL[1].GetMidPoint();
				
				FApp.HUD.PageGame.QueueFlyoffResource( cEntry.ID, -1, adjAmount, GetScreenPosition( resourcePosition1 ), GetScreenPosition( resourcePosition2 ) );
				
				mDMCTempTargets.Clear();
				
				for ( int j = 0; j < groupsForTorL[0].Entries.Count; ++j ) {
					if ( ( groupsForTorL[0].Entries[j].Item != null ) && groupsForTorL[0].Entries[j].Matched ) {
						mDMCTempTargets.Add( groupsForTorL[0].Entries[j].Item );
					}
				}
				
				for ( int j = 0; j < groupsForTorL[1].Entries.Count; ++j ) {
					if ( ( groupsForTorL[1].Entries[j].Item != null ) && groupsForTorL[1].Entries[j].Matched ) {
						mDMCTempTargets.Add( groupsForTorL[1].Entries[j].Item );
					}
				}
				
				for ( int j = 0; j < mDMCTempTargets.Count; ++j ) {
					mDMCTempTargets[j].PlayMatchedEffect( SwipeDuration * 0.5f );
				}

				FApp.SoundManager.PlaySoundSet( "Match5" );

				FPoint2 prizeBoxPoint = groupsForTorL[0].FindPrizeBoxPoint( idxForTorL );
				if ( ( prizeBoxPoint.x >= 0 ) && ( prizeBoxPoint.y >= 0 ) ) {
					SpawnPrizeBox( prizeBoxPoint, PrizeBoxLootTable );
				}
			}
			else {
				// Single-item groups that lie in a column or belong to a larger group are skipped,
				// so their item is not paid twice.
				for ( int j = 0; j < cEntry.Groups.Count; ++j ) {
					FResourceCollectorGrouping group = cEntry.Groups[j];
					
					if ( group.Count == 1 ) {
						if ( group.Column || ( group.Count <= 0 ) ) {
							continue;
						}

						if ( cEntry.PartOfLargerGroup( group.SingleItem, 1, false, true ) != null ) {
							continue;
						}
					}
					
					float multiply = FApp.PlayerCiv.BaseMatchResourceMultiplier;
					int scoreWeight = 1;
					
					// Five or more items use the five-match multiplier and score weight 4, and
					// drop a prize box near the run's third tile: a row starting at x = 1 looks
					// from x = 3. Four items use the four-match multiplier and weight 2; three use
					// the base multiplier and weight 1.
					if ( group.Count >= 5 ) {
						multiply = FApp.PlayerCiv.FiveMatchResourceMultiplier;
						scoreWeight = 4;
						++numberLargerMatches5;

						FPoint2 prizeStart = new FPoint2( group.MinPoint );
						if ( group.Row ) {
							prizeStart.x += 2;
						}
						else {
							prizeStart.y += 2;
						}

						FPoint2 prizeBoxPoint = group.FindPrizeBoxPoint( prizeStart );
						if ( ( prizeBoxPoint.x >= 0 ) && ( prizeBoxPoint.y >= 0 ) ) {
							SpawnPrizeBox( prizeBoxPoint, PrizeBoxLootTable );
						}
					}
					else if ( group.Count >= 4 ) {
						multiply = FApp.PlayerCiv.FourMatchResourceMultiplier;
						scoreWeight = 2;
						++numberLargerMatches4;
					}
					
					if ( group.Count >= 3 ) {
						++NumberMatches;
					}
					
					// Amount times multiplier, rounded, plus any booster: an amount of 3 at 1.2
					// gives 3.6, which rounds to 4.
					int adjAmount = Mathf.RoundToInt( group.Amount * multiply );
					adjAmount += FApp.ResourceManager.BoostAmount( cEntry.ID );
					
					ControlPlayer.AdjustResourceAmount( cEntry.ID, adjAmount );
					
					bool inLastColumn = false;
					
					if ( group.MaxPoint.x >= ( mTileMap.Size.x - 1 ) ) {
						inLastColumn = true;
					}
					
					Vector3 resourcePosition = group.GetMidPoint();
					resourcePosition.x += 0.5f;
					resourcePosition.y += 0.5f;
					
					if ( group.Count >= 3 ) {
						ControlPlayer.AwardPassiveResourceBonus( cEntry.ID );
					}
					
					int score = group.Score * scoreWeight;
					totalScore += score;
					
					if ( awardScore ) {
						FApp.HUD.PageGame.FlyoffScore( score, GetScreenPosition( resourcePosition ) );
					}

					ShowSwipe( group, group.Count, inLastColumn );
					
					Vector3 flyoffFrom = Vector3.zero;
					Vector3 flyoffHold = Vector3.zero;
					
					mDMCTempTargets.Clear();
					
					if ( group.Row ) {
						if ( inLastColumn ) {
							flyoffFrom.x = group.MinPoint.x + 1.0f;
							flyoffFrom.y = group.MaxPoint.y + 0.5f;
							flyoffHold.x = group.MinPoint.x - 0.25f;
							flyoffHold.y = group.MinPoint.y + 0.5f;
							group.SortItems( mDMCTempTargets, false, true, false );
						}
						else {
							flyoffFrom.x = group.MaxPoint.x;
							flyoffFrom.y = group.MaxPoint.y + 0.5f;
							flyoffHold.x = group.MaxPoint.x + 1.25f;
							flyoffHold.y = group.MinPoint.y + 0.5f;
							group.SortItems( mDMCTempTargets, true, false, false );
						}
					}
					else {
						flyoffFrom = group.MaxPoint.ToVector3( 0.5f );
						
						if ( inLastColumn ) {
							flyoffHold.x = group.MinPoint.x - 0.5f;
						}
						else {
							flyoffHold.x = group.MinPoint.x + 0.5f;
						}
						
						flyoffHold.y = group.MinPoint.y - 0.25f;
						
						group.SortItems( mDMCTempTargets, false, false, true );
					}
					
					FApp.HUD.PageGame.QueueFlyoffResource( cEntry.ID, -1, adjAmount, GetScreenPosition( flyoffFrom ), GetScreenPosition( flyoffHold ) );
					
					// Matched effects play in sorted order, the k-th item delayed 0.4 + 0.2k swipe
					// durations; with 0.35 s that is 0.14, 0.21, 0.28 s.
					for ( int k = 0; k < mDMCTempTargets.Count; ++k ) {
						mDMCTempTargets[k].PlayMatchedEffect( SwipeDuration * 0.4f + SwipeDuration * 0.2f * k );
					}
					
					// The first group of four or more gives the start point for the power flyoff.
					if ( ( group.Count >= 4 ) && !powerRewardApplied ) {
						powerFX = GetScreenPosition( flyoffFrom );
						powerRewardApplied = true;
					}
				}
			}
		}

		FApp.HUD.PageGame.UpdateResources = true;
		
		// Adds one power per group of four, group of five, and T or L, unless the power panel is
		// off or power is already full. When a group of four or more set a start point, the flyoff
		// goes to the icon for the new power value if it is on stage; otherwise the HUD celebrates
		// the power instead.
		if ( ( ( numberLargerMatches4 + numberLargerMatches5 + numberTootsMatches ) > 0 ) && PowerPanelOn && !ControlPlayer.Resources.IsMaxed( "Power" ) ) {
			ControlPlayer.AdjustResourceAmount( "Power", numberLargerMatches4 + numberLargerMatches5 + numberTootsMatches );
		
			int currentValue = ControlPlayer.GetResourceAmount( "Power" );
		
			if ( powerRewardApplied ) {
				Vector2 target = new Vector2( 1024.0f, 1024.0f );
			
				FNode node = FApp.HUD.GetNodeByName( "PowerIcon" + currentValue );
			
				if ( ( node != null ) && node.OnStage ) {
					target = node.LocalToGlobal( Vector2.zero );
				}
			
				FApp.HUD.PageGame.FlyoffFX( "PowerCollect", powerFX, target, "PowerCollectEnd", 0.001f, true );
			}
			else {
				FApp.HUD.PageGame.CelebratePower( currentValue - 1 );
			}
		}
		
		// The multiplier applies to the whole score, so a multiplier of 0 returns 0.
		totalScore *= overallScoreMultiplier;
		
		if ( awardScore ) {
			ControlPlayer.Score += totalScore;
			FApp.HUD.PageGame.UpdateScore = true;
		}

		FStat.Match4.Add( numberLargerMatches4 );
		FStat.Match5.Add( numberLargerMatches5 );
		FStat.MatchSpecial.Add( numberTootsMatches );

		for ( int i = 0; i < mTempStrings.Count; ++i ) {
			FApp.SoundManager.PlaySoundSet( mTempStrings[i] );
		}
		
		// Only one match sound plays, for the largest kind of match found.
		if ( numberLargerMatches5 > 0 ) {
			FApp.SoundManager.PlaySoundSet( "Match5" );
		}
		else if ( numberLargerMatches4 > 0 ) {
			FApp.SoundManager.PlaySoundSet( "Match4" );
		}
		else {
			FApp.SoundManager.PlaySoundSet( "Match3" );
		}

		return ( totalScore );
	}
	
	/// <summary>
	/// Draws a swipe across a group in screen space: left to right for a row, right to left when
	/// the row reaches the last column, and top to bottom for a column. Counts 3 and 4 pick their
	/// own styles; any other count uses the five style.
	/// </summary>
	protected void ShowSwipe( FResourceCollectorGrouping grp, int count, bool inLastColumn = false )
	{
		Vector3 startPoint;
		Vector3 endPoint;
		
		if ( grp.Row ) {
			if ( inLastColumn ) {
				startPoint = GetScreenPosition( new Vector3( grp.MaxPoint.x + 1.0f, grp.MaxPoint.y + 0.5f, 0.0f ) );
				endPoint = GetScreenPosition( new Vector3( grp.MinPoint.x + 0.25f, grp.MinPoint.y + 0.5f, 0.0f ) );
			}
			else {
				startPoint = GetScreenPosition( new Vector3( grp.MinPoint.x, grp.MinPoint.y + 0.5f, 0.0f ) );
				endPoint = GetScreenPosition( new Vector3( grp.MaxPoint.x + 0.75f, grp.MaxPoint.y + 0.5f, 0.0f ) );
			}
		}
		else {
			startPoint = GetScreenPosition( new Vector3( grp.MaxPoint.x + 0.5f, grp.MaxPoint.y + 1.0f, 0.0f ) );
			endPoint = GetScreenPosition( new Vector3( grp.MinPoint.x + 0.5f, grp.MinPoint.y + 0.25f, 0.25f ) );
		}
		
		FUISwipe swipe = new FUISwipe( string.Empty );
		
		if ( count == 3 ) {
			swipe.Start( FApp.HUD.PageGame, startPoint, endPoint, FUISwipe.Styles.Match3 );
		}
		else if ( count == 4 ) {
			swipe.Start( FApp.HUD.PageGame, startPoint, endPoint, FUISwipe.Styles.Match4 );
		}
		else {
			swipe.Start( FApp.HUD.PageGame, startPoint, endPoint, FUISwipe.Styles.Match5 );
		}
	}
	
	/// <summary>
	/// Unlocks items that allow it on the tiles left of, right of, below and above each matched
	/// item. Each item is unlocked once, even when it is next to several matched items.
	/// </summary>
	protected void UnlockNearbyItemsOnMatch( List<FItem> items )
	{
		if ( ( items == null ) || ( items.Count < 3 ) ) {
			return;
		}
		
		mUnlockNearbyTempTargets.Clear();
		
		int i = 0;
		FTile current = null;
		FItem tryItem = null;

		for ( int j = 0; j < items.Count; ++j ) {
			current = mTileMap.GetTile( items[j].CurrentTile.Point.x - 1, items[j].CurrentTile.Point.y );

			if ( current != null ) {
				for ( i = 0; i < current.Items.Count; ++i ) {
					tryItem = current.Items[i];
					
					if ( tryItem == null ) {
						continue;
					}
					
					if ( mUnlockNearbyTempTargets.Contains( tryItem ) ) {
						continue;
					}
					
					if ( !tryItem.Locked ) {
						continue;
					}
					
					if ( !tryItem.Type.UnlockWithNearbyMatch ) {
						continue;
					}
					
					mUnlockNearbyTempTargets.Add( tryItem );
				}
			}

			current = mTileMap.GetTile( items[j].CurrentTile.Point.x + 1, items[j].CurrentTile.Point.y );

			if ( current != null ) {
				for ( i = 0; i < current.Items.Count; ++i ) {
					tryItem = current.Items[i];
					
					if ( tryItem == null ) {
						continue;
					}
					
					if ( mUnlockNearbyTempTargets.Contains( tryItem ) ) {
						continue;
					}
					
					if ( !tryItem.Locked ) {
						continue;
					}
					
					if ( !tryItem.Type.UnlockWithNearbyMatch ) {
						continue;
					}
					
					mUnlockNearbyTempTargets.Add( tryItem );
				}
			}

			current = mTileMap.GetTile( items[j].CurrentTile.Point.x, items[j].CurrentTile.Point.y - 1 );

			if ( current != null ) {
				for ( i = 0; i < current.Items.Count; ++i ) {
					tryItem = current.Items[i];
					
					if ( tryItem == null ) {
						continue;
					}
					
					if ( mUnlockNearbyTempTargets.Contains( tryItem ) ) {
						continue;
					}
					
					if ( !tryItem.Locked ) {
						continue;
					}
					
					if ( !tryItem.Type.UnlockWithNearbyMatch ) {
						continue;
					}
					
					mUnlockNearbyTempTargets.Add( tryItem );
				}
			}

			current = mTileMap.GetTile( items[j].CurrentTile.Point.x, items[j].CurrentTile.Point.y + 1 );

			if ( current != null ) {
				for ( i = 0; i < current.Items.Count; ++i ) {
					tryItem = current.Items[i];
					
					if ( tryItem == null ) {
						continue;
					}
					
					if ( mUnlockNearbyTempTargets.Contains( tryItem ) ) {
						continue;
					}
					
					if ( !tryItem.Locked ) {
						continue;
					}
					
					if ( !tryItem.Type.UnlockWithNearbyMatch ) {
						continue;
					}
					
					mUnlockNearbyTempTargets.Add( tryItem );
				}
			}
		}
		
		for ( i = 0; i < mUnlockNearbyTempTargets.Count; ++i ) {
			mUnlockNearbyTempTargets[i].Unlock();
		}
	}
	#endregion

	#region Item Query Methods

	/// <summary>
	/// These overloads return null for off-map points and empty tiles.
	/// </summary>
	public FItem GetItemOnTile( FPoint2 p )
	{
		return ( GetItemOnTile( mTileMap.GetTile( p ) ) );
	}
	
	public FItem GetItemOnTile( int x, int y )
	{
		return ( GetItemOnTile( mTileMap.GetTile( x, y ) ) );
	}

	public FItem GetItemOnTile( FTile tile )
	{
		if ( tile == null ) {
			return ( null );
		}

		return ( tile.GetItem() );
	}
	
	/// <summary>
	/// Returns the first neighbour of the given terrain type, checking left, right, below and above
	/// in that order.
	/// </summary>
	public FTile GetAdjacentTileType( int x, int y, FTerrainType terrainType )
	{
		FTile tile = mTileMap.GetTile( x - 1, y );
		if ( tile != null && tile.Type == terrainType ) {
			return tile;
		}
		
		tile = mTileMap.GetTile( x + 1, y );
		if ( tile != null && tile.Type == terrainType ) {
			return tile;
		}
		
		tile = mTileMap.GetTile( x, y - 1);
		if ( tile != null && tile.Type == terrainType ) {
			return tile;
		}
		
		tile = mTileMap.GetTile( x, y + 1 );
		if ( tile != null && tile.Type == terrainType ) {
			return tile;
		}
		
		return null;
	}
	
	/// <summary>
	/// Picks a random tile holding an item. It excludes the safe unit's whole row and column, items
	/// named safeType, and locked items when skipLocked is set. It uses the world random, which
	/// undo restores.
	/// </summary>
	public FTile GetRandomTile( FUnit safeUnit, string safeType, bool skipLocked )
	{
		mTempTiles.Clear();
		
		for ( int tileY = 0; tileY < mTileMap.Size.y; ++tileY ) {
			if ( ( safeUnit != null ) && ( tileY == safeUnit.CurrentTile.Point.y ) ) {
				continue;
			}
			
			for ( int tileX = 0; tileX < mTileMap.Size.x; ++tileX ) {
				if ( ( safeUnit != null ) && ( tileX == safeUnit.CurrentTile.Point.x ) ) {
					continue;
				}
				
				FTile tile = mTileMap.GetTile( tileX, tileY );
				
				if ( tile == null ) {
					continue;
				}
				
				FItem item = tile.GetItem();
				
				if ( item == null ) {
					continue;
				}
				
				if ( safeType == item.Name ) {
					continue;
				}
				
				if ( skipLocked && item.Locked ) {
					continue;
				}
				
				mTempTiles.Add( tile );
			}
		}
		
		if ( mTempTiles.Count <= 0 ) {
			return null;
		}
		
		int index = Random.RangeIntExclusive( 0, mTempTiles.Count );
		
		return mTempTiles[index];
	}
	
	/// <summary>
	/// Locks a random unlocked item with LockHitpoints; returns false when no tile qualifies.
	/// </summary>
	public bool LockRandomItem( )
	{
		FTile tile = GetRandomTile( null, string.Empty, true );
		
		if ( tile == null ) {
			return ( false );
		}
		
		FItem item = tile.GetItem();
		
		if ( item == null ) {
			return ( false );
		}
		
		item.Lock( LockHitpoints );
		return ( true );
	}
	
	/// <summary>
	/// Checks down, right, up and left first and then the four diagonals, so diagonal false keeps
	/// only the first four. An empty itemType accepts any item.
	/// </summary>
	public void GetNeighborItems( string itemType, FPoint2 point, List<FItem> results, bool diagonal = true )
	{
		int centerX = point.x;
		int centerY = point.y;
		
		FPoint2 current = new FPoint2( -1, -1 );
		int maxDirs = 8;
		if ( !diagonal ) {
			maxDirs = 4;
		}

		for ( int i = 0; i < maxDirs; ++i ) {
			switch( i ) {
				case 0:
					current.x = centerX;
					current.y = centerY - 1;
					break;
				case 1:
					current.x = centerX + 1;
					current.y = centerY;
					break;
				case 2:
					current.x = centerX;
					current.y = centerY + 1;
					break;
				case 3:
					current.x = centerX - 1;
					current.y = centerY;
					break;
				case 4:
					current.x = centerX - 1;
					current.y = centerY - 1;
					break;
				case 5:
					current.x = centerX + 1;
					current.y = centerY - 1;
					break;
				case 6:
					current.x = centerX + 1;
					current.y = centerY + 1;
					break;
				default:
					current.x = centerX - 1;
					current.y = centerY + 1;
					break;
			}

			FItem item = GetItemOnTile( current );
			
			if ( item == null ) {
				continue;
			}
			
			if ( string.IsNullOrEmpty( itemType ) || item.IsType( itemType ) ) {
				results.Add( item );
			}
		}
	}
	
	/// <summary>
	/// Gathers items in the column nearest first, upward for up and downward for down. The order
	/// matters to GetDirectionItems, which stops at the first item a tool cannot hit.
	/// </summary>
	public void GetColumnItems( string itemType, FPoint2 point, List<FItem> results, bool up, bool down )
	{
		FPoint2 current = new FPoint2( point.x, -1 );
		
		if ( up ) {
			for ( int i = point.y + 1; i < mTileMap.Size.y; ++i ) {
				current.y = i;
				
				FItem item = GetItemOnTile( current );
				
				if ( item == null ) {
					continue;
				}
				
				if ( string.IsNullOrEmpty( itemType ) || item.IsType( itemType ) ) {
					results.Add( item );
				}
			}
		}
		
		if ( down ) {
			for ( int i = point.y - 1; i >= 0; --i ) {
				current.y = i;
				
				FItem item = GetItemOnTile( current );
				
				if ( item == null ) {
					continue;
				}
				
				if ( string.IsNullOrEmpty( itemType ) || item.IsType( itemType ) ) {
					results.Add( item );
				}
			}
		}
	}
	
	/// <summary>
	/// Gathers items in the row nearest first, leftward for left and rightward for right, in the
	/// same order GetDirectionItems relies on.
	/// </summary>
	public void GetRowItems( string itemType, FPoint2 point, List<FItem> results, bool left, bool right )
	{
		FPoint2 current = new FPoint2( -1, point.y );
		
		if ( left ) {
			for ( int i = point.x - 1; i >= 0; --i ) {
				current.x = i;
				
				FItem item = GetItemOnTile( current );
				
				if ( item == null ) {
					continue;
				}
				
				if ( string.IsNullOrEmpty( itemType ) || item.IsType( itemType ) ) {
					results.Add( item );
				}
			}
		}
		
		if ( right ) {
			for ( int i = point.x + 1; i < mTileMap.Size.x; ++i ) {
				current.x = i;
				
				FItem item = GetItemOnTile( current );
				
				if ( item == null ) {
					continue;
				}
				
				if ( string.IsNullOrEmpty( itemType ) || item.IsType( itemType ) ) {
					results.Add( item );
				}
			}
		}
	}
	
	/// <summary>
	/// Reads the live per-type list rather than scanning tiles, so every tracked item of that
	/// abstract type is returned.
	/// </summary>
	public void GetMapItems( string itemType, List<FItem> results )
	{
		int typeID = FApp.ItemTypeManager.GetAbstractTypeID( itemType );
		
		if ( ( typeID < 0 ) || (typeID >= mAbstractItemLists.Count) ) {
			return;
		}
		
		List<FItem> typeItems = mAbstractItemLists[typeID];
		
		for ( int i = 0; i < typeItems.Count; ++i ) {
			results.Add( typeItems[i] );
		}
	}

	/// <summary>
	/// Returns the first item with that trigger name, or null.
	/// </summary>
	public FItem GetItemByTriggerName( string name )
	{
		for ( int i = 0; i < mItems.Count; ++i ) {
			if ( mItems[i].TriggerName == name ) {
				return mItems[i];
			}
		}
		
		return null;
	}
	
	public void GetItemsByTriggerName( string name, List<FItem> results )
	{
		for ( int i = 0; i < mItems.Count; ++i ) {
			if ( mItems[i].TriggerName == name ) {
				results.Add( mItems[i] );
			}
		}
	}
	
	/// <summary>
	/// Collects the items a directional power can hit in each chosen direction. Each direction goes
	/// outward from the unit and stops at the first item the tool cannot be applied to. Locked
	/// items count toward the tool's DamageLockCount: with a count of 2, the row free, locked,
	/// free, locked, free yields the first four items.
	/// </summary>
	public void GetDirectionItems( FUnit unit, FPowerEntry pe, List<FItem> results, bool left, bool right, bool up, bool down )
	{
		if ( ( pe == null ) || ( unit == null ) ) {
			return;
		}

		FItemType tool = pe.GetToolType( unit );
		
		if ( tool == null ) {
			return;
		}
		
		if ( left ) {
			mGetDirectionTempTargets.Clear();
			
			GetRowItems( pe.ItemType, unit.CurrentTile.Point, mGetDirectionTempTargets, true, false );
			int lockCount = 0;
			
			for ( int i = 0; i < mGetDirectionTempTargets.Count; ++i ) {
				if ( !mGetDirectionTempTargets[i].CanApplyTool( tool, unit, true, lockCount ) ) {
					break;
				}
				
				results.Add( mGetDirectionTempTargets[i] );
				
				if ( mGetDirectionTempTargets[i].Locked ) {
					++lockCount;
					
					if ( lockCount >= tool.DamageLockCount ) {
						break;
					}
				}
			}
		}
		
		if ( right ) {
			mGetDirectionTempTargets.Clear();
			
			FApp.World.GetRowItems( pe.ItemType, unit.CurrentTile.Point, mGetDirectionTempTargets, false, true );
			int lockCount = 0;
			
			for ( int i = 0; i < mGetDirectionTempTargets.Count; ++i ) {
				if ( !mGetDirectionTempTargets[i].CanApplyTool( tool, unit, true, lockCount ) ) {
					break;
				}
				
				results.Add( mGetDirectionTempTargets[i] );
				
				if ( mGetDirectionTempTargets[i].Locked ) {
					++lockCount;
					
					if ( lockCount >= tool.DamageLockCount ) {
						break;
					}
				}
			}
		}
		
		if ( up ) {
			mGetDirectionTempTargets.Clear();
			
			FApp.World.GetColumnItems( pe.ItemType, unit.CurrentTile.Point, mGetDirectionTempTargets, true, false );
			int lockCount = 0;
			
			for ( int i = 0; i < mGetDirectionTempTargets.Count; ++i ) {
				if ( !mGetDirectionTempTargets[i].CanApplyTool( tool, unit, true, lockCount ) ) {
					break;
				}
				
				results.Add( mGetDirectionTempTargets[i] );
				
				if ( mGetDirectionTempTargets[i].Locked ) {
					++lockCount;
					
					if ( lockCount >= tool.DamageLockCount ) {
						break;
					}
				}
			}
		}
		
		if ( down ) {
			mGetDirectionTempTargets.Clear();
			
			FApp.World.GetColumnItems( pe.ItemType, unit.CurrentTile.Point, mGetDirectionTempTargets, false, true );
			int lockCount = 0;
			
			for ( int i = 0; i < mGetDirectionTempTargets.Count; ++i ) {
				if ( !mGetDirectionTempTargets[i].CanApplyTool( tool, unit, true, lockCount ) ) {
					break;
				}
				
				results.Add( mGetDirectionTempTargets[i] );
				
				if ( mGetDirectionTempTargets[i].Locked ) {
					++lockCount;
					
					if ( lockCount >= tool.DamageLockCount ) {
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Adds each of the eight neighbours that exists and lies within range of the center by
	/// FPoint2.DistanceTo. Nothing is added when the center is off the map.
	/// </summary>
	public void GetNeighborTiles( FPoint2 point, float range, List<FTile> results )
	{
		FTile centerTile = GetTileFromPoint( point );
		
		if ( centerTile == null ) {
			return;
		}

		int centerX = point.x;
		int centerY = point.y;
		
		FPoint2 current = new FPoint2( -1, -1 );
		
		for ( int i = 0; i < 8; ++i ) {
			switch( i ) {
				case 0:
					current.x = centerX;
					current.y = centerY - 1;
					break;
				case 1:
					current.x = centerX + 1;
					current.y = centerY;
					break;
				case 2:
					current.x = centerX;
					current.y = centerY + 1;
					break;
				case 3:
					current.x = centerX - 1;
					current.y = centerY;
					break;
				case 4:
					current.x = centerX - 1;
					current.y = centerY - 1;
					break;
				case 5:
					current.x = centerX + 1;
					current.y = centerY - 1;
					break;
				case 6:
					current.x = centerX + 1;
					current.y = centerY + 1;
					break;
				default:
					current.x = centerX - 1;
					current.y = centerY + 1;
					break;
			}
			
			FTile tile = GetTileFromPoint( current );
			
			if ( ( tile != null ) && ( centerTile.Point.DistanceTo( tile.Point ) <= range ) ) {
				results.Add( tile );
			}
		}
	}
	
	/// <summary>
	/// Adds the tiles of the point's column, including the point's own tile, that lie within range.
	/// </summary>
	public void GetColumnTiles( FPoint2 point, float range, List<FTile> results )
	{
		FTile centerTile = GetTileFromPoint( point );
		
		if ( centerTile == null ) {
			return;
		}

		FPoint2 current = new FPoint2( point.x, -1 );

		for ( int i = 0; i < mTileMap.Size.y; ++i ) {
			current.y = i;
			
			FTile tile = GetTileFromPoint( current );
			
			if ( ( tile != null ) && ( centerTile.Point.DistanceTo( tile.Point ) <= range ) ) {
				results.Add( tile );
			}
		}
	}
	
	public void GetRowTiles( FPoint2 point, float range, List<FTile> results )
	{
		FTile centerTile = GetTileFromPoint( point );
		
		if ( centerTile == null ) {
			return;
		}

		FPoint2 current = new FPoint2( -1, point.y );
		
		for ( int i = 0; i < mTileMap.Size.x; ++i ) {
			current.x = i;
			
			FTile tile = GetTileFromPoint( current );
			
			if ( ( tile != null ) && ( centerTile.Point.DistanceTo( tile.Point ) <= range ) ) {
				results.Add( tile );
			}
		}
	}
	
	public void GetMapTiles( FPoint2 point, float range, List<FTile> results )
	{
		FTile centerTile = GetTileFromPoint( point );
		
		if ( centerTile == null ) {
			return;
		}

		for ( int i = 0; i < mTileMap.Size.y; ++i ) {
			for ( int j = 0; j < mTileMap.Size.x; ++j ) {
				FTile tile = GetTileFromPoint( j, i );
				
				if ( ( tile != null ) && ( centerTile.Point.DistanceTo( tile.Point ) <= range ) ) {
					results.Add( tile );
				}
			}
		}
	}
	
	/// <summary>
	/// Full-board check that collects nothing.
	/// </summary>
	public bool HasMatches()
	{
		float timeToDelay = 0.0f;
		return ( CheckForMatch( false, 0, out timeToDelay ) );
	}
	
	/// <summary>
	/// Finds a move that makes a match by trying, for every movable item, a swap with the item or
	/// empty tile to its right and then above. It returns the item whose move forms the match and
	/// sets match2 to its partner; for a move into an empty tile, both are the moved item. With
	/// matchedItems null, a swap with a neighbour returns the neighbour and gives the scanned item
	/// as match2. Null means no move exists.
	/// </summary>
	public FItem HasAnyMoves( List<FItem> matchedItems, out FItem match2 )
	{
		for ( int i = 0; i < mTileMap.Size.y; ++i ) {
			for ( int j = 0; j < mTileMap.Size.x; ++j ) {
				FItem item = GetItemOnTile( j, i );
				
				if ( ( item == null ) || !item.CanMove ) {
					continue;
				}
				
				FItem otherItem = GetItemOnTile( j + 1, i );
				
				if ( ( otherItem == null ) && HasMatchOnSwapEmpty( item, j + 1, i, matchedItems ) ) {
					match2 = item;
					return ( item );
				}
				else if ( ( otherItem != null ) && otherItem.CanMove && HasMatchOnSwap( item, otherItem, matchedItems ) ) {
					if ( ( matchedItems != null ) && matchedItems.Contains( item ) ) {
						match2 = otherItem;
						return ( item );
					}
					else {
						match2 = item;
						return ( otherItem );
					}
				}

				otherItem = GetItemOnTile( j, i + 1 );

				if ( ( otherItem == null ) && HasMatchOnSwapEmpty( item, j, i + 1, matchedItems ) ) {
					match2 = item;
					return ( item );
				}
				else if ( ( otherItem != null ) && otherItem.CanMove && HasMatchOnSwap( item, otherItem, matchedItems ) ) {
					if ( ( matchedItems != null ) && matchedItems.Contains( item ) ) {
						match2 = otherItem;
						return ( item );
					}
					else {
						match2 = item;
						return ( otherItem );
					}
				}
			}
		}
		
		match2 = null;
		return ( null );
	}

	/// <summary>
	/// Swaps two items with no animation, checks around the swap, and swaps them back. Items with
	/// the same key are skipped, since swapping them changes nothing.
	/// </summary>
	public bool HasMatchOnSwap( FItem a, FItem b, List<FItem> matchedItems )
	{
		if ( ( a == null ) || ( b == null ) ) {
			return ( false );
		}
		
		if ( a.Type.MatchKey == b.Type.MatchKey ) {
			return ( false );
		}
		
		// The second DoSwap with the same arguments restores both items, because each now sits on
		// the other's former tile.
		if ( !DoSwap( a, b, b.CurrentTile, 0.0f ) ) {
			return ( false );
		}
		
		bool retVal = CheckForMatchLimitedScope( b, a, matchedItems );
		
		DoSwap( a, b, b.CurrentTile, 0.0f );
		
		return ( retVal );
	}
	
	/// <summary>
	/// Moves a into the empty tile (x, y), checks for a match there and moves it back. An off-map
	/// tile fails the swap and gives false.
	/// </summary>
	public bool HasMatchOnSwapEmpty( FItem a, int x, int y, List<FItem> matchedItems )
	{
		if ( a == null ) {
			return ( false );
		}
		
		FTile bTile = a.CurrentTile;
		FTile tile = mTileMap.GetTile( x, y );
		
		if ( !DoSwap( a, null, tile, 0.0f ) ) {
			return ( false );
		}
		
		bool retVal = CheckForMatchLimitedScope( null, a, matchedItems, bTile );
		
		DoSwap( a, null, bTile, 0.0f );
		
		return ( retVal );
	}
	#endregion

	#region Shuffle Methods
	/// <summary>
	/// Asks the player to confirm and shuffles when the dialog's callback runs. Ignored when
	/// shuffles are off or one is already in progress.
	/// </summary>
	public void ShuffleBoard( System.Action<bool> postShuffleAction = null )
	{
		if ( !AllowShuffles ) {
			return;
		}
		
		if ( mAlreadyShuffling ) {
			return;
		}
		
		mAlreadyShuffling = true;

		FApp.HUD.OpenOkDialog( FLoc.GetString( "ShuffleTitle" ), FLoc.GetString( "ShuffleExplanation" ), DelayedShuffleBoard );
		
		FStat.ForcedShuffles.Add( 1 );
		mPostShuffleAction = postShuffleAction;
	}
	
	/// <summary>
	/// Shuffles until a move exists, up to 11 times; after that, the shuffle is reported as failed.
	/// Each attempt removes and refills the shuffleable items again.
	/// </summary>
	protected void DelayedShuffleBoard()
	{
		int count = 0;
		FItem otherItem = null;
		bool shuffleSucceeded = true;
		
		while ( true ) {
			++count;
			DoShuffleBoard();
			
			if ( HasAnyMoves( null, out otherItem ) != null ) {
				break;
			}
			
			if ( count > 10 ) {
				shuffleSucceeded = false;
				break;
			}
		}
		
		mAlreadyShuffling = false;

		if ( mPostShuffleAction != null ) {
			mPostShuffleAction( shuffleSucceeded );
		}
	}
	
	/// <summary>
	/// Removes shuffleable world items and refills the tiles they left from their own types, with
	/// matches prevented and no dropping.
	/// </summary>
	protected float DoShuffleBoard()
	{
		RemoveWorldItemsForShuffle();
		float timeToDelay = FApp.World.FillTiles2( string.Empty, true, false, false, true );
		
		return ( timeToDelay );
	}
	
	/// <summary>
	/// Destroys at once, not through the queue, every unlocked shuffleable item owned by the world
	/// player, keeping their references in mShuffleItems for their types. Tiles that were already
	/// empty are recorded so the refill skips them.
	/// </summary>
	public void RemoveWorldItemsForShuffle()
	{
		mShuffleItems.Clear();
		mEmptyTilesForShuffle.Clear();
		
		for ( int tileY = 0; tileY < mTileMap.Size.y; ++tileY ) {
			for ( int tileX = 0; tileX < mTileMap.Size.x; ++tileX ) {
				FItem item = GetItemOnTile( tileX, tileY );
				
				if ( item == null ) {
					mEmptyTilesForShuffle.Add( new Vector2( tileX, tileY ) );
					continue;
				}
				
				if ( !item.Player.IsWorld ) {
					continue;
				}
				
				if ( item.Locked ) {
					continue;
				}
				
				if ( !item.Type.Shuffleable ) {
					continue;
				}
				
				mShuffleItems.Add( item );
				
				DestroyItem( item );
			}
		}
	}
	#endregion

	#region Villager / Power Placement Methods
	/// <summary>
	/// Splits every tile into valid and invalid placement tiles for placeType. A tile is invalid
	/// when placement is disallowed, when it is impassable for the type, or when it holds items
	/// that prevent training. With highlight, invalid tiles are colored and valid ones tinted.
	/// </summary>
	public void CalculatePotentialTilesForVillagers( FItemType placeType, bool highlight = true )
	{
		mPotentialVillagerTiles.Clear();
		mTempTiles.Clear();

		// Calculate the possibility.
		for ( int x = 0; x < mTileMap.Size.x; ++x ) {
			for ( int y = 0; y < mTileMap.Size.y; ++y ) {
				FTile tile = mTileMap.GetTile( x, y );

				if ( tile == null ) {
					continue;
				}

				if ( !tile.AllowPlacement ) {
					mTempTiles.Add( tile );
				}
				else if ( !tile.IsPassableFor( placeType ) ) {
					mTempTiles.Add( tile );
				}
				else if ( tile.ContainsItemsThatPreventTraining() ) {
					mTempTiles.Add( tile );
				}
				else {
					mPotentialVillagerTiles.Add( tile );
				}
			}
		}

		// Color the tiles.
		if ( highlight ) {
			mTileMap.ColorTiles( mTempTiles, PlacementInvalidTint );
			mTileMap.AdditiveTintTiles( mPotentialVillagerTiles, PlacementValidTint );
		}
	}
	
	/// <summary>
	/// Fills tiles with the reach of a power's target shape. Pick-target column uses the column
	/// shape, pick-any and pick-last use the whole map, and direction uses both row and column, so
	/// the center tile is added twice. Targets not listed add nothing.
	/// </summary>
	public void CalculatePowerTiles( FPowerEntry.Targets target, List<FTile> tiles, FPoint2 point, float range )
	{
		switch ( target ) {
			case FPowerEntry.Targets.Neighbors:
				GetNeighborTiles( point, range, tiles );
				break;
			case FPowerEntry.Targets.Column:
			case FPowerEntry.Targets.PickTargetColumn:
				GetColumnTiles( point, range, tiles );
				break;
			case FPowerEntry.Targets.Row:
				GetRowTiles( point, range, tiles );
				break;
			case FPowerEntry.Targets.Map:
			case FPowerEntry.Targets.PickTargetAny:
			case FPowerEntry.Targets.PickTargetLast:
				GetMapTiles( point, range, tiles );
				break;
			case FPowerEntry.Targets.PickTargetDirection:
				GetRowTiles( point, range, tiles );
				GetColumnTiles( point, range, tiles );
				break;
		}
	}
	#endregion

	#region Clean Up Methods
	/// <summary>
	/// Unregisters the log hook added in Awake and asks Unity to unload assets that are no longer
	/// referenced.
	/// </summary>
	public void OnDestroy()
	{
		FLog.RemoveUpdateLogHandler( UpdateLogMessage );
		Resources.UnloadUnusedAssets();
	}
	#endregion

	#region Holding Methods

	/// <summary>
	/// Each hold must be released by StopWaitOnItem. While any hold remains, Update does not change
	/// turns and UndoState refuses.
	/// </summary>
	public void WaitOnItem()
	{
		++mWaitingOnItemCount;
	}

	/// <summary>
	/// Extra releases clamp at zero instead of going negative.
	/// </summary>
	public void StopWaitOnItem()
	{
		--mWaitingOnItemCount;

		if ( mWaitingOnItemCount < 0 ) {
			mWaitingOnItemCount = 0;
		}
	}
	#endregion

	#region Undo Methods

	/// <summary>
	/// Appends a snapshot filled by SetData and drops the oldest beyond UndoLimit, so with a limit
	/// of 5 only the latest 5 remain.
	/// </summary>
	public void AddStateLayer()
	{
		if ( mUndoStates == null ) {
			return;
		}

		FStateLayer state = new FStateLayer();
		
		state.SetData();

		mUndoStates.Add( state );

		if ( mUndoStates.Count > UndoLimit ) {
			mUndoStates.RemoveAt( 0 );
		}
	}

	/// <summary>
	/// Reverts one move during the control player's idle turn. The newest snapshot describes the
	/// current state, so it is dropped and the one before it applied: with [s1, s2, s3], s3 goes
	/// and s2 is applied. With fewer than two snapshots, a fail sound plays instead.
	/// </summary>
	public void UndoState()
	{
		if ( mTurnPlayerID != ControlPlayerID ) {
			return;
		}

		if ( WaitingOnItems ) {
			return;
		}

		if ( !ControlPlayer.OnTurn ) {
			return;
		}

		if ( ( mUndoStates == null ) || ( mUndoStates.Count <= 1 ) ) {
			FApp.SoundManager.PlaySoundSet( "UIFail" );
			return;
		}

		mUndoStates.RemoveAt( mUndoStates.Count - 1 );
		mUndoStates[mUndoStates.Count - 1].Apply();
		
		FApp.HUD.PageGame.UpdateScore = true;
		FApp.HUD.PageGame.UpdateResources = true;
		FApp.HUD.PageGame.UpdateObjectives = true;
		
		ClearAllSelection( true );
	}

	/// <summary>
	/// Copies the world counters, random state and tally arrays into a snapshot. The arrays are
	/// fresh copies, so later changes do not reach the snapshot.
	/// </summary>
	public void FillState( FStateWorld s )
	{
		s.State = mState;
		s.NumberRounds = NumberRounds;
		s.NumberTrains = NumberTrains;
		s.NumberItemsMatched = NumberItemsMatched;
		s.NumberMatches = NumberMatches;
		s.NumberItemsUnlocked = NumberItemsUnlocked;
		s.NumberManualPowers = NumberManualPowers;
		s.RandomState = mRandom.CopyState();

		s.AbstractItemCounts = new int[FApp.ItemTypeManager.NumberAbstractTypes];
		Array.Copy( mAbstractItemCounts, s.AbstractItemCounts, FApp.ItemTypeManager.NumberAbstractTypes );
		s.AbstractTrainCounts = new int[FApp.ItemTypeManager.NumberAbstractTypes];
		Array.Copy( mAbstractItemTrainCounts, s.AbstractTrainCounts, FApp.ItemTypeManager.NumberAbstractTypes );
		s.AbstractSpawnCounts = new int[FApp.ItemTypeManager.NumberAbstractTypes];
		Array.Copy( mAbstractItemSpawnCounts, s.AbstractSpawnCounts, FApp.ItemTypeManager.NumberAbstractTypes );
		s.AbstractKillCounts = new int[FApp.ItemTypeManager.NumberAbstractTypes];
		Array.Copy( mAbstractItemKillCounts, s.AbstractKillCounts, FApp.ItemTypeManager.NumberAbstractTypes );
		s.AbstractActiveCounts = new int[FApp.ItemTypeManager.NumberAbstractTypes];
		Array.Copy( mAbstractItemActiveCounts, s.AbstractActiveCounts, FApp.ItemTypeManager.NumberAbstractTypes );
	}

	/// <summary>
	/// Restores the counters, random state and tallies from a snapshot, then re-evaluates
	/// objectives without finishing the game immediately.
	/// </summary>
	public void ApplyState( FStateWorld s )
	{
		mState = s.State;
		NumberRounds = s.NumberRounds;
		NumberTrains = s.NumberTrains;
		NumberItemsMatched = s.NumberItemsMatched;
		NumberMatches = s.NumberMatches;
		NumberItemsUnlocked = s.NumberItemsUnlocked;
		NumberManualPowers = s.NumberManualPowers;
		mRandom.SetState( s.RandomState );
		Array.Copy( s.AbstractItemCounts, mAbstractItemCounts, FApp.ItemTypeManager.NumberAbstractTypes );
		Array.Copy( s.AbstractTrainCounts, mAbstractItemTrainCounts, FApp.ItemTypeManager.NumberAbstractTypes );
		Array.Copy( s.AbstractSpawnCounts, mAbstractItemSpawnCounts, FApp.ItemTypeManager.NumberAbstractTypes );
		Array.Copy( s.AbstractKillCounts, mAbstractItemKillCounts, FApp.ItemTypeManager.NumberAbstractTypes );
		Array.Copy( s.AbstractActiveCounts, mAbstractItemActiveCounts, FApp.ItemTypeManager.NumberAbstractTypes );
		
		CheckObjectives( false, false, false );
	}
	#endregion

	#region Objective Methods

	/// <summary>
	/// Joins each objective's progress text, one per line.
	/// </summary>
	public string GetObjectiveProgressText()
	{
		string text = string.Empty;

		for ( int i = 0; i < mObjectives.Count; ++i  ) {
			if ( i == 0 ) {
				text = mObjectives[i].GetProgressString();
			}
			else {
				text += "\n" + mObjectives[i].GetProgressString();
			}
		}

		return ( text );
	}
	
	/// <summary>
	/// Returns true if any objective is active.
	/// </summary>
	public bool GetObjectivesActive()
	{
		for ( int i = 0; i < mObjectives.Count; ++i ) {
			if ( mObjectives[i].Active ) {
				return ( true );
			}
		}
		
		return ( false );
	}
	
	public FObjective GetObjective( string name )
	{
		for ( int i = 0; i < mObjectives.Count; ++i ) {
			if ( mObjectives[i].Name == name ) {
				return ( mObjectives[i] );
			}
		}
		
		return ( null );
	}
	
	/// <summary>
	/// Locked units keep their bars hidden.
	/// </summary>
	public void TurnOnHitpointBars()
	{
		for ( int i = 0; i < mUnits.Count; ++i ) {
			if ( !mUnits[i].Locked ) {
				mUnits[i].TurnOnHitpointBar();
			}
		}
	}
	
	public void TurnOffHitpointBars()
	{
		for ( int i = 0; i < mUnits.Count; ++i ) {
			mUnits[i].TurnOffHitpointBar( false );
		}
	}
	
	/// <summary>
	/// Repositions the nodes of items whose type is visible.
	/// </summary>
	public void SyncItemVisuals()
	{
		for ( int i = 0; i < mItems.Count; ++i ) {
			if ( !mItems[i].Type.Visible ) {
				continue;
			}
			
			mItems[i].SetVisualPosition();
		}
	}
	#endregion

	#region Train / Transform Methods

	/// <summary>
	/// Replaces target with a trained unit of newType on the same tile. The target is taken off its
	/// tile first, so the tile accepts the new unit, and is queued for destruction; training skips
	/// the passability checks.
	/// </summary>
	public bool UpgradeTrainItem( FItem target, FItemType newType )
	{
		if ( target == null || newType == null ) {
			return ( false );
		}

		if ( !ControlPlayer.CanTrain( newType ) ) {
			return ( false );
		}
		
		FTile tile = target.CurrentTile;
		
		if ( tile != null ) {
			tile.RemoveItem( target );
		}
		
		FApp.World.QueueForDestroy( target );
		
		return ( TrainUnit( ControlPlayer, newType, tile.Point, false ) );
	}
	
	/// <summary>
	/// Changes the item's type in place and re-checks objectives, which may queue a finish.
	/// </summary>
	public bool TransformItem( FItem target, FItemType newType )
	{
		if ( target == null || newType == null ) {
			return ( false );
		}
		
		bool retVal = target.TransformType( newType );
		
		CheckObjectives( false, false, false );
		
		return ( retVal );
	}
	#endregion

	#region Forbidden Item Methods
	
	/// <summary>
	/// The names come from the map's ForbiddenItem elements.
	/// </summary>
	public bool IsItemForbidden( string itemTypeName )
	{
		if ( mForbiddenItems == null ) {
			return ( false );
		}
		
		return ( mForbiddenItems.Contains( itemTypeName ) );
	}
	#endregion
	
	#region Prizebox Methods
	/// <summary>
	/// Opens a prize box if item is one. It plays the box's effect, generates loot from its table
	/// at the box's tile (or at (0, 0) without one), counts the kill, clears selection and destroys
	/// the box at once. doMatching starts a match check; PopPrizebox passes false. The record is
	/// removed and objectives are checked with an immediate win. Returns false for items that are
	/// not tracked prize boxes, so TapStart carries on with normal handling.
	/// </summary>
	public bool DoPrizeboxTap( FItem item, bool doMatching = true )
	{
		for ( int i = 0; i < mPrizeBoxes.Count; ++i ) {
			if ( mPrizeBoxes[i].Box == item ) {
				FImpactEffect ie = FImpactEffectManager.GetImpactEffect( "PrizeBox" );
				if ( ie != null ) {
					ie.SpawnOnTarget( item );
				}
				
				FPlayer player = GetPlayer( ControlPlayerID );
				string loot = string.Copy( mPrizeBoxes[i].LootTable );
				
				if ( item.CurrentTile != null ) {
					item.GenerateLoot( loot, item.CurrentTile.Point, player, null, false );
				}
				else {
					item.GenerateLoot( loot, new FPoint2( 0, 0 ), player, null, false );
				}
				
				FApp.World.TrackAbstractItemKill( item.Type );
				
				ClearAllSelection();
				
				DestroyItem( item );
				
				if ( doMatching ) {
					if ( mMatchManager.Start( MatchDelayAfterPlayerTurn ) ) {
						ControlPlayer.WaitForPrizeBox();
					}
				}
				
				mPrizeBoxes.Remove( mPrizeBoxes[i] );
				
				CheckObjectives( true, false, false );
				
				return ( true );
			}
		}

		return ( false );
	}
	
	/// <summary>
	/// Spawns a box at pt, forcing out obstructing items, once PrizeBox is unlocked for the player.
	/// The record stores the box's loot table and the next round number. The first box the player
	/// ever sees opens a modal intro popup.
	/// </summary>
	public FItem SpawnPrizeBox( FPoint2 pt, string loot )
	{
		if ( !FApp.PlayerData.IsUnitUnlocked( "PrizeBox" ) ) {
			return null;
		}
		
		FItem box = SpawnItem( pt, "PrizeBox", 0.0f, 0.0f, true );
		
		if ( box == null ) {
			return ( null );
		}
		
		FPrizeBox pbox = new FPrizeBox();
		
		pbox.Box = box;
		pbox.LootTable = loot;
		pbox.SpawnedInRound = NumberRounds + 1;
		
		mPrizeBoxes.Add( pbox );
		
		if ( !FApp.PlayerData.TaughtPrizeBox ) {
			FApp.SoundManager.PlaySoundSet( "UIMenuRise" );
			FUIPopup popup = FApp.HUD.PageGame.StartPopup( null );
			
			if ( popup != null ) {
				popup.DoTimeout = false;
				popup.Modal = true;
				FApp.HUD.PageGame.AddPauseButtonToPopup( popup );
				popup.SetItem( box, FLoc.GetString( "PrizeBoxIntro.Title" ), FLoc.GetString( "PrizeBoxIntro.Details" ), FLoc.GetString( "OkButton" ) );
				FApp.HUD.PageGame.FinishPopup( popup );
			}
			
			FApp.PlayerData.TaughtPrizeBox = true;
			FApp.HUD.PageGame.StopTrainCursor();
		}
		
		return ( box );
	}
	
	/// <summary>
	/// Replaces the _Small part of the type's sprite name with replaceWith; for example, Box_Small
	/// with _Big gives Box_Big.
	/// </summary>
	protected void ChangePrizeboxVisual( FItem box, string replaceWith )
	{
		FSprite sprite = box.MainVisual as FSprite;
		
		if ( sprite != null ) {
			string spriteName = string.Copy( box.Type.Sprite );
			spriteName = spriteName.Replace( "_Small", replaceWith );
			
			sprite.SetSprite( spriteName );
		}
	}
	
	protected void ZeroPrizeboxBar( FUIProgressBar bar )
	{
		if ( bar != null ) {
			bar.SetPercentage( 0.0f, true, true );
		}
	}
	
	protected void UpdatePrizeboxes()
	{
	}
	
	#endregion
	#region Consumables Methods
	
	/// <summary>
	/// Starts ready consumables and updates the rest, removing those that fail to start or are
	/// complete. i steps back after each removal so the next entry is not skipped.
	/// </summary>
	protected void UpdateConsumables( float deltaTime )
	{
		for ( int i = 0; i < mConsumables.Count; ++i ) {
			if ( mConsumables[i].Ready ) {
				if ( mConsumables[i].Start() == false ) {
					mConsumables.RemoveAt( i );
					--i;
					continue;
				}
			}
			
			mConsumables[i].Update( deltaTime );
			
			if ( mConsumables[i].Complete ) {
				mConsumables.RemoveAt( i );
				--i;
			}
		}
	}
	
	/// <summary>
	/// Runs the same checks as AddConsumable without adding anything: a known name, no active
	/// consumable, the control player waiting for a move, and a created instance that can start.
	/// The test instance is discarded.
	/// </summary>
	public bool CanAddConsumable( string name )
	{
		if ( name == null ) {
			return ( false );
		}
		
		FConsumableProto cp = FApp.ConsumableManager.GetConsumableProto( name );
		
		if ( cp == null ) {
			return ( false );
		}

		if ( HasActiveConsumables() ) {
			return ( false );
		}
		
		if ( ControlPlayer.IsWaitingForMove == false ) {
			return ( false );
		}

		FConsumable c = FApp.ConsumableManager.CreateConsumable( name );

		if ( c == null ) {
			return ( false );
		}
		
		if ( c.CanStart() == false ) {
			return ( false );
		}

		return ( true );
	}
	
	/// <summary>
	/// Adds a consumable after the same checks as CanAddConsumable and puts the control player into
	/// its consumables wait. Since an active consumable blocks both methods, only one consumable
	/// runs at a time.
	/// </summary>
	public bool AddConsumable( string name )
	{
		if ( name == null ) {
			return ( false );
		}
		
		FConsumableProto cp = FApp.ConsumableManager.GetConsumableProto( name );
		
		if ( cp == null ) {
			return ( false );
		}
		
		if ( HasActiveConsumables() ) {
			return ( false );
		}
		
		if ( ControlPlayer.IsWaitingForMove == false ) {
			return ( false );
		}
		
		FConsumable c = FApp.ConsumableManager.CreateConsumable( name );
		
		if ( c == null ) {
			return ( false );
		}
		
		if ( c.CanStart() == false ) {
			return ( false );
		}
		
		ControlPlayer.WaitForConsumables();

		mConsumables.Add( c );
		
		return ( true );
	}
	
	public bool HasActiveConsumables()
	{
		if ( mConsumables.Count > 0 ) {
			return ( true );
		}
		
		return ( false );
	}
	#endregion
	
	/// <summary>
	/// A playerID below zero plays the animation on every unit; each unit's current node actions
	/// are stopped first.
	/// </summary>
	public void PlayAnimationOnUnits( int playerID, string animation, bool returnToIdle )
	{
		for ( int i = 0; i < mUnits.Count; ++i ) {
			if ( ( playerID < 0 ) || ( playerID == mUnits[i].Player.ID ) ) {
				mUnits[i].StopNodeActions();
				mUnits[i].PlayAnimation( animation, false, returnToIdle );
			}
		}
	}

	/// <summary>
	/// Sums the Threat of every AI unit: units with threat 2 and 3 give 5.
	/// </summary>
	public int CalculateMobThreat()
	{
		int threat = 0;

		for ( int i = 0; i < mUnits.Count; ++i ) {
			if ( mUnits[i].Player.IsAI ) {
				threat += mUnits[i].Type.Threat;
			}
		}

		return ( threat );
	}
	
	/// <summary>
	/// Shows a random active tip at most every few rounds, on a campaign level never won and tried
	/// at least cMinAttemptsBeforeAutoTip times. Tips can be turned off globally or per level. The
	/// next allowed round moves on only if the page actually displayed the tip.
	/// </summary>
	public void DoTipAutoPopCheck()
	{
		if ( FConfig.DontAutoPopTips ) {
			return;
		}
		
		if ( !AllowAutoPopTips ) {
			return;
		}

		FCampaignLevel curLevel = FApp.CampaignManager.GetLevel( mName );
		
		if ( curLevel != null ) {
			FLevelInfo info = FApp.PlayerData.GetLevelInfo( curLevel.Name, true );
			
			if ( ( info != null ) && ( info.Wins <= 0 ) && ( info.Attempts >= cMinAttemptsBeforeAutoTip ) && ( NumberRounds > mNextTipRound ) ) {
				List<int> indexes = new List<int>();
				
				for ( int i = 0; i < mTips.Count; ++i ) {
					if ( mTips[i].Active ) {
						indexes.Add( i );
					}
				}
				
				if ( indexes.Count > 0 ) {
					int index = Random.RangeIntExclusive( 0, indexes.Count );
					
					if ( ( FApp.HUD.PageGame != null ) && FApp.HUD.PageGame.DoFancyTipDisplay( mTips[indexes[index]] ) ) {
						mNextTipRound = NumberRounds + cMinTurnsBetweenAutoTip;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Offers a random fail tip on a campaign level never won, once the attempts, counting this
	/// one, reach the tip's threshold. With 2 recorded attempts, tips needing 3 or fewer qualify.
	/// </summary>
	public bool CheckFailAttempts( out FTip tip )
	{
		bool popTip = false;
		tip = null;

		if ( mFailTips.Count > 0 ) {
			FCampaignLevel curLevel = FApp.CampaignManager.GetLevel( mName );
			
			if ( curLevel != null ) {
				FLevelInfo info = FApp.PlayerData.GetLevelInfo( curLevel.Name, true );
				
				if ( ( info != null ) && ( info.Wins <= 0 ) ) {
					List<FTip> failTips = new List<FTip>();
					
					for ( int i = 0; i < mFailTips.Count; ++i ) {
						if ( mFailTips[i].FailAttempts <= ( info.Attempts + 1 ) ) {
							failTips.Add( mFailTips[i] );
						}
					}

					if ( failTips.Count > 0 ) {
						popTip = true;
						int index = Random.RangeIntExclusive( 0, failTips.Count );
						tip = failTips[index];
					}
				}
			}
		}
		
		return ( popTip );
	}
	
	/// <summary>
	/// Returns null for an index outside 0..count-1.
	/// </summary>
	public FTip GetTipByIndex( int index )
	{
		if ( ( index < 0 ) || ( index >= mTips.Count ) ) {
			return null;
		}
		
		return ( mTips[index] );
	}
	
	public FTip GetTipByID( int id )
	{
		for ( int i = 0; i < mTips.Count; ++i ) {
			if ( mTips[i].ID == id ) {
				return ( mTips[i] );
			}
		}

		return ( null );
	}
	
	/// <summary>
	/// Changes every tip with that name whose state differs, and flags the tips panel for refresh.
	/// </summary>
	public void ActivateTip( string name, bool v )
	{
		for ( int i = 0; i < mTips.Count; ++i ) {
			if ( ( mTips[i].Name == name ) && ( mTips[i].Active != v ) ) {
				if ( v ) {
					mTips[i].MakeActive();
				}
				else {
					mTips[i].MakeInactive();
				}

				FApp.HUD.PageGame.UpdateTips = true;
			}
		}
	}
	
	public void UpdateTips()
	{
		for ( int i = 0; i < mTips.Count; ++i ) {
			mTips[i].Update();
		}
	}

	public void HandleOrientationChange()
	{
		SetTileSizeAndCenter();
	}

	/// <summary>
	/// Places the stage and picks the tile size by orientation: 84 px tiles in portrait and 74 px
	/// in landscape. When the width is unchanged it stops there; otherwise the tile map and every
	/// item rescale. The first call after Awake sees a change, since the default width is 80.
	/// </summary>
	public void SetTileSizeAndCenter()
	{
		if ( FApp.HUD.Portrait ) {
			mRenderStageCenter = cPortraitStageCenter;
		}
		else {
			mRenderStageCenter = cLandscapeStageCenter;
		}
		
		if ( mRenderStage != null ) {
			mRenderStage.Position = mRenderStageCenter;
		}

		float oldWidth = TileSize.x;
		
		if ( FApp.HUD.Portrait ) {
			TileSize = cTallPortaitTileSize;
		}
		else {
			TileSize = cLandscapeTileSize;
		}
		
		if ( Mathf.Abs( TileSize.x - oldWidth ) < float.Epsilon ) {
			return;
		}

		if ( mTileMap != null ) {
			mTileMap.UpdateTileSize();
		}
		
		for ( int i = 0; i < mItems.Count; ++i ) {
			mItems[i].UpdateTileSize();
		}
	}

	#region Toots Methods

	/// <summary>
	/// With no TootsEatType, every eat counts; otherwise only items of that type count.
	/// </summary>
	public void IncrementTootsEats( FItem item )
	{
		if ( item == null ) {
			return;
		}
		
		if ( !FUtil.Valid( TootsEatType ) ) {
			++NumberTootsEat;
		}
		else if ( item.IsType( TootsEatType ) ) {
			++NumberTootsEat;
		}
	}
	#endregion
}
