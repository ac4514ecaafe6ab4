using UnityEngine;

/// <summary>
/// A sprite drawn as nine quads so it stretches without stretching its border: the corners keep
/// their size, the edges stretch along one axis and the middle along both. With SlicedUVs off the
/// element is stretched as a whole over the nine quads instead (a background picture).
/// </summary>
public class FSlicedSprite : FSprite
{
    protected float mInsetSize;
    protected bool mSlicedUVs = true;

    /// <summary>
    /// insetSize is the width of the border in points; a negative one (the callers' -1) means a
    /// quarter of the element's smaller side.
    /// </summary>
    public FSlicedSprite(string elementName, float insetSize = -1.0f) : this(string.Empty, elementName, insetSize) {}

    public FSlicedSprite(string name, string elementName, float insetSize = -1.0f) : base(name, elementName, 9)
    {
        mInsetSize = insetSize;
    }

    public bool SlicedUVs
    {
        get { return mSlicedUVs; }
        set { mSlicedUVs = value; mQuadsAreDirty = true; }
    }

    protected float Inset
    {
        get { return mInsetSize >= 0.0f ? mInsetSize : 0.25f * Mathf.Min(mElement.sourceSize.x, mElement.sourceSize.y); }
    }

    protected override void FillQuads(FRenderLayerSpriteAtlas layer, int firstQuadIndex)
    {
        Rect rect = GetLocalRect();
        Rect uvRect = ElementUVRect();

        // The border is at most half the drawn size, so opposite corners never overlap.
        float insetX = Mathf.Min(Inset, rect.width * 0.5f);
        float insetY = Mathf.Min(Inset, rect.height * 0.5f);
        float[] xs = { rect.xMin, rect.xMin + insetX, rect.xMax - insetX, rect.xMax };
        float[] ys = { rect.yMin, rect.yMin + insetY, rect.yMax - insetY, rect.yMax };

        float[] us = new float[4];
        float[] vs = new float[4];
        if (mSlicedUVs)
        {
            // The corners show the element's corners at their own size.
            float uInset = uvRect.width * Inset / mElement.sourceSize.x;
            float vInset = uvRect.height * Inset / mElement.sourceSize.y;
            us = new float[] { uvRect.xMin, uvRect.xMin + uInset, uvRect.xMax - uInset, uvRect.xMax };
            vs = new float[] { uvRect.yMin, uvRect.yMin + vInset, uvRect.yMax - vInset, uvRect.yMax };
        }
        else
        {
            for (int i = 0; i < 4; i++)
            {
                us[i] = uvRect.xMin + uvRect.width * (rect.width > 0.0f ? (xs[i] - rect.xMin) / rect.width : 0.0f);
                vs[i] = uvRect.yMin + uvRect.height * (rect.height > 0.0f ? (ys[i] - rect.yMin) / rect.height : 0.0f);
            }
        }

        for (int row = 0; row < 3; row++)
        {
            for (int column = 0; column < 3; column++)
            {
                Rect quad = new Rect(xs[column], ys[row], xs[column + 1] - xs[column], ys[row + 1] - ys[row]);
                Rect uvQuad = new Rect(us[column], vs[row], us[column + 1] - us[column], vs[row + 1] - vs[row]);
                FillQuad(layer, firstQuadIndex + row * 3 + column, quad, uvQuad);
            }
        }
    }
}
