using System.Collections.Generic;
using UnityEngine;
using System;
using System.Reflection;

/// <summary>
/// Board piece placed on an FTile. Owns its FNode visual tree, the selection, hint and alpha/scale
/// tweens, lock state and loot spawning. Subclasses override hitpoints, damage, healing and
/// hitpoint bars; the base versions are inert.
/// </summary>
public class FItem : IAnimTagResponder
{
	/// <summary>
	/// Offset added to the label's position when TurnOnText or FlashText first creates it. For
	/// example, a label at the node origin ends up at (25, -25).
	/// </summary>
	public static Vector2 cTextOffset = new Vector2(25.0f, -25.0f);
	
	protected Vector3 mPosition;
	protected int mPlayerID;
	protected FItemType mType;
	protected FNode mNode;
	protected FNode mMainVisual;
	protected FLabel mText;
	
	protected FTile mCurrentTile;
	protected bool mSelected;
	
	protected GoTween mNodeAlphaTween;
	protected GoTween mNodeScaleTween;
	
	protected bool mHinting;
	protected GoTween mHintTween;
	
	protected int mLockHitpoints;
	protected FSprite mLockedSprite;
	
	protected FNode mPowerTargetEffect;
	protected GoTween mNodeSelectionTween;
	
	protected bool mAlive;
	protected bool mSpawnedLoot;
	
	
	//	object info
	public int ID { get; set; }
	public int PlayerID { get { return mPlayerID; } }
	public FPlayer Player { get { return FApp.World.GetPlayer(PlayerID); } }

	public FItemType Type { get { return mType; } }
	/// <summary>
	/// Returns -1 when no type is set, so callers can compare IDs without a null check.
	/// </summary>
	public int TypeID { get { return (mType != null) ? mType.ID : -1; } }
	public bool IsMob { get { if( mType == null ) { return false; } else { return mType.IsMob; } } }

	//	visuals
	public FNode Node { get { return mNode; } }
	public FNode MainVisual { get { return mMainVisual; } }
	public FLabel Text { get { return mText; } }

	//	position in world
	public FTile CurrentTile { get { return mCurrentTile; } set { mCurrentTile = value; } }
	public bool Selected { get { return mSelected; } }
	
	//	hints
	public bool Hinting { get { return mHinting; } }
	
	//	locking
	public bool Locked { get { return mLockHitpoints > 0; } }
	/// <summary>
	/// Reads Type directly, so this throws if no type has been assigned yet.
	/// </summary>
	public bool CanMove { get { return !Locked && Type.Moveable; } }
	/// <summary>
	/// A locked item can still match when its type sets MatchableWhenLocked. An unmatchable type
	/// never matches, locked or not.
	/// </summary>
	public bool CanMatch { get { return Type.Matchable && (!Locked || Type.MatchableWhenLocked); } }
	
	//	helpers
	public string Name { get { return mType.Name; } }
	public bool Alive { get { return mAlive; } }
	public string DebugName { get { return "ID" + ID + mType.Name; } }
	public string VisibleName { get { return mType.VisibleName; } }
	public float ZDepth { get { return mType.ZDepth; } }
	public int MaximumHitpoints { get { return mType.MaximumHitpoints; } }
	public Vector3 Position { get { return mPosition; } set { SetPosition(value); } }
	public bool AwardedScore { get; set; }
	
	/// <summary>
	/// An empty or null LootTable means the item has no loot. Kill reads this before it spawns any
	/// loot.
	/// </summary>
	public bool HasLoot { get { return !string.IsNullOrEmpty(mType.LootTable); } }
	
	//	virtual & placeholder methods
	public virtual int Hitpoints { get { return 0; } set { ; } }
	public int ResourceTrickleTimer   { get; set; }
	public int SpawnTimer   { get; set; }
	public string TriggerName { get; set; }
	
	public virtual int CurrentTargetID { get { return -1; } }
	public virtual int SleepTurns { get { return 0; } }
		
	//	INITIALIZATION
	public virtual void Initialize()
	{
		// Resets every field so a reused instance carries no tweens, lock or selection from an
		// earlier life. mAlive starts true, and Kill depends on that.
		mPlayerID = -1;
		mType = null;
		mNode = null;
		mMainVisual = null;
		mText = null;
		mSelected = false;
		mNodeAlphaTween = null;
		mNodeScaleTween = null;
		mHinting = false;
		mHintTween = null;
		mLockHitpoints = 0;
		mLockedSprite = null;
		mPowerTargetEffect = null;
		AwardedScore = false;
		mAlive = true;
		mSpawnedLoot = false;
		
		ResourceTrickleTimer = 0;
		SpawnTimer = 0;
	}
	
	/// <summary>
	/// Both overloads forward to Type and throw if no type is set.
	/// </summary>
	public bool IsType(string typeName)
	{
		return Type.IsType(typeName);
	}
	public bool IsType(int typeID)
	{
		return Type.IsType(typeID);
	}
	
	public bool TransformType(FItemType newType)
	{
		if( newType == null ) { return false; }
		// Asking for the current type counts as success and skips the untrack/track pair.
		if( newType == mType ) { return true; }
		
		// The world is told about the change in two steps: untrack under the old type here, and
		// track again only after mType has changed. Reordering would file the item under the wrong
		// type.
		FApp.World.UntrackAbstractItemActive(this);
		
		// The visual is rebuilt only when the sprite name differs. Two types that share a sprite
		// keep the existing node and its children.
		string oldTypeSprite = mType.Sprite;
		mType = newType;
		
		//	if there's a new sprite, release the visual and init this type again
		if( mType.Sprite != oldTypeSprite ) {
			ReleaseVisual();
			InitializeVisual();
			SetVisualPosition();
		}
		
		FApp.World.TrackAbstractItemActive(this);

		//	set up lock if needed
		if( Type.Locked ) {
			Lock(Type.LockPoints);
		}
		
		return true;
	}
	
	public virtual void SetPlayerID(int id)
	{
		mPlayerID = id;
	}
	
	//	POSITION
	public FPoint2 GetPositionAsPoint()
	{
		return new FPoint2(mPosition);
	}
	public virtual void SetPosition(float x, float y)
	{
		// With no type there is no ZDepth, so the position is not stored at all.
		if( mType == null ) { return; }
		Vector3 p = new Vector3(x, y, mType.ZDepth);
		mPosition = p;
		
		FTile newTile = FApp.World.GetTileFromPoint(p);
		// The tile bookkeeping runs only when the item crosses into a different tile. Moving
		// within one tile just updates the visual.
		if( mCurrentTile != newTile ) {
			//	leave current tile
			if( mCurrentTile != null ) {
				mCurrentTile.RemoveItem(this);
			}

			//	enter new tile
			if( newTile != null ) {
				newTile.AddItem(this);
				
				//	checks to see if the type changes terrain under it
				if( !string.IsNullOrEmpty(mType.PlaceTerrainUnder) ) {
					FTerrainType terrainType = FApp.TerrainTypeManager.GetType(mType.PlaceTerrainUnder);
					if( newTile.Type != terrainType ) {
						newTile.Type = terrainType;
					}
				}
			}
		}
		
		//	set visual position
		SetVisualPosition();
	}
	public void SetPosition(Vector3 p)
	{
		SetPosition(p.x, p.y);
	}
	/// <summary>
	/// A grid point is a tile corner, so 0.5 is added to place the item at the centre. Point (2, 3)
	/// becomes (2.5, 3.5).
	/// </summary>
	public void SetPosition(FPoint2 p)
	{
		SetPosition(p.x + 0.5f, p.y + 0.5f);
	}
	public Vector3 GetScreenPosition()
	{
		return FApp.World.GetScreenPosition(mPosition);
	}
	
	public Vector3 GetCurrentVisualPosition()
	{
		if( mNode != null ) {
			return mNode.Position;
		}
		return Vector3.zero;
	}
	public void SetVisualPosition()
	{
		SetVisualPosition(FApp.World.GetVisualPosition(mPosition));
	}
	public void SetVisualPosition(Vector3 p)
	{
		if( mNode != null ) {
			mNode.Position = p;
		}
	}
	
	//	VISUALS
	protected virtual void InitializeVisual()
	{
		if( mType == null || !mType.Visible || FApp.World == null ) { return; }
		// A visible type with neither a GOTree name nor a sprite gets no node. Every later visual
		// call then falls through its null-node guard.
		if( string.IsNullOrEmpty(mType.GOTreeName) && string.IsNullOrEmpty(mType.Sprite) ) { return; }	//	nothing we can build
		
		// The node is built only once. A later call with a node already present only re-runs the
		// forced deselect below.
		if( mNode == null ) {
			mNode = new FNode();
			mNode.sortZ = mType.ZDepth;
			mNode.ShouldSortByZ = true;
			
			//	create the main visual
			mMainVisual = mType.CreateVisual(this, FApp.World.TileSize);
			if( mMainVisual != null ) {
				mNode.AddChild(mMainVisual);
			}
			FApp.World.RenderStage.AddChild(mNode);
			
			if( FUtil.Valid(mType.PersistentEffect) ) {
				FGameObjectNode effect = new FGameObjectNode(mType.PersistentEffect);
				effect.sortZ = mType.PersistentEffectSortZ;
				effect.Scale = FApp.World.TileScaleFactor;
				mNode.AddChild(effect);
			}
		}
		
		//	NOTE: if we do not explicitly do this now then the first item to select will not have its full scal
		//	in the common case that this is a super class that only becomes visible once its visual is initialized
		Select(false, Color.white, false, true);
	}
	
	/// <summary>
	/// Swaps the sprite only when the main visual is an FSprite and the name differs. It returns
	/// true only when a swap happened, so callers can tell a real change apart.
	/// </summary>
	protected bool SyncMainVisual(string n)
	{
		if( mMainVisual == null ) {
			return false;
		}
		
		FSprite sprite = mMainVisual as FSprite;
		if( sprite != null && sprite.Element.Name != n ) {
			sprite.SetSprite(n);
			return true;
		}
		
		return false;
	}
	
	protected void SyncVisualAlpha(float minimum, float maximum, float time)
	{
		if( mNode == null ) { return; }
		
		// Any running pulse is destroyed and alpha is reset to 1, so the new range starts from a
		// known value.
		if( mNodeAlphaTween != null ) {
			mNodeAlphaTween.destroy();
			mNodeAlphaTween = null;
			mNode.Alpha = 1.0f;
		}
		
		// Equal bounds mean a fixed alpha with no tween. A range gives an endless ping-pong from
		// minimum to maximum lasting time per leg.
		if( Mathf.Abs(minimum - maximum) < float.Epsilon ) {
			mNode.Alpha = minimum;
		} else {
			mNode.Alpha = minimum;
			mNodeAlphaTween = new GoTween(
				mNode,
				time,
				new GoTweenConfig().floatProp("Alpha", maximum).setIterations(-1, GoLoopType.PingPong)
			);
			Go.addTween(mNodeAlphaTween);
			mNodeAlphaTween.play();
		}
	}
	
	protected void SyncVisualScale(float minimum, float maximum, float time)
	{
		if( mNode == null ) { return; }
		
		// Works the same way as SyncVisualAlpha, but for scale, and resets to 1.0 before the new
		// range is applied.
		if( mNodeScaleTween != null ) {
			mNodeScaleTween.destroy();
			mNodeScaleTween = null;
			mNode.Scale = 1.0f;
		}
		
		if( Mathf.Abs(minimum - maximum) < float.Epsilon ) {
			mNode.Scale = minimum;
		} else {
			mNode.Scale = minimum;
			mNodeScaleTween = new GoTween(
				mNode,
				time,
				new GoTweenConfig().floatProp("Scale", maximum).setIterations(-1, GoLoopType.PingPong)
			);
			Go.addTween(mNodeScaleTween);
			mNodeScaleTween.play();
		}
	}
	
	public Color GetColor()
	{
		if( mNode == null ) { return Color.white; }
		return mNode.Color;
	}
	
	public void SetColor(Color color)
	{
		if( mNode != null )
		{
			mNode.Color = color;
		}
	}
	
	public Color GetAdditiveTint()
	{
		if( mNode == null ) { return FUtil.TransparentBlack; }
		return mNode.AdditiveTintColor;
	}
	public void SetAdditiveTint(Color tint)
	{
		if( mNode != null ) {
			mNode.AdditiveTintColor = tint;
		}
	}
	
	//	WHATNOT
	public virtual bool SetType(FItemType newType, FPlayer owner)
	{
		if( newType == mType || newType == null ) {
			return false;
		}
		
		//	prevent any modifications if we're not the same type
		if( mType != null && mType.VisualPrefab != newType.VisualPrefab ) {
			return false;
		}
		
		mType = newType;
		
		//	make sure we initialize visual for a different type as the visual init logic will check to see if it needs
		//	to change types
		if( mType.Visible ) {
			InitializeVisual();
		}
		
		return true;
	}
	
	public virtual void ReleaseStuff()
	{
		ReleaseVisual();
	}
	public virtual void ReleaseVisual()
	{
		DisableVisual();
		
		if( mNode != null )
		{
			mNode.Dispose();
			mNode = null;
		}
		if( mText != null )
		{
			mText.Dispose();
			mText = null;
		}
		if( mLockedSprite != null )
		{
			mLockedSprite.Dispose();
			mLockedSprite = null;
		}
		if( mPowerTargetEffect != null ) {
			mPowerTargetEffect.Dispose();
			mPowerTargetEffect = null;
		}
	}
	
	public void EnableVisual()
	{
		if( mNode != null ) {
			FApp.World.RenderStage.AddChild(mNode);
		}
	}
	
	public void DisableVisual()
	{
		if( mNode != null ) {
			FApp.World.RenderStage.RemoveChild(mNode);
		}
	}
	
	public void TurnOnText(string text)
	{
		if( mText == null ) {
			// TurnOnText builds the label at scale 0.6 and FlashText at 0.8. Whichever runs first
			// fixes the scale, because the label is reused after that.
			mText = new FLabel("DimboBodyStroke", "");
			mText.Scale = 0.6f;
			mText.Position += cTextOffset;
			mText.sortZ = 100.0f;
		}
		if( !mText.OnStage ) {
			// Assumes mNode exists. Calling this after ReleaseVisual or PlayMatchedEffect would
			// throw.
			mNode.AddChild(mText);
		}
		mText.Text = text;
	}
	
	public void TurnOffText()
	{
		if( mText != null && mText.OnStage ) {
			mNode.RemoveChild(mText);
		}
	}

	public void FlashText( string text, Color col )
	{
		if( mText == null ) {
			mText = new FLabel("DimboBodyStroke", "");
			mText.Scale = 0.8f;
			mText.Position += cTextOffset;
			mText.sortZ = 100.0f;
		}
		if( !mText.OnStage ) {
			mNode.AddChild(mText);
		}
		mText.Text = text;
		mText.Color = col;
		mText.Alpha = 0.0f;
		// Two ping-pong iterations of 0.25 s fade the label in and back out, about 0.5 s in total.
		// EndFlashText then takes it off the node.
		GoTween fadeTween = new GoTween(
			mText, 
			0.25f,
			new GoTweenConfig()
				.floatProp("Alpha",	1.0f)
				.setIterations(2, GoLoopType.PingPong)
				.setEaseType(GoEaseType.Linear)
		);
		fadeTween.setOnCompleteHandler( EndFlashText );
		Go.addTween(fadeTween);
	}

	public void EndFlashText( AbstractGoTween tween )
	{
		if( mText != null && mText.OnStage ) {
			Go.killAllTweensWithTarget(mText);
			mNode.RemoveChild(mText);
		}
	}
	
	public virtual void SelectInvisible(bool v)
	{
		mSelected = v;
	}
	
	public virtual void Select(bool v, Color color, bool primary = true, bool force = false)
	{
		// With no node, only a deselect is recorded. A select request on an item without a visual
		// is dropped.
		if( mNode == null ) {
			if( !v ) {
				mSelected = false;
			}
			return;
		}

		// Any selection call ends a running hint first, so the hint and selection tweens never
		// fight over AdditiveTintColor.
		if( mHinting )
		{
			StopHint();
		}
		
		// force reapplies the current state. InitializeVisual relies on this to settle the tint of
		// a freshly built node.
		if( mSelected == v && !force ) { return; }
		mSelected = v;
		
		if( mNodeSelectionTween != null ) {
			mNodeSelectionTween.destroy();
			mNodeSelectionTween = null;
		}
		
		if( mSelected )
		{
			// Tinting up takes 0.05 s and clearing takes 0.15 s. The earlier selection tween is
			// destroyed first, so the two never overlap.
			mNodeSelectionTween = new GoTween(
				mNode, 
				0.05f,
				new GoTweenConfig()
					.colorProp("AdditiveTintColor", FWorld.SelectionTint)
			);
			Go.addTween(mNodeSelectionTween);
		}
		else
		{
			mNodeSelectionTween = new GoTween(
				mNode, 
				0.15f,
				new GoTweenConfig()
					.colorProp("AdditiveTintColor", FUtil.TransparentBlack)
			);
			Go.addTween(mNodeSelectionTween);
		}
	}
	
	public void PlayUnlockTransformEffect()
	{
		if( !FUtil.Valid(mType.UnlockTransformEffect) ) { return; }
		
		FImpactEffect effect = FImpactEffectManager.GetImpactEffect(mType.UnlockTransformEffect);
		if( effect == null ) { return; }
		
		//	on target
		effect.SpawnOnTarget(this);
	}
	
	public void PlayDestroyEffect()
	{
		if( !string.IsNullOrEmpty(mType.DeathEffect) ) {
			FGameObjectNode death = new FGameObjectNode(mType.DeathEffect);
			death.Position = GetScreenPosition();
			
			FApp.HUD.PageGame.AddChild(death);
			
			death.BeginLifespan(mType.DeathEffectTime);
		}
		
		if (this.Player != null && this.Player.IsAI)
			FApp.SoundManager.PlaySoundSet("MobDeathStinger");
	}
	
	public void PlayGenericEffect( string effectName, float duration = -1.0f )
	{
		if( !string.IsNullOrEmpty(effectName) )
		{
			FGameObjectNode death = new FGameObjectNode(effectName);
			death.Position = GetScreenPosition();
			FApp.HUD.PageGame.AddChild(death);
			if( duration > 0.0f )
				death.BeginLifespan(duration);
		}
	}
	
	public virtual void StartHint()
	{
		//	we can only animate if visual is valid
		if( mNode == null || !Node.OnStage ) {
			return;
		}

		//	kill early
		if( mHinting || mHintTween != null ) {
			mHintTween.destroy();
			mHintTween = null;
		}

		//	prime visual state for tween start
		mNode.Scale = 1.0f;
		mNode.AdditiveTintColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
		
		//	set up tween to pump in and out
		mHintTween = new GoTween(
				mNode, 
				0.3f,
				new GoTweenConfig()
					.floatProp("Scale", 1.1f)
					.colorProp("AdditiveTintColor", FWorld.HintTint)
					.setIterations(6, GoLoopType.PingPong)
		);
		Go.addTween(mHintTween);
		
		mHinting = true;
	}
	
	public virtual void StopHint()
	{
		//	we can only animate if visual is valid
		if( mNode == null || !Node.OnStage ) {
			return;
		}
		
		//	kill early
		if( !mHinting || mHintTween == null ) {
			return;
		}
		
		mHintTween.destroy();

		//	prime visual state for tween start
		mNode.Scale = 1.0f;
		
		//	eat ref
		mHintTween = null;
		mHinting = false;
	}
	
	public bool CanApplyTool(FItemType toolType, FUnit unit = null, bool checkRange = false, int lockCount = 0)
	{
		if( toolType == null ) {
			return false;
		}
		
		// Dead items, unowned items and items not standing on a tile never accept tools.
		if( !Alive || Player == null || CurrentTile == null ) {
			return false;
		}
		
		//	something has to be checking range
		if( checkRange ) {
			if( unit == null ) {
				return false;
			}
			
			if( DistanceToItemFloat(unit) > toolType.MaximumRange ) {
				return false;
			}
		}
		
		//	if i'm locked i can only get damaged if i'm allowed to
		if( Locked ) {
			if( toolType.DamageLockCount > 0 && lockCount < toolType.DamageLockCount ) {
				return true;
			}
			return false;
		}
		
		//	only apply healing tools if we need it
		if( toolType.DoesHeal ) {
			if( Hitpoints < MaximumHitpoints ) {
				return true;
			}
			return false;
		}
		
		//	check if we have this tool
		if( mType.HasTools ) {
			if( !mType.HasTool(toolType.Name) ) {
				return false;
			}
		}
		
		return true;
	}
	public bool ApplyTool(FPlayer player, FResourceCollector resources, FUnit unit, FItemType toolType)
	{
		//	valid?
		if( toolType == null ) {
			return false;
		}
		
		//	can it be done?
		if( !CanApplyTool(toolType) ) {
			return false;
		}

		//	flag that we unlocked this turn, so we don't run the branch below and destroy
		//
		//	this could probably be unified but I want to ship!!!
		bool wasUnlocked = false;
		//	if we're locked, process as a lock crack
		if( Locked ) {
			//	process the lock, and if it doesn't unlock, just exit
			if( !Unlock(toolType.Damage) ) {
				//	user gets loot from lock
				if( toolType.Name == "ToolGeneric" ) {
					//	null out the player, it prevents lock loot but allows non-lock loot from applying to this player
					if( resources != null ) {
						if( FUtil.Valid(Type.LootTable) && CurrentTile != null ) {
							GenerateLoot(Type.LootTable, CurrentTile.Point, player, resources, true);
						}
					}
				}
				
				//	done
				return true;
			} else {
				wasUnlocked = true;
			}
		}
		
		//	do the damage, which will often be lethal, and if it kills, we're done
		if( toolType.DoesDamage ) {
			// When the damage kills, that ends the use. When it does not kill and the user is the
			// owner, the call returns false and no tool effects are applied.
			if( DoDamage(player, unit, toolType, true) ) {
				return true;
			} else if(player == Player) {
				// DIRECT DAMAGE TO SELF WE DON'T PROCEED
				return false;
			}
		} else if( toolType.DoesHeal ) {
			//	do the healing
			DoHeal(toolType.Heal);
			return true;
		}
		
		//	if it's damaging or healing we get no other effects
		
		//	play the sounds
		FApp.SoundManager.PlaySoundSetAtPoint(toolType.UseToolSoundSet, mPosition, 1.0f, 1.0f, false, true);
		
		//	process the tool, which might spawn loot if type has it
		FToolEntry entry = mType.GetToolEntry(toolType.Name);
		// Loot for the kill is granted only when the tool entry gives no loot of its own.
		bool spawnDestroyLoot = true;
		if( entry != null && CurrentTile != null ) {
			if( !string.IsNullOrEmpty(entry.LootTable) ) {
				GenerateLoot(entry.LootTable, CurrentTile.Point, player, resources);
				
				//	if there's specific loot on death, don't bother giving the generic loot
				spawnDestroyLoot = false;
			} else if( entry.ToolName == "ToolGeneric" ) {
				//	generic tools only spawn loot if the item has it
				//	unlocking counts as an interaction too...
				if( Locked || wasUnlocked ) {
					if( resources != null ) {
						if( FUtil.Valid(Type.LootTable) ) {
							GenerateLoot(Type.LootTable, CurrentTile.Point, player, resources, true);
						}
					}
				}
			}
			
			//	destroy if we're supposed to
			if( entry.DestroyItem ) {
				// An item the tool has just unlocked is not killed. When the type names an
				// UnlockTransformType, it transforms instead.
				if( !wasUnlocked ) {
					Kill(player, resources, spawnDestroyLoot, true);
				} else {
					if( FUtil.Valid(Type.UnlockTransformType) ) {
						PlayUnlockTransformEffect();
						FApp.World.TransformItem(this, FApp.ItemTypeManager.GetDefaultType(Type.UnlockTransformType));
					}
				}
			}
		} else {
			// With no tool entry for this tool, or no tile, the item is killed outright.
			Kill(player, resources, spawnDestroyLoot, true); //--- THIS IS THE MAIN DEATH CALL
		}
		
		return true;
	}
	/// <summary>
	/// Manhattan distance with each axis rounded up. A difference of (1.2, 0.5) gives 2 + 1 = 3.
	/// </summary>
	public int DistanceToItem( FItem item )
	{
		if( item == null ) { return 0; }
		
		Vector3 distanceV = item.Position - Position;
		int distanceX = Mathf.CeilToInt(Mathf.Abs(distanceV.x));
		int distanceY = Mathf.CeilToInt(Mathf.Abs(distanceV.y));
		return (distanceX + distanceY);
	}
	public float DistanceToItemFloat( FItem item )
	{
		if( item == null ) { return 0.0f; }

		Vector3 diff = item.Position - Position;
		//	force distance calc to not care about depth offset
		diff.z = 0.0f;
		return diff.magnitude;
	}
	
	public void GenerateLoot(string lootTable, FPoint2 lootPoint, FPlayer recipientPlayer, FResourceCollector resources, bool fakeForCollector = false)
	{
		if( recipientPlayer == null ) {
			return;
		}
		
		//	collector can not have null player
		List<FItemType> rolled = FApp.ItemTypeManager.RollItems(recipientPlayer, FApp.LootTableManager.GetLootTable(lootTable), null);
		if( rolled == null ) {
			return;
		}
		
		// Works through rolled[0] each pass. Duplicates of the same type are counted and removed,
		// then the head is removed, so each type is awarded once with its total count. Null
		// entries are skipped.
		while( rolled.Count > 0 ) {
			if( rolled[0] == null ) {
				rolled.RemoveAt(0);
			} else {
				//	count all the pieces of loot of this type in the loot bundle, and remove them from the bundle
				int totalOfLootTypeInBundle = 1;
				for( int r = 1; r < rolled.Count; r++ ) {
					if( rolled[r] == rolled[0] ) {
						totalOfLootTypeInBundle++;
						rolled.RemoveAt(r);
						r--;
					}
				}
				
				if( rolled[0].IsResource ) {
					int resourceID = FApp.ResourceManager.GetID(rolled[0].Resource);
					
					// fakeForCollector sends amount 0 with the score only. The collector shows it,
					// but no resource is granted through it.
					if( fakeForCollector && resources != null ) {
						resources.AddAmount(resourceID, 0, rolled[0].Score, null, lootPoint, false);
					} else if( resources == null ) {
						//	NOTE: we're not putting this on the queue anymore 
						FResourceType resourceType = FApp.ResourceManager.GetType(resourceID);
						
						if( Type.Name == "PrizeBox" && resourceType != null )
						{
							//	get the destination, which we might not find, e.g. purchased power
							Vector2 localP = new Vector2(1024.0f, 1024.0f);
							FNode destNode = null;
							if( resourceType.Name == "Power" ) {
								destNode = FApp.HUD.GetNodeByName("PowerPanel");
							} else if( resourceType.Name == "Turns" ) {
								destNode = FApp.HUD.GetNodeByName("TurnPanel");
							} else {
								destNode = FApp.HUD.GetNodeByName("ResourcePanel");
							}
							
							//	if we found it and it's on stage, localize
							if( destNode != null && destNode.OnStage ) {
								localP = FApp.HUD.PageGame.LocalToLocal(destNode, Vector2.zero);
							}
							
							FApp.HUD.PageGame.TextCelebration(FLoc.Format("PrizeBox.Award",totalOfLootTypeInBundle,resourceType.VisibleName), resourceType.VisualDefinition, totalOfLootTypeInBundle, FApp.World.GetScreenPosition(lootPoint, 0.5f), localP, Color.white);
						}
						else
						{
							FApp.HUD.PageGame.QueueFlyoffResource(resourceID, -1, totalOfLootTypeInBundle, FApp.World.GetScreenPosition(lootPoint, 0.5f));
						}
						//	still have to do this
						recipientPlayer.AdjustResourceAmount(resourceID, totalOfLootTypeInBundle);
						FApp.HUD.PageGame.UpdateResources = true;	//	it would be better to wait for flyoff to complete, someday
					} else {
						resources.AddAmount(resourceID, totalOfLootTypeInBundle, rolled[0].Score, this, lootPoint, true);
					}
				} else if( rolled[0].IsConsumable && !fakeForCollector ) {
					FConsumableProto consumableProto = FApp.ConsumableManager.GetConsumableProto(rolled[0].Consumable);
					if( consumableProto != null ) {
						if( Type.Name == "PrizeBox" )
						{
							Vector2 localP = new Vector2(1024.0f, 1024.0f);
							FNode n = FApp.HUD.GetNodeByName("ConsumableButton");
							if( n != null && n.OnStage ) {
								localP = FApp.HUD.PageGame.LocalToLocal(n, Vector2.zero);
							}
							FApp.HUD.PageGame.TextCelebration(FLoc.Format("PrizeBox.Award",totalOfLootTypeInBundle,consumableProto.VisibleName), consumableProto.VisualDefinition, totalOfLootTypeInBundle, FApp.World.GetScreenPosition(lootPoint, 0.5f), localP, Color.white);
						}
						else
						{
							FApp.HUD.PageGame.QueueFlyoffResource(-1, consumableProto.ID, totalOfLootTypeInBundle, FApp.World.GetScreenPosition(lootPoint, 0.5f));
						}
						FApp.PlayerData.AddConsumable(consumableProto.Name, totalOfLootTypeInBundle, true, false);
						FApp.HUD.PageGame.CelebrateConsumables();
					}
				}
				
				rolled.RemoveAt(0);
			}
		}
	}
	
	/// <summary>
	/// Assumes mNode exists whenever the item has no lock sprite yet. The sprite is created when
	/// the item locks; relocking a locked item only resets the hitpoints.
	/// </summary>
	public void Lock(int lockHitpoints)
	{
		mLockHitpoints = lockHitpoints;
		
		if( mLockedSprite == null )
		{
			mLockedSprite = new FSprite(mType.LockSprite);
			
			SyncLockedSpriteWithHitpoints();

			mLockedSprite.sortZ = mType.LockSpriteDepthOffset;
			mLockedSprite.Scale = mType.LockSpriteScale * FApp.World.TileScaleFactor;
			mNode.AddChild(mLockedSprite);
		}
	}
	
	protected void SyncLockedSpriteWithHitpoints()
	{
		if( mType.SyncLockSpriteWithHitpoints ) {
			if( mLockedSprite != null ) {
				//	if there's a sprite for this layer, use that
				FHitpointLayer layer = mType.GetHitpointLayer(mLockHitpoints);
				if( layer != null && FUtil.Valid(layer.Sprite) ) {
					mLockedSprite.SetSprite(layer.Sprite);
				} else {
					// With no layer sprite, alpha runs from 0.25 at zero hitpoints to 1.0 at the
					// world's LockHitpoints. Half the hitpoints gives 0.625.
					mLockedSprite.Alpha  = 0.75f * mLockHitpoints / FApp.World.LockHitpoints;
					mLockedSprite.Alpha += 0.25f;
				}
			}
		}
	}
	
	public bool Unlock(int points = 1)
	{
		// Unlocking an item that is not locked counts as success.
		if( !Locked ) { return true; }
		
		//	all unlock attempts get a reaction
		PlayUnlockTransformEffect();

		//	can't take more hits than the lock
		mLockHitpoints -= points;
		
		//	if we've unlocked, get rid of the lock
		if( mLockHitpoints > 0 ) {
			SyncLockedSpriteWithHitpoints();
			
			//	sound?
			FApp.SoundManager.PlaySoundSetAtPoint(Type.LockDamageSoundSet, mPosition, 1.0f, 1.0f, false, true);
			
			//	let caller know we failed
			return false;
		}
		
		// Damage past zero is clamped, so Locked stays false and saved state never holds a
		// negative value.
		mLockHitpoints = 0;
		
		if( mLockedSprite != null ) {
			mNode.RemoveChild(mLockedSprite);
			mLockedSprite = null;
		}
		
		FApp.World.NumberItemsUnlocked++;
		
		//	sound?
		FApp.SoundManager.PlaySoundSetAtPoint(Type.LockDeathSoundSet, mPosition, 1.0f, 1.0f, false, true);
		
		//	this means i need to animate from locked state... and stop doing it!
		string unlockAnim = Type.UnlockAnim;
		
		//	transform back to the original type
		if( FUtil.Valid(Type.UnlockTransformType) ) {
			FApp.World.TransformItem(this, FApp.ItemTypeManager.GetDefaultType(mType.UnlockTransformType));
		}
				
		//	play whatever unlock anim we have
		if( FUtil.Valid(unlockAnim) ) {
			PlayAnimation(unlockAnim);
		}
		
		// Only a type with a non-default locked anim speed restores normal speed.
		if( mNode != null && Mathf.Abs(Type.LockedAnimSpeed - 1.0f) > float.Epsilon ) {
			mNode.SetAnimSpeed(1.0f, true);
		}
		
		//	this can break objectives, so tell the world to check on us
		FApp.World.CheckObjectives(false, false, false);

		return true;
	}
	
	//	POWERS
	protected void CreatePowerTargetEffect()
	{
		if( mNode == null ) { return; }
		
		FGameObjectNode target = new FGameObjectNode("Prefabs/FX/FXPowerTarget2");
		target.sortZ = -1.0f;
		target.Scale = FApp.World.TileScaleFactor;
		mPowerTargetEffect = target;
	}
	
	public void TurnOnPowerTargetEffect()
	{
		if( mPowerTargetEffect == null ) {
			CreatePowerTargetEffect();
		}
		// If mNode is null, CreatePowerTargetEffect builds nothing and this line throws.
		if( !mPowerTargetEffect.OnStage ) {
			mNode.AddChild(mPowerTargetEffect);
		}
	}
	public void TurnOffPowerTargetEffect()
	{
		if( mPowerTargetEffect == null ) { return; }
		if( mPowerTargetEffect.OnStage ) {
			mNode.RemoveChild(mPowerTargetEffect);
		}
	}

	public void TurnOnTargetEffect( float duration = 5.0f )
	{
		FNode targetNode = new FGameObjectNode("Prefabs/FX/FXMobTarget");
		targetNode.BeginLifespan( duration );
		mNode.AddChild( targetNode );
	}
	
	public virtual int GetManualPowerCharge()
	{
		return 0;
	}
	public bool CanSlide()
	{
		//	item type says
		if( Type.Block ) { return false; }
		if( Locked ) { return false; }
		if( !Type.Moveable ) { return false; }
		return Type.Slideable;
	}
	
	//	powers
	public FPowerEntry GetPower(FPowerEntry.Modes mode)
	{
		return Type.GetPower(mode);
	}
	public bool HasPower(FPowerEntry.Modes mode)
	{
		return Type.HasPower(mode);
	}
	
	public virtual bool DoDamage(FPlayer player, FUnit unit, FItemType toolType, bool primaryDamage, int damageAmount = 0)
	{
		return false;
	}
	
	/// <summary>
	/// Do damage that the tile does when matched on the tile.  Return value indicates a favor done to the matching player - TRUE result will cause the match
	/// to get more of the tiles credit.  
	/// </summary>
	/// <returns>
	/// true if the tile matched with tile does "positive" to the tile. 
	/// </returns>
	/// <param name='player'>
	/// The player who matched the item that does damage when matched. 
	/// </param>
	public virtual bool DoTileMatch(FPlayer player, FUnit unit, FItemType toolType)
	{
		return false;
	}

	public virtual void PlaySoundSet(string name)
	{
		FApp.SoundManager.PlaySoundSetAtPoint(name, mPosition, 1.0f, 1.0f, false, true);
	}
	
	public virtual void ProcessAttackTag()
	{
		
	}
	
	public virtual void ProcessSpawnTag(FAnimTagSpawn spawnTag)
	{
		if( spawnTag == null ) {
			return;
		}

		FGameObjectNode newNode = null;
		if( spawnTag.GOTree != null )
		{
			FGOTreeInstance instance = FGOTreeManager.Build(spawnTag.GOTree, this);
			if( instance == null ) { return; }
			
			//	setup the positioning shit also
			newNode = new FGameObjectNode( instance.Base, false, instance.BasePrefab );
			newNode.AnchorX = instance.AnchorOffset.x;
			newNode.AnchorY = instance.AnchorOffset.y;
			newNode.CanonicalSizeX = instance.CanonicalSize.x;
			newNode.CanonicalSizeY = instance.CanonicalSize.y;
			if( Mathf.Abs(instance.CanonicalSize.x - FApp.World.TileSize.x) > float.Epsilon ) {
				newNode.ScaleX = FApp.World.TileSize.x / instance.CanonicalSize.x;
			}
			if( Mathf.Abs(instance.CanonicalSize.y - FApp.World.TileSize.y) > float.Epsilon ) {
				newNode.ScaleY = FApp.World.TileSize.y / instance.CanonicalSize.y;
			}
		}
		else if( spawnTag.Prefab != null ) {
			newNode = new FGameObjectNode(spawnTag.Prefab, true, spawnTag.Prefab);
			newNode.Scale = FApp.World.TileScaleFactor;
		}

		// Spawned nodes sort relative to this item's node. They go to the SpawnAt child when it is
		// found and to the item's node position otherwise.
		if( newNode != null && mNode != null && spawnTag != null ) {
			newNode.sortZ = mNode.sortZ + spawnTag.ZOffset;
			
			//	location
			bool noSpawnAtFound = true;
			if( spawnTag.SpawnAt != null )
			{
				FGameObjectNode myNode = mNode.FindNodeOfType<FGameObjectNode>();
				if( myNode != null && myNode.GameObj != null ) {
					GameObject child = null;
					if( myNode.BasePrefab != null ) {
						// A GOTree built from a prefab is searched by prefab match. A plain game
						// object is searched by name.
						child = myNode.GameObj.FindFirstRecursiveMatchingPrefab(spawnTag.SpawnAt, myNode.BasePrefab);
					} else {
						child = myNode.GameObj.FindFirstRecursive(spawnTag.SpawnAt);
					}
					if( child != null ) {
						newNode.Position = new Vector2(child.transform.position.x, child.transform.position.y);
						noSpawnAtFound = false;
					}
				}
			}
			if( noSpawnAtFound ) {
				newNode.Position = mNode.Position;
			}
			
			FApp.World.RenderStage.AddChild(newNode);
			
			// A negative Lifespan keeps the spawned node until something removes it.
			if( spawnTag.Lifespan >= 0.0f ) {
				newNode.BeginLifespan(spawnTag.Lifespan);
			}
		}
	}

	public virtual void FireTag(FAnimTag tag)
	{
		switch( tag.TagType )
		{
		case AnimTagTypes.Sound:
			FAnimTagSound soundTag = tag as FAnimTagSound;
			PlaySoundSet(soundTag.SoundSetName);
			break;
			
		case AnimTagTypes.Attack:
			ProcessAttackTag();
			break;
			
		case AnimTagTypes.Spawn:
			ProcessSpawnTag(tag as FAnimTagSpawn);
			break;
			
		case AnimTagTypes.CallMethod:
			FAnimTagCallMethod callTag = tag as FAnimTagCallMethod;
			// Looks up a public instance method by name on the runtime type. A missing method, or
			// a wrong parameter count or type, is ignored quietly.
			MethodInfo mi = GetType().GetMethod(callTag.MethodName);
			if( mi == null ) {
				return;
			}
			try {
				mi.Invoke(this, callTag.Params);
			} catch(TargetParameterCountException) {
			} catch(ArgumentException) {
			}
			break;
		}
	}
	
	public virtual void WorldWait()
	{
		if( FApp.World != null ) {
			FApp.World.WaitOnItem();
		}
	}
	
	public virtual void StopWorldWait(string reason)
	{
		if( FApp.World != null ) {
			FApp.World.StopWaitOnItem();
		}
	}
	
	public virtual void Kill(FPlayer killer = null, FResourceCollector collector = null, bool spawnLoot = false, bool playEffects = false, bool countKill = true)
	{
		//	this can happen if an item has to get destroyed twice - once by an effect and once because placed items are special!
		if( !mAlive ) {
			return;
		}
		
		if( playEffects ) {
			PlayDestroyEffect();	
		}
		
		// Loot is spawned at most once per life. Kill uses CurrentTile, and for the wildcard type
		// it uses the collector, without null checks.
		if( spawnLoot && HasLoot && !mSpawnedLoot ) {
			if( Type == FApp.ItemTypeManager.WildcardItemType ) {
				collector.GenerateLootForWildCard(this, killer);
			} else {
				GenerateLoot(Type.LootTable, CurrentTile.Point, killer, collector);
			}
			mSpawnedLoot = true;
			
			if( !string.IsNullOrEmpty(Type.DeathPrizeBoxLootTable) ) {
				FApp.World.SpawnPrizeBox(CurrentTile.Point, Type.DeathPrizeBoxLootTable);
			}
		}
		
		if( countKill ) {
			FApp.World.TrackAbstractItemKill(mType, 1);
		}
		
		// mAlive is cleared before the item is queued for destroy, so later tool checks reject it.
		mAlive = false;
		
		FApp.World.QueueForDestroy(this);
	}
	
	public void PlayMatchedEffect(float duration)
	{
		if( mNode == null ) { return; }
		
		//	catch node and disconnect it from the item
		FNode n  = mNode;
		// The node is taken off the item before the effect plays, so later item calls do not touch
		// the fading node. The item has no visual from then on.
		mNode = null;
		DisableVisual();
		
		GoTweenFlow flow = new GoTweenFlow();
		
		GoTween scaleTween = new GoTween(
			n, 
			duration,
			new GoTweenConfig()
				.floatProp("Scale", 2.0f)
		);
		GoTween alphaTween = new GoTween(
			n, 
			0.35f * duration,
			new GoTweenConfig()
				.floatProp("Alpha", 0.0f)
				.onComplete(n.RemoveFromContainer)
		);
		
		// Scale grows to 2 over the full duration. The fade starts at 35% and lasts 35%. For 1 s,
		// it fades from 0.35 s to 0.7 s and is then removed from its container.
		flow.insert(0.0f, scaleTween);
		flow.insert(0.35f * duration, alphaTween);
		
		flow.play();
	}
	
	//	STATE
	public virtual void FillState(FStateItem s)
	{
		s.PlayerID = PlayerID;
		// Saving needs a current tile and throws without one.
		s.Point = CurrentTile.Point;
		s.ItemType = mType;
		s.AwardedScore = AwardedScore;
		s.LockHitpoints = mLockHitpoints;
	}
	
	/// <summary>
	/// Restores only lock hitpoints and score. Type, owner and position come from elsewhere, and
	/// the lock sprite is not rebuilt here.
	/// </summary>
	public virtual void ApplyState(FStateItem s)
	{
		mLockHitpoints = s.LockHitpoints;
		AwardedScore = s.AwardedScore;
	}
	
	//	GOTree 
	public virtual void SetMainVisualGOTree(string GOTreeName)
	{
		FGOTreeInstance instance = FGOTreeManager.Build(GOTreeName, this);
		if( instance == null ) { return; }
		
		FGameObjectNode node = new FGameObjectNode( instance.Base, false, instance.BasePrefab );
		node.AnimDef = instance.AnimDef;
		node.AnchorX = instance.AnchorOffset.x;
		node.AnchorY = instance.AnchorOffset.y;
		node.CanonicalSizeX = instance.CanonicalSize.x;
		node.CanonicalSizeY = instance.CanonicalSize.y;
		if( Mathf.Abs(instance.CanonicalSize.x - FApp.World.TileSize.x) > float.Epsilon ) {
			node.ScaleX = FApp.World.TileSize.x / instance.CanonicalSize.x;
		}
		if( Mathf.Abs(instance.CanonicalSize.y - FApp.World.TileSize.y) > float.Epsilon ) {
			node.ScaleY = FApp.World.TileSize.y / instance.CanonicalSize.y;
		}
		
		
		node.sortZ = 0.0f;
		
		//	if i don't need to reorder visuals, might be faster, but is it worth the allocation
		if( mMainVisual != null ) {
			// The old main visual is taken out of its container before the new one is added under
			// mNode.
			mMainVisual.RemoveFromContainer();
		}
		
		mMainVisual = node;
		mNode.AddChild(mMainVisual);
	}

	public bool PlayAnimation(string animation, bool waitForCompletion = false, bool returnToIdle = true, bool delayFrameBeforeAnimating = false)
	{
		FAnimDef def = GetAnimDef();
		if( def == null ) {
			return false;
		}
		
		int animTypeID = FAnimDefManager.GetAnimTypeID(animation);
		if( animTypeID < 0 ) {
			return false;
		}

		if( !def.HasAnim(animTypeID) ) {
			return false;
		}
		
		// The world wait starts before the sequence runs. The queued call ends it, so a sequence
		// that never finishes leaves the world waiting.
		if( waitForCompletion ) {
			WorldWait();
		}
		
		//	idea here is to set up the all the actions necessary so that player doesn't have to fuck around with it outside
		FNodeActionSequence seq = new FNodeActionSequence();
		
		// The optional one-frame delay lets the node settle before the animation starts.
		if( delayFrameBeforeAnimating ) {
			seq.AddAction(new FNodeActionDelayFrame(1));
		}
		
		//	designate that we're going to animate
		seq.AddAction(new FNodeActionPlayAnimType(animTypeID, true, this, false));
		
		//	restart waiting as necessary
		if( waitForCompletion ) {
			seq.AddAction(	new FNodeActionCallMethod(	delegate() { 
					StopWorldWait(animation + " anim finish");
				}, 
				true
			));
		}
		
		//	goes back to idle anim
		if( returnToIdle ) {
			seq.AddAction(new FNodeActionPlayAnimType(AnimTypes.Idle, true, this, true));
		}
		
		//	add it to go
		mNode.AddAction(seq);
		
		return true;
	}
	
	public void StopNodeActions()
	{
		if( mNode != null ) {
			mNode.StopAllActions();
		}
	}
	
	public virtual void TurnOnHitpointBar()
	{
		//	handled by subclasses
	}
	
	public virtual void TurnOffHitpointBar(bool instant = true)
	{
		//	handled by subclasses
	}
	
	public virtual void SyncHitpoints(bool force = false)
	{
		//	handled by subclasses
	}
	
	public virtual int DoHeal(int amount)
	{
		return 0;
	}
	
	public void FlyoffText(string text, Color start, Color end)
	{
		Vector3 localP = mPosition;
		localP.y += 1.0f;
		FApp.HUD.PageGame.FlyoffText2(text, GetScreenPosition(), FApp.World.GetScreenPosition(localP), start, end, 1.0f);
	}
	
	public virtual void SetHitpointsOnLoad(int amount)
	{
		//	subclass will override
	}
	
	public virtual FAnimDef GetAnimDef()
	{
		if( mNode == null ) { return null; }
		
		// The anim def is looked for on the root node first and then on the main visual.
		FGameObjectNode gameObjectNode = mNode as FGameObjectNode;
		if( gameObjectNode == null ) {
			if( mMainVisual != null ) {
				gameObjectNode = mMainVisual as FGameObjectNode;
			}
			if( gameObjectNode == null ) {
				return null;
			}
		}
		
		return gameObjectNode.AnimDef;
	}
	
	public virtual void UpdateTileSize()
	{
		if( FApp.World == null ) { return; }
		if( mMainVisual != null ) {
			mMainVisual.Scale = FApp.World.TileScaleFactor;
		}
		if( mLockedSprite != null ) {
			mLockedSprite.Scale = mType.LockSpriteScale * FApp.World.TileScaleFactor;
		}
		if( mPowerTargetEffect != null ) {
			mPowerTargetEffect.Scale = FApp.World.TileScaleFactor;
		}
		
		SetVisualPosition();
	}
	
	public bool CanAttack()
	{
		// Only an automatic power whose action is Attack counts.
		FPowerEntry p = GetPower(FPowerEntry.Modes.Automatic);
		if( p != null && p.Action == FPowerEntry.Actions.Attack ) {
			return true;
		}
		
		return false;
	}
}
