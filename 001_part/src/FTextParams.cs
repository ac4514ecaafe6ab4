using UnityEngine;

/// <summary>
/// How FFont lays a label's text out: whether it wraps, and the box it wraps and clips to, in
/// unscaled glyph units (the label divides its container size by its scale). A clip size of 0 means
/// no limit.
/// </summary>
public class FTextParams
{
    protected bool mWrap = false;
    protected float mClipWidth = 0.0f;
    protected float mClipHeight = 0.0f;
    protected float mClipWidthScale = 0.0f;

    public bool Wrap
    {
        get { return mWrap; }
        set { mWrap = value; }
    }

    /// <summary>
    /// Width lines wrap at. It is measured at the label's size of the moment, so setting it forgets
    /// the size it was measured at; the next layout records it (see ClipWidthAtScale).
    /// </summary>
    public float ClipWidth
    {
        get { return mClipWidth; }
        set
        {
            mClipWidth = value;
            mClipWidthScale = 0.0f;
        }
    }

    /// <summary>Height of the label's box. Layout keeps every line; a label that must fit shrinks instead.</summary>
    public float ClipHeight
    {
        get { return mClipHeight; }
        set { mClipHeight = value; }
    }

    /// <summary>
    /// The clip width at a label's shrink scale (its size over its desired size). The scale of the
    /// first layout after ClipWidth was set is the one the width was measured at; at any other scale
    /// the width grows or shrinks in proportion, e.g. 300 measured at 1.0 is 400 at 0.75, so the
    /// wrapped text keeps to the same container while the label changes size.
    /// </summary>
    public float ClipWidthAtScale(float shrinkScale)
    {
        if (shrinkScale <= 0.0f) return mClipWidth;
        if (mClipWidthScale <= 0.0f) mClipWidthScale = shrinkScale;
        return mClipWidth * mClipWidthScale / shrinkScale;
    }
}
