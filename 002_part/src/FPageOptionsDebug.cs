/*
 * Builds and runs a debug options dialog: a full-screen collider sits behind a centered dialog
 * node that holds a title, a close button and a vertical column of action buttons. Layout creates
 * each node only the first time it sees a null field, so later passes reuse the same nodes and
 * event subscriptions; it then reapplies constraints and re-adds children on every pass. The
 * column is chained top to bottom, with each button hanging 8 units below the one above it. When
 * the page reaches the stage, reset and profile switching are offered only while no world is
 * loaded. The release handlers reset saved progress behind a yes/no confirmation, open the user
 * config editor, or push the profiles page.
 */
using UnityEngine;

public class FPageOptionsDebug : FUIPage
{
    /// <summary>
    /// Controls the crash button. When false, the button is still built and constrained in Layout
    /// but never added to the dialog, and the fast-forward button anchors to the reset button
    /// instead.
    /// </summary>
    protected bool SHOW_CRASH_BUTTON = false;

    /// <summary>
    /// Screen-sized collider added before the dialog, so it lies underneath all dialog content.
    /// </summary>
    protected FUICollider mBackground;
    /// <summary>
    /// Holds all dialog content in a 768 by 1024 box centered on the page; the page transitions
    /// move this node and its children as a unit.
    /// </summary>
    protected FNode mDialog;
    protected FSprite mFade;
    protected FLabel mTitle;

    protected FUIButton mResetButton;
    protected FSlicedSprite mDialogBackground;
    protected FUIButton mBackButton;

    protected FUIButton mFPSButton;
    protected FUIButton mConfigButton;
    protected FUIButton mCrashButton;
    protected FUIButton mFastForwardButton;
    protected FUIButton mSwitchProfileButton;

    /// <summary>
    /// Sets transition timing before Initialize runs. The dialog eases in over 0.5 and out over
    /// 0.35, and the fade runs 0.25 in and 0.2 out.
    /// </summary>
    public FPageOptionsDebug(string name) : base(name)
    {
        TransitionDialogInEaseType = GoEaseType.ExpoOut;
        TransitionDialogOutEaseType = GoEaseType.SineIn;

        TransitionDialogInTime = 0.50f;
        TransitionDialogOutTime = 0.35f;
        TransitionFadeInTime = 0.25f;
        TransitionFadeOutTime = 0.20f;

        DarkenLowerPages = true;
    }

    public override void Initialize()
    {
        base.Initialize();

         // Slides the page in from the right, then runs the first layout pass, which creates every
         // node.
         DarkenLowerPages = true;
        TransitionStyle = FUIPage.TransitionStyles.Right;

        Layout(FNode.LayoutStyles.WithinParentBounds);
    }

    /// <summary>
    /// Each block creates its node only when the field is still null, so release handlers are
    /// subscribed once even if Layout runs again. Constraints and AddChild run on every call.
    /// </summary>
    public override void Layout(FNode.LayoutStyles style)
    {
        base.Layout(style);

        if (mBackground == null)
        {
            mBackground = new FUICollider("Debug");
        }
        // Floors the screen size so the collider gets whole-unit dimensions, then centers it on
        // both axes at full screen size.
        mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.IntScaleAndFloat);
        mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.IntScaleAndFloat);
        AddChild(mBackground);

        if (mDialog == null)
        {
            mDialog = new FNode("DialogOptions");
        }
        mDialog.AddSimpleConstraintX(768, null, FNode.Sides.Center, FNode.Sides.Center,  0, FNode.ScaleControls.IntScaleAndFloat);
        mDialog.AddSimpleConstraintY(1024, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.IntScaleAndFloat);
        AddChild(mDialog);

        if (mDialogBackground == null)
        {
            mDialogBackground = new FSlicedSprite("DialogBG02.png");
        }
        // The 512 by 718 background is centered in the dialog and is the reference for the close
        // button's corner placement.
        mDialogBackground.AddSimpleConstraintX(512, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.IntScaleAndFloat);
        mDialogBackground.AddSimpleConstraintY(718, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.IntScaleAndFloat);
        mDialog.AddChild(mDialogBackground);

        if (mTitle == null)
        {
            // The title is created once with its localized text. It is the anchor for the top of
            // the button column.
            mTitle = new FLabel(FLabel.Fonts.DimboBody, FLoc.GetString("Debug"));
            mTitle.PointSize = 72;
            mTitle.Color = Color.white;
        }
        mTitle.AddSimpleConstraintX(368, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.IntScaleAndFloat);
        mTitle.AddSimpleConstraintY(72, null, FNode.Sides.Middle, FNode.Sides.Middle, 300, FNode.ScaleControls.IntScaleAndFloat);
        mDialog.AddChild(mTitle);

        if (mBackButton == null)
        {
            mBackButton = new FUIButton("BackButton");
            // Doubles the hit area in both axes so the 56-unit close icon is easier to press.
            mBackButton.SetColliderSizeScale(2.0f, 2.0f);
            mBackButton.SetBackground("Close03.png");
            mBackButton.HandleRelease += HandleBackButton;
        }
        // Pins the close button to the background's top-right corner: right edge to right edge and
        // top to top, each offset 24 inward.
        mBackButton.AddSimpleConstraintX(56, mDialogBackground, FNode.Sides.Right, FNode.Sides.Right, -24, FNode.ScaleControls.IntScaleAndFloat);
        mBackButton.AddSimpleConstraintY(56, mDialogBackground, FNode.Sides.Top, FNode.Sides.Top, -24, FNode.ScaleControls.IntScaleAndFloat);
        mDialog.AddChild(mBackButton);

        if (mFPSButton == null)
        {
            mFPSButton = new FUIButton("ToggleFPS");
            mFPSButton.SetBackground("ButtonConfirm.png");
            mFPSButton.SetText("Toggle FPS", FLabel.Fonts.DimboBodyStroke, 42);
            mFPSButton.HandleRelease += HandleToggleFPSButton;
        }
        mFPSButton.AddSimpleConstraintX(300, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.IntScaleAndFloat);
        // This is the first button of the column. Its top sits on the title's bottom with offset
        // -8. Every later button repeats the pattern against the button above it: config below
        // FPS, then reset below config.
        mFPSButton.AddSimpleConstraintY(96, mTitle, FNode.Sides.Bottom, FNode.Sides.Top, -8, FNode.ScaleControls.IntScaleAndFloat);
        mDialog.AddChild(mFPSButton);

        if (mConfigButton == null)
        {
            mConfigButton = new FUIButton("EditUserConfig");
            mConfigButton.SetBackground("ButtonConfirm.png");
            mConfigButton.SetText("Edit UserConfig", FLabel.Fonts.DimboBodyStroke, 42);
            mConfigButton.HandleRelease += HandleEditConfigButton;
        }
        mConfigButton.AddSimpleConstraintX(300, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.IntScaleAndFloat);
        mConfigButton.AddSimpleConstraintY(96, mFPSButton, FNode.Sides.Bottom, FNode.Sides.Top, -8, FNode.ScaleControls.IntScaleAndFloat);
        mDialog.AddChild(mConfigButton);

        if (mResetButton == null)
        {
            mResetButton = new FUIButton("Reset");
            mResetButton.SetBackground("ButtonConfirm.png");
            mResetButton.SetText(FLoc.GetString("ResetProgressButton"), FLabel.Fonts.DimboBodyStroke, 42);
            mResetButton.HandleRelease += HandleResetButton;
        }
        mResetButton.AddSimpleConstraintX(300, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.IntScaleAndFloat);
        mResetButton.AddSimpleConstraintY(96, mConfigButton, FNode.Sides.Bottom, FNode.Sides.Top, -8, FNode.ScaleControls.IntScaleAndFloat);
        mDialog.AddChild(mResetButton);


        if (mCrashButton == null)
        {
            mCrashButton = new FUIButton("Reset");
            mCrashButton.SetBackground("ButtonConfirm.png");
            mCrashButton.SetText("Crash", FLabel.Fonts.DimboBodyStroke, 42);
            mCrashButton.HandleRelease += HandleCrashButton;
        }
        mCrashButton.AddSimpleConstraintX(300, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.IntScaleAndFloat);
        // The crash button gets its place in the column even when it is not shown.
        mCrashButton.AddSimpleConstraintY(96, mResetButton, FNode.Sides.Bottom, FNode.Sides.Top, -8, FNode.ScaleControls.IntScaleAndFloat);

        // target tracks the lowest button actually added. With the crash button hidden,
        // fast-forward follows the reset button directly and leaves no empty 96-unit slot.
        FUIButton target = mResetButton;
        if (SHOW_CRASH_BUTTON)
        {
            mDialog.AddChild(mCrashButton);
            target = mCrashButton;
        }


        if (mFastForwardButton == null)
        {
            mFastForwardButton = new FUIButton("FastForward");
            mFastForwardButton.SetBackground("ButtonConfirm.png");
            mFastForwardButton.SetText("Fast Forward", FLabel.Fonts.DimboBodyStroke, 42);
            mFastForwardButton.HandleRelease += HandleFastForwardButton;
        }
        mFastForwardButton.AddSimpleConstraintX(300, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.IntScaleAndFloat);
        mFastForwardButton.AddSimpleConstraintY(96, target, FNode.Sides.Bottom, FNode.Sides.Top, -8, FNode.ScaleControls.IntScaleAndFloat);
        mDialog.AddChild(mFastForwardButton);


        if (mSwitchProfileButton == null)
        {
            mSwitchProfileButton = new FUIButton("SwitchProfile");
            mSwitchProfileButton.SetBackground("ButtonConfirm.png");
            mSwitchProfileButton.SetText("Profiles", FLabel.Fonts.DimboBodyStroke, 42);
            mSwitchProfileButton.HandleRelease += HandleSwitchProfileButton;
        }
        mSwitchProfileButton.AddSimpleConstraintX(300, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.IntScaleAndFloat);
        // The profiles button closes the column under fast-forward, so its position moves with
        // whichever button target chose.
        mSwitchProfileButton.AddSimpleConstraintY(96, mFastForwardButton, FNode.Sides.Bottom, FNode.Sides.Top, -8, FNode.ScaleControls.IntScaleAndFloat);
        mDialog.AddChild(mSwitchProfileButton);


        // Applies the constraints set above to every child.
        ResizeChildren();
    }

    /// <summary>
    /// Runs each time the page is shown. Reset is visible and the profiles button is enabled only
    /// when FApp.World is null. With a world loaded, reset is hidden and profiles is disabled.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        if(FApp.World == null)
        {
            mResetButton.Visible = true;
        }
        else
        {
            mResetButton.Visible = false;
        }


        mSwitchProfileButton.Enable(FApp.World == null);

        // Animates the dialog in using the ease types and times set in the constructor.
        TransitionIn(mDialog, mFade);
    }


    protected void HandleToggleFPSButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
    }

    protected void HandleBackButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        // Closes the page with the same out-transition the Android back key uses.
        TransitionOut(mDialog, mFade);
    }

    public override bool HandleAndroidBackButton()
    {
        // Closes the page like the close button but without the click sound, and returns true.
        TransitionOut(mDialog, mFade);

        return true;
    }

    /// <summary>
    /// Refuses with the failure sound while a world is loaded, matching the visibility rule in
    /// HandleAddedToStage. Otherwise it asks for confirmation, and only the Yes callback performs
    /// the reset.
    /// </summary>
    protected void HandleResetButton(FUIButton button, FTouch touch)
    {
        if(FApp.World != null)
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            return;
        }

        FApp.SoundManager.PlaySoundSet("UIButton");

        FApp.HUD.OpenYesNoDialog(FLoc.GetString("ResetProgressTitle"), FLoc.GetString("ResetProgressDescription"), FLoc.GetString("YesButton"),
            () =>
            {
                ConfirmReset(-1);
            },
            FLoc.GetString("NoButton"));
    }

    /// <summary>
    /// Clears all player data except purchases and saves immediately. It then refreshes the main
    /// menu's button text and the options page settings, each only if that page exists, so neither
    /// page keeps showing values from before the reset.
    /// </summary>
    protected void ConfirmReset(int unused)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        FApp.PlayerData.ClearAllExceptPurchases();
        FApp.PlayerData.Save();

        if(FApp.HUD.PageMainMenu != null)
        {
            FApp.HUD.PageMainMenu.UpdateButtonText();
        }

        if(FApp.HUD.PageOptions != null)
        {
            FApp.HUD.PageOptions.SyncSettings();
        }
    }

    protected void HandleEditConfigButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        // Opens the debug file editor on the user config file.
        FDebugFileEditor.Show(FApp.UserConfigFilename, "FAppConfigSaved");
    }

    protected void HandleCrashButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        FNode node = null;
        node.Name = "crash";
    }

    protected void HandleFastForwardButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
    }


    #region Hidden Menu-Hidden Features



    /// <summary>
    /// Pushes the profiles page above this one. HandleAddedToStage disables this button whenever a
    /// world is loaded.
    /// </summary>
    protected void HandleSwitchProfileButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        FApp.HUD.PushPage(FApp.HUD.PageProfiles);
    }


    #endregion
}
