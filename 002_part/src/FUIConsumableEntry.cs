using UnityEngine;

/// <summary>
/// The drawer that slides out from under a consumable's button on the game's unit panel: the
/// consumable's name, how many the player has, and a Use button (FUIUnitPanel.DoActionConsumable).
/// </summary>
public class FUIConsumableEntry : FNode
{
	protected const float cFadeTime = 0.2f;

	protected FUIUnitPanel mPanel;
	protected FConsumableProto mProto;
	protected FSlicedSprite mBackground;
	protected FLabel mNameLabel;
	protected FLabel mCountLabel;

	public FUIConsumableEntry() : base("ConsumableEntry")
	{
	}

	public FUIButton ActionButton { get; protected set; }

	public bool IsOpen { get; protected set; }

	/// <summary>How many of the consumable the player has.</summary>
	public int ConsumableCount { get { return FApp.PlayerData.GetConsumableAmount(mProto.Name); } }

	/// <summary>Builds the drawer for the consumable (its nodes once; again only the data).</summary>
	public void Initialize(FUIUnitPanel panel, FNode parent, FConsumableProto proto)
	{
		mPanel = panel;
		mProto = proto;
		Name = "ConsumableEntry" + proto.Name;
		if (mBackground == null)
		{
			mBackground = new FSlicedSprite("ButtonInternal.png");
			mBackground.AddConstraint(Sides.Left, null, Sides.Left, 0.0f);
			mBackground.AddConstraint(Sides.Right, null, Sides.Right, 0.0f);
			mBackground.AddConstraint(Sides.Top, null, Sides.Top, 0.0f);
			mBackground.AddConstraint(Sides.Bottom, null, Sides.Bottom, 0.0f);
			AddChild(mBackground);

			mNameLabel = new FLabel(FHUD.DefaultTitleFont, string.Empty);
			mNameLabel.PointSize = 32.0f;
			mNameLabel.AddSimpleConstraintX(220.0f, null, Sides.Left, Sides.Left, 12.0f);
			mNameLabel.AddSimpleConstraintY(40.0f, null, Sides.Top, Sides.Top, -8.0f);
			AddChild(mNameLabel);

			mCountLabel = new FLabel(FHUD.DefaultBodyFont, string.Empty);
			mCountLabel.PointSize = 28.0f;
			mCountLabel.AddSimpleConstraintX(220.0f, null, Sides.Left, Sides.Left, 12.0f);
			mCountLabel.AddSimpleConstraintY(36.0f, null, Sides.Bottom, Sides.Bottom, 8.0f);
			AddChild(mCountLabel);

			ActionButton = new FUIButton("ConsumableUse");
			ActionButton.SetBackground("ButtonConfirm.png");
			ActionButton.SetText(FLoc.GetString("ConsumableUse"), FLabel.Fonts.DimboBodyStroke, 32.0f);
			ActionButton.HandleRelease += HandleActionButton;
			ActionButton.AddSimpleConstraintX(120.0f, null, Sides.Right, Sides.Right, -12.0f);
			ActionButton.AddSimpleConstraintY(64.0f, null, Sides.Middle, Sides.Middle);
			AddChild(ActionButton);
		}
		mNameLabel.Text = proto.VisibleName;
		UpdateConsumableInventory();
	}

	/// <summary>The count shown follows the player's stock; an open drawer with none left closes.</summary>
	public void UpdateConsumableInventory()
	{
		mCountLabel.Text = FLoc.Format("ConsumableCount", ConsumableCount);
		if (IsOpen && ConsumableCount == 0) Close(true, false);
	}

	/// <summary>Slides the drawer in (fades it up).</summary>
	public void Open()
	{
		if (IsOpen) return;
		IsOpen = true;
		UpdateConsumableInventory();
		FApp.SoundManager.PlaySoundSet("UIMenuRise");
		StopAllActions();
		AddAction(new FNodeActionTweenPropertyToFloat(cFadeTime, "Alpha", 1.0f, GoEaseType.QuadOut));
	}

	/// <summary>Closes the drawer; while the wildcard is in use the wildcard's stays open unless forced.</summary>
	public void Close(bool silent, bool closeEvenIfWildcardIsActive)
	{
		if (!IsOpen) return;
		if (!closeEvenIfWildcardIsActive && mProto.Name == "Wildcard" && FApp.World != null && FApp.World.WildcardActive) return;
		IsOpen = false;
		if (!silent) FApp.SoundManager.PlaySoundSet("UIMenuFall");
		StopAllActions();
		AddAction(new FNodeActionTweenPropertyToFloat(cFadeTime, "Alpha", 0.0f, GoEaseType.QuadIn));
	}

	/// <summary>None left: the panel's action offers more (the store pack) instead of opening.</summary>
	public void HandleEmpty()
	{
		mPanel.DoActionConsumable(mProto);
	}

	protected void HandleActionButton(FUIButton button, FTouch touch)
	{
		if (IsOpen) mPanel.DoActionConsumable(mProto);
	}
}
