/*
 * Builds a button for the lives dialog that can hold an icon on its left and a label filling the
 * remaining width, and animates the colour of both children on touch. AddIconAndLabel must run
 * first: Icon, SetLabel, JustifyLabel and RefreshButtonLabel act on the children it creates, and
 * the methods do nothing (or Icon returns null) until then. Touch begin tweens the children to the
 * pressed colour. Release and cancel share TweenToChildrenNormal to tween them back. All three
 * skip the tween when the button is disabled.
 */
using UnityEngine;

public class FGetLivesButton : FUIButton {
    protected FSprite mIcon;
    protected FLabel mButtonLabel;
    
    public FGetLivesButton(string name) : base(name) {
    }
    
    /// <summary>
    /// Null until AddIconAndLabel is called with a non-null icon name, so callers that attach extra
    /// sprites to it must do so afterwards.
    /// </summary>
    public FSprite Icon {
        get {
            return mIcon;
        }
    }
    
    public void AddIconAndLabel(string iconName, string text) {
        // The defaults give an 80-unit icon 20 units from the left edge and a 44-point label,
        // whose left edge then sits at 20 + 80 + 5 = 105 units.
        AddIconAndLabel(iconName, text, 80, 44, 20, 5);
    }
    
    public void SetLabel(string text, float fontSize) {
        if (mButtonLabel != null) {
            mButtonLabel.Text = text;
            // Shrinks the text between the given size and a floor of 14 points so a longer string
            // still fits the label's constrained box.
            mButtonLabel.ShrinkToFitContainer(true, fontSize, 14);
        }
    }
    
    public void AddIconAndLabel(string iconName, string text, float buttonIconSize, float fontSize, float buttonIconLeftBorder, float textRightBorder) {
        if (iconName != null) {
            // Label Icon
            mIcon = new FSprite(iconName);
            mIcon.AddSimpleConstraintX(buttonIconSize, null, FNode.Sides.Left, FNode.Sides.Left, buttonIconLeftBorder, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            mIcon.AddSimpleConstraintY(buttonIconSize, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            AddChild(mIcon);
        }
        
        if (text != null) {
            // Label Text
            mButtonLabel = new FLabel("GetLivesButtonText", "DimboBodyStroke", text);
            mButtonLabel.PointSize = fontSize;
            mButtonLabel.Color = ForegroundColorNormal;
            
            // The label's left edge is computed from the same border and icon size used for the
            // icon, 5 units past the icon's right edge, even when no icon was created.
            mButtonLabel.AddConstraint(FNode.Sides.Left, null, FNode.Sides.Left, buttonIconLeftBorder + buttonIconSize + 5, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            // The negative offset pulls the right edge inward by textRightBorder; the top and
            // bottom offsets below inset the label 5 units from each edge.
            mButtonLabel.AddConstraint(FNode.Sides.Right, null, FNode.Sides.Right, -textRightBorder, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            mButtonLabel.AddConstraint(FNode.Sides.Top, null, FNode.Sides.Top, -5, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            mButtonLabel.AddConstraint(FNode.Sides.Bottom, null, FNode.Sides.Bottom, 5, FNode.ScaleControls.InsideLimitsWhenScalingUp);
            
            mButtonLabel.ShrinkToFitContainer(true, fontSize, 14);
            
            AddChild(mButtonLabel);
        }
    }
    
    public override void TextShrinkToFitContainer(bool shrink, float ptSize) {
        base.TextShrinkToFitContainer(shrink, ptSize);
        if (mButtonLabel != null) {
            // The point size is set first so the shrink starts from the new size rather than the
            // one chosen in AddIconAndLabel.
            mButtonLabel.PointSize = ptSize;
            mButtonLabel.ShrinkToFitContainer(shrink, ptSize, 14);
        }
    }
    
    public void JustifyLabel(FNode.Sides jx, FNode.Sides jy = FNode.Sides.Center) {
        if(mButtonLabel != null) {
            mButtonLabel.Justify(jx, jy);
        }
    }
    
    public override void HandleTouchBegin(FUICollider button, FTouch touch) {
        base.HandleTouchBegin(button, touch);
        // The base handler still runs when the button is disabled; only the colour animation is
        // skipped.
        if (!mEnabled) {
            return;
        }
        
        GoTweenConfig gotweenconfig = new GoTweenConfig().colorProp("Color", ForegroundColorPressed, false);
        
        if (mIcon != null) {
            // Killing existing tweens first stops a still-running release tween from competing
            // with this one over the Color property.
            Go.killAllTweensWithTarget(mIcon);
            Go.to(mIcon, TweenTime, gotweenconfig);
        }
        
        if (mButtonLabel != null) {
            Go.killAllTweensWithTarget(mButtonLabel);
            Go.to(mButtonLabel, TweenTime, gotweenconfig);
        }
    }
    
    public override void HandleTouchRelease(FUICollider button, FTouch touch) {
        base.HandleTouchRelease(button, touch);
        if (!mEnabled) {
            return;
        }
        
        TweenToChildrenNormal();
    }
    
    public override void HandleTouchCancel(FUICollider button, FTouch touch) {
        base.HandleTouchCancel(button, touch);
        if (!mEnabled) {
            return;
        }
        
        TweenToChildrenNormal();
    }
    
    protected void TweenToChildrenNormal() {
        GoTweenConfig gotweenconfig = new GoTweenConfig().colorProp("Color", ForegroundColorNormal, false);
        
        if (mIcon != null) {
            Go.killAllTweensWithTarget(mIcon);
            Go.to(mIcon, TweenTime, gotweenconfig);
        }
        
        if (mButtonLabel != null) {
            Go.killAllTweensWithTarget(mButtonLabel);
            Go.to(mButtonLabel, TweenTime, gotweenconfig);
        }
    }
    
    public void RefreshButtonLabel() {
        if (mButtonLabel != null) {
            // Children are resized before the text quads are rebuilt, so the glyphs are laid out
            // against the label's current size.
            ResizeChildren();
            mButtonLabel.CreateTextQuads();
        }
    }
}
