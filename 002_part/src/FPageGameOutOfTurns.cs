/*
 * Shows the dialog that appears when the player runs out of turns, offering either a purchase of
 * more turns or finishing the game. Initialize sets the transition style and then calls Layout,
 * which builds each node only once but reapplies its constraints and parent on every call. The
 * character visual is the exception: it is released and rebuilt on each Layout, and is only
 * parented into the dialog by AddCharacterToTurnDialog. The buttons and the Android back key
 * either start a payment or leave for the game-over or meta map page, recording a LoseTurns
 * result.
 */
using UnityEngine;

public class FPageGameOutOfTurns : FUIPage
{
  /// <summary>
  /// Shared by both character constraint sets, the pre-stage one in Layout and the in-dialog one in
  /// AddCharacterToTurnDialog, so the portrait keeps one size in both places.
  /// </summary>
  protected static Vector2 cCharacterSize = new Vector2(150f, 150f);
  protected FUICollider mBackground;
  protected FNode mCharacter;
  protected FNode mTurnDialog;
  protected FMapLevelGridTiledSprite mTopPattern;
  protected FSlicedSprite mTurnDialogBackground;
  protected FLabel mTurnTitle;
  protected FLabel mTurnDetails;
  protected FUIButton mTurnYesButton;
  protected FUIButton mTurnNoButton;

  public FPageGameOutOfTurns(string name)
    : base(name)
  {
  }

  public override void Initialize()
  {
    base.Initialize();
    this.DarkenLowerPages = true;
    this.TransitionStyle = FUIPage.TransitionStyles.Top;
    this.TransitionDialogInEaseType = GoEaseType.BackOut;
    this.TransitionDialogInTime = 0.3f;
    // Initialize is where the first Layout runs, so every node below exists once initialization
    // has finished.
    this.Layout(FNode.LayoutStyles.TopCenter);
  }

  public override void Layout(FNode.LayoutStyles style)
  {
    base.Layout(style);
    if (this.mBackground == null)
      this.mBackground = new FUICollider("BackgroundGame");
    // FloorToInt drops fractional screen sizes, so a width of 1334.6 gives a collider 1334 wide.
    this.mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
    this.mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.SizeAndPosition);
    this.mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f, FNode.ScaleControls.SizeAndPosition);
    this.AddChild(this.mBackground);
    // Any existing character is stopped and released before a new one is made, so each Layout call
    // creates a fresh visual. The null check on the next line therefore always passes.
    if (this.mCharacter != null)
    {
      this.mCharacter.StopAllActions();
      FVisualDefinition.ReleaseNode(this.mCharacter);
      this.mCharacter = null;
    }
    if (this.mCharacter == null)
    {
      FItemType defaultType = FApp.ItemTypeManager.GetDefaultType("Chieftain");
      if (defaultType != null)
        this.mCharacter = defaultType.CreateVisual(null, FWorld.cDefaultTileSize);
    }
    // These 15 and 30 offsets are used only until AddCharacterToTurnDialog replaces them with 30
    // and 50.
    if (this.mCharacter != null)
    {
      this.mCharacter.AddSimpleConstraintX(FPageGameOutOfTurns.cCharacterSize.x, null, FNode.Sides.Left, FNode.Sides.Left, 15f, FNode.ScaleControls.SizeAndPosition);
      this.mCharacter.AddSimpleConstraintY(FPageGameOutOfTurns.cCharacterSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 30f, FNode.ScaleControls.SizeAndPosition);
    }
    // The dialog is a full-screen container centred on the screen, and the 500 by 480 sliced
    // background is centred inside it.
    if (this.mTurnDialog == null)
      this.mTurnDialog = new FNode("DialogGameOverTurn");
    this.mTurnDialog.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.SizeAndPosition);
    this.mTurnDialog.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f, FNode.ScaleControls.SizeAndPosition);
    this.AddChild(this.mTurnDialog);
    if (this.mTurnDialogBackground == null)
      this.mTurnDialogBackground = new FSlicedSprite("DialogBG01.png", -1f);
    this.mTurnDialogBackground.AddSimpleConstraintX(500f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.SizeAndPosition);
    this.mTurnDialogBackground.AddSimpleConstraintY(480f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f, FNode.ScaleControls.SizeAndPosition);
    this.mTurnDialog.AddChild(this.mTurnDialogBackground);
    if (this.mTopPattern == null)
    {
      this.mTopPattern = new FMapLevelGridTiledSprite();
      // Tints the pattern from the page's Color combined with the given hex value.
      this.mTopPattern.Color = FUtil.FromHex(this.Color, "FFD16C9A");
      this.mTopPattern.Angle = 90f;
      this.mTopPattern.SetBackground("DialogPattern.png", 90f, 238f, new Vector2(1f, 2f));
    }
    this.mTopPattern.AddSimpleConstraintX(500f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, -117f, FNode.ScaleControls.SizeAndPosition);
    this.mTopPattern.AddSimpleConstraintY(90f, null, FNode.Sides.Top, FNode.Sides.Top, -20f, FNode.ScaleControls.SizeAndPosition);
    this.mTurnDialogBackground.AddChild(this.mTopPattern);
    if (this.mTurnTitle == null)
    {
      this.mTurnTitle = new FLabel("DimboBody", FLoc.GetString("GameOverTurns"));
      this.mTurnTitle.PointSize = 56f;
      this.mTurnTitle.Color = FLoc.GetFontColor("DialogBG01.DefaultTitle");
    }
    this.mTurnTitle.AddSimpleConstraintX(450f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.SizeAndPosition);
    this.mTurnTitle.AddSimpleConstraintY(64f, null, FNode.Sides.Top, FNode.Sides.Top, -28f, FNode.ScaleControls.SizeAndPosition);
    this.mTurnDialogBackground.AddChild(this.mTurnTitle);
    if (this.mTurnDetails == null)
    {
      // The details text is formatted with the refill amount only when production is unlocked.
      // That same flag also decides whether the purchase button appears.
      string tag = !FApp.PlayerData.Production_Unlock ? string.Empty : "GameOverTurnsDetails";
      this.mTurnDetails = new FLabel("DimboBody", FLoc.Format(tag, FPlayerData.TempRefillTurnsAmount));
      this.mTurnDetails.PointSize = 42f;
      this.mTurnDetails.Color = FLoc.GetFontColor("DialogBG01.DefaultBody");
      this.mTurnDetails.ClipAndWrap();
    }
    this.mTurnDetails.AddSimpleConstraintX(450f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.SizeAndPosition);
    // Places the details block below the title, so moving the title also moves the text and the
    // buttons chained under it.
    this.mTurnDetails.AddSimpleConstraintY(187f, this.mTurnTitle, FNode.Sides.Bottom, FNode.Sides.Top, 0.0f, FNode.ScaleControls.SizeAndPosition);
    this.mTurnDialogBackground.AddChild(this.mTurnDetails);
    if (this.mTurnYesButton == null)
    {
      this.mTurnYesButton = new FUIButton("Button0");
      this.mTurnYesButton.SetBackground("ButtonConfirm.png");
      this.mTurnYesButton.SetText(FLoc.GetString("ContinueButton"), "DimboBodyStroke", 48f, float.MinValue);
      this.mTurnYesButton.HandleRelease += this.HandleTurnYesButton;
    }
    this.mTurnYesButton.AddSimpleConstraintX(300f, null, FNode.Sides.Right, FNode.Sides.Right, -20f, FNode.ScaleControls.SizeAndPosition);
    this.mTurnYesButton.AddSimpleConstraintY(82f, this.mTurnDetails, FNode.Sides.Bottom, FNode.Sides.Top, 0.0f, FNode.ScaleControls.SizeAndPosition);
    // The purchase button is constrained every time but parented only when production is unlocked.
    // Otherwise it stays out of the dialog.
    if (FApp.PlayerData.Production_Unlock)
      this.mTurnDialogBackground.AddChild(this.mTurnYesButton);
    if (this.mTurnNoButton == null)
    {
      this.mTurnNoButton = new FUIButton("Button0");
      this.mTurnNoButton.SetBackground("ButtonConfirm.png");
      this.mTurnNoButton.SetText(FLoc.GetString("FinishGameButton"), "DimboBodyStroke", 48f, float.MinValue);
      this.mTurnNoButton.HandleRelease += this.HandleTurnNoButton;
    }
    this.mTurnNoButton.AddSimpleConstraintX(300f, null, FNode.Sides.Right, FNode.Sides.Right, -20f, FNode.ScaleControls.SizeAndPosition);
    // The finish button stacks under whichever node sits above it: the details text when the
    // purchase button is hidden, and the purchase button otherwise.
    if (!FApp.PlayerData.Production_Unlock)
      this.mTurnNoButton.AddSimpleConstraintY(82f, this.mTurnDetails, FNode.Sides.Bottom, FNode.Sides.Top, -10f, FNode.ScaleControls.SizeAndPosition);
    else
      this.mTurnNoButton.AddSimpleConstraintY(82f, this.mTurnYesButton, FNode.Sides.Bottom, FNode.Sides.Top, -10f, FNode.ScaleControls.SizeAndPosition);
    this.mTurnDialogBackground.AddChild(this.mTurnNoButton);
    // A Layout that runs while the page is on stage must reattach the newly created character,
    // because nothing else would parent it.
    if (this.OnStage)
      this.AddCharacterToTurnDialog();
    this.HandleResize();
  }

  public override void HandleAddedToStage()
  {
    base.HandleAddedToStage();
    // Detaches the character first so that AddCharacterToTurnDialog adds it to the dialog
    // background from a clean state.
    if (this.mCharacter != null)
      this.mCharacter.RemoveFromContainer();
    this.AddCharacterToTurnDialog();
    // The dialog only animates in after the character is inside it, so the portrait moves with the
    // dialog.
    this.TransitionIn(this.mTurnDialog);
  }

  protected void AddCharacterToTurnDialog()
  {
    if (this.mCharacter == null)
      return;
    // These constraints are relative to the dialog background, so the offsets of 30 and 50 place
    // the portrait near its lower-left corner.
    this.mCharacter.AddSimpleConstraintX(FPageGameOutOfTurns.cCharacterSize.x, null, FNode.Sides.Left, FNode.Sides.Left, 30f, FNode.ScaleControls.SizeAndPosition);
    this.mCharacter.AddSimpleConstraintY(FPageGameOutOfTurns.cCharacterSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 50f, FNode.ScaleControls.SizeAndPosition);
    this.mTurnDialogBackground.AddChild(this.mCharacter);
    int animTypeId = FAnimDefManager.GetAnimTypeID("Defeat");
    FGameObjectNode characterGameObject = this.mCharacter as FGameObjectNode;
    // The Defeat animation is played inside a repeat action only when the visual is a game-object
    // node whose definition has that animation. Other visuals stay static.
    if (characterGameObject != null && characterGameObject.AnimDef.HasAnim(animTypeId))
      this.mCharacter.AddAction(new FNodeActionRepeat(-1, new FNodeActionPlayAnimType(animTypeId, true, null)));
    // Reapplies the dialog's constraints so that the character's new constraints take effect at
    // once.
    this.mTurnDialog.ResizeChildren();
  }

  public override bool HandleAndroidBackButton()
  {
    // Records the loss before leaving and focuses the meta map on the level named after the world.
    // Both steps are skipped when there is no world.
    if (FApp.World != null)
      FApp.World.RegisterGame(FWorld.OverStates.LoseTurns);
    FApp.HUD.PushPage(FApp.HUD.PageMetaMap);
    FApp.HUD.RemovePage(this);
    if (FApp.World != null)
      FApp.HUD.PageMetaMap.FocusOnLevel(FApp.CampaignManager.GetLevel(FApp.World.Name));
    FApp.SoundManager.PlayMusic("AmbientTheme");
    return true;
  }

  public void MovesPurchaseComplete()
  {
    // The only code on this page that closes the dialog after a purchase. The Yes handler starts
    // the payment but leaves the dialog open.
    this.TransitionOut(this.mTurnDialog);
  }

  protected void MovesPurchaseFailed()
  {
  }

  protected void HandleTurnYesButton(FUIButton button, FTouch touch)
  {
    FApp.SoundManager.PlaySoundSet("UIButton");
    // Starts a payment request for the turns product. The page stays as it is until another caller
    // reacts to the result.
    FYodo1PayCallback.Yodo1Pay("turns", "com.example.game.turns");
  }

  protected void HandleTurnNoButton(FUIButton button, FTouch touch)
  {
    FApp.SoundManager.PlaySoundSet("UIButton");
    FApp.HUD.PushPage(FApp.HUD.PageGameOver);
    FApp.HUD.RemovePage(this);
    FApp.SoundManager.PlayMusic("LoseTheme");
    // The page change and music happen even without a world. Only the LoseTurns registration needs
    // one.
    if (FApp.World == null)
      return;
    FApp.World.RegisterGame(FWorld.OverStates.LoseTurns);
  }
}
