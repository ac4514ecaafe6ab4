/*
 * Shows a dialog for one profile with its status and buttons to activate or delete it, sliding in
 * from the right. The constructor sets the transition timings. Initialize lays out the page and
 * subscribes to FProfileManager.ActiveChanged, and each active-profile change reruns Layout so the
 * Activate button's enabled state follows mProfile.Active. Layout creates each node once and
 * re-applies the constraints on every call. The back, Android back and delete paths all transition
 * the dialog out, and the TransitionOut override drops the event subscription.
 */
using UnityEngine;

public class FPageProfile : FUIPage
{
    protected FProfileManager.Profile mProfile;

    protected FUICollider mBackground;
    protected FNode mDialog;
    protected FSprite mFade;

    protected FLabel mTitle;
    protected FSlicedSprite mDialogBackground;
    protected FUIButton mBackButton;
    protected FUIButton mActivateButton;
    protected FUIButton mDeleteButton;
    protected FLabel mStatus;

    /// <summary>
    /// The page name is "Profile" followed by the profile's name, so each profile gets its own page
    /// name.
    /// </summary>
    public FPageProfile(FProfileManager.Profile profile) : base("Profile" + profile.Name)
    {
        mProfile = profile;

        TransitionDialogInEaseType = GoEaseType.ExpoOut;
        TransitionDialogOutEaseType = GoEaseType.SineIn;
        TransitionDialogInTime = 0.5f;
        TransitionDialogOutTime = 0.35f;
        TransitionFadeInTime = 0.25f;
        TransitionFadeOutTime = 0.2f;

        DarkenLowerPages = true;
    }

    public override void Initialize()
    {
        base.Initialize();

        DarkenLowerPages = true;
        // Style and darkening are set before Layout, so they are in place when HandleAddedToStage
        // starts the transition.
        TransitionStyle = TransitionStyles.Right;

        Layout(LayoutStyles.AspectFit);

        // This subscription is matched by the unsubscribe in the TransitionOut override.
        FProfileManager.ActiveChanged += OnActiveProfileChanged;
    }

    public override void Layout(LayoutStyles style)
    {
        base.Layout(style);

        if (mBackground == null)
        {
            mBackground = new FUICollider("Profiles");
        }
        // A full-screen collider sits behind the dialog and is resized to the current screen on
        // every Layout.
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
            mTitle = new FLabel("DimboBody", "Profile: " + mProfile.Name);
            mTitle.PointSize = 72;
            mTitle.Color = Color.white;
        }
        mTitle.AddSimpleConstraintX(368.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
        // The title is centred horizontally and raised 300 above the dialog's centre.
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

        // The status text is worked out only when the label is first built, and later Layout calls
        // keep that text. An active profile is updated before Status is read. An empty profile
        // shows "Empty" instead.
        if (mStatus == null)
        {
            if (mProfile.Active)
            {
                mProfile.Update();
            }
            string status;
            if (mProfile.Empty)
            {
                status = "Empty";
            }
            else
            {
                status = mProfile.Status;
            }
            mStatus = new FLabel("Status", FHUD.DefaultBodyFont, status);
            mStatus.PointSize = 34;
            mStatus.Color = FLoc.GetFontColor("DialogBG01.DefaultBody");
        }
        mStatus.AddSimpleConstraintX(320.0f, mTitle, FNode.Sides.CenterX, FNode.Sides.CenterX);
        // The status label is centred on the title and placed 10 below the title's bottom edge.
        mStatus.AddSimpleConstraintY(170.0f, mTitle, FNode.Sides.Bottom, FNode.Sides.Top, -10.0f);
        mDialog.AddChild(mStatus);

        if (mActivateButton == null)
        {
            mActivateButton = new FUIButton("Activate");
            mActivateButton.SetBackground("ButtonConfirm.png");
            mActivateButton.SetText("Activate Profile", "DimboBodyStroke", 42); // do not localize
            mActivateButton.HandleRelease += HandleActivateButton;
        }
        mActivateButton.AddSimpleConstraintX(300.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
        mActivateButton.AddSimpleConstraintY(96.0f, mDialog, FNode.Sides.CenterY, FNode.Sides.CenterY, -8.0f);
        // Activation is offered only for a profile that isn't already active. Because this line
        // runs on every Layout, the enabled state is refreshed each time OnActiveProfileChanged
        // fires.
        mActivateButton.Enable(!mProfile.Active, false);
        mDialog.AddChild(mActivateButton);

        if (mDeleteButton == null)
        {
            mDeleteButton = new FUIButton("Delete");
            mDeleteButton.SetBackground("ButtonConfirm.png");
            mDeleteButton.SetText("Delete Profile", "DimboBodyStroke", 42); // do not localize
            mDeleteButton.HandleRelease += HandleDeleteButton;
        }
        mDeleteButton.AddSimpleConstraintX(300.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
        mDeleteButton.AddSimpleConstraintY(96.0f, mActivateButton, FNode.Sides.Bottom, FNode.Sides.Top, -8.0f);
        // Delete is enabled by the profile's own IsDeletable flag.
        mDeleteButton.Enable(mProfile.IsDeletable, false);
        mDialog.AddChild(mDeleteButton);

        ResizeChildren();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        ResizeChildren();
        // Children are resized before the transition so the animation starts from the laid-out
        // dialog.
        TransitionIn(mDialog, mFade);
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

    public override bool TransitionOut()
    {
        // Unsubscribing before the base transition stops later active-profile changes from
        // re-running Layout on this page.
        FProfileManager.ActiveChanged -= OnActiveProfileChanged; 
        return base.TransitionOut();
    }

    protected void HandleActivateButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        // Activate our profile
        FProfileManager.ActiveProfile = mProfile;
    }

    protected void HandleDeleteButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        // Delete this profile
        FProfileManager.DeleteProfile(mProfile.Name);
        // Deletion is by name, and the page closes right after DeleteProfile returns.
        TransitionOut(mDialog, mFade);
    }

    public void OnActiveProfileChanged()
    {
        // Re-runs Layout with the current LayoutStyle. The nodes already exist, so only the
        // constraints and the button enabled states are re-applied.
        Layout(LayoutStyle);
    }
}
