using UnityEngine;

/// <summary>
/// One quad showing an atlas element, centred on the node. It has the element's size, except on an
/// axis a constraint sizes: there it fills its extents.
/// </summary>
public class FSprite : FQuadNode
{
    public FSprite(string elementName) : this(string.Empty, elementName) {}

    public FSprite(string name, string elementName) : this(name, elementName, 1) {}

    protected FSprite(string name, string elementName, int numberOfQuadsNeeded) : base(name)
    {
        Init(Futile.AtlasManager.GetElementWithName(elementName), numberOfQuadsNeeded);
    }

    public FAtlasElement Element { get { return mElement; } }

    public void SetSprite(string elementName)
    {
        mElement = Futile.AtlasManager.GetElementWithName(elementName);
        HandleElementChanged();
    }

    /// <summary>The extents may have changed size, so the quads are filled again.</summary>
    public override void HandleResize()
    {
        base.HandleResize();
        mQuadsAreDirty = true;
    }

    /// <summary>
    /// The quad, centred on the node: the element's size, or on a constrained axis the extents' size
    /// (which is in the parent's space, so the node's scale is taken out), e.g. extents 300 wide at
    /// ScaleX 2 give 150.
    /// </summary>
    public override Rect GetLocalRect()
    {
        float width = mElement.sourceSize.x;
        float height = mElement.sourceSize.y;
        if (mConstraintX != null && mScaleX != 0.0f) width = mExtents.width / Mathf.Abs(mScaleX);
        if (mConstraintY != null && mScaleY != 0.0f) height = mExtents.height / Mathf.Abs(mScaleY);
        return new Rect(-width * 0.5f, -height * 0.5f, width, height);
    }

    protected Rect ElementUVRect()
    {
        return new Rect(mElement.uvBottomLeft.x, mElement.uvBottomLeft.y,
            mElement.uvTopRight.x - mElement.uvBottomLeft.x, mElement.uvTopRight.y - mElement.uvBottomLeft.y);
    }

    public override void PopulateRenderLayer()
    {
        if (mOnStage && mNumberOfQuadsNeeded > 0)
        {
            FRenderLayerSpriteAtlas layer;
            int firstQuadIndex;
            GetRenderQuadInfo(out layer, out firstQuadIndex);

            FillQuads(layer, firstQuadIndex);
            layer.HandleVertsChange();
        }

        base.PopulateRenderLayer();
    }

    /// <summary>Fills the node's quads from firstQuadIndex on: for a sprite, its one quad.</summary>
    protected virtual void FillQuads(FRenderLayerSpriteAtlas layer, int firstQuadIndex)
    {
        FillQuad(layer, firstQuadIndex, GetLocalRect(), ElementUVRect());
    }

    public override string Describe()
    {
        return mElement.Name;
    }
}
