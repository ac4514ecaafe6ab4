/*
 * Builds one row of the news scroll list from a title, a description and an optional link, and
 * works out how tall the row must be. SetData creates its button and labels on first use and
 * reuses them on later calls. It places them with constraints against the row's width. It then
 * wraps the description to measure its height, and sets ItemSize from that height. Pressing the
 * button opens the stored link through the plugin relay.
 */
using System;
using UnityEngine;

public class FNewsListItem : FUIScrollListItem
{
	protected FLabel mTitleLabel;
	protected FLabel mDescriptionLabel;

	protected FUIButton mMoreInfoButton;

	/// <summary>
	/// The link for this row. An empty or null value hides the button and makes its handler do
	/// nothing.
	/// </summary>
	protected string mURL;

	protected float cTitleBorder = 15;
	protected float cTextBorder = 40;

	protected float cMoreInfoButtonHeight = 80;

	public FNewsListItem()
	{
	}

	/// <summary>
	/// The button sits top-right. The title takes the width left of the button, and the description
	/// sits under the button's row. With size.x 640, the title gets 640 - 30 - 250 = 360 units when
	/// a link exists and 610 when it does not.
	/// </summary>
	public void SetData(FUIScrollList scrollList, Vector2 size, string title, string description, string url, float betweenItemSpacing)
	{
		mURL = url;
		bool hasMoreInfoButton = !String.IsNullOrEmpty(mURL);

		float moreInfoButtonPointSize = 48;

		// The button is built once. Later SetData calls reuse it, so the release handler is
		// attached only once.
		if (mMoreInfoButton == null)
		{
			mMoreInfoButton = new FUIButton("MoreInfoButton");
			if (mMoreInfoButton.Collider != null)
				mMoreInfoButton.Collider.SetParentContainerCollider(scrollList.GetCollider());
			mMoreInfoButton.SetBackground("ButtonConfirm.png");
			mMoreInfoButton.SetText(FLoc.GetString("NewsDialog.MoreInfoButton"), "DimboBodyStroke", moreInfoButtonPointSize);
			mMoreInfoButton.HandleRelease += HandleMoreInfoButton;
		}

		mMoreInfoButton.TextShrinkToFitContainer(true, moreInfoButtonPointSize);

		float moreInfoButtonWidth = 250;
		mMoreInfoButton.AddSimpleConstraintX(moreInfoButtonWidth, null, Sides.Right, Sides.Right, -cTitleBorder);
		mMoreInfoButton.AddSimpleConstraintY(cMoreInfoButtonHeight, null, Sides.Top, Sides.Top, 0);
		AddChild(mMoreInfoButton);
		mMoreInfoButton.Visible = hasMoreInfoButton;

		if (mTitleLabel == null)
		{
			mTitleLabel = new FLabel("DimboBodyStroke", String.Empty);
			mTitleLabel.Color = Color.white;
			mTitleLabel.JustificationX = Sides.Left;
			mTitleLabel.ShrinkToFitContainer(true, 48, 14);
		}

		mTitleLabel.PointSize = 48;
		mTitleLabel.Text = title;

		if (hasMoreInfoButton)
			mTitleLabel.AddSimpleConstraintX(size.x - cTitleBorder * 2 - moreInfoButtonWidth, null, Sides.Left, Sides.Left, cTitleBorder);
		else
			mTitleLabel.AddSimpleConstraintX(size.x - cTitleBorder * 2, null, Sides.Left, Sides.Left, cTitleBorder);
		// The title is centred vertically on the button, so both share the top row even when the
		// button is hidden.
		mTitleLabel.AddSimpleConstraintY(52, mMoreInfoButton, Sides.Middle, Sides.Middle);
		AddChild(mTitleLabel);

		if (mDescriptionLabel == null)
		{
			mDescriptionLabel = new FLabel("DimboBody", string.Empty);
			mDescriptionLabel.PointSize = 36;
			mDescriptionLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultBody");
			mDescriptionLabel.JustificationX = Sides.Left;
			mDescriptionLabel.JustificationY = Sides.Top;
			mDescriptionLabel.ClipAndWrap(true);
		}
		mDescriptionLabel.AddSimpleConstraintX(size.x - cTextBorder * 2, null, Sides.Left, Sides.Left, cTextBorder);
		mDescriptionLabel.AddSimpleConstraintY(100, mMoreInfoButton, Sides.Bottom, Sides.Top, -cTitleBorder);

		AddChild(mDescriptionLabel);
		mDescriptionLabel.Text = description;
		float textHeight = 0;
		// An empty description keeps textHeight at 0, so the row is only the button row plus
		// spacing.
		if (!String.IsNullOrEmpty(description))
		{
			float clipWidth = size.x - cTextBorder * 2;
			// The wrap width is set in the label's own units. With a scale of 0.5, 560 becomes
			// 1120, so the text still wraps at 560 on screen. The epsilon check avoids dividing by
			// zero or near zero.
			if (mDescriptionLabel.LocalScale.x > FUtil.Epsilon)
				clipWidth /= mDescriptionLabel.LocalScale.x;
			mDescriptionLabel.TextParams.ClipWidth = clipWidth;
			// The text quads are built now so that TextHeight reflects the wrapped text before the
			// row height is fixed.
			mDescriptionLabel.CreateTextQuads();
			textHeight = mDescriptionLabel.TextHeight;
		}

		mDescriptionLabel.AddSimpleConstraintY(textHeight, mMoreInfoButton, Sides.Bottom, Sides.Top, -cTitleBorder);

		// For example, 80 + 15 + 120 of text + 60 spacing gives a row height of 275.
		ItemSize = new Vector2(size.x, cMoreInfoButtonHeight + cTitleBorder + textHeight + betweenItemSpacing);
	}

	#region Private Methods

	protected void HandleMoreInfoButton (FUIButton button, FTouch touch)
	{
		if (!string.IsNullOrEmpty(mURL))
		{
			FApp.SoundManager.PlaySoundSet("UIButton");
			FPluginRelay.Instance.HandleCustomURL(mURL);
		}
	}

	#endregion
}
