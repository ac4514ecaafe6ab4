/*
 * Builds one scroll-list entry with a title label above a wrapped description label, and sizes the
 * entry to fit its text. SetData creates the labels on first use, applies their layout constraints
 * and text, then calls RefreshSize. RefreshSize measures the wrapped description and stores the
 * total height in ItemSize.
 */
using System;
using UnityEngine;

public class FExplainListItem : FUIScrollListItem
{
    protected FLabel mTitleLabel;
    protected FLabel mDescriptionLabel;
    /// <summary>
    /// Only the x component is read when wrapping and sizing; size.y is stored but not used in this
    /// class.
    /// </summary>
    protected Vector2 mSuggestedSize = new Vector2(100, 20);
    protected float mBetweenItemSpacing = 20.0f;
    protected float cTitleBorder = 15.0f;
    protected float cTitleHeight = 48.0f;
    protected float cTextBorder = 40.0f;

    public FExplainListItem():base()
    {

    }

    public void SetData(Vector2 size, string title, string description, float betweenItemSpacing)
    {
        mSuggestedSize = size;
        mBetweenItemSpacing = betweenItemSpacing;
        if (mTitleLabel == null)
        {
            mTitleLabel = new FLabel("DimboBodyStroke", String.Empty);
            mTitleLabel.PointSize = 48;
            mTitleLabel.Color = Color.white;
            mTitleLabel.JustificationX = FNode.Sides.Left;
        }
        mTitleLabel.Text = title;
        mTitleLabel.AddSimpleConstraintX(size.x - (cTitleBorder * 2), null, FNode.Sides.Left, FNode.Sides.Left, cTitleBorder);
        mTitleLabel.AddSimpleConstraintY(48.0f, null, FNode.Sides.Top, FNode.Sides.Top);
        AddChild(mTitleLabel);

        if (mDescriptionLabel == null)
        {
            mDescriptionLabel = new FLabel("DimboBody", String.Empty);
            mDescriptionLabel.PointSize = 36;
            mDescriptionLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultBody");
            mDescriptionLabel.JustificationX = FNode.Sides.Left;
            mDescriptionLabel.JustificationY = FNode.Sides.Top;
            mDescriptionLabel.ClipAndWrap(true);
        }
        // The description spans the width minus a 40 border on each side. The 100 height is a
        // placeholder: RefreshSize re-applies this Y constraint with the measured height.
        mDescriptionLabel.AddSimpleConstraintX(size.x - (cTextBorder * 2), null, FNode.Sides.Left, FNode.Sides.Left, cTextBorder);
        mDescriptionLabel.AddSimpleConstraintY(100.0f, mTitleLabel, FNode.Sides.Bottom, FNode.Sides.Top, -cTitleBorder);
        AddChild(mDescriptionLabel);
        // The text must be assigned before RefreshSize, which reads it to measure the label.
        mDescriptionLabel.Text = description;
        RefreshSize();
    }

    public void RefreshSize()
    {
        float height = 0.0f;
        if (mDescriptionLabel != null)
        {
            if (!String.IsNullOrEmpty(mDescriptionLabel.Text))
            {
                // The wrap width is in the label's local units. With size.x 600 and LocalScale.x
                // 2, 600 - 80 = 520 becomes 260. A scale at or below FUtil.Epsilon skips the
                // division.
                float width = mSuggestedSize.x - (cTextBorder * 2);
                if (mDescriptionLabel.LocalScale.x > FUtil.Epsilon)
                {
                    width /= mDescriptionLabel.LocalScale.x;
                }
                mDescriptionLabel.TextParams.ClipWidth = width;
                mDescriptionLabel.CreateTextQuads();
                height = mDescriptionLabel.TextHeight;
            }
            mDescriptionLabel.AddSimpleConstraintY(height, mTitleLabel, FNode.Sides.Bottom, FNode.Sides.Top, -cTitleBorder);
        }
        // Height is title height plus title gap plus text plus spacing. A 120-high description
        // with spacing 20 gives 48 + 15 + 120 + 20 = 203. An empty or null description gives 83.
        ItemSize = new Vector2(mSuggestedSize.x, cTitleHeight + cTitleBorder + height + mBetweenItemSpacing);
    }
}
