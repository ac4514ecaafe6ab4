/*
 * Lays out one help entry as a title above a wrapping description and reports its total height as
 * ItemSize for a scroll list. SetData creates both labels on the first call and reuses them on
 * later calls. It places the description just below the title and then calls RefreshSize.
 * RefreshSize wraps the description to the item width, measures it and resizes the item.
 */
using UnityEngine;

public class FHelpListItem : FUIScrollListItem {
    protected FLabel mTitleLabel;
    protected FLabel mDescriptionLabel;
    
    protected Vector2 mSuggestedSize = new Vector2(100f, 20f);
    protected float mBetweenItemSpacing = 20f;
    protected float cTitleBorder = 15f;
    protected float cTitleHeight = 48f;
    protected float cTextBorder = 40f;
    
    public FHelpListItem() {
    }
    
    public void SetData(Vector2 size, string title, string description, float betweenItemSpacing) {
        mSuggestedSize = size;
        mBetweenItemSpacing = betweenItemSpacing;
        
        if (mTitleLabel == null) {
            mTitleLabel = new FLabel("DimboBodyStroke", string.Empty);
            mTitleLabel.PointSize = 48f;
            mTitleLabel.Color = Color.white;
            mTitleLabel.JustificationX = FNode.Sides.Left;
        }
        mTitleLabel.Text = title;
        // The title spans the item width less a 15-unit border on each side; with a width of 600
        // that is 570 units.
        mTitleLabel.AddSimpleConstraintX(size.x - cTitleBorder * 2, null, FNode.Sides.Left, FNode.Sides.Left, cTitleBorder, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        mTitleLabel.AddSimpleConstraintY(48f, null, FNode.Sides.Top, FNode.Sides.Top, 0, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        AddChild(mTitleLabel);
        
        if (mDescriptionLabel == null) {
            mDescriptionLabel = new FLabel("DimboBody", string.Empty);
            mDescriptionLabel.PointSize = 36f;
            mDescriptionLabel.Color = FLoc.GetFontColor("DialogBG01.DefaultBody");
            mDescriptionLabel.JustificationX = FNode.Sides.Left;
            mDescriptionLabel.JustificationY = FNode.Sides.Top;
            mDescriptionLabel.ClipAndWrap(true);
        }
        mDescriptionLabel.AddSimpleConstraintX(size.x - cTextBorder * 2, null, FNode.Sides.Left, FNode.Sides.Left, cTextBorder, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        // This height is replaced by the measured text height when RefreshSize re-adds the same
        // constraint.
        mDescriptionLabel.AddSimpleConstraintY(100, mTitleLabel, FNode.Sides.Bottom, FNode.Sides.Top, -cTitleBorder, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        AddChild(mDescriptionLabel);
        // The text is set before RefreshSize so that call measures the new description.
        mDescriptionLabel.Text = description;
        RefreshSize();
    }
    
    public void RefreshSize() {
        float descHeight = 0f;
        if (mDescriptionLabel != null) {
            // Null or empty text leaves descHeight at 0, so the item is only title, border and
            // spacing tall.
            if (!string.IsNullOrEmpty(mDescriptionLabel.Text)) {
                float textWidth = mSuggestedSize.x - cTextBorder * 2;
                if (mDescriptionLabel.LocalScale.x > FUtil.Epsilon) {
                    // ClipWidth is in the label's own units, so the on-screen width is divided by
                    // its scale: 600 - 80 = 520 at scale 2 becomes 260. Scales at or below epsilon
                    // are not divided by.
                    textWidth /= mDescriptionLabel.LocalScale.x;
                }
                mDescriptionLabel.TextParams.ClipWidth = textWidth;
                mDescriptionLabel.CreateTextQuads();
                descHeight = mDescriptionLabel.TextHeight;
            }
            mDescriptionLabel.AddSimpleConstraintY(descHeight, mTitleLabel, FNode.Sides.Bottom, FNode.Sides.Top, -cTitleBorder, FNode.ScaleControls.InsideLimitsWhenScalingUp);
        }
        // For example, a 90-unit description with 20 spacing gives 48 + 15 + 90 + 20 = 173.
        ItemSize = new Vector2(mSuggestedSize.x, cTitleHeight + cTitleBorder + descHeight + mBetweenItemSpacing);
    }
}
