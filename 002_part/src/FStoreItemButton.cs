/*
 * Extends a button so a sprite icon can be placed beside its text label, and centres the pair
 * across a given width.
 */
using UnityEngine;

public class FStoreItemButton : FUIButton
{
	protected FSprite mIcon;
	protected FLabel mButtonLabel;

	public FSprite Icon { get { return mIcon; } }

	public FStoreItemButton(string name) : base(name)
	{
	}

	public void AddIcon(string iconName, float iconSize, float iconLabelSpacing, float buttonWidth)
	{
		// Centres the icon and label together. For buttonWidth 188, iconSize 35, spacing 5 and a
		// label width of 60, the total is 100 and x is 44, so the label's left edge sits at 84.
		// With no label, x is 76.5.
		float x = (buttonWidth - iconSize) * 0.5f;
		float labelWidth = 0;

		if(mLabel != null && !string.IsNullOrEmpty(mLabel.Text))
        {
            float labelClipWidth = buttonWidth;
            if(mLabel.LocalScale.x > FUtil.Epsilon)
            {
                // Divides by the label's scale so the clip width is measured in the label's own
                // unscaled units.
                labelClipWidth /= mLabel.LocalScale.x;
            }

            mLabel.TextParams.ClipWidth = labelClipWidth;
            mLabel.CreateTextQuads();
            labelWidth = mLabel.TextWidth;
            float totalWidth = iconSize + iconLabelSpacing + labelWidth;
            x = (buttonWidth - totalWidth) * 0.5f;

            mLabel.AddSimpleConstraintX(labelWidth, null, FNode.Sides.Left, FNode.Sides.Left, x + iconSize + iconLabelSpacing);
        }

        if(iconName != null)
        {
		    // Each call creates a new sprite and replaces the reference in mIcon.
		    mIcon = new FSprite(iconName);
		    mIcon.AddSimpleConstraintX(iconSize, null, FNode.Sides.Left, FNode.Sides.Left, x);
		    mIcon.AddSimpleConstraintY(iconSize, null, FNode.Sides.Middle, FNode.Sides.Middle);
		    AddChild(mIcon);
        }
	}
	
	public void RemoveIcon()
	{
		if(mIcon != null)
		{
			RemoveChild(mIcon);
			mIcon = null;
		}
	}
}
