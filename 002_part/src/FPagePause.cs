/*
 * Shows the in-game pause dialog. Initialize builds it once: a screen-wide collider, a title, a
 * level name line, a wide resume button and a row of five round buttons above the resume button.
 * Each time the page reaches the stage, it fills in the level name from the current world and
 * campaign level, switches to the pause music and slides the dialog in from the top. Resume and
 * the Android back key unpause the world and restore its music. Restart and main menu first open a
 * yes/no dialog whose text warns of life loss when that applies. Options, help and about push
 * other pages over this one.
 */
using UnityEngine;


public class FPagePause : FUIPage
{
    protected FSprite mFade;

    protected FNode mDialog;
    protected FLabel mPauseText;

    protected FLabel mObjective;

    protected FLabel mLevelName;

    public FPagePause(string name)
        : base(name)
    {
        // Darkens the pages below and makes the page transition in from the top.
        DarkenLowerPages = true;

        TransitionStyle = FUIPage.TransitionStyles.Top;
    }

    public override void Initialize()
    {
        base.Initialize();

        // Full-screen collider added first, so it lies under the dialog. It is sized to the
        // floored screen dimensions and centered.
        FUICollider screenCollider = new FUICollider("Pause");
        screenCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        screenCollider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.IntScaleAndFloat);
        screenCollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.IntScaleAndFloat);
        AddChild(screenCollider);


        // Container for all dialog content, centered at 768 by 1024. The transitions move this
        // node.
        mDialog = new FNode("DialogPause");
        mDialog.AddSimpleConstraintX(768, null, FNode.Sides.Center, FNode.Sides.Center,  0, FNode.ScaleControls.IntScaleAndFloat);
        mDialog.AddSimpleConstraintY(1024, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.IntScaleAndFloat);
        AddChild(mDialog);

        // Kept as a local only. Later nodes constrain to it, but nothing refers to it after
        // Initialize.
        FSlicedSprite dialogBackground = new FSlicedSprite("DialogBG01.png");
        dialogBackground.AddSimpleConstraintX(668, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.IntScaleAndFloat);
        dialogBackground.AddSimpleConstraintY(368, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.IntScaleAndFloat);
        mDialog.AddChild(dialogBackground);


        mPauseText = new FLabel(FLabel.Fonts.DimboBody, FLoc.GetString("Misc.PAUSED"));
        mPauseText.PointSize = 72;
        mPauseText.Color = FLoc.GetFontColor("DialogBG01.DefaultTitle");
        // Wrapping and shrink-to-fit keep a long localized title inside its 580-unit box, starting
        // from the 72-point size. The title's top sits 32 below the background's top.
        mPauseText.ClipAndWrap(true);
        mPauseText.AddSimpleConstraintX(580, dialogBackground, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.IntScaleAndFloat);
        mPauseText.AddSimpleConstraintY(72, dialogBackground, FNode.Sides.Top, FNode.Sides.Top, -32, FNode.ScaleControls.IntScaleAndFloat);
        mPauseText.ShrinkToFitContainer(true, mPauseText.PointSize, 14.0f);
        mDialog.AddChild(mPauseText);


        // Starts empty; HandleAddedToStage fills it each time the page is shown. Its top hangs 24
        // below the title's bottom.
        mLevelName = new FLabel(FLabel.Fonts.DimboBody, "");
        mLevelName.PointSize = 42;
        mLevelName.ClipAndWrap(true);
        mLevelName.Color = FLoc.GetFontColor("DialogBG01.DefaultBody");
        mLevelName.AddSimpleConstraintX(620, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.IntScaleAndFloat);
        mLevelName.AddSimpleConstraintY(48, mPauseText, FNode.Sides.Bottom, FNode.Sides.Top, -24, FNode.ScaleControls.IntScaleAndFloat);
        mLevelName.ShrinkToFitContainer(true, mLevelName.PointSize, 14.0f);
        mDialog.AddChild(mLevelName);


        // Two leaf accents sit 134 units left and right of the background's center, with their
        // middle on its bottom edge. The first is flipped horizontally and rotated -90; the second
        // is rotated +90 without a flip.
        FSprite sprite = new FSprite("LeafAccent01.png");
        sprite.ScaleX = -1.0f;
        sprite.Rotation = -90.0f;
        sprite.AddSimpleConstraintX(64, dialogBackground, FNode.Sides.Center, FNode.Sides.Center, -134, FNode.ScaleControls.IntScaleAndFloat);
        sprite.AddSimpleConstraintY(64, dialogBackground, FNode.Sides.Bottom, FNode.Sides.Middle, 8, FNode.ScaleControls.IntScaleAndFloat);
        mDialog.AddChild(sprite);

        sprite = new FSprite("LeafAccent01.png");
        sprite.Rotation = 90.0f;
        sprite.AddSimpleConstraintX(64, dialogBackground, FNode.Sides.Center, FNode.Sides.Center, 134, FNode.ScaleControls.IntScaleAndFloat);
        sprite.AddSimpleConstraintY(64, dialogBackground, FNode.Sides.Bottom, FNode.Sides.Middle, 8, FNode.ScaleControls.IntScaleAndFloat);
        mDialog.AddChild(sprite);

        // Resume is a wide button whose middle lies on the background's bottom edge. Its label
        // shrinks to fit from 48 points.
        float textSize = 48;
        FUIButton resume = new FUIButton("Resume");
        resume.SetBackground("ButtonConfirm.png");
        resume.SetText(FLoc.GetString("Misc.Resume"), FLabel.Fonts.DimboBodyStroke, textSize);
        resume.TextShrinkToFitContainer(true, textSize);
        resume.HandleRelease += HandleResumeButton;
        resume.AddSimpleConstraintX(256, dialogBackground, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.IntScaleAndFloat);
        resume.AddSimpleConstraintY(96, dialogBackground, FNode.Sides.Bottom, FNode.Sides.Middle, 0, FNode.ScaleControls.IntScaleAndFloat);
        mDialog.AddChild(resume);

        FUIButton restart = new FUIButton("Restart");
        restart.SetBackground("ButtonConfirm.png", 96.0f, 96.0f, "");
        restart.SetForeground("UIReplay.png", 64.0f, 64.0f, 1.0f);
        restart.HandleRelease += HandleRestartButton;
        // The round buttons are 96 wide and placed relative to the background center. Restart's
        // right edge is at -196 (spanning -292 to -196) and main menu's right edge is at -76 (-172
        // to -76). Options is centered (-48 to 48), help's left edge is at 76 (76 to 172) and
        // about's left edge is at 196 (196 to 292), which leaves gaps of 24, 28, 28 and 24.
        restart.AddSimpleConstraintX(96, dialogBackground, FNode.Sides.Center, FNode.Sides.Right, -196, FNode.ScaleControls.IntScaleAndFloat);
        // Restart's bottom is offset 16 from the resume button's top. The other four round buttons
        // align their bottoms to restart's bottom, forming one row.
        restart.AddSimpleConstraintY(96, resume, FNode.Sides.Top, FNode.Sides.Bottom, 16, FNode.ScaleControls.IntScaleAndFloat);
        mDialog.AddChild(restart);

        FUIButton mainMenu = new FUIButton("MainMenu");
        mainMenu.SetBackground("ButtonConfirm.png", 96.0f, 96.0f, "");
        mainMenu.SetForeground("UIHome.png", 64.0f, 64.0f, 1.0f);
        mainMenu.HandleRelease += HandleMainMenuButton;
        mainMenu.AddSimpleConstraintX(96, dialogBackground, FNode.Sides.Center, FNode.Sides.Right, -76, FNode.ScaleControls.IntScaleAndFloat);
        mainMenu.AddSimpleConstraintY(96, restart, FNode.Sides.Bottom, FNode.Sides.Bottom, 0, FNode.ScaleControls.IntScaleAndFloat);
        mDialog.AddChild(mainMenu);

        FUIButton options = new FUIButton("Options");
        options.SetBackground("ButtonConfirm.png", 96.0f, 96.0f, "");
        options.SetForeground("UIGear.png", 64.0f, 64.0f, 1.0f);
        options.HandleRelease += HandleOptionButton;
        options.AddSimpleConstraintX(96, dialogBackground, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.IntScaleAndFloat);
        options.AddSimpleConstraintY(96, restart, FNode.Sides.Bottom, FNode.Sides.Bottom, 0, FNode.ScaleControls.IntScaleAndFloat);
        mDialog.AddChild(options);

        FUIButton help = new FUIButton("Help");
        help.SetBackground("ButtonConfirm.png", 96.0f, 96.0f, "");
        help.SetText(FLoc.GetString("YODO1.Main.Help"), FLabel.Fonts.DimboBodyStroke, 36);
        help.HandleRelease += HandleHelpButton;
        help.AddSimpleConstraintX(96, dialogBackground, FNode.Sides.Center, FNode.Sides.Left, 76, FNode.ScaleControls.IntScaleAndFloat);
        help.AddSimpleConstraintY(96, restart, FNode.Sides.Bottom, FNode.Sides.Bottom, 0, FNode.ScaleControls.IntScaleAndFloat);
        mDialog.AddChild(help);

        FUIButton about = new FUIButton("About");
        about.SetBackground("ButtonConfirm.png", 96.0f, 96.0f, "");
        about.SetText(FLoc.GetString("YODO1.Main.About"), FLabel.Fonts.DimboBodyStroke, 36);
        about.HandleRelease += HandleAboutButton;
        about.AddSimpleConstraintX(96, dialogBackground, FNode.Sides.Center, FNode.Sides.Left, 196, FNode.ScaleControls.IntScaleAndFloat);
        about.AddSimpleConstraintY(96, restart, FNode.Sides.Bottom, FNode.Sides.Bottom, 0, FNode.ScaleControls.IntScaleAndFloat);
        mDialog.AddChild(about);


        ResizeChildren();
    }

    /// <summary>
    /// Looks up the campaign level by the world's name. A level found by that lookup gives text
    /// with its number and name, where the zero-based ID is shown one-based (ID 0 displays as 1).
    /// Otherwise only the world's visible name is used.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        FCampaignLevel level = null;
        if(FApp.World != null)
        {
            level = FApp.CampaignManager.GetLevel(FApp.World.Name);
        }

        if(level != null)
        {
            mLevelName.Text = FLoc.Format("Misc.LevelNumberName", (level.ID+1).ToString(), FApp.World.VisibleName);
        }
        else
        {
            mLevelName.Text = FLoc.Format("Misc.LevelName", FApp.World.VisibleName);
        }

        // Switches to the pause theme. Resume, back and main menu later replace it.
        FApp.SoundManager.PlayMusic("PauseTheme", 1, 0.25f);

        TransitionIn(mDialog, mFade);
    }

    /// <summary>
    /// Closes the dialog and resumes the world, then picks music: the world's own track when
    /// FUtil.Valid accepts it, otherwise the ambient theme.
    /// </summary>
    protected void HandleResumeButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        TransitionOut(mDialog, mFade);

        FApp.World.ResumeGame();

        if(FApp.World != null && FUtil.Valid(FApp.World.Music))
        {
            FApp.SoundManager.PlayMusic(FApp.World.Music, 1, 0.25f);
        }
        else
        {
            FApp.SoundManager.PlayMusic("AmbientTheme", 1, 0.25f);
        }
    }

    public override bool HandleAndroidBackButton()
    {
        // Mirrors HandleResumeButton without the click sound and returns true.
        TransitionOut(mDialog, mFade);

        FApp.World.ResumeGame();
        
        if(FApp.World != null && FUtil.Valid(FApp.World.Music))
        {
            FApp.SoundManager.PlayMusic(FApp.World.Music, 1, 0.25f);
        }
        else
        {
            FApp.SoundManager.PlayMusic("AmbientTheme", 1, 0.25f);
        }
        return true;
    }

    protected void HandleMainMenuButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        // onFirstRound stays false when no world exists.
        bool onFirstRound = false;
        if(FApp.World != null)
        {
           onFirstRound = FApp.World.OnFirstRound;
        }


        // The quit text warns of losing a life by default. The plain text replaces it when the
        // level lookup returns null, the level does not require a life, or this is the world's
        // first round.
        string description = FLoc.GetString("QuitGameDescriptionLifeLoss");

        FCampaignLevel level = FApp.CampaignManager.GetLevel(FApp.World.Name);
        if(level==null || level.RequiresLife == false || onFirstRound == true)
        {
            description = FLoc.GetString("QuitGameDescription");
        }

        FApp.HUD.OpenYesNoDialog(FLoc.GetString("QuitGameTitle"),
                                 description,
                                 FLoc.GetString("YesButton"),
                                 () =>
                                 {
                                    ConfirmMainMenu(-1);
                                 },
                                 FLoc.GetString("NoButton"));
        // Runs as soon as the yes/no dialog opens, before the player answers, so the flag is
        // cleared whether the player later chooses Yes or No.
        Yodo1Manage.Yodo1_Pause = false;
    }

    /// <summary>
    /// Records the game as quit before leaving. It then pushes the map page, focuses the map on the
    /// level just left, closes this dialog and switches to the ambient theme.
    /// </summary>
    protected void ConfirmMainMenu(int unused)
    {
        if(FApp.World != null)
        {
            FApp.World.RegisterGame(FWorld.OverStates.Quit);
        }

        FApp.HUD.PushPage(FApp.HUD.PageMetaMap);

        if(FApp.World != null)
        {
            FApp.HUD.PageMetaMap.FocusOnLevel(FApp.CampaignManager.GetLevel(FApp.World.Name));
        }

        TransitionOut(mDialog, mFade);
        FApp.SoundManager.PlayMusic("AmbientTheme", 1, 0.25f);
    }

    protected void HandleRestartButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        bool onFirstRound = false;
        if(FApp.World != null)
        {
            onFirstRound = FApp.World.OnFirstRound;
        }

        // Uses the same rule as the quit dialog: the life-loss warning stays only for a level that
        // requires a life, once past the first round.
        string description = FLoc.GetString("RestartGameDescriptionLifeLoss");

        FCampaignLevel level = FApp.CampaignManager.GetLevel(FApp.World.Name);
        if(level==null || level.RequiresLife == false || onFirstRound == true)
        {
            description = FLoc.GetString("RestartGameDescription");
        }

        FApp.HUD.OpenYesNoDialog(FLoc.GetString("RestartGameTitle"),
                                 description,
                                 FLoc.GetString("YesButton"),
                                 () =>
                                 {
                                     ConfirmRestart(-1);
                                 },
                                 FLoc.GetString("NoButton"));
    }

    /// <summary>
    /// A level that needs a life must spend one before restarting. When UseLife(true) returns
    /// false, the restart stops there. With Production_Unlock false the player sees an OK dialog
    /// about lives; otherwise the lives purchase is started.
    /// </summary>
    protected void ConfirmRestart(int unused)
    {
        FCampaignLevel level = FApp.CampaignManager.GetLevel(FApp.World.Name);
        if(level != null && level.RequiresLife == true)//if we are replaying a battle
        {
            if(FApp.PlayerData.UseLife(true) == false)
            {
                // must wait
                if(FApp.PlayerData.Production_Unlock == false)
                {
                    FApp.HUD.OpenOkDialog(
                        FLoc.GetString("YODO1.NoPay.Lives.Title"),
                        FLoc.Format("YODO1.NoPay"),
                        null,
                        FPageOkDialog.Styles.Normal,
                        FUIPage.TransitionStyles.Fade,
                        FPageOkDialog.AndroidBackButtonType.Button0);
                }
                else
                    FYodo1PayCallback.Yodo1Pay("storelives",
                        "com.example.game.storelives");
                return;
            }
        }

        // The current world is recorded as quit and destroyed before the level named by
        // FApp.LastLevelName is loaded again, so a fresh world replaces it.
        if(FApp.World != null)
        {
            FApp.World.RegisterGame(FWorld.OverStates.Quit);
            FApp.DestroyWorld();
        }

        FApp.HUD.LoadLevel(FApp.LastLevelName);

        TransitionOut(mDialog, mFade);
        // Closes the dialog and fades the music out over 0.2 while the level loads.
        FApp.SoundManager.FadeOutMusic(0.2f);
    }

    /// <summary>
    /// Options, help and about each play the click sound and push their page above this one without
    /// closing the pause dialog.
    /// </summary>
    protected void HandleOptionButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        FApp.HUD.PushPage(FApp.HUD.PageOptions);
    }

    protected void HandleHelpButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        FApp.HUD.PushPage(FApp.HUD.PageHelp);
    }

    protected void HandleAboutButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        FApp.HUD.PushPage(FApp.HUD.PageAbout);
    }
}
