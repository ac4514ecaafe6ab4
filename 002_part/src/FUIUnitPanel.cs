/*
 * Builds and drives a horizontal HUD strip made of a row of unit entries and a consumable panel
 * that slides between a stored "in" position and "out" position. LayoutHorizontal creates child
 * nodes the first time it runs and reapplies their size constraints on every call. It then runs
 * HandleResize, records where the panel sits as the in position, adds an offset to get the out
 * position, and only then sets PanelPositionsSet, so later resizes can snap the panel. Consumables
 * are held in four parallel lists indexed by consumable proto index, and mConsumablePanelIn
 * records whether the panel is closed. While the wildcard is being taught on the game page, that
 * teaching state takes over open and close, and a blocked action flashes the page instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;




/// <summary>
/// A panel class for displaying units that can be inspected and next units.
/// </summary>
public class FUIUnitPanel : FNode
{
    public static int cAgeSelectReminderInterval = 3;
    /// <summary>
    /// On widescreen this scales consumable buttons, entry widths and the out offset. For example,
    /// 72 * 1.2 = 86.4 pixels.
    /// </summary>
    public static float cConsumableMultiplier = 1.2f;
    // Horizontal
    public static float cUnitPanelWidescreenUpscale = 1.6f;
    /// <summary>
    /// Width and height of the "+" button, which is attached to a consumable background only when
    /// the player owns none of that consumable.
    /// </summary>
    public static float cAddButSize = 36;
    public static int cEntrySpacing = 6;
    /// <summary>
    /// Number of FUIUnitPanelEntry objects, created once in LayoutHorizontal. StartGame does
    /// nothing unless the age count equals this list size.
    /// </summary>
    public static int cNumberEntries = 4;
    public static Vector2 cEntryHorizontalOffset = new Vector2(0, 16);
    public static Vector2 cEntryHorizontalSize = new Vector2(96, 96);
    public static Vector2 cAgeSpriteHorizontalSize = new Vector2(80, 46);
    public static Vector2 cAgeSpriteHorizontalSize2 = new Vector2(80, 52);
    public static Vector2 cEntryHorizontalAgeOffset = new Vector2(0, -4);
    public static Vector2 cEntryHorizontalAgeSize = new Vector2(72, 72);
    public static Vector2 cEntryHorizontalUnitOffset = new Vector2(-2, 0);
    public static Vector2 cEntryUnitSize = new Vector2(82, 82);
    public static Vector2 cEntryResourceIconSize = new Vector2(40, 40);
    public static Vector2 cConsumableButtonSize = new Vector2(72, 72);
    public static Vector2 cConsumableEntrySize = new Vector2(72, 72);
    public static Vector2 cConsumableEntryVisualSize = new Vector2(72, 72);
    public static Vector2 cConsumableEntryBuffer = new Vector2(8, 8);
    public static float cConsumableEntryCountPointSize = 36;
    /// <summary>
    /// Data tag on the activator. HandleConsumableButton compares against it to tell the activator
    /// apart from per-consumable buttons, whose Data is their proto index, so it must never equal a
    /// real index.
    /// </summary>
    public static int cConsumableMenuButtonDataValue = 999;
    /// <summary>
    /// Added to the recorded in position to get the out position. On widescreen it is scaled by
    /// 1.2, so (0, 338) becomes (0, 405.6).
    /// </summary>
    public static Vector2 cConsumablePanelHorizontalOutOffset = new Vector2(0, 338);
    public static Vector2 cConsumableEntryEntrySize = new Vector2(440, 82);
    // Variables.
    protected bool PanelPositionsSet { get; set; }
    // Lead variables.
    protected Vector2 mHorizontalSize = new Vector2(384 + cEntrySpacing * 4, 120);
    public FNode.LayoutStyles LayoutStyle { get { return mLayoutStyle; } }
    /// <summary>
    /// Holds the style last passed to Layout until LayoutHorizontal overwrites it with Horizontal.
    /// </summary>
    protected FNode.LayoutStyles mLayoutStyle;
    public Vector2 HorizontalSize { get { return mHorizontalSize; } }
    /// <summary>
    /// Covers the whole strip at the computed strip size. It is created once and resized on every
    /// layout.
    /// </summary>
    protected FUICollider mCollider;
    /// <summary>
    /// Slightly larger than the strip. A press on it only flashes the game page, and it is attached
    /// only while the wildcard is being taught.
    /// </summary>
    protected FUICollider mTeachingColliderUnits;
    protected FUICollider mTeachingColliderConsumables;
    protected FSlicedSprite mBackground;
    /// <summary>
    /// Fixed-size list, with one entry per age slot in order. It is created on the first layout and
    /// reused afterwards.
    /// </summary>
    protected List<FUIUnitPanelEntry> mEntries;
    // Consumable variables.
    protected FNode mConsumablePanel;
    /// <summary>
    /// Recomputed on every layout from the entry size, the buffer and the widescreen factors.
    /// </summary>
    protected Vector2 mConsumablePanelSize = Vector2.zero;
    /// <summary>
    /// Recorded from the panel's resolved position right after HandleResize in LayoutHorizontal.
    /// Open, close and snap all target this value or mConsumablePanelOutPosition.
    /// </summary>
    protected Vector2 mConsumablePanelInPosition = Vector2.zero;
    protected Vector2 mConsumablePanelOutPosition = Vector2.zero;
    protected FSlicedSprite mConsumablePanelBackground;
    protected FUICollider mConsumablePanelCollider;
    protected FUIVisualText mConsumableActivator;
    /// <summary>
    /// Returns null until at least one consumable button has been built, even if the activator
    /// already exists.
    /// </summary>
    public FUIVisualText ConsumableButton { get { if (mConsumableActivator != null && mConsumableButtons.Count > 0) { return mConsumableActivator; } return null; } }
    /// <summary>
    /// mConsumableButtonBGs, mConsumableAddButtons, mConsumableButtons and mConsumableEntries are
    /// parallel lists. Index a in each one belongs to the same consumable, so they are cleared and
    /// filled together.
    /// </summary>
    protected List<FSlicedSprite> mConsumableButtonBGs;
    protected List<FUIButton> mConsumableAddButtons;
    protected List<FUIVisualText> mConsumableButtons;
    protected FUIButton mConsumablePanelDownBar;
    protected FSprite mConsumablePanelDownSprite;
    protected List<FUIConsumableEntry> mConsumableEntries;
    /// <summary>
    /// True means the panel is closed or tweening toward the in position. The flag changes when a
    /// tween starts, not when it ends.
    /// </summary>
    protected bool mConsumablePanelIn = true;
    public bool ConsumablePanelClosed { get { return mConsumablePanelIn; } }
    public bool ConsumablePanelOpen { get { return !mConsumablePanelIn; } }
    /// <summary>
    /// Background node of the consumable named "Wildcard". It is reset and searched for again on
    /// each layout, and it is re-added to the panel during wildcard teaching.
    /// </summary>
    protected FNode mWildcardNode;
    /// <summary>
    /// Initializes a new instance of the <see cref="FUIUnitPanel"/> class.
    /// </summary>
    public FUIUnitPanel() : base("UIUnitPanel")
    {
        // Stays false until LayoutHorizontal has computed the in and out positions, so
        // HandleResize does not snap the panel before that.
        PanelPositionsSet = false;
    }

    #region Layout
    /// <summary>
    /// Configures the UI to be appropriate to the orientation.
    /// </summary>
    /// <param name="style">Orientation style.</param>
    public void Layout(LayoutStyles style)
    {
        // Only the strip layout exists. LayoutHorizontal replaces the stored style with
        // Horizontal, but the argument still selects the widescreen scale and whether the panel
        // opens.
        mLayoutStyle = style;

        LayoutHorizontal(style);
    }

    /// <summary>
    /// Configures the UI to be appropriate to the horizontal orientation.
    /// </summary>
    /// <param name="style">Orientation style.</param>
    public void LayoutHorizontal(LayoutStyles style)
    {
        // Cleared first so a HandleResize during the rebuild cannot snap the panel to stale
        // positions.
        PanelPositionsSet = false;

        mLayoutStyle = LayoutStyles.Horizontal;

        // With no world nothing is built or repositioned, and PanelPositionsSet stays false.
        if (FApp.World == null) { return; }

        // Sizes the strip for AgeLimit + 1 entries, although exactly cNumberEntries entries are
        // created.
        int numEntries = FApp.World.AgeLimit + 1;

        float widescreenMult = 1;
        float consumableWidescreenRatio = 1;
        // On widescreen the Wide style uses the game page's upscale and other styles use 1.6. The
        // consumable ratio becomes 1.2 in both cases.
        if (Futile.Screen.IsWidescreen())
        {
            if (style == LayoutStyles.Wide) { widescreenMult = FPageGame.cWidescreenUpScale; }
            else { widescreenMult = cUnitPanelWidescreenUpscale; }
            consumableWidescreenRatio = cConsumableMultiplier;
        }

        // Collider.
        mHorizontalSize = new Vector2((cEntryHorizontalSize.x * numEntries + cEntrySpacing * numEntries + cConsumableButtonSize.x + 24) * widescreenMult
            , 72 * widescreenMult
            );
        // Worked example with AgeLimit 3 on widescreen in a non-Wide style: the width is (96*4 +
        // 6*4 + 72 + 24) * 1.6 = 504 * 1.6 = 806.4, and the height is 72 * 1.6 = 115.2.
        AddSimpleConstraintX(mHorizontalSize.x, null, Sides.CenterX, Sides.CenterX);
        AddSimpleConstraintY(mHorizontalSize.y, null, Sides.CenterY, Sides.CenterY);
        // Created once. The constraints below are reapplied on every layout so that a new size
        // takes effect.
        if (mCollider == null)
        {
            mCollider = new FUICollider("UIUnitPanelCollider", false);
        }
        mCollider.AddSimpleConstraintX(mHorizontalSize.x, null, Sides.CenterX, Sides.CenterX);
        mCollider.AddSimpleConstraintY(mHorizontalSize.y, null, Sides.CenterY, Sides.CenterY);
        mCollider.SetSize(Mathf.FloorToInt(mHorizontalSize.x), Mathf.FloorToInt(mHorizontalSize.y));
        AddChild(mCollider);

        // Teaching colliders.
        if (mTeachingColliderUnits == null)
        {
            mTeachingColliderUnits = new FUICollider("UIUnitPanelTeachingColliderUnits", false);
            mTeachingColliderUnits.SignalPress += HandleTeachingPanelCollider;
        }
        // The teaching collider is 10 pixels larger than the strip on each axis, so presses at the
        // strip's edge also land on it.
        mTeachingColliderUnits.AddSimpleConstraintX(mHorizontalSize.x + 10, null, Sides.CenterX, Sides.CenterX);
        mTeachingColliderUnits.AddSimpleConstraintY(mHorizontalSize.y + 10, null, Sides.CenterY, Sides.CenterY);
        mTeachingColliderUnits.SetSize(Mathf.FloorToInt(mHorizontalSize.x + 10), Mathf.FloorToInt(mHorizontalSize.y + 10));
        // Added only while a teaching state is active. CheckForTeachingWildcardColliders later
        // attaches or detaches it according to the TeachingWildcard flag.
        if (FApp.HUD.PageGame.TeachingWildcardState != FWildcardTeachingStates.None)
        {
            AddChild(mTeachingColliderUnits);
        }

        // Background.
        if (mBackground == null)
        {
            mBackground = new FSlicedSprite("HudPanel.png", -1);
            // A negative ScaleX mirrors the panel sprite horizontally.
            mBackground.ScaleX = -1;
            mBackground.Rotation = 0;
        }
        // The background is 48 pixels wider than the strip's collider area.
        mBackground.AddSimpleConstraintX(mHorizontalSize.x + 48, null, Sides.CenterX, Sides.CenterX);
        mBackground.AddSimpleConstraintY(mHorizontalSize.y, null, Sides.CenterY, Sides.CenterY);
        AddChild(mBackground);

        // Entries.
        if (mEntries == null)
        {
            mEntries = new List<FUIUnitPanelEntry>();
            // Entries are made only on the first layout. Later layouts reuse them and just redo
            // their constraints.
            for (int a = 0; a < cNumberEntries; a++)
            {
                FUIUnitPanelEntry entry = new FUIUnitPanelEntry();
                entry.Initialize(this);
                mEntries.Add(entry);
            }
        }
        float widescreenMargin = 0;
        // Widescreen shifts the first entry 20 pixels further right.
        if (Futile.Screen.IsWidescreen()) { widescreenMargin = 20; }
        FNode prevEntry = null;
        for (int a = 0; a < mEntries.Count; a++)
        {
            FUIUnitPanelEntry entry = mEntries[a];
            entry.LayoutHorizontal();
            AddChild(entry);
            // The first entry is anchored to the strip's left edge at 6/2 + 6 + 72 - 8 = 73
            // pixels, or 93 on widescreen. The integer division gives 3. Each later entry is
            // chained to the previous entry's right side with a gap of 6.
            if (prevEntry == null)
            {
                entry.AddSimpleConstraintX(cEntryHorizontalSize.x * widescreenMult, null, Sides.Left, Sides.Left, cEntrySpacing / 2 + cEntrySpacing + cConsumableButtonSize.x - 8 + widescreenMargin, ScaleControls.DoNothing);
            }
            else
            {
                entry.AddSimpleConstraintX(cEntryHorizontalSize.x * widescreenMult, prevEntry, Sides.Right, Sides.Left, cEntrySpacing + cEntryHorizontalOffset.x, ScaleControls.DoNothing);
            }
            // Entry height is not widescreen-scaled. Every entry is shifted 16 pixels on Y.
            entry.AddSimpleConstraintY(cEntryHorizontalSize.y, null, Sides.CenterY, Sides.CenterY, cEntryHorizontalOffset.y, ScaleControls.DoNothing);
            prevEntry = entry;
        }

        // Consumable panel.
        int numConsumables = FApp.ConsumableManager.NumberConsumableProtos;
        // Without widescreen the panel measures 72 + 8 = 80 by 430. On widescreen it measures 86.4
        // + 8 = 94.4 by 430 times the strip multiplier.
        mConsumablePanelSize = new Vector2(
            cConsumableEntrySize.x * consumableWidescreenRatio + cConsumableEntryBuffer.x,
            430 * widescreenMult);
        if (mConsumablePanel == null)
        {
            mConsumablePanel = new FNode("DialogConsumables");
        }
        // The panel is pinned to the strip's top-left corner at offsets 2 and 16. Its resolved
        // position there becomes the in position.
        mConsumablePanel.AddSimpleConstraintX(mConsumablePanelSize.x, null, Sides.Left, Sides.Left, 2, ScaleControls.DoNothing);
        mConsumablePanel.AddSimpleConstraintY(mConsumablePanelSize.y, null, Sides.Top, Sides.Top, 16, ScaleControls.DoNothing);
        AddChild(mConsumablePanel);
        if (mConsumablePanelBackground == null)
        {
            mConsumablePanelBackground = new FSlicedSprite("ButtonInternal.png", -1);
            // Tints the panel backing with a semi-transparent black parsed from hex.
            mConsumablePanelBackground.Color = FUtil.FromHex(Color, "0000006F");
        }
        mConsumablePanelBackground.AddSimpleConstraintX(mConsumablePanelSize.x, null, Sides.CenterX, Sides.CenterX);
        mConsumablePanelBackground.AddSimpleConstraintY(mConsumablePanelSize.y, null, Sides.CenterY, Sides.CenterY);
        mConsumablePanel.AddChild(mConsumablePanelBackground);


        // Consumable colliders.
        if (mTeachingColliderConsumables == null)
        {
            mTeachingColliderConsumables = new FUICollider("UIUnitPanelTeachingColliderConsumables", false);
            mTeachingColliderConsumables.SignalPress += HandleTeachingPanelCollider;
        }
        // This collider is 15 pixels wider and 60 pixels taller than the panel. It is only sized
        // here and is attached in CheckForTeachingWildcardColliders.
        Vector2 teachingColliderSize = new Vector2(mConsumablePanelSize.x + 15, mConsumablePanelSize.y + 60);
        mTeachingColliderConsumables.AddSimpleConstraintX(teachingColliderSize.x, null, Sides.CenterX, Sides.CenterX);
        mTeachingColliderConsumables.AddSimpleConstraintY(teachingColliderSize.y, null, Sides.CenterY, Sides.CenterY);
        mTeachingColliderConsumables.SetSize(Mathf.FloorToInt(teachingColliderSize.x), Mathf.FloorToInt(teachingColliderSize.y));

        // Pressing anywhere on the panel's own collider toggles the panel open or closed.
        if (mConsumablePanelCollider == null)
        {
            mConsumablePanelCollider = new FUICollider("ColliderConsumablePanel", false);
            mConsumablePanelCollider.SignalPress += HandleConsumablePanelCollider;
        }
        mConsumablePanelCollider.AddSimpleConstraintX(mConsumablePanelSize.x, null, Sides.CenterX, Sides.CenterX);
        mConsumablePanelCollider.AddSimpleConstraintY(mConsumablePanelSize.y, null, Sides.CenterY, Sides.CenterY);
        mConsumablePanel.AddChild(mConsumablePanelCollider);

        // Activator.
        if (mConsumableActivator == null)
        {
            // Built once and tagged with the menu Data value. Its text starts as the total owned
            // and is later kept current by UpdateConsumableInventory.
            mConsumableActivator = new FUIVisualText("ConsumableActivator");
            mConsumableActivator.SetVisualAsSprite("ConsumableIcon.png");
            mConsumableActivator.Data = cConsumableMenuButtonDataValue;
            mConsumableActivator.SetText(FApp.PlayerData.GetTotalConsumableAmount().ToString(), "DimboBodyStroke", 28);
            mConsumableActivator.JustifyText(cConsumableButtonSize.x * consumableWidescreenRatio, cConsumableButtonSize.y * consumableWidescreenRatio, Sides.CenterX, Sides.CenterX, 0, Sides.Bottom, Sides.Bottom, 6);
            mConsumableActivator.AddCollider();
            mConsumableActivator.HandleRelease += HandleConsumableButton;
        }
        // The Y size reuses the X size because the button is square at 72 by 72.
        mConsumableActivator.AddSimpleConstraintX(cConsumableButtonSize.x * consumableWidescreenRatio, null, Sides.Left, Sides.Left, 4);
        mConsumableActivator.AddSimpleConstraintY(cConsumableButtonSize.x * consumableWidescreenRatio, null, Sides.Bottom, Sides.Bottom, 4);
        AddChild(mConsumableActivator);

        #region Consumable entries
        // Consumable entries.
        if (mConsumableButtonBGs == null)
        {
            mConsumableButtonBGs = new List<FSlicedSprite>();
        }
        if (mConsumableButtons == null)
        {
            mConsumableButtons = new List<FUIVisualText>();
        }
        if (mConsumableEntries == null)
        {
            mConsumableEntries = new List<FUIConsumableEntry>();
        }
        if (mConsumableAddButtons == null)
        {
            mConsumableAddButtons = new List<FUIButton>();
        }


        // The consumable lists are rebuilt only when their count differs from the proto count.
        // Otherwise the existing nodes are kept and only repositioned below.
        if (mConsumableButtons.Count != numConsumables)
        {
            // Consumable buttons and add buttons are children of the backgrounds, so only the
            // backgrounds and the entries are detached from the panel directly.
            for (int a = 0; a < mConsumableEntries.Count; a++)
            {
                mConsumablePanel.RemoveChild(mConsumableButtonBGs[a]);
                mConsumablePanel.RemoveChild(mConsumableEntries[a]);
            }
            mConsumableButtonBGs.Clear();
            mConsumableButtons.Clear();
            mConsumableAddButtons.Clear();
            mConsumableEntries.Clear();
            for (int a = 0; a < FApp.ConsumableManager.NumberConsumableProtos; a++)
            {
                FConsumableProto pc = FApp.ConsumableManager.GetConsumableProto(a);
                if (pc == null)
                {
                    continue;
                }
                FSlicedSprite buttonBG = new FSlicedSprite("ConsumableButtonBG",
                    "ButtonConfirm.png");
                mConsumableButtonBGs.Add(buttonBG);

                FUIVisualText button = new FUIVisualText(string.Concat("ConsumableButton", a));
                // Data carries the proto index. Press handlers pass it to ToggleConsumableEntry.
                button.Data = a;
                button.SetVisual(pc.VisualDefinition);

                FUIButton addButton = new FUIButton("ConsumableAddButton");
                addButton.SetBackground("AddButton.png");
                addButton.HandleRelease += HandleAddButton;
                // Uses the same proto index, so "+" opens the same entry as the consumable's own
                // button.
                addButton.Data = a;
                mConsumableAddButtons.Add(addButton);

                int consumeAmt = FApp.PlayerData.GetConsumableAmount(pc.Name);
                // Counts above 99 show a localized string at point size 36. Lower counts show the
                // number at 28.
                if (consumeAmt > 99) { button.SetText(FLoc.GetString("AmountOneHundredOrMore"), "DimboBodyStroke", cConsumableEntryCountPointSize); }
                else { button.SetText(consumeAmt.ToString(), "DimboBodyStroke", 28); }
                button.JustifyText(cConsumableEntrySize.x * widescreenMult, cConsumableEntrySize.y * widescreenMult,
                    Sides.Right, Sides.Right, 8,
                    Sides.Bottom, Sides.Bottom, -2);
                button.AddCollider();
                button.HandleRelease += HandleConsumableButton;
                mConsumableButtons.Add(button);

                FUIConsumableEntry entry = new FUIConsumableEntry();
                // This first Initialize ties the entry to the panel. The entry is initialized
                // again with the current proto in the layout loop.
                entry.Initialize(this, mConsumablePanel, pc);

                mConsumableEntries.Add(entry);
            }

        }
        // Widescreen scales both heights by 1.2, so 72 becomes 86.4.
        float thisConsumableButtonSize = cConsumableButtonSize.y;
        float thisConsumableEntrySize = cConsumableEntrySize.y;
        if (Futile.Screen.IsWidescreen())
        {
            thisConsumableButtonSize *= cConsumableMultiplier;
            thisConsumableEntrySize *= cConsumableMultiplier;
        }
        float consumableOffest = 0;
        // Buttons are drawn at 70% of their slot. Without widescreen that makes a button 72 * 0.7
        // = 50.4 pixels wide.
        float consumableVisualScale = 0.7f;
        mWildcardNode = null;
        for (int a = 0; a < mConsumableButtons.Count; a++)
        {
            // Offset from the panel's top, traced without widescreen: a=0 gives -(8+72-80+24) =
            // -24, a=1 gives -104, and a=2 gives -184. Each slot is 80 pixels below the previous
            // one.
            consumableOffest = -(cConsumableEntryBuffer.y + thisConsumableButtonSize + (thisConsumableEntrySize + cConsumableEntryBuffer.y) * (a - 1) + 24);

            // Button bg.
            mConsumableButtonBGs[a].AddSimpleConstraintX(cConsumableEntrySize.x * consumableWidescreenRatio, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.DoNothing);
            mConsumableButtonBGs[a].AddSimpleConstraintY(
                thisConsumableEntrySize + cConsumableEntryBuffer.y, null, Sides.Top, Sides.Top, consumableOffest, ScaleControls.DoNothing);

            mConsumablePanel.AddChild(mConsumableButtonBGs[a]);
            mConsumableButtons[a].AddSimpleConstraintX(cConsumableEntrySize.x * consumableWidescreenRatio * consumableVisualScale, null, 
                Sides.CenterX, Sides.CenterX, -6, 
                ScaleControls.DoNothing);
            mConsumableButtons[a].AddSimpleConstraintY((thisConsumableEntrySize + cConsumableEntryBuffer.y) * consumableVisualScale, null, 
                Sides.CenterY, Sides.CenterY, 0, 
                ScaleControls.DoNothing);
            // Enlarges the touch area to 1.3 times the visual.
            mConsumableButtons[a].ColliderScalar = 1.3f;
            mConsumableButtonBGs[a].AddChild(mConsumableButtons[a]);

            // A null proto leaves the amount at 0, which attaches the "+" button.
            int amt = 0;
            FConsumableProto pc = FApp.ConsumableManager.GetConsumableProto(a);
            if (pc != null)
            {
                amt = FApp.PlayerData.GetConsumableAmount(pc.Name);
            }
            mConsumableAddButtons[a].AddSimpleConstraintX(cAddButSize, null,
                Sides.Right, Sides.CenterX, -5);
            mConsumableAddButtons[a].AddSimpleConstraintY(cAddButSize, null,
                Sides.Bottom, Sides.Bottom, 5);
            // The "+" button shows only when nothing is owned. UpdateConsumableInventory applies
            // the same rule when counts change.
            if (amt > 0)
            {
                mConsumableButtonBGs[a].RemoveChild(mConsumableAddButtons[a]);
            }
            else
            {
                mConsumableButtonBGs[a].AddChild(mConsumableAddButtons[a]);
            }

            // Set the wildcard.
            if(FApp.ConsumableManager.GetConsumableProto(a).Name == "Wildcard")
            {
                mWildcardNode = mConsumableButtonBGs[a];
            }

            // Re-initialized with the current proto, then anchored beside its background and
            // vertically centred on it.
            mConsumableEntries[a].Initialize(this, mConsumablePanel, FApp.ConsumableManager.GetConsumableProto(a));
            mConsumableEntries[a].AddSimpleConstraintX(cConsumableEntryEntrySize.x * consumableWidescreenRatio, mConsumableButtonBGs[a], Sides.Right, Sides.Left, -12, ScaleControls.DoNothing);
            mConsumableEntries[a].AddSimpleConstraintY(thisConsumableEntrySize, mConsumableButtonBGs[a], Sides.CenterY, Sides.CenterY, 0, ScaleControls.DoNothing);
            // Entries start invisible and are raised only when opened. MoveToBottom draws them
            // beneath the buttons.
            mConsumableEntries[a].Alpha = 0;
            mConsumablePanel.AddChild(mConsumableEntries[a]);
            mConsumableEntries[a].MoveToBottom();
        }
        // Panel draggers.
        float thisConsumableScrollSize = 32;
        // The scroll bar is built once. Pressing it toggles the panel like the activator does.
        if (mConsumablePanelDownBar == null)
        {
            mConsumablePanelDownBar = new FUIButton("ConsumableScroll");
            mConsumablePanelDownBar.SetBackground("ConsumableScroll.png", mConsumablePanelSize.x + 6, thisConsumableScrollSize * widescreenMult);
            mConsumablePanelDownBar.HandleRelease += HandleConsumablesBar;
        }
        mConsumablePanelDownBar.AddSimpleConstraintX(mConsumablePanelSize.x + 6, null, Sides.CenterX, Sides.CenterX);
        mConsumablePanelDownBar.AddSimpleConstraintY(thisConsumableScrollSize * widescreenMult, null, Sides.Top, Sides.CenterY, 3);
        mConsumablePanel.AddChild(mConsumablePanelDownBar);
        // The bar downward.
        if (mConsumablePanelDownSprite == null)
        {
            mConsumablePanelDownSprite = new FSprite("ConsumableScrollCircle.png");
        }
        mConsumablePanelDownSprite.AddSimpleConstraintX(thisConsumableScrollSize * widescreenMult, null, Sides.CenterX, Sides.CenterX);
        mConsumablePanelDownSprite.AddSimpleConstraintY(thisConsumableScrollSize * widescreenMult, null, Sides.CenterY, Sides.CenterY);
        // Rotation 180 with ScaleX -1 is the closed orientation of the arrow. OpenConsumables sets
        // 0 and 1, and CloseConsumables restores these values.
        mConsumablePanelDownSprite.Rotation = 180;
        mConsumablePanelDownSprite.ScaleX = -1;
        mConsumablePanelDownBar.AddChild(mConsumablePanelDownSprite);
        #endregion

        // PanelPositionsSet is still false here, so HandleResize only resolves constraints. The
        // panel's position afterwards is the value recorded as the in position.
        HandleResize();

        // Save the consumable panel position.
        mConsumablePanelInPosition = mConsumablePanel.Position;
        // Set the out position.
        Vector2 outOffset = new Vector2(cConsumablePanelHorizontalOutOffset.x * consumableWidescreenRatio, cConsumablePanelHorizontalOutOffset.y * consumableWidescreenRatio);
        // With no widescreen the out position is the in position plus (0, 338).
        mConsumablePanelOutPosition = mConsumablePanelInPosition + outOffset;

        // Set only now, so later HandleResize calls can snap the panel to the in or out position.
        PanelPositionsSet = true;

        CheckForTeachingWildcardColliders();

        // Outside teaching, the panel is reset to closed: the flag is set to in, entries are
        // closed silently and buttons hidden. In Wide style it then opens, unless a wildcard is
        // active.
        if(FApp.HUD.PageGame.TeachingWildcard == false)
        {
            mConsumablePanelIn = true;
            // Close the consumable entries.
            CloseAllConsumableEntries(true);
            // Hide the consumables.
            for (int a = 0; a < mConsumableButtons.Count; a++)
            {
                mConsumableButtonBGs[a].Visible = false;
            }

            // Open the consumable menu.
            if (FApp.World != null && FApp.World.WildcardActive == false)
            {
                if (style == LayoutStyles.Wide)
                {
                    OpenConsumables();
                }
                else
                {
                    // The flag was just set to in, so this call returns at once. The closed state
                    // comes from the resets above.
                    CloseConsumables(false, true);
                }
            }
        }
    }
    /// <summary>
    /// Syncs the teaching colliders with the game page's TeachingWildcard flag. While teaching it
    /// attaches both colliders, re-adds the panel to the strip and raises either the wildcard
    /// background or the activator, depending on the teaching state.
    /// </summary>
    public void CheckForTeachingWildcardColliders()
    {
        // Teaching colliders.
        if (FApp.HUD.PageGame.TeachingWildcard)
        {
            AddChild(mTeachingColliderUnits);
            AddChild(mConsumablePanel);
            mConsumablePanel.AddChild(mTeachingColliderConsumables);

            // In the panel-open teaching state the wildcard background is re-added to the panel.
            if (mWildcardNode != null && FApp.HUD.PageGame.TeachingWildcardState == FWildcardTeachingStates.WildcardPanelOpen)
            {
                mConsumablePanel.AddChild(mWildcardNode);
            }
            if (FApp.HUD.PageGame.TeachingWildcardState == FWildcardTeachingStates.WildcardPanelClosed)
            {
                ConsumableButton.MoveToTop();
            }
        }
        else
        {
            // Outside teaching both teaching colliders are detached and the activator is raised
            // above its siblings.
            RemoveChild(mTeachingColliderUnits);
            mConsumablePanel.RemoveChild(mTeachingColliderConsumables);

            ConsumableButton.MoveToTop();
        }
    }

    /// <summary>
    /// Configures the UI for a new aspect ratio.
    /// </summary>
    public override void HandleResize()
    {
        // Base resize runs first so constraints resolve before the panel is snapped.
        base.HandleResize();

        // Skipped before the first complete layout, because the in and out positions are not yet
        // valid.
        if (PanelPositionsSet)
        {
            // Handle teaching.
            if (FApp.HUD.PageGame.TeachingWildcard)
            {
                // These three teaching states force the panel open and stop the tween, placing it
                // at the out position immediately.
                if (FApp.HUD.PageGame.TeachingWildcardState == FWildcardTeachingStates.WildcardPanelStartedOpen ||
                    FApp.HUD.PageGame.TeachingWildcardState == FWildcardTeachingStates.WildcardPanelOpen ||
                    FApp.HUD.PageGame.TeachingWildcardState == FWildcardTeachingStates.WildcardUseButton)
                {
                    OpenConsumables();
                    mConsumablePanel.StopAllActions();
                    mConsumablePanel.Position = mConsumablePanelOutPosition;

                    // Open the wildcard entry.
                    if (FApp.HUD.PageGame.TeachingWildcardState == FWildcardTeachingStates.WildcardUseButton && mConsumableButtons != null)
                    {
                        for (int a = 0; a < mConsumableButtons.Count; a++)
                        {
                            FConsumableProto pc = FApp.ConsumableManager.GetConsumableProto(a);
                            if (pc.Name == "Wildcard")
                            {
                                mConsumableEntries[a].Open();
                                break;
                            }
                        }
                    }
                }
                else if(FApp.HUD.PageGame.TeachingWildcardState == FWildcardTeachingStates.WildcardPanelClosed)
                {
                    // During teaching CloseConsumables returns early unless it is forced, so this
                    // direct snap is what puts the panel back at the in position.
                    CloseConsumables(false, true);
                    mConsumablePanel.StopAllActions();
                    mConsumablePanel.Position = mConsumablePanelInPosition;
                }
                CheckForTeachingWildcardColliders();
            } // Normal.
            else if (FApp.HUD.PageGame.LayoutStyle == LayoutStyles.Wide && FApp.World != null && FApp.World.WildcardActive == false)
            {
                // Open the consumables.
                OpenConsumables();
                mConsumablePanel.StopAllActions();
                mConsumablePanel.Position = mConsumablePanelOutPosition;
            }
            else
            {
                // Close the consumables.
                CloseConsumables(false, true);
                mConsumablePanel.StopAllActions();
                mConsumablePanel.Position = mConsumablePanelInPosition;
            }
        }
    }
    #endregion
    #region Game cycle
    /// <summary>
    /// Subscribes to inventory changes for as long as the panel is on stage, then refreshes once so
    /// the counts are current.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        FApp.PlayerData.ConsumablesChangedEvent += Refresh;

        Refresh();
    }
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        // Pairs with the subscription in HandleAddedToStage, so a panel that is off stage gets no
        // inventory callbacks.
        FApp.PlayerData.ConsumablesChangedEvent -= Refresh;
    }
    #endregion

    /// <summary>
    /// Refreshes the values.
    /// </summary>
    public override void Refresh()
    {
        base.Refresh();

        // Beyond the base refresh, the only work is updating the consumable counts and buttons.
        UpdateConsumableInventory();
    }

    protected void UpdateConsumableInventory()
    {
        // Returns while the consumable lists are unbuilt or out of step with the proto count.
        if (mConsumableButtons == null || mConsumableButtons.Count != FApp.ConsumableManager.NumberConsumableProtos) { return; }

        int totalconsumeAmt = FApp.PlayerData.GetTotalConsumableAmount();
        // The activator shows the total across all consumables. Above 99 it shows the localized
        // string instead.
        if (totalconsumeAmt > 99) { mConsumableActivator.SetText(FLoc.GetString("AmountOneHundredOrMore")); }
        else { mConsumableActivator.SetText(totalconsumeAmt.ToString()); }

        for (int a = 0; a < mConsumableButtons.Count; a++)
        {
            totalconsumeAmt = 0;

            FConsumableProto pc = FApp.ConsumableManager.GetConsumableProto(a);
            if (pc == null)
            {
                continue;
            }
            totalconsumeAmt = FApp.PlayerData.GetConsumableAmount(pc.Name);
            mConsumableEntries[a].UpdateConsumableInventory();
            // An empty consumable gets the empty sprite and the "+" button. An owned one gets the
            // confirm sprite without "+".
            if (totalconsumeAmt <= 0)
            {
                mConsumableButtonBGs[a].SetSprite("ButtonEmpty.png");
                mConsumableButtonBGs[a].AddChild(mConsumableAddButtons[a]);
            }
            else
            {
                mConsumableButtonBGs[a].SetSprite("ButtonConfirm.png");
                mConsumableButtonBGs[a].RemoveChild(mConsumableAddButtons[a]);
            }
            if (totalconsumeAmt > 99) { mConsumableButtons[a].SetText(FLoc.GetString("AmountOneHundredOrMore")); }
            else { mConsumableButtons[a].SetText(totalconsumeAmt.ToString()); }
            // Re-resolves the children's layout after the "+" button has been added or removed.
            mConsumableButtonBGs[a].ResizeChildren();
        }
    }
    #region Ages
    /// <summary>
    /// Synchronizes the panel to the state of the player.
    /// </summary>
    public void StartGame()
    {
        // Runs only when the age count equals the fixed entry count. Otherwise nothing happens,
        // including SyncAge.
        if(FApp.AgeManager.NumberAges != mEntries.Count)
        {
            return;
        }

        for (int a = 0; a < FApp.AgeManager.NumberAges; a++)
        {
            mEntries[a].StartGame();
            // Each entry is started before its Age is assigned.
            mEntries[a].Age = FApp.AgeManager.Ages[a];
        }

        SyncAge();
    }
    #endregion

    /// <summary>
    /// Synchronizes the resource levels of the each UIUnitEntry
    /// </summary>
    public void SyncResources()
    {
        for (int a = 0; a < mEntries.Count; a++)
        {
            mEntries[a].SyncUnit();
        }
    }
    #region Selection
    /// <summary>
    /// Synchronizes the ages that are shown.
    /// </summary>
    public void SyncAge()
    {
        // Without a world or a controlling player, entries keep their current visibility.
        if (FApp.World == null || FApp.World.ControlPlayer == null)
        {
            return;
        }
        for (int a = 0; a < mEntries.Count; a++)
        {
            if (mEntries[a].Age != null)
            {
                mEntries[a].SyncAge();
            }
            // An entry is shown when its index is at most one past the player's age and within
            // AgeLimit. For example, with age 1 and limit 3, entries 0 to 2 are shown and entry 3
            // is removed.
            if (a <= FApp.World.ControlPlayer.Age + 1 && FApp.World.AgeLimit >= a)
            {
                AddChild(mEntries[a]);
                mEntries[a].HandleResize();
            }
            else
            {
                RemoveChild(mEntries[a]);
            }
        }
        // Raised after entries are re-added so the consumable panel and activator stay drawn above
        // them.
        mConsumablePanel.MoveToTop();
        mConsumableActivator.MoveToTop();
    }

    /// <summary>
    /// Deselects all unit entries.
    /// </summary>
    public void ClearSelection()
    {
        for (int a = 0; a < mEntries.Count; a++)
        {
            mEntries[a].Select(false);
        }
    }

    /// <summary>
    /// Synchronizes the UI to the game state.
    /// </summary>
    public void SetItemType(FAge age, FItemType it)
    {
        // Only the first entry whose Age matches is updated. It is put back on stage if it was
        // removed.
        for (int a = 0; a < mEntries.Count; a++)
        {
            if (mEntries[a].Age == age)
            {
                if (mEntries[a].OnStage == false)
                {
                    AddChild(mEntries[a]);
                }
                mEntries[a].ItemType = it;
                mEntries[a].HandleResize();
                break;
            }
        }
    }
    #endregion

    #region Wildcard
    /// <summary>
    /// Returns the button of the proto named "Wildcard". With useButton set and that entry open, it
    /// returns the entry's action button instead. Returns null when no proto has that name or the
    /// buttons are unbuilt.
    /// </summary>
    public FNode GetWildcard(bool useButton = false)
    {
        if (mConsumableButtons == null)
        {
            return null;
        }
        FNode con = null;
         for (int a = 0; a < mConsumableButtons.Count; a++)
         {
             FConsumableProto pc = FApp.ConsumableManager.GetConsumableProto(a);
             if (pc.Name == "Wildcard")
             {
                 con = mConsumableButtons[a];
                 if (useButton && mConsumableEntries[a].IsOpen && mConsumableEntries[a].ActionButton != null)
                 {
                     con = mConsumableEntries[a].ActionButton;
                 }
                 break;
             }
         }

        return con;
    }
    #endregion

    #region Exporter
    /// <summary>
    /// Returns null when the list is unbuilt or the index is past its end.
    /// </summary>
    public FNode GetEntry(int index)
    {
        if (mEntries == null || mEntries.Count <= index)
        {
            return null;
        }

        return mEntries[index];
    }
    /// <summary>
    /// The "+" button only toggles its entry. For an empty consumable, OpenConsumableEntry then
    /// calls HandleEmpty on the entry.
    /// </summary>
    protected void HandleAddButton(FUIButton button, FTouch touch)
    {
        if (mConsumablePanel == null || button == null)
        {
            return;
        }

        ToggleConsumableEntry(button.Data);
    }
    protected void HandleConsumableButton(FUIVisualText button, FTouch touch)
    {
        if (mConsumablePanel == null || button == null)
        {
            return;
        }

        // Open or close consumables or show the inventory.
        if (button.Data == cConsumableMenuButtonDataValue)
        {
            if (mConsumablePanelIn)
            {
                OpenConsumables();
            }
            else
            {
                CloseConsumables(false, true);
            }
        }
        else
        {
            ToggleConsumableEntry(button.Data);
        }
    }

    /// <summary>
    /// The scroll bar toggles the panel in the same way as the activator.
    /// </summary>
    protected void HandleConsumablesBar(FUIButton button, FTouch touch)
    {
        if (mConsumablePanelIn)
        {
            OpenConsumables();
        }
        else
        {
            CloseConsumables(false, true);
        }
    }
    /// <summary>
    /// Looks up the proto, plays a fail or success sound according to the result of Purchase, and
    /// on success refreshes the counts.
    /// </summary>
    protected void PurchaseConsumable(int consumableID)
    {
        FConsumableProto pc = FApp.ConsumableManager.GetConsumableProto(consumableID);

        if (pc == null) { return; }

        if (pc.Purchase() == false)
        {
            FApp.SoundManager.PlaySoundSet("UIConsumablePurchaseFail");
        }
        else
        {
            FApp.SoundManager.PlaySoundSet("UIConsumablePurchaseSuccess");
            UpdateConsumableInventory();
        }
    }

    /// <summary>
    /// Teaching colliders take presses that would otherwise reach the panel, and only flash the
    /// page.
    /// </summary>
    protected void HandleTeachingPanelCollider(FUICollider collider, FTouch touch)
    {
        FApp.HUD.PageGame.Flash();
    }
    protected void HandleConsumablePanelCollider(FUICollider collider, FTouch touch)
    {
        if (mConsumablePanel == null) { return; }
        if (mConsumablePanelIn)
        {
            OpenConsumables();
        }
        else
        {
            CloseConsumables(false, true);
        }
    }

    /// <summary>
    /// Does nothing if the panel is already closed, or while teaching unless forced. With
    /// closePanel false, entries close and the sound plays but the panel stays out.
    /// </summary>
    public void CloseConsumables(bool closeEvenIfWildcardIsActive = false, bool closePanel = true)
    {
        if(mConsumablePanelIn) { return; }

        // Are we teaching wildcards?
        if (FApp.HUD.PageGame.TeachingWildcard && closeEvenIfWildcardIsActive == false)
        {
            return;
        }

        CloseAllConsumableEntries(true, closeEvenIfWildcardIsActive);

        FApp.SoundManager.PlaySoundSet("UIMenuDropFast");
        if (closePanel)
        {
            mConsumablePanelDownSprite.Rotation = 180;
            mConsumablePanelDownSprite.ScaleX = -1;
            for (int a = 0; a < mConsumableButtons.Count; a++)
            {
                mConsumableButtonBGs[a].Visible = false;
            }
            mConsumablePanel.StopAllActions();
            // Tweens to the in position over 0.1 seconds with quadratic easing, after stopping any
            // running tween.
            mConsumablePanel.AddAction(new FNodeActionTweenPropertyToVector2(0.1f, "Position", mConsumablePanelInPosition, GoEaseType.QuadInOut));
            // Set when the tween starts, so a toggle during the tween reverses direction.
            mConsumablePanelIn = true;
        }
    }
    /// <summary>
    /// Refuses when the panel is already open or a wildcard is active. While teaching it proceeds
    /// only from the panel-closed state, advancing it to the panel-open state. Any other teaching
    /// state only flashes the page.
    /// </summary>
    public void OpenConsumables()
    {
        if(mConsumablePanelIn == false)
        {
            return;
        }
        if (FApp.World != null && FApp.World.WildcardActive)
        {
            return;
        }
        CheckForTeachingWildcardColliders();
        // Interfere tutorial teaching sequence?
        if(FApp.HUD.PageGame.TeachingWildcard)
        {
            if(FApp.HUD.PageGame.TeachingWildcardState != FWildcardTeachingStates.WildcardPanelClosed)
            {
                FApp.HUD.PageGame.Flash();
                return;
            }
            else
            {
                FApp.HUD.PageGame.TeachingWildcardState = FWildcardTeachingStates.WildcardPanelOpen;
            }
            
        }
        mConsumablePanelDownSprite.Rotation = 0;
        mConsumablePanelDownSprite.ScaleX = 1;
        for (int a = 0; a < mConsumableButtons.Count; a++)
        {
            mConsumableButtonBGs[a].Visible = true;
        }
        
        FApp.SoundManager.PlaySoundSet("UIMenuRiseFast");
        mConsumablePanel.StopAllActions();
        // The sequence tweens the panel out, then optionally schedules the teaching popup 0.2
        // seconds later, but only while teaching and when the objectives page is not open.
        FNodeActionSequence seq = new FNodeActionSequence();
        seq.AddAction(new FNodeActionTweenPropertyToVector2(0.1f, "Position", mConsumablePanelOutPosition, GoEaseType.QuadInOut));
        if(FApp.HUD.PageGame.TeachingWildcard && !FApp.HUD.PageOpen(FApp.HUD.PageObjectives))
        {
            seq.AddAction(new FNodeActionCallMethod(delegate()
            {
                FApp.HUD.PageGame.TeachWildcardInitialPopupDelayed(0.2f);
            }, true));
        }
        mConsumablePanel.AddAction(seq);
        // Marked open immediately, before the tween ends.
        mConsumablePanelIn = false;
    }

    /// <summary>
    /// Works like an accordion: closes an open entry, or opens the chosen entry and closes all
    /// others.
    /// </summary>
    public void ToggleConsumableEntry(int index)
    {
        if (index < 0 || index >= mConsumableEntries.Count) { return; }

        if (mConsumableEntries[index].IsOpen)
        {
            CloseConsumableEntry(index);
        }
        else
        {
            for (int a = 0; a < mConsumableEntries.Count; a++)
            {
                if (index == a)
                {
                    OpenConsumableEntry(a);
                }
                else
                {
                    CloseConsumableEntry(a);
                }
            }
        }
    }

    /// <summary>
    /// Refuses while a wildcard is active, for an out-of-range index, or when the entry is already
    /// open. A zero count shows the empty handling instead of opening.
    /// </summary>
    public void OpenConsumableEntry(int index)
    {
        if (FApp.World != null && FApp.World.WildcardActive)
        {
            return;
        }
        if (index < 0 || index >= mConsumableEntries.Count) { return; }
        if (mConsumableEntries[index].IsOpen) { return; }
        if (mConsumableEntries[index].ConsumableCount == 0)
        {
            mConsumableEntries[index].HandleEmpty();
        }
        else
        {
            mConsumableEntries[index].Open();
        }
    }

    public void CloseConsumableEntry(int index)
    {
        if (index < 0 || index >= mConsumableEntries.Count) { return; }
        if (mConsumableEntries[index].IsOpen == false) { return; }

        // Closes with sound and without forcing during an active wildcard.
        mConsumableEntries[index].Close(false, false);
    }
    /// <summary>
    /// Closes every entry and passes both flags on to each one.
    /// </summary>
    public void CloseAllConsumableEntries(bool silent, bool closeEvenIfWildcardIsActive = false)
    {
        for (int a = 0; a < mConsumableEntries.Count; a++)
        {
            mConsumableEntries[a].Close(silent, closeEvenIfWildcardIsActive);
        }
    }
    /// <summary>
    /// Does the game consumable action.
    /// </summary>
    /// <param name="pc">Pc.</param>
    public void DoActionConsumable(FConsumableProto pc)
    {
        // A null proto is ignored. With none owned, a button sound plays and a store payment
        // starts for the named pack, if that pack exists.
        if (pc == null) { return; }

        if (FApp.PlayerData.GetConsumableAmount(pc.Name) <= 0)
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
            FIAPPack pack = FIAPManager.GetPack("Ultraprops");
            if (pack != null)
            {
                FYodo1PayCallback.Yodo1Pay("ultraprops", pack.StoreID);
            }
            return;
        }

        #region Check we can add the unit.
        // With no world the turn and add checks are skipped, and the panel still closes.
        if (FApp.World != null)
        {
            // Not player's turn.
            if (FApp.World.ControlPlayer == null || FApp.World.ControlPlayer.OnTurn == false)
            {
                return;
            }

            // Could not add the unit; in which case play an error noise.
            if (FApp.World.AddConsumable(pc.Name) == false)
            {
                FApp.SoundManager.PlaySoundSet("UIFail");
                return;
            }
        }
        #endregion
        // In Wide style the panel stays out and only its entries close. Other styles slide it back
        // in.
        bool closePanel = true;
        if (FApp.HUD.PageGame.LayoutStyle == LayoutStyles.Wide)
        {
            closePanel = false;
        }
        CloseConsumables(false, closePanel);
    }
    #endregion

    #region time
    /// <summary>
    /// Turns the passed.
    /// </summary>
    public void TurnPassed()
    {
        // Only entries currently on stage are told a turn has passed.
        for (int a = 0; a < mEntries.Count; a++)
        {
            if (mEntries[a].OnStage)
            {
                mEntries[a].TurnPassed();
            }
        }
    }
    #endregion
}
