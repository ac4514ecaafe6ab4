using System;
using UnityEngine;

/// <summary>
/// A node drawn as quads of an atlas element (sprites, labels, lines). Each frame it needs to, it
/// fills its quads into its stage's render layer (FStage.RenderLayer), four vertices a quad in stage
/// space, from a run of quads it reserves there; nothing draws the layer.
/// </summary>
public class FQuadNode : FNode
{
    /// <summary>The fonts the game names (FLabel.Fonts.DimboBody); their metrics are in Resources/Fonts/Fonts.xml.</summary>
    public static class Fonts
    {
        public const string DimboBody = "DimboBody";
        public const string DimboBodyStroke = "DimboBodyStroke";
    }

    protected FAtlasElement mElement;
    protected FShader mShader;
    protected int mNumberOfQuadsNeeded;
    protected bool mQuadsAreDirty = true;

    protected FRenderLayerSpriteAtlas mRenderLayer;
    protected int mRenderLayerGeneration;
    protected int mFirstQuadIndex;
    protected int mReservedQuads;

    public FQuadNode() : base() {}

    public FQuadNode(string name) : base(name) {}

    /// <summary>Sets the element the quads show and how many quads the node fills, with the default shader.</summary>
    protected void Init(FAtlasElement element, int numberOfQuadsNeeded)
    {
        mElement = element;
        mShader = FShader.DefaultShader;
        mNumberOfQuadsNeeded = numberOfQuadsNeeded;
        HandleElementChanged();
    }

    /// <summary>The element (so its uvs and size) changed: the quads are filled again on the next redraw.</summary>
    protected virtual void HandleElementChanged()
    {
        mQuadsAreDirty = true;
    }

    /// <summary>Refills the quads when the node moved, its colour or alpha changed, or the stage redoes depths.</summary>
    public override void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
    {
        if (shouldForceDirty || shouldUpdateDepth || wasMatrixDirty || wasAlphaDirty) mQuadsAreDirty = true;
        if (mQuadsAreDirty) PopulateRenderLayer();
    }

    /// <summary>
    /// Subclasses fill their quads, then call this. Reserved quads beyond the ones now needed (the
    /// text got shorter, the line lost points) collapse to nothing until the stage reserves again.
    /// </summary>
    public virtual void PopulateRenderLayer()
    {
        mQuadsAreDirty = false;

        if (HasReservation() && mReservedQuads > mNumberOfQuadsNeeded)
        {
            int firstUnused = (mFirstQuadIndex + mNumberOfQuadsNeeded) * 4;
            Array.Clear(mRenderLayer.vertices, firstUnused, (mReservedQuads - mNumberOfQuadsNeeded) * 4);
        }
    }

    protected bool HasReservation()
    {
        return mRenderLayer != null && mRenderLayerGeneration == mRenderLayer.Generation;
    }

    /// <summary>
    /// The stage's render layer and the index of this node's first quad in it. The node reserves its
    /// quads there when it has none yet, when the stage cleared the layer, or when it needs more than
    /// it reserved (the old run then collapses).
    /// </summary>
    protected void GetRenderQuadInfo(out FRenderLayerSpriteAtlas renderLayer, out int firstQuadIndex)
    {
        FRenderLayerSpriteAtlas stageLayer = mStage.RenderLayer;
        bool valid = mRenderLayer == stageLayer && HasReservation();
        if (!valid || mReservedQuads < mNumberOfQuadsNeeded)
        {
            if (valid) Array.Clear(stageLayer.vertices, mFirstQuadIndex * 4, mReservedQuads * 4);

            mRenderLayer = stageLayer;
            mRenderLayerGeneration = stageLayer.Generation;
            mFirstQuadIndex = stageLayer.Reserve(mNumberOfQuadsNeeded);
            mReservedQuads = mNumberOfQuadsNeeded;
        }

        renderLayer = mRenderLayer;
        firstQuadIndex = mFirstQuadIndex;
    }

    /// <summary>
    /// Fills one quad: the local rect through the node's matrix, the uv rect's corners, and the node's
    /// colour (with its alpha) and additive tint.
    /// </summary>
    protected void FillQuad(FRenderLayerSpriteAtlas layer, int quadIndex, Rect rect, Rect uvRect)
    {
        int tl = quadIndex * 4;
        Color color = mConcatenatedColor.CloneWithMultipliedAlpha(mConcatenatedAlpha);
        Vector4 tint = ConcatenatedAdditiveTintColor;

        mConcatenatedMatrix.ApplyVector3FromLocalVector2(ref layer.vertices[tl], new Vector2(rect.xMin, rect.yMax), 0.0f);
        mConcatenatedMatrix.ApplyVector3FromLocalVector2(ref layer.vertices[tl + 1], new Vector2(rect.xMax, rect.yMax), 0.0f);
        mConcatenatedMatrix.ApplyVector3FromLocalVector2(ref layer.vertices[tl + 2], new Vector2(rect.xMax, rect.yMin), 0.0f);
        mConcatenatedMatrix.ApplyVector3FromLocalVector2(ref layer.vertices[tl + 3], new Vector2(rect.xMin, rect.yMin), 0.0f);

        layer.uvs[tl] = new Vector2(uvRect.xMin, uvRect.yMax);
        layer.uvs[tl + 1] = new Vector2(uvRect.xMax, uvRect.yMax);
        layer.uvs[tl + 2] = new Vector2(uvRect.xMax, uvRect.yMin);
        layer.uvs[tl + 3] = new Vector2(uvRect.xMin, uvRect.yMin);

        for (int v = tl; v < tl + 4; v++)
        {
            layer.colors[v] = color;
            layer.colors2[v] = tint;
        }
    }

    /// <summary>
    /// A constrained node's rect is its extents (others lay out against that box); otherwise what its
    /// quads cover in its local space as last filled (a label's text, a line's strokes).
    /// </summary>
    public override Rect GetLocalRect()
    {
        if (HasConstraints() || !HasReservation() || mNumberOfQuadsNeeded == 0) return base.GetLocalRect();

        FMatrix toLocal = mConcatenatedMatrix.GetInverse();
        float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
        int first = mFirstQuadIndex * 4;
        for (int v = first; v < first + mNumberOfQuadsNeeded * 4; v++)
        {
            Vector2 p = toLocal.GetNewTransformedVector(mRenderLayer.vertices[v]);
            minX = Mathf.Min(minX, p.x);
            minY = Mathf.Min(minY, p.y);
            maxX = Mathf.Max(maxX, p.x);
            maxY = Mathf.Max(maxY, p.y);
        }
        return new Rect(minX, minY, maxX - minX, maxY - minY);
    }

    /// <summary>A label shows its text in the screen print.</summary>
    public override string Describe()
    {
        FLabel label = this as FLabel;
        if (label != null) return "\"" + label.Text + "\"";
        return base.Describe();
    }
}
