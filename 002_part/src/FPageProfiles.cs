/*
 * Lists every profile as a button in a vertical scroll list inside a dialog, with a Create button
 * below. Layout builds the nodes once and re-applies constraints on each call. HandleAddedToStage
 * fills the list and subscribes PopulateProfiles to the manager's ActiveChanged and
 * ProfileListChanged events; HandleRemovedFromStage removes both subscriptions. PopulateProfiles
 * rebuilds every entry from ProfilesSorted each time it runs. Tapping an entry pushes an
 * FPageProfile for that profile, and Create adds a profile while fewer than cMaxProfiles exist.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scrollable list of all profiles, plus a Create button that is capped at cMaxProfiles.
/// </summary>
public class FPageProfiles : FUIPage
{
    /// <summary>
    /// Create stays enabled only while the profile count is below 8: it is on at 7 profiles and off
    /// at 8.
    /// </summary>
    protected const int cMaxProfiles = 8;

    protected FUICollider mBackground;
    protected FNode mDialog;
    protected FSprite mFade;
    protected FLabel mTitle;
    protected FSlicedSprite mDialogBackground;
    protected FUIButton mBackButton;
    protected FUIScrollList mProfileScrollList;
    protected List<FUIButton> mProfileButtons;
    protected FUIButton mCreateButton;

    protected Vector2 mScrollSize = new Vector2 (512, 512);
    /// <summary>
    /// The size of each entry button, also used for the Create button and as the scroll list's item
    /// size. Entries read it through EntrySize.
    /// </summary>
    protected Vector2 mEntrySize = new Vector2(300, 96);

    public FPageProfiles(string name) : base(name)
    {
        TransitionDialogInEaseType = GoEaseType.ExpoOut;
        TransitionDialogOutEaseType = GoEaseType.SineIn;
        TransitionDialogInTime = 0.5f;
        TransitionDialogOutTime = 0.35f;
        TransitionFadeInTime = 0.25f;
        TransitionFadeOutTime = 0.2f;

        DarkenLowerPages = true;
    }

    public Vector2 EntrySize
    {
        get {return mEntrySize;}
    }

    public override void Initialize()
    {
        base.Initialize();

        DarkenLowerPages = true;
        TransitionStyle = TransitionStyles.Right;

        Layout(LayoutStyles.AspectFit);

    }

    public override void Layout(LayoutStyles style)
    {
        base.Layout(style);

        if (mBackground == null)
        {
            mBackground = new FUICollider("Profiles");
        }
        mBackground.SetSize(Mathf.FloorToInt (Futile.Screen.Width), Mathf.FloorToInt (Futile.Screen.Height));
        mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
        mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
        AddChild(mBackground);

        if (mDialog == null)
        {
            mDialog = new FNode("DialogProfiles");
        }
        mDialog.AddSimpleConstraintX(768.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
        mDialog.AddSimpleConstraintY(1024.0f, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
        AddChild(mDialog);

        if (mDialogBackground == null)
        {
            mDialogBackground = new FSlicedSprite("DialogBG02.png");
        }
        mDialogBackground.AddSimpleConstraintX(512.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
        mDialogBackground.AddSimpleConstraintY(718.0f, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
        mDialog.AddChild(mDialogBackground);

        if (mTitle == null)
        {
            mTitle = new FLabel("DimboBody", "Profiles");
            mTitle.PointSize = 72;
            mTitle.Color = Color.white;
        }
        mTitle.AddSimpleConstraintX(368.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
        mTitle.AddSimpleConstraintY(72.0f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 300.0f);
        mDialog.AddChild(mTitle);

        if (mBackButton == null)
        {
            mBackButton = new FUIButton("BackButton");
            mBackButton.SetColliderSizeScale(2.0f, 2.0f);
            mBackButton.SetBackground("Close03.png");
            mBackButton.HandleRelease += HandleBackButton;
        }
        mBackButton.AddSimpleConstraintX(56.0f, mDialogBackground, FNode.Sides.Right, FNode.Sides.Right, -24.0f);
        mBackButton.AddSimpleConstraintY(56.0f, mDialogBackground, FNode.Sides.Top, FNode.Sides.Top, -24.0f);
        mDialog.AddChild(mBackButton);

        if (mCreateButton == null)
        {
            mCreateButton = new FUIButton("Create");
            mCreateButton.SetBackground("ButtonConfirm.png");
            mCreateButton.SetText("Create Profile", "DimboBodyStroke", 42); // do not localize
            mCreateButton.HandleRelease += HandleCreateButton;
        }
        mCreateButton.AddSimpleConstraintX(mEntrySize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
        // The Create button sits 300 below the dialog's centre, at entry size.
        mCreateButton.AddSimpleConstraintY(mEntrySize.y, mDialog, FNode.Sides.CenterY, FNode.Sides.CenterY, -300.0f);
        mDialog.AddChild(mCreateButton);

        if (mProfileScrollList == null)
        {
            mProfileScrollList = new FUIScrollList("ButtonList");
            // The list is initialized only when it is first built; later Layout calls only
            // re-apply its constraints.
            mProfileScrollList.Initialize(mScrollSize, mEntrySize);
        }
        mProfileScrollList.AddSimpleConstraintX(mScrollSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
        // The list's top edge hangs 10 below the back button's bottom edge.
        mProfileScrollList.AddSimpleConstraintY(mScrollSize.y, mBackButton, FNode.Sides.Bottom, FNode.Sides.Top, -10.0f);
        // The deselect distance is half the entry width, which is 150 with the defaults.
        mProfileScrollList.DeselectDistance = mEntrySize.x * 0.5f;
        mProfileScrollList.ClipToExtents = true;

        mDialog.AddChild(mProfileScrollList);

        ResizeChildren();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // The list is filled first so its scroll bounds reflect the entries before the position is
        // set to MaxScrollX and MinScrollY.
        PopulateProfiles();
        mProfileScrollList.SetScrollPosition(new Vector2(mProfileScrollList.MaxScrollX, mProfileScrollList.MinScrollY));
        TransitionIn(mDialog, mFade);
        // These subscriptions are made after the first populate. Both events rebuild the whole
        // list, and the matching removals are in HandleRemovedFromStage.
        FProfileManager.ActiveChanged += PopulateProfiles;
        FProfileManager.ProfileListChanged += PopulateProfiles;
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        FProfileManager.ActiveChanged -= PopulateProfiles;
        FProfileManager.ProfileListChanged -= PopulateProfiles;
    }

    protected void PopulateProfiles()
    {
        // All previous entries are dropped first, so repeated calls never duplicate rows.
        mProfileScrollList.RemoveItems();
        int index = 0;
        foreach(FProfileManager.Profile p in FProfileManager.ProfilesSorted)
        {
            ProfileEntry entry = new ProfileEntry(this);
            // The index only makes each button's name distinct, as in Profile_0, Profile_1 and so
            // on.
            entry.Initialize(p, index);
            mProfileScrollList.AddItem(entry);
            index++;
        }

        // The cap is checked against the Profiles count, not against the sorted list.
        mCreateButton.Enable(FProfileManager.Profiles.Count < cMaxProfiles, false);

        // Entries are laid out vertically at mEntrySize within the mScrollSize area, then resized
        // so the new entries get their positions.
        mProfileScrollList.LayoutVertical(mScrollSize, mEntrySize);
        mProfileScrollList.HandleResize();
    }

    protected void HandleBackButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        TransitionOut(mDialog, mFade);
    }
    
    public override bool HandleAndroidBackButton()
    {
        TransitionOut(mDialog, mFade);
        return true;
    }

    protected void HandleCreateButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        // Create a new profile
        FProfileManager.AddProfile(null);
        // Scrolls to MaxScrollY of the list as it stands after AddProfile returns.
        mProfileScrollList.SetScrollPosition(new Vector2(mProfileScrollList.MaxScrollX, mProfileScrollList.MaxScrollY));

    }


    // Helpers
    public class ProfileEntry : FUIScrollListItem
    {
        /// <summary>
        /// The owning page, read for EntrySize when sizing the button.
        /// </summary>
        protected FPageProfiles mParent;
        protected FProfileManager.Profile mProfile;

        public ProfileEntry(FPageProfiles parent)
        {
            mParent = parent;
        }

        public FProfileManager.Profile Profile
        {
            get 
            {
                return mProfile;
            }
        }

        public void Initialize(FProfileManager.Profile profile, int offset)
        {
            base.Initialize();

            mProfile = profile;
            string profileName = profile.Name;
            if (profile.Active)
            {
                // The active profile is marked with a trailing " *", so "Name" becomes "Name *".
                profileName += " *";
            }

            FUIButton button = new FUIButton("Profile_" + offset);
            button.SetBackground("ButtonConfirm.png");
            button.SetText(profileName, "DimboBodyStroke", 42); // do not localize
            button.HandleRelease += HandleButton;
            // The button fills the entry at the parent's entry size and is centred both ways.
            button.AddSimpleConstraintX(mParent.EntrySize.x, null, FNode.Sides.Center, FNode.Sides.Center);
            button.AddSimpleConstraintY(mParent.EntrySize.y, null, FNode.Sides.Middle, FNode.Sides.Middle);
            AddChild(button);
        }

        protected void HandleButton(FUIButton button, FTouch touch)
        {
            FApp.SoundManager.PlaySoundSet("UIButton");

            // Push the profile page
            FPageProfile page = new FPageProfile(mProfile);
            // Initialize must run before the push, because it builds the page's layout and
            // subscribes the page to ActiveChanged.
            page.Initialize();
            FApp.HUD.PushPage(page);
        }

        public override void HandleResize()
        {
            base.HandleResize();

            // Only a constrained item whose extents can be computed is moved, to the centre of
            // mExtents. Otherwise Position is left as it is.
            if (HasConstraints ())
            {
                if (CalculateExtents ())
                {
                    Position = mExtents.center;
                }
            }
            
            // Children are resized after the item's own position is settled.
            for (int i = 0, count = mChildNodes.Count; i < count; ++i)
            {
                mChildNodes[i].HandleResize();
            }
        }
    }
}
