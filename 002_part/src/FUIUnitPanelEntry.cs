/*
 * Represents one reusable slot in the scrolling unit panel, showing either an age's unlock
 * progress bar or a trainable unit with its resource cost, and turning touches on it into age-up
 * requests or drag-to-train gestures. The owning panel calls Initialize and then Layout, which
 * allocates the child nodes once and constrains them; SetAge or SetItemType then switch the slot
 * between modes, rebuild the unit visual and call SyncAge or SyncUnit to match the player's state.
 * While on stage, a per-frame update refreshes the age bar and, once that age is both full and
 * reached, swaps in a nub sprite and schedules turn-based reminder pulses that TurnPassed plays.
 * The press, move and release handlers share mTapInProgress and mSelected: pressing a unit starts
 * a tap, dragging off it selects the unit and starts the train cursor, and releasing trains it.
 */
using UnityEngine;

public class FUIUnitPanelEntry : FNode {
    /// <summary>
    /// None is the starting value of mMode; Age and Unit are set only by SetAge and SetItemType,
    /// and the sync methods, update and touch handlers check it to decide what to do.
    /// </summary>
    public enum Modes {
        None,
        Age,
        Unit
    }
    protected LayoutStyles mLayoutStyle;

    protected FUIUnitPanel mUnitPanel;

    protected Modes mMode;

    protected FUICollider mCollider;

    protected FSprite mAgeSpriteBackground;
    protected FUIProgressBar mAgeProgressBar;

    /// <summary>
    /// The unit visual for Unit mode; this entry owns it, and ClearVisuals kills its tweens,
    /// detaches it and disposes it before any replacement is created.
    /// </summary>
    protected FNode mVisual;

    protected FSprite mResourceIcon;
    protected FLabel mResourceCost;

    /// <summary>
    /// Set to true only by dragging a trainable unit off the entry in HandleMove; HandleRelease
    /// reads it to decide whether to train.
    /// </summary>
    protected bool mSelected = false;
    /// <summary>
    /// True from a press on a Unit-mode entry until release; age entries never set it, so move and
    /// release do nothing for them.
    /// </summary>
    protected bool mTapInProgress = false;

    protected FItemType mItemType;
    protected FAge mAge;

    protected Vector2 mPositionOffset = Vector2.zero;
    protected Vector2 mPopupOffset = Vector2.zero;

    /// <summary>
    /// Negative means no reminder is scheduled, and it also lets HandleUpdate keep refreshing the
    /// age bar; HandleUpdate sets it to a "Turns" threshold once the age is full and reached, and
    /// TurnPassed lowers it after each pulse.
    /// </summary>
    protected int mAgeReminderTurn = -1;

    public FUIUnitPanelEntry() : base() {
        
    }

    public LayoutStyles LayoutStyle {
        get {
            return mLayoutStyle;
        }
    }

    public Modes Mode {
        get {
            return mMode;
        }
    }

    public FItemType ItemType {
        get {
            return mItemType;
        }
        set {
            SetItemType(value);
        }
    }

    public FAge Age {
        get {
            return mAge;
        }
        set {
            SetAge(value);
        }
    }

    public bool Selected {
        get {
            return mSelected;
        }
    }

    public Vector2 PopupOffset {
        get {
            return mPopupOffset;
        }
    }

    public void Initialize(FUIUnitPanel unitPanel) {
        mUnitPanel = unitPanel;

        Name = "PanelItem";
    }

    /// <summary>
    /// The style argument is stored and then overwritten, because LayoutHorizontal always sets the
    /// horizontal style.
    /// </summary>
    public void Layout(LayoutStyles style) {
        mLayoutStyle = style;

        LayoutHorizontal();
    }

    // Done only once to create resources. Will not be destroyed even if off page. The scroller will load and offload
    // as the player scrolls through the panel.
    protected void LayoutAllocate() {
        if (mCollider == null) {
            mCollider = new FUICollider("PanelEntry", false);
            mCollider.SignalPress += HandlePress;
            mCollider.SignalRelease += HandleRelease;
            mCollider.SignalMove += HandleMove;
        }

        if (mAgeSpriteBackground == null) {
            mAgeSpriteBackground = new FSprite("AgebarHole.png");
        }

        if (mAgeProgressBar == null) {
            mAgeProgressBar = new FUIProgressBar(string.Empty);
            // The foreground is 4 units narrower and 4 units shorter than the 12-unit background,
            // leaving a 2-unit border on each side when centred.
            mAgeProgressBar.SetData("HitPointBack.png", new Vector2(FUIUnitPanel.cAgeSpriteHorizontalSize.x, 12), "HitPointFront.png", new Vector2(FUIUnitPanel.cAgeSpriteHorizontalSize.x - 4, 8));
            mAgeProgressBar.SetPercentage(0f, true, true);
            mAgeProgressBar.DefaultForegroundColor = FUtil.FromHex(Color, "45e56d");
        }

        if (mResourceIcon == null) {
            mResourceIcon = new FSprite("WhiteSquare.png");
        }

        if (mResourceCost == null) {
            mResourceCost = new FLabel("DimboBodyStroke", string.Empty);
            mResourceCost.PointSize = 28;
            mResourceCost.Justify(Sides.Right, Sides.Bottom);
        }
    }

    public void LayoutHorizontal() {
        mLayoutStyle = LayoutStyles.Horizontal;
        LayoutAllocate();

        // On widescreen every size below is multiplied by the game page's up-scale, and the
        // resource icon is pushed down a further 10 units.
        float scale = 1;
        float iconOffset = 0;
        if (Futile.Screen.IsWidescreen()) {
            scale = FPageGame.cWidescreenUpScale;
            iconOffset = 10;
        }

        mCollider.AddSimpleConstraintX(FUIUnitPanel.cEntryHorizontalSize.x * scale, null, Sides.Center, Sides.Center);
        mCollider.AddSimpleConstraintY(FUIUnitPanel.cEntryHorizontalSize.y, null, Sides.Middle, Sides.Middle);
        AddChild(mCollider);

        mAgeSpriteBackground.AddSimpleConstraintX(FUIUnitPanel.cAgeSpriteHorizontalSize.x * scale, null, Sides.Center, Sides.Center);
        mAgeSpriteBackground.AddSimpleConstraintY(FUIUnitPanel.cAgeSpriteHorizontalSize.y * scale, null, Sides.Middle, Sides.Middle, -12);
        AddChild(mAgeSpriteBackground);

        mAgeProgressBar.AddSimpleConstraintX(FUIUnitPanel.cAgeSpriteHorizontalSize.x * scale, null, Sides.Center, Sides.Center);
        // Anchored with its bottom to the top of the age background, so the bar sits just above
        // the hole sprite.
        mAgeProgressBar.AddSimpleConstraintY(12 * scale, null, Sides.Bottom , Sides.Top);
        mAgeSpriteBackground.AddChild(mAgeProgressBar);

        mResourceIcon.AddSimpleConstraintX(FUIUnitPanel.cEntryResourceIconSize.x * scale, null, Sides.Right, Sides.Right);
        mResourceIcon.AddSimpleConstraintY(FUIUnitPanel.cEntryResourceIconSize.y * scale, null, Sides.Bottom, Sides.Bottom, -iconOffset);
        mResourceCost.AddSimpleConstraintX(FUIUnitPanel.cEntryResourceIconSize.x * scale, null, Sides.Center, Sides.Center);
        mResourceCost.AddSimpleConstraintY(FUIUnitPanel.cEntryResourceIconSize.y * scale, null, Sides.Middle, Sides.Middle);
        // The cost label is a child of the icon, so it moves with the icon and is detached along
        // with it when the icon is removed.
        mResourceIcon.AddChild(mResourceCost);

        AddChild(mResourceIcon);

        // Reapplies the current content with force so the visuals are rebuilt against the new
        // constraints even though nothing changed; an age takes precedence over a unit.
        if (mAge != null) {
            SetAge(mAge, true);
        } else if (mItemType != null) {
            SetItemType(mItemType, true);
        }

        // Popups attached to this entry start half an entry height above its centre.
        mPopupOffset = new Vector2(0, FUIUnitPanel.cEntryHorizontalSize.y / 2.0f);

        HandleResize();
    }

    /// <summary>
    /// Per-frame updates run only while on stage, so entries the scroller has taken off stage stop
    /// polling age progress; the two handlers below must stay paired to avoid a duplicate or
    /// dangling subscription.
    /// </summary>
    public override void HandleAddedToStage() {
        base.HandleAddedToStage();
        Futile.Instance.SignalUpdate += this.HandleUpdate;
    }

    public override void HandleRemovedFromStage() {
        base.HandleRemovedFromStage();
        Futile.Instance.SignalUpdate -= this.HandleUpdate;
    }

    protected override void HandleUpdate() {
        base.HandleUpdate();

        // Because this is a single instance per base panel item that is cycled around in the scroller, any changes to the dependent
        // age level need to be propagated out.
        if (Mode == Modes.Age && mAgeProgressBar != null && mAgeReminderTurn < 0 && mAge != null) {
            mAgeProgressBar.SetPercentage(mAge.GetProgress(), false, false);
            // If the progress is full, swap out the art to call attention to the fact the visible has changed.
            bool ageReached = false;
            // The bar can be full before the player's age reaches this one; the art only swaps
            // once both hold.
            if (FApp.World != null && FApp.World.ControlPlayer != null && FApp.World.ControlPlayer.Age >= mAge.ID) {
                ageReached = true;
            }
            // The progress is compared to 1 within float.Epsilon rather than with ==.
            if (Mathf.Abs(mAge.GetProgress() - 1) < float.Epsilon && mAgeSpriteBackground != null && ageReached) {
                float scale = 1;
                if (Futile.Screen.IsWidescreen()) {
                    scale = FPageGame.cWidescreenUpScale;
                }

                mAgeSpriteBackground.SetSprite("AgebarNub.png");
                mAgeSpriteBackground.AddSimpleConstraintX(FUIUnitPanel.cAgeSpriteHorizontalSize2.x * scale, null, Sides.Center, Sides.Center);
                mAgeSpriteBackground.AddSimpleConstraintY(FUIUnitPanel.cAgeSpriteHorizontalSize2.y * scale, null, Sides.Middle, Sides.Middle, -18);
                if (mAgeProgressBar != null) {
                    // The progress bar is detached from the nub sprite rather than disposed;
                    // SetAge adds it back and restores the hole sprite.
                    mAgeSpriteBackground.RemoveChild(mAgeProgressBar);
                }

                // Grab a fingerprint of the current turns so a hint can be provided after a certain number of turns.
                if (FApp.World != null && FApp.World.ControlPlayer != null) {
                    // Setting a value of zero or more also keeps this block from running again on
                    // later frames. For example, with 10 turns and an interval of 5 the threshold
                    // becomes 6, and TurnPassed only pulses once the "Turns" amount drops below 6.
                    mAgeReminderTurn = FApp.World.ControlPlayer.GetResourceAmount("Turns") - FUIUnitPanel.cAgeSelectReminderInterval + 1;
                }
                HandleResize();
            }
        }
    }

    /// <summary>
    /// Plays an attention pulse on a full, reached age entry when the "Turns" amount has dropped
    /// below the reminder threshold, then moves the threshold one interval lower so the next pulse
    /// waits another interval; without a world or player it pulses and leaves the threshold
    /// unchanged.
    /// </summary>
    public void TurnPassed() {
        if (mAge == null || mMode != Modes.Age) {
            return;
        }
        // Only display cue by pingponging if the age is filled to 100%.
        if (Mathf.Abs(mAge.GetProgress() - 1) > float.Epsilon) {
            return;
        }
        if (mAgeReminderTurn < 0) {
            return;
        }
        if (FApp.World != null && FApp.World.ControlPlayer != null) {
            int currentTurn = FApp.World.ControlPlayer.GetResourceAmount("Turns");
            if (currentTurn >= mAgeReminderTurn) {
                return;
            }
            mAgeReminderTurn -= FUIUnitPanel.cAgeSelectReminderInterval;
        }

        // Existing tweens are killed and scale and tint are reset first, so a pulse started
        // mid-pulse does not build on a half-finished one. Six 0.2-second ping-pong iterations
        // grow the sprite to 1.03 and tint it toward the hint colour.
        Go.killAllTweensWithTarget(mAgeSpriteBackground);
        mAgeSpriteBackground.Scale = 1f;
        mAgeSpriteBackground.AdditiveTintColor = new Color(0f, 0f, 0f, 0f);
        GoTween tween = new GoTween(mAgeSpriteBackground, 0.2f, new GoTweenConfig().floatProp("Scale", 1.03f).colorProp("AdditiveTintColor", FWorld.HintTint).setIterations(6, GoLoopType.PingPong));
        Go.addTween(tween);
    }

    /// <summary>
    /// Safe to call repeatedly; after it runs mVisual is null, so SyncUnit must not run until
    /// SetItemType has created a new visual.
    /// </summary>
    protected void ClearVisuals() {
        if (mVisual != null) {
            Go.killAllAbstractTweensWithTarget(mVisual);
            if (mVisual.OnStage) {
                mVisual.RemoveFromContainer();
            }
            mVisual.Dispose();
            mVisual = null;
        }
    }

    /// <summary>
    /// Clears the age, item and reminder state for a new game but leaves mMode and the attached
    /// children alone; because mAge and mItemType are null, the next SetAge or SetItemType call
    /// rebuilds the entry instead of returning early.
    /// </summary>
    public void StartGame() {
        mAge = null;
        mAgeReminderTurn = -1;
        mItemType = null;
        Select(false, true);
        mTapInProgress = false;
        mResourceIcon.Color = Color.white;
    }

    /// <summary>
    /// Switches the entry to show an age. It is ignored once the game is over or queued to end, and
    /// skipped when the same age is already shown unless force is set. A null age clears the unit
    /// visual but leaves the mode and the stored age unchanged.
    /// </summary>
    public void SetAge(FAge age, bool force = false) {
        if (FApp.World != null) {
            if (FApp.World.GameOver || FApp.World.QueuedOver) {
                return;
            }
        }

        if (!force && mAge == age && mMode == Modes.Age) {
            return;
        }

        ClearVisuals();

        if (age == null) {
            return;
        }

        mAge = age;
        mItemType = null;
        mMode = Modes.Age;
        Select(false, true);
        mTapInProgress = false;

        // Undoes the nub swap from HandleUpdate by restoring the hole sprite, re-adding the
        // progress bar and re-applying the original size and -12 offset.
        if (mAgeSpriteBackground != null) {
            mAgeSpriteBackground.SetSprite("AgebarHole.png");
        }

        if (mAgeProgressBar != null) {
            mAgeSpriteBackground.AddChild(mAgeProgressBar);
        }

        float scale = 1;
        if (Futile.Screen.IsWidescreen()) {
            scale = FPageGame.cWidescreenUpScale;
        }

        mAgeSpriteBackground.AddSimpleConstraintX(FUIUnitPanel.cAgeSpriteHorizontalSize.x * scale, null, Sides.Center, Sides.Center);
        mAgeSpriteBackground.AddSimpleConstraintY(FUIUnitPanel.cAgeSpriteHorizontalSize.y * scale, null, Sides.Middle, Sides.Middle, -12);

        Name = "PanelEntry" + age.Name;
        mCollider.Name = Name;

        SyncAge();
    }

    /// <summary>
    /// Expects FApp.World and its ControlPlayer to exist, since neither is null-checked here. An
    /// age beyond the world's age limit returns before the background is attached, leaving the
    /// entry without its age art.
    /// </summary>
    public void SyncAge() {
        if (mMode != Modes.Age) {
            return;
        }

        if (mAge.ID > FApp.World.AgeLimit) {
            // Not visible
            return;
        }

        ClearVisuals();

        RemoveChild(mResourceIcon);
        AddChild(mAgeSpriteBackground);
        Color = Color.white;
        // Are we capable of advancing to this age? Default to the singular unit that player's currently have.
        FItemType it = FApp.World.ControlPlayer.GetTeamMemberForAge(mAge.ID);
        if (it != null) {
            SetItemType(it);
        }
        HandleResize();
    }

    /// <summary>
    /// Switches the entry to show a unit: it creates the unit visual, hides the age art, shows the
    /// cost and greys the entry out if it can't be trained; same-item calls return early unless
    /// forced, and a null item only clears the visual.
    /// </summary>
    public void SetItemType(FItemType it, bool force = false) {
        if (!force && mItemType == it && mMode == Modes.Unit) {
            return;
        }

        ClearVisuals();

        if (it == null) {
            return;
        }

        mItemType = it;
        mAge = null;
        mMode = Modes.Unit;
        Select(false, true);
        mTapInProgress = false;

        Name = "PanelEntry" + it.Name;
        mCollider.Name = Name;

        float scale = 1;
        float boardUnitOffsetY = FUIUnitPanel.cEntryHorizontalUnitOffset.y;
        if (Futile.Screen.IsWidescreen()) {
            if (FApp.HUD.PageGame.LayoutStyle == LayoutStyles.Vertical) {
                // Units grow by only part of the widescreen up-scale: 30% of the extra in a
                // vertical page layout and 70% otherwise. For example, an up-scale of 1.5 gives
                // 1.15 or 1.35.
                scale = ((FPageGame.cWidescreenUpScale - 1) * 0.3f) + 1;
            } else {
                scale = ((FPageGame.cWidescreenUpScale - 1) * 0.7f) + 1;
            }

            if (FApp.HUD.PageGame.LayoutStyle == LayoutStyles.Vertical) {
                boardUnitOffsetY -= 10f;
            }
        }
        Vector2 sizeToUse = new Vector2(FUIUnitPanel.cEntryUnitSize.x * scale, FUIUnitPanel.cEntryUnitSize.y * scale);
        mVisual = it.CreateVisual(null, sizeToUse);
        mVisual.AddSimpleConstraintX(sizeToUse.x, null, Sides.Center, Sides.Center, FUIUnitPanel.cEntryHorizontalUnitOffset.x);
        mVisual.AddSimpleConstraintY(sizeToUse.y, null, Sides.Middle, Sides.Middle, boardUnitOffsetY);
        AddChild(mVisual);

        RemoveChild(mAgeSpriteBackground);

        // What resources will we need to train this unit?
        for (int loop = 0; loop < FApp.ResourceManager.ResourceTypes.Count; ++loop) {
            int amount = it.Cost.GetAmount(loop);
            if (amount <= 0) {
                continue;
            }
            mResourceIcon.SetSprite(FApp.ResourceManager.ResourceTypes[loop].StrokedIcon);
            mResourceCost.Text = amount.ToString();
            AddChild(mResourceIcon);
        }

        SyncUnit();
        mPositionOffset = Vector2.zero;
        HandleResize();
    }

    /// <summary>
    /// Needs mVisual to exist, which holds whenever mMode is Unit because only SetItemType sets
    /// that mode and it builds the visual first. Untrainable units are tinted grey and their
    /// animation is frozen at speed 0.
    /// </summary>
    public void SyncUnit() {
        if (mMode != Modes.Unit) {
            return;
        }
        if(FApp.World == null || FApp.World.ControlPlayer == null) {
            return;
        }

        // If the unit doesn't have resources, gray it out!
        if (FApp.World.ControlPlayer.CanTrain(mItemType)) {
            mVisual.Color = Color.white;
            mVisual.SetAnimSpeed(1);
            mResourceIcon.Color = Color.white;
        } else {
            mVisual.Color = Color.grey;
            mVisual.SetAnimSpeed(0);
            mResourceIcon.Color = Color.grey;
        }
    }

    /// <summary>
    /// Only stores the flag; force lets callers reset it even when it already has that value.
    /// </summary>
    public void Select(bool selected, bool force = false) {
        if (mSelected == selected && !force) {
            return;
        }

        mSelected = selected;
    }

    /// <summary>
    /// Centres the entry on its computed extents and sizes the collider to the floored width and
    /// height. It repeats SetItemType's widescreen scaling because the page's layout style may have
    /// changed since the visual was built, then passes the resize to every child.
    /// </summary>
    public override void HandleResize() {
        if (HasConstraints() && CalculateExtents()) {
            Position = mExtents.center;
            if (mCollider != null) {
                mCollider.SetSize(Mathf.FloorToInt(mExtents.width), Mathf.FloorToInt(mExtents.height));
            }
        }
        if (mVisual != null) {
            float scale = 1;
            float boardUnitOffsetY = FUIUnitPanel.cEntryHorizontalUnitOffset.y;
            if (Futile.Screen.IsWidescreen()) {
                if (FApp.HUD.PageGame.LayoutStyle == LayoutStyles.Vertical) {
                    scale = ((FPageGame.cWidescreenUpScale - 1) * 0.3f) + 1;
                } else {
                    scale = ((FPageGame.cWidescreenUpScale - 1) * 0.7f) + 1;
                }

                if (FApp.HUD.PageGame.LayoutStyle == LayoutStyles.Vertical) {
                    boardUnitOffsetY -= 10f;
                }
            }

            Vector2 sizeToUse = new Vector2(FUIUnitPanel.cEntryUnitSize.x * scale, FUIUnitPanel.cEntryUnitSize.y * scale);
            mVisual.AddSimpleConstraintX(sizeToUse.x, null, Sides.Center, Sides.Center, FUIUnitPanel.cEntryHorizontalUnitOffset.x);
            mVisual.AddSimpleConstraintY(sizeToUse.y, null, Sides.Middle, Sides.Middle, boardUnitOffsetY);
        }

        for (int loop = 0, loopLength = mChildNodes.Count; loop < loopLength; ++loop) {
            mChildNodes[loop].HandleResize();
        }
    }

    protected void HandlePress(FUICollider collider, FTouch touch) {
        if (FApp.World.GameOver || FApp.World.QueuedOver) {
            return;
        }

        // Any open popups are cleared first; the locked-age popup below only opens when this call
        // reports none were cleared, so a tap that dismisses a popup does not open another.
        int numPopups = FApp.HUD.ClearPopups(this, false);
        FApp.World.ClearAllSelection(true);

        FUIPopup popup = null;

        if (mMode == Modes.Age) {
            if (FApp.World.ControlPlayer.Age >= mAge.ID) {
                FApp.SoundManager.PlaySoundSet("UIMenuRise");
                FApp.HUD.OpenAgeUp(mAge);
            } else {
                // Show popup to let ppl know why.
                if (numPopups <= 0) {
                    popup = FApp.HUD.PageGame.StartPopup(null);
                    if (popup != null) {
                        if (mAge.ID > FApp.World.AgeLimit) {
                            popup.SetString(touch.Position, touch.Position, string.Empty, FLoc.Format("PopupAgeLockedLimit", mAge.VisibleName), string.Empty);
                            FApp.HUD.PageGame.FinishPopup(popup);
                        } else {
                            // A count above 1 uses the plural text; 1, zero or a negative count
                            // all use the singular text.
                            int numItemsLeft = (mAge.UnlockCount - FApp.World.NumberItemsMatched);
                            if (numItemsLeft > 1) {
                                popup.SetString(touch.Position, touch.Position, string.Empty, FLoc.Format("PopupAgeLocked", numItemsLeft), string.Empty);
                            } else {
                                popup.SetString(touch.Position, touch.Position, string.Empty, FLoc.Format("PopupAgeLockedSingular", numItemsLeft), string.Empty);
                            }
                            FApp.HUD.PageGame.FinishPopup(popup);
                        }
                    }
                }
            }
            // Age entries return here without starting a tap, so the move and release handlers
            // ignore them.
            return;
        }

        mTapInProgress = true;
        // A quick squash to 95% scale gives press feedback; HandleRelease tweens it back to full
        // size.
        Go.to(this, 0.025f, new GoTweenConfig().floatProp("Scale", 0.95f));
    }

    /// <summary>
    /// Trains only if a drag in HandleMove selected the unit, training at the release point; every
    /// completed tap also restores the scale and clears the world's selection.
    /// </summary>
    protected void HandleRelease(FUICollider collider, FTouch touch) {
        if (!mTapInProgress) {
            return;
        }

        if (mMode == Modes.Unit) {
            if (mSelected) {
                FApp.HUD.PageGame.TrainTeamMember(mItemType, touch);
                FApp.SoundManager.PlaySoundSet("UIUnselectUnit");
            }
        }

        mTapInProgress = false;
        Go.to(this, 0.05f, new GoTweenConfig().floatProp("Scale", 1f));

        FApp.World.ClearAllSelection(true);
    }

    protected void HandleMove(FUICollider collider, FTouch touch) {
        if (!mTapInProgress) {
            return;
        }

        if (mMode == Modes.Unit) {
            if (mSelected) {
                // Once selected, moves just track the train cursor.
                FApp.HUD.PageGame.UpdateTrainCursor(touch);
                return;
            }
        }

        // Movement inside the entry is still treated as a tap, not a drag.
        if (collider.ContainsPoint(touch.Position)) {
            return;
        }
        
        // Have we ventured off the screen?        
        if (!FApp.HUD.IsOnScreen(touch.Position)) {
            // Leaving the screen cancels the tap; the unit cannot be selected here because the
            // earlier branch returned for that case.
            HandleRelease(collider, touch);
            return;
        }

        // We must ignore drag and drops if another page is open since they won't correctly resolve for the underlying board.
        if (mMode == Modes.Unit && FApp.HUD.TopPage == FApp.HUD.PageGame) {
            FApp.HUD.ClearPopups();
            if (FApp.World.ControlPlayer.CanTrain(mItemType)) {
                FApp.SoundManager.PlaySoundSet("UISelectUnit");
                Select(true);
                // Selecting the unit before starting the cursor makes the next release train it,
                // after the villager tiles it can be placed on have been worked out.
                FApp.World.CalculatePotentialTilesForVillagers(mItemType, true);
                FApp.HUD.PageGame.StartTrainCursor(touch, mItemType);
            } else {
                // A drag on a unit the player can't afford ends the tap, without training.
                HandleRelease(collider, touch);
            }
        }
    }
}
