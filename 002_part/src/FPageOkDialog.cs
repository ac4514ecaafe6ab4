using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A modal dialog: a title, an optional picture (a visual definition's node), wrapped text and a row
/// of buttons. Set it up with the Setup* calls, then SetupFinalize builds it, and push it. A button
/// closes the dialog; its callback runs once the dialog is out (once, however often it is tapped).
/// The Android back key presses the button it is given (SetupBackButton).
/// </summary>
public class FPageOkDialog : FUIPage
{
	public enum Styles
	{
		Normal
	}

	/// <summary>The button the Android back key presses (by its place in the row).</summary>
	public enum AndroidBackButtonType
	{
		Button0,
		Button1
	}

	protected const float cWidth = 600.0f;
	protected const float cTextWidth = 520.0f;
	protected const float cBorder = 36.0f;
	protected const float cTitleHeight = 64.0f;
	protected const float cModelSize = 200.0f;
	protected const float cButtonGap = 24.0f;

	protected string mTitle = string.Empty;
	protected string mDetails = string.Empty;
	protected bool mLeftJustify;
	protected FVisualDefinition mModelDefinition;
	protected string mModelAnim;
	protected bool mFlipModel;
	protected List<GenericButtonInfo> mButtonInfos = new List<GenericButtonInfo>();
	protected int mBackButton;

	protected FNode mDialog;
	protected FNode mModel;
	protected List<FUIButton> mButtons = new List<FUIButton>();
	protected GenericButtonInfo mPressed;

	public FPageOkDialog(string name) : base(name)
	{
	}

	// ---- Setup ----

	public void SetupText(string title, string details, bool leftJustify)
	{
		mTitle = title ?? string.Empty;
		mDetails = details ?? string.Empty;
		mLeftJustify = leftJustify;
	}

	/// <summary>A picture above the text, playing the animation of that name (none when empty), mirrored with flip.</summary>
	public void SetupModel(FVisualDefinition definition, string animName, bool flip)
	{
		mModelDefinition = definition;
		mModelAnim = animName;
		mFlipModel = flip;
	}

	/// <summary>Adds a button at the end of the row.</summary>
	public void SetupButton(string text, Action press)
	{
		GenericButtonInfo info = new GenericButtonInfo();
		info.buttonText = text;
		info.press = press;
		mButtonInfos.Add(info);
	}

	/// <summary>Two buttons; primaryIndex is the primary's place in the row (0: first).</summary>
	public void SetupDoubleGenericButton(GenericButtonInfo primary, GenericButtonInfo secondary, int primaryIndex)
	{
		mButtonInfos.Clear();
		mButtonInfos.Add(secondary);
		mButtonInfos.Insert(Mathf.Clamp(primaryIndex, 0, 1), primary);
	}

	public void SetupBackButton(AndroidBackButtonType type)
	{
		mBackButton = (int)type;
	}

	/// <summary>Builds the dialog from the setup; a dialog without buttons gets an OK button.</summary>
	public void SetupFinalize()
	{
		if (mButtonInfos.Count == 0)
		{
			SetupButton(FLoc.GetString("OkButton"), null);
		}
		Initialize();
	}

	// ---- Page ----

	public override void Initialize()
	{
		DarkenLowerPages = true;
		base.Initialize();

		FHUD.AddScreenBlocker(this);

		FLabel details = new FLabel(FHUD.DefaultBodyFont, mDetails);
		details.PointSize = 36.0f;
		details.Color = FLoc.GetFontColor("DialogBG01.DefaultBody");
		details.ClipAndWrap(true);
		details.TextParams.ClipWidth = cTextWidth;
		if (mLeftJustify) details.JustificationX = Sides.Left;
		details.CreateTextQuads();
		float textHeight = mDetails.Length > 0 ? details.TextHeight : 0.0f;

		float buttonHeight = 0.0f;
		foreach (GenericButtonInfo info in mButtonInfos)
		{
			buttonHeight = Mathf.Max(buttonHeight, info.size.y);
		}
		float modelHeight = mModelDefinition != null ? cModelSize + cBorder : 0.0f;
		float height = cBorder + cTitleHeight + cBorder + modelHeight + textHeight + cBorder + buttonHeight + cBorder;

		mDialog = new FNode(Name + "Dialog");
		mDialog.AddSimpleConstraintX(cWidth, null, Sides.Center, Sides.Center);
		mDialog.AddSimpleConstraintY(height, null, Sides.Middle, Sides.Middle);
		AddChild(mDialog);

		FSlicedSprite background = new FSlicedSprite("DialogBG01.png");
		background.AddSimpleConstraintX(cWidth, null, Sides.Center, Sides.Center);
		background.AddSimpleConstraintY(height, null, Sides.Middle, Sides.Middle);
		mDialog.AddChild(background);

		FLabel title = new FLabel(Name + "Title", FHUD.DefaultBodyFont, mTitle);
		title.PointSize = cTitleHeight;
		title.Color = FLoc.GetFontColor("DialogBG01.DefaultTitle");
		title.ShrinkToFitContainer(true, title.PointSize, 14.0f);
		title.AddSimpleConstraintX(cTextWidth, null, Sides.Center, Sides.Center);
		title.AddSimpleConstraintY(cTitleHeight, null, Sides.Top, Sides.Top, -cBorder);
		mDialog.AddChild(title);

		FNode above = title;
		if (mModelDefinition != null)
		{
			mModel = mModelDefinition.AllocateNode();
			if (mModel != null)
			{
				mModel.AddSimpleConstraintX(cModelSize, null, Sides.Center, Sides.Center);
				mModel.AddSimpleConstraintY(cModelSize, title, Sides.Bottom, Sides.Top, -cBorder);
				if (mFlipModel) mModel.ScaleX = -mModel.ScaleX;
				AnimTypes anim;
				if (FUtil.Valid(mModelAnim) && Enum.TryParse(mModelAnim, out anim))
				{
					mModel.AddAction(new FNodeActionPlayAnimType(anim, false, null, true));
				}
				mDialog.AddChild(mModel);
				above = mModel;
			}
		}

		details.AddSimpleConstraintX(cTextWidth, null, Sides.Center, Sides.Center);
		details.AddSimpleConstraintY(textHeight, above, Sides.Bottom, Sides.Top, -cBorder);
		mDialog.AddChild(details);

		float rowWidth = -cButtonGap;
		foreach (GenericButtonInfo info in mButtonInfos)
		{
			rowWidth += info.size.x + cButtonGap;
		}
		float left = -rowWidth * 0.5f;
		for (int i = 0; i < mButtonInfos.Count; i++)
		{
			GenericButtonInfo info = mButtonInfos[i];
			FUIButton button = new FUIButton(Name + "Button" + i);
			button.Data = i;
			button.SetBackground(i == 0 ? "ButtonConfirm.png" : "ButtonCancel.png");
			button.SetText(info.buttonText ?? string.Empty, FLabel.Fonts.DimboBodyStroke, info.pointSize);
			button.TextShrinkToFitContainer(true, info.pointSize);
			button.HandleRelease += HandleButton;
			button.AddSimpleConstraintX(info.size.x, null, Sides.Center, Sides.Center, left + info.size.x * 0.5f);
			button.AddSimpleConstraintY(info.size.y, null, Sides.Bottom, Sides.Bottom, cBorder);
			mDialog.AddChild(button);
			mButtons.Add(button);
			left += info.size.x + cButtonGap;
		}

		HandleResize();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		TransitionIn(mDialog);
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		if (mModel != null)
		{
			FVisualDefinition.ReleaseNode(mModel);
			mModel = null;
		}
	}

	/// <summary>Presses the button given by SetupBackButton (the last one when there are fewer).</summary>
	public override bool HandleAndroidBackButton()
	{
		if (mButtons.Count > 0)
		{
			Press(mButtons[Mathf.Min(mBackButton, mButtons.Count - 1)].Data);
		}
		return true;
	}

	protected void HandleButton(FUIButton button, FTouch touch)
	{
		Press(button.Data);
	}

	/// <summary>The first press closes the dialog; later ones are ignored.</summary>
	protected void Press(int index)
	{
		if (mPressed != null) return;
		mPressed = mButtonInfos[index];
		FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOut(mDialog);
	}

	/// <summary>Out: the pressed button's callback runs.</summary>
	protected override void OnCompleteTransitionOut(AbstractGoTween tween)
	{
		base.OnCompleteTransitionOut(tween);
		if (mPressed != null && mPressed.press != null)
		{
			mPressed.press();
		}
	}
}
