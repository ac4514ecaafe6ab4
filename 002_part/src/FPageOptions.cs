/*
 * Builds a modal options dialog over darkened pages with two checkbox toggles for music and sound,
 * a button that pushes a debug page, and a close button. Initialize must run before the page goes
 * on stage, because HandleAddedToStage reads the toggles to sync them with the saved player data
 * before the dialog transitions in. Each toggle release copies the states of both toggles into the
 * sound manager and the player data, then saves. The debug page is created once and reused.
 */
using UnityEngine;

/// <summary>
/// The options dialog: music and sound on or off (kept in the player's data) and the debug page
/// (reset, profiles, config). SyncSettings shows the settings as they are now.
/// </summary>
public class FPageOptions : FUIPage
{
	protected FNode mDialog;
	protected FUIToggleButton mMusicToggle;
	protected FUIToggleButton mSoundToggle;
	protected FPageOptionsDebug mPageDebug;

	public FPageOptions(string name) : base(name)
	{
	}

	public override void Initialize()
	{
		DarkenLowerPages = true;
		base.Initialize();

		FHUD.AddScreenBlocker(this);

		mDialog = new FNode(Name + "Dialog");
		mDialog.AddSimpleConstraintX(512.0f, null, Sides.Center, Sides.Center);
		mDialog.AddSimpleConstraintY(520.0f, null, Sides.Middle, Sides.Middle);
		AddChild(mDialog);

		FSlicedSprite background = new FSlicedSprite("DialogBG01.png");
		background.AddSimpleConstraintX(512.0f, null, Sides.Center, Sides.Center);
		background.AddSimpleConstraintY(520.0f, null, Sides.Middle, Sides.Middle);
		mDialog.AddChild(background);

		FLabel title = new FLabel(FHUD.DefaultBodyFont, FLoc.GetString("YODO1.Main.Options"));
		title.PointSize = 64.0f;
		title.Color = FLoc.GetFontColor("DialogBG01.DefaultTitle");
		title.AddSimpleConstraintX(400.0f, null, Sides.Center, Sides.Center);
		title.AddSimpleConstraintY(64.0f, null, Sides.Top, Sides.Top, -30.0f);
		mDialog.AddChild(title);

		mMusicToggle = MakeToggle("Music", "OptionsMusic", -130.0f);
		mSoundToggle = MakeToggle("Sound", "OptionsSound", -230.0f);

		FUIButton debug = new FUIButton(Name + "Debug");
		debug.SetBackground("ButtonConfirm.png");
		debug.SetText(FLoc.GetString("Debug"), FLabel.Fonts.DimboBodyStroke, 40.0f);
		debug.HandleRelease += HandleDebugButton;
		debug.AddSimpleConstraintX(256.0f, null, Sides.Center, Sides.Center);
		debug.AddSimpleConstraintY(82.0f, null, Sides.Bottom, Sides.Bottom, 130.0f);
		mDialog.AddChild(debug);

		FUIButton close = new FUIButton(Name + "CloseButton");
		// The collider is scaled by two on each axis, so the 56-unit close icon is easier to hit
		// than it looks.
		close.SetColliderSizeScale(2.0f, 2.0f);
		close.SetBackground("Close03.png");
		close.HandleRelease += HandleCloseButton;
		close.AddSimpleConstraintX(56.0f, null, Sides.Right, Sides.Right, -24.0f);
		close.AddSimpleConstraintY(56.0f, null, Sides.Top, Sides.Top, -24.0f);
		mDialog.AddChild(close);

		HandleResize();
	}

	protected FUIToggleButton MakeToggle(string name, string textKey, float offsetY)
	{
		FUIToggleButton toggle = new FUIToggleButton(Name + name);
		toggle.SetBackground("CheckboxEmpty.png");
		toggle.SetForegroundUnchecked(string.Empty);
		toggle.SetForeground("Checkmark.png");
		toggle.SetText(FLoc.GetString(textKey), FLabel.Fonts.DimboBody, 44.0f, Sides.Right, 20.0f, 260.0f, 64.0f);
		toggle.SetTextColor(FLoc.GetFontColor("DialogBG01.DefaultBody"));
		toggle.HandleRelease += HandleToggle;
		toggle.AddSimpleConstraintX(64.0f, null, Sides.Center, Sides.Center, -130.0f);
		toggle.AddSimpleConstraintY(64.0f, null, Sides.Top, Sides.Top, offsetY);
		mDialog.AddChild(toggle);
		return toggle;
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		SyncSettings();
		TransitionIn(mDialog);
	}

	/// <summary>The toggles and the sound manager take the player's settings.</summary>
	public void SyncSettings()
	{
		// The saved player value is written to the sound manager, and the same value checks the
		// toggle, so opening the dialog replaces whatever the sound manager held.
		mMusicToggle.Checked = FApp.SoundManager.MusicOn = FApp.PlayerData.MusicOn;
		mSoundToggle.Checked = FApp.SoundManager.SoundOn = FApp.PlayerData.SoundOn;
	}

	protected void HandleToggle(FUIButton button, FTouch touch)
	{
		// Both toggles are read whichever one was released, so one handler serves both. The states
		// are written back before Save, so the player data keeps what the checkboxes now show.
		FApp.SoundManager.MusicOn = FApp.PlayerData.MusicOn = mMusicToggle.Checked;
		FApp.SoundManager.SoundOn = FApp.PlayerData.SoundOn = mSoundToggle.Checked;
		FApp.PlayerData.Save();
		FApp.SoundManager.PlaySoundSet("UIButton");
	}

	protected void HandleDebugButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// The debug page is built and initialized only on the first press; after that the same
		// instance is pushed each time.
		if (mPageDebug == null)
		{
			mPageDebug = new FPageOptionsDebug("OptionsDebug");
			mPageDebug.Initialize();
		}
		FApp.HUD.PushPage(mPageDebug);
	}

	protected void HandleCloseButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOut(mDialog);
	}

	/// <summary>
	/// Returning true marks the back key as handled. It closes the dialog like the close button
	/// does, but without the button sound.
	/// </summary>
	public override bool HandleAndroidBackButton()
	{
		TransitionOut(mDialog);
		return true;
	}
}
