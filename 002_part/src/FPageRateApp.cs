/*
 * Asks the player whether to rate the app, with Yes, Never and Later buttons stacked at the bottom
 * of a centred 490 by 620 dialog that sits over a full-screen collider. Each button, and the
 * Android back key, closes the dialog, reports the answer to FAdManager and then raises
 * HandlePageClosed. The Android back key reports the same declined answer as Later.
 */
using UnityEngine;
using System;

public class FPageRateApp : FUIPage
{
	/// <summary>
	/// CallHandlePageClosed raises this and then clears it, so subscribers are notified at most
	/// once and must subscribe again for a later showing.
	/// </summary>
	public event Action HandlePageClosed;
	
	protected FNode mDialog;
	protected FLabel mTitleLabel;
	protected FUIButton mYesButton;
	protected FUIButton mNeverButton;
	protected FUIButton mLaterButton;
	
	protected string mBackgroundTexture = "DialogBG01.png";
	
	public FPageRateApp() : base("RateApp")
	{
	}
	
	public override void Initialize()
	{
		DarkenLowerPages = true;
		base.Initialize();
		
		// Full-screen collider behind the dialog that covers the pages underneath.
		FUICollider blocker = new FUICollider("RateAppCollider");
		blocker.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		blocker.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
		blocker.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
		AddChild(blocker);

		mDialog = new FNode("RateAppDialog");
		mDialog.AddSimpleConstraintX(490f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0);
		mDialog.AddSimpleConstraintY(620f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0);
		AddChild(mDialog);

		FSlicedSprite dialogBackground = new FSlicedSprite(mBackgroundTexture);
		dialogBackground.AddSimpleConstraintX(490f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0);
		dialogBackground.AddSimpleConstraintY(620f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0);
		mDialog.AddChild(dialogBackground);
		
		mTitleLabel = new FLabel(FHUD.DefaultBodyFont, FLoc.GetString("RateApp.Title"));
		mTitleLabel.PointSize = 36.0f;
		mTitleLabel.ClipAndWrap(true);
		mTitleLabel.ShrinkToFitContainer(true, 36.0f, 14.0f);
		mTitleLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultBody");
		mTitleLabel.AddSimpleConstraintX(430.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
		mTitleLabel.AddSimpleConstraintY(278.0f, null, FNode.Sides.Top, FNode.Sides.Top, -27.0f);
		mDialog.AddChild(mTitleLabel);
		
		// Each button stretches between 35-unit insets from the dialog sides, so it is 420 wide in
		// the 490 dialog, and is 82 tall; Later has a bottom offset of 30 from the dialog, Never
		// is stacked 15 above Later, and Yes 15 above Never.
		mLaterButton = new FUIButton("LaterButton");
		mLaterButton.SetBackground("ButtonConfirm.png");
		mLaterButton.SetText(FLoc.GetString("RateApp.RateLater"), "DimboBodyStroke", 48, float.MinValue);
		mLaterButton.HandleRelease += HandleLaterButton;
		mLaterButton.AddConstraint(FNode.Sides.Left, mDialog, FNode.Sides.Left, 35);
		mLaterButton.AddConstraint(FNode.Sides.Right, mDialog, FNode.Sides.Right, -35);
		mLaterButton.AddSimpleConstraintY(82.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 30.0f);
		mDialog.AddChild(mLaterButton);
		
		mNeverButton = new FUIButton("NeverButton");
		mNeverButton.SetBackground("ButtonConfirm.png");
		mNeverButton.SetText(FLoc.GetString("RateApp.RateNever"), "DimboBodyStroke", 48, float.MinValue);
		mNeverButton.HandleRelease += HandleNeverButton;
		mNeverButton.AddConstraint(FNode.Sides.Left, mDialog, FNode.Sides.Left, 35);
		mNeverButton.AddConstraint(FNode.Sides.Right, mDialog, FNode.Sides.Right, -35);
		mNeverButton.AddSimpleConstraintY(82.0f, mLaterButton, FNode.Sides.Top, FNode.Sides.Bottom, 15.0f);
		mDialog.AddChild(mNeverButton);
		
		mYesButton = new FUIButton("YesButton");
		mYesButton.SetBackground("ButtonConfirm.png");
		mYesButton.SetText(FLoc.GetString("RateApp.RateYes"), "DimboBodyStroke", 48, float.MinValue);
		mYesButton.HandleRelease += HandleYesButton;
		mYesButton.AddConstraint(FNode.Sides.Left, mDialog, FNode.Sides.Left, 35);
		mYesButton.AddConstraint(FNode.Sides.Right, mDialog, FNode.Sides.Right, -35);
		mYesButton.AddSimpleConstraintY(82.0f, mNeverButton, FNode.Sides.Top, FNode.Sides.Bottom, 15.0f);
		mDialog.AddChild(mYesButton);
		
		TransitionStyle = TransitionStyles.Scale;
		
		HandleResize();
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		TransitionIn(mDialog);
	}
	
	/// <summary>
	/// The answer is reported to FAdManager after the close animation starts, and listeners are
	/// notified last.
	/// </summary>
	protected void HandleYesButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		TransitionOut(mDialog);
		
		FAdManager.UserRateYes();
		CallHandlePageClosed();
	}
	
	protected void HandleNeverButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		TransitionOut(mDialog);
		
		FAdManager.UserRateNever();
		CallHandlePageClosed();
	}
	
	protected void HandleLaterButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		TransitionOut(mDialog);
		
		FAdManager.UserRateDeclined();
		CallHandlePageClosed();
	}
	
	public override bool HandleAndroidBackButton()
	{
		TransitionOut(mDialog);
		
		FAdManager.UserRateDeclined();
		CallHandlePageClosed();
		
		return true;
	}
	
	/// <summary>
	/// Clearing the event after invoking it means a second button press during the close animation
	/// notifies nobody, though FAdManager is still called again.
	/// </summary>
	protected void CallHandlePageClosed()
	{
		if (HandlePageClosed != null)
		{
			HandlePageClosed();
			HandlePageClosed = null;
		}
	}
}
