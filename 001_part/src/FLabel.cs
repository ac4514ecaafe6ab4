/*
 * Renders a text string as letter quads in a sprite atlas, with anchoring, justification against a
 * constraint box, clipping, wrapping, an optional shrink/grow-to-fit loop and optional SDF shader
 * effects. Property setters mostly just raise dirty flags. RedrawInternal later rebuilds the glyph
 * quads through the font (CreateTextQuads), re-justifies against the extents, shifts the quads
 * around the anchor (UpdateLocalPosition) and writes vertices, UVs and colours into the atlas
 * (PopulateRenderLayer). The point-size scale lives in its own local matrix, combined with the
 * node's concatenated matrix, so laid-out text stays in font units.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
public class FLabel : FQuadNode
{
    /// <summary>
    /// Default floor for the shrink-to-fit loop; shrinking never takes the point size below
    /// mMinPtSize.
    /// </summary>
    protected const float minPointSize = 14f;
    protected FFont mFont;
    protected string mFontName;
    protected string mText;

    /// <summary>
    /// Glyph quads grouped by line as returned by the font; replaced by each CreateTextQuads and
    /// repositioned in place by UpdateLocalPosition.
    /// </summary>
    protected List<FLetterQuadLine> mLetterQuadLines;
    protected bool mMeshIsDirty = false;
    /// <summary>
    /// Per-axis scale from font units to the requested point size, applied through mLocalMatrix
    /// rather than the node's own scale.
    /// </summary>
    protected Vector2 mLocalScale;
    protected FMatrix mLocalMatrix;
    /// <summary>
    /// mLocalMatrix combined with the node's concatenated matrix; PopulateRenderLayer transforms
    /// every letter vertex with it.
    /// </summary>
    protected FMatrix mLocalConcatenatedMatrix;

    protected float mLineHeightDelta = 0;
    protected float mLetterSpacingDelta = 0;

    /// <summary>
    /// Independent dirty flags that RedrawInternal consumes in the order text, justification, local
    /// position.
    /// </summary>
    protected bool mDoesTextNeedUpdate = false;
    protected bool mDoesLocalPositionNeedUpdate = false;
    protected bool mDoesJustificationNeedUpdate = false;

    protected float mAnchorX = 0.5f;
    protected float mAnchorY = 0.5f;
    protected FNode.Sides mJustificationX = FNode.Sides.CenterX;
    protected FNode.Sides mJustificationY = FNode.Sides.CenterY;

    protected bool mClipX = false;
    protected bool mClipY = false;

    /// <summary>
    /// Bounds of the laid-out text in unscaled font units, relative to the anchor point; TextWidth
    /// and TextHeight scale it.
    /// </summary>
    protected Rect mTextRect;

    protected FTextParams mTextParams;

    protected bool mShrinkToFitContainer = false;
    protected float mMinPtSize = minPointSize;
    protected float mDesiredPtSize;
    /// <summary>
    /// mDesiredPtSize is the ceiling the fit loop grows toward. mTryExpand permits growing and is
    /// cleared once the loop has had to shrink, so growth and shrinkage cannot alternate; only a
    /// new Text value sets it again.
    /// </summary>
    protected bool mTryExpand = true;

    protected FFontSDFInfo mSDFInfo;

    public FLabel(string name, string fontName, string text) : this(name, fontName, text, new FTextParams()) {}

    public FLabel(string fontName, string text) : this(string.Empty, fontName, text, new FTextParams()) {}

    public FLabel(string name, string fontName, string text, FTextParams textParams) : base(name)
    {
        mLocalScale = Vector2.one;

        mLocalMatrix = new FMatrix();
        mLocalConcatenatedMatrix = new FMatrix();

        mFontName = fontName;
        mText = text;

        // The name must resolve to a font, because the next steps read mFont directly.
        mFont = Futile.AtlasManager.GetFontWithName(mFontName);
        mTextParams = textParams;

        Init(mFont.element, 0); // happens before mSDFInfo gets set up, but that's okay because Init only grabs stuff to use for the shader which won't get used

        // SDF info is created only for SDF fonts, and UpdateShader reads it to pick the shader, so
        // it must exist before that call.
        if (mFont.UseSDF)
        {
            mSDFInfo = new FFontSDFInfo();
        }
        
        UpdateShader();

        mDoesTextNeedUpdate = true;

        // Builds the quads at once so that TextWidth, TextHeight and the quad count are valid
        // right after construction.
        CreateTextQuads();
    }

    /// <summary>
    /// Enables the fit loop in CreateTextQuads: desiredPtSize is the growth ceiling and minPtSize
    /// the shrink floor. It only marks the text dirty, so resizing happens at the next redraw.
    /// </summary>
    public void ShrinkToFitContainer(bool shrink, float desiredPtSize, float minPtSize = minPointSize)
    {
        mShrinkToFitContainer = shrink;
        mDoesTextNeedUpdate = true;

        mDesiredPtSize = desiredPtSize;
        mMinPtSize = minPtSize;
    }

    public string Text
    {
        get { return mText; }
        set
        {
            if (mText != value)
            {
                mText = value;
                mDoesTextNeedUpdate = true;
                // A new string gets another chance to grow toward mDesiredPtSize, even if an
                // earlier string forced shrinking.
                mTryExpand = true;
            }
        }
    }


    public float AnchorX
    {
        get { return mAnchorX; }
        set
        {
            if (mAnchorX != value)
            {
                mAnchorX = value;
                mDoesLocalPositionNeedUpdate = true;
            }
        }
    }


    public float AnchorY
    {
        get { return mAnchorY; }
        set
        {
            if (mAnchorY != value)
            {
                mAnchorY = value;
                mDoesLocalPositionNeedUpdate = true;
            }
        }
    }

    public FNode.Sides JustificationX
    {
        get { return mJustificationX; }
        set
        {
            if (mJustificationX != value)
            {
                mJustificationX = value;
                mDoesJustificationNeedUpdate = true;
            }
        }
    }

    public FNode.Sides JustificationY
    {
        get { return mJustificationY; }
        set
        {
            if (mJustificationY != value)
            {
                mJustificationY = value;
                mDoesJustificationNeedUpdate = true;
            }
        }
    }

    public float lineHeightDelta
    {
        get { return mLineHeightDelta; }
        set
        {
            if (mLineHeightDelta != value)
            {
                mLineHeightDelta = value;
                mDoesTextNeedUpdate = true;
            }
        }
    }

    public virtual Vector2 LocalScale
    {
        get { return mLocalScale; }
        set
        {
            mLocalScale = value;
            mMatrixIsDirty = true;
        }
    }

    public string FontName
    {
        get { return mFontName; }
    }

    /// <summary>
    /// The scale is the ratio of requested to native size. For example, a 32 pt font shown at
    /// PointSize 24 gets mLocalScale (0.75, 0.75). Only the matrix is dirtied; the quads are not
    /// rebuilt.
    /// </summary>
    public virtual float PointSize
    {
        get { return mLocalScale.x * mFont.PointSize; }
        set
        {
            mLocalScale.x = value / mFont.PointSize;
            mLocalScale.y = value / mFont.PointSize;
            mMatrixIsDirty = true;
        }
    }

    public float letterSpacingDelta
    {
        get { return mLetterSpacingDelta; }
        set
        {
            if (mLetterSpacingDelta != value)
            {
                mLetterSpacingDelta = value;
                mDoesTextNeedUpdate = true;
            }
        }
    }

    /// <summary>
    /// Size in the node's space: the unscaled text width times the node's ScaleX and the point-size
    /// scale.
    /// </summary>
    public float TextWidth
    {
        get
        {
            return mTextRect.width * ScaleX * mLocalScale.x;
        }
    }
    public float TextHeight
    {
        get
        {
            return mTextRect.height * ScaleY * mLocalScale.y;
        }
    }

    public FTextParams TextParams
    {
        get { return mTextParams; }
        set { mTextParams = value; }
    }

    /// <summary>
    /// Forces both a quad rebuild and a re-justification at the next redraw.
    /// </summary>
    public void Invalidate()
    {
        mDoesTextNeedUpdate = true;
        mDoesJustificationNeedUpdate = true;
    }

    public bool Wrap
    {
        get { return mTextParams.Wrap; }
        set
        {
            mTextParams.Wrap = value;
            // The setter also turns on ClipX, so UpdateJustification will derive ClipWidth from
            // the extents width.
            mClipX = true;
            Invalidate();
        }
    }

    public bool ClipX
    {
        get { return mClipX; }
        set
        {
            if (mClipX != value)
            {
                mClipX = value;
                Invalidate();
            }
        }
    }

    public bool ClipY
    {
        get { return mClipY; }
        set
        {
            if (mClipY != value)
            {
                mClipY = value;
                Invalidate();
            }
        }
    }

    public override Color Color
    {
        get { return mColor; }
        set
        {
            if (mColor != value)
            {
                mColor = value;
                // Only the alpha-dirty path is used, so the redraw rewrites vertex colours without
                // rebuilding glyph quads.
                mAlphaIsDirty = true;
            }
        }
    }

    /// <summary>
    /// Each SDF setter first releases the shader while mSDFInfo still holds the settings it was
    /// obtained with, then stores the new value. RedrawInternal sees the null shader and calls
    /// UpdateShader for the new settings. These properties read mSDFInfo, which the constructor
    /// creates only for SDF fonts.
    /// </summary>
    public Color OutlineColor
    {
        get { return mSDFInfo.OutlineColor; }
        set
        {
            ReleaseShader();
            mSDFInfo.OutlineColor = value;
        }
    }

    public Color ShadowColor
    {
        get { return mSDFInfo.ShadowColor; }
        set
        {
            ReleaseShader();
            mSDFInfo.ShadowColor = value;
        }
    }

    public float ShadowOffsetX
    {
        get { return mSDFInfo.ShadowOffsetX; }
        set
        {
            ReleaseShader();
            mSDFInfo.ShadowOffsetX = value;
        }
    }

    public float ShadowOffsetY
    {
        get { return mSDFInfo.ShadowOffsetY; }
        set
        {
            ReleaseShader();
            mSDFInfo.ShadowOffsetY = value;
        }
    }

    public bool ShadowEnabled
    {
        get { return mSDFInfo.ShadowEnabled; }
        set
        {
            ReleaseShader();
            mSDFInfo.ShadowEnabled = value;
        }
    }

    public float SmoothingFactor
    {
        get { return mSDFInfo.SmoothingFactor; }
        set
        {
            ReleaseShader();
            mSDFInfo.SmoothingFactor = value;
        }
    }

    public float OutlineCenter
    {
        get { return mSDFInfo.OutlineCenter; }
        set
        {
            ReleaseShader();
            mSDFInfo.OutlineCenter = value;
        }
    }

    public float OutlineEnd
    {
        get { return mSDFInfo.OutlineEnd; }
        set
        {
            ReleaseShader();
            mSDFInfo.OutlineEnd = value;
        }
    }

    public override void DelayedDispose()
    {
        base.DelayedDispose();
        // Hands this label's shader back to FFontMaterialManager when the node is disposed.
        ReleaseShader();
    }

    /// <summary>
    /// Non-SDF fonts share the default shader; SDF fonts get theirs for the current SDF settings.
    /// </summary>
    protected void UpdateShader()
    {
        if (!mFont.UseSDF)
        {
            mShader = FShader.DefaultShader;
        }
        else
        {
            mShader = FFontMaterialManager.GetFutileShader(mSDFInfo);
        }
    }

    /// <summary>
    /// Nulling mShader is what makes RedrawInternal call UpdateShader again before the next draw.
    /// </summary>
    protected void ReleaseShader()
    {
        FFontMaterialManager.ReleaseFutileShader(mShader, mSDFInfo);
        mShader = null;
    }

    public void CreateTextQuads()
    {
        // Cleared first, because the fit loop below calls this method recursively and
        // RedrawInternal should not rebuild again.
        mDoesTextNeedUpdate = false;

        bool shrinkToFit = false;
        float shrinkScale = 1.0f;

        // Shrinking is passed to the font only while 4 pt of headroom remains above the floor:
        // with a minimum of 14, PointSize 18 enables it and 17 does not. shrinkScale is the
        // current-to-desired ratio, e.g. 24/30 = 0.8.
        if(mShrinkToFitContainer)
        {
            if (PointSize - 4.0f >= mMinPtSize) // Checking for <= 16.0f is also a strategy for texture atlas bitmap fonts, so keeping '-4' to keep things readable at 14.0f
            {
                shrinkToFit = true;
            }

            shrinkScale = PointSize / mDesiredPtSize;
        }

        // Kept so that the stage is told to reallocate atlas quads only when the total count
        // actually changes.
        int oldNumberOfQuadsNeeded = mNumberOfQuadsNeeded;

        mLetterQuadLines = mFont.GetQuadInfoForText(mText, mTextParams, shrinkToFit, shrinkScale);

        mNumberOfQuadsNeeded = 0;

        for (int i = 0, length = mLetterQuadLines.Count; i < length; i++)
        {
            mNumberOfQuadsNeeded += mLetterQuadLines[i].quads.Count;
        }

        if (mOnStage)
        {
            int deltaNumberOfQuadsNeeded = mNumberOfQuadsNeeded - oldNumberOfQuadsNeeded;
            if (deltaNumberOfQuadsNeeded != 0)
            {
                mStage.HandleQuadsChanged();
            }
        }

        // Repositioning here updates mTextRect, which the TextWidth and TextHeight checks below
        // depend on.
        UpdateLocalPosition();

        if(mShrinkToFitContainer)
        {
            // this isn't quite the right value to use, because the container itself can't be responsible for knowing what percentage to containe the text.
            float tunableContainerToText = 0.9f;

            float tempPt = PointSize;
            // Fit loop: grow by 4 pt, capped at the desired size, while the text is under 90% of
            // the extents on either axis; otherwise shrink by 4 pt, floored at the minimum, while
            // it overflows, rebuilding at each step. Example with desired 30, min 14 and text
            // overflowing at every size: 30, 26, 22, 18, 14, then stop, because 14 is not above
            // 14.1.
            if (mTryExpand && tempPt < mDesiredPtSize && (TextWidth < (Extents.width * tunableContainerToText) || TextHeight < (Extents.height * tunableContainerToText))) // check against 90% of desired size to make size persist better
            {
                PointSize = Mathf.Min(tempPt + 4.0f, mDesiredPtSize);
                CreateTextQuads();
            }
            else if (tempPt > mMinPtSize + 0.1f && (TextWidth > Extents.width || TextHeight > Extents.height)) // if it's bigger than mMinPtSize
            {
                PointSize = Mathf.Max(tempPt - 4.0f, mMinPtSize);
                mTryExpand = false;
                CreateTextQuads();
            }
        }
    }

    protected override void UpdateLocalMatrix()
    {
        // The local matrix holds only the point-size scale, with no translation or rotation.
        mLocalMatrix.SetScaleThenRotate(0.0f, 0.0f, mLocalScale.x, mLocalScale.y, 0.0f);
        mLocalConcatenatedMatrix.ConcatAndCopyValues(mLocalMatrix, mConcatenatedMatrix);
    }

    /// <summary>
    /// Vertically, the whole block is shifted so that the AnchorY fraction of its total height sits
    /// at y = 0. Horizontally, each line is offset by its own width times AnchorX, so lines align
    /// individually: 0 gives left, 0.5 centred and 1 right.
    /// </summary>
    public void UpdateLocalPosition()
    {
        mDoesLocalPositionNeedUpdate = false;

        float minX = 100000000f, maxX = -100000000f;

        int numberOfLetterQuadLines = mLetterQuadLines.Count;

        // Vertical extent across all lines, used for the one vertical shift shared by every line.
        float lineMinY = float.MaxValue, lineMaxY = float.MinValue;
        for (int m = 0; m < numberOfLetterQuadLines; m++)
        {
            FLetterQuadLine letterQuadLine = mLetterQuadLines[m];

            lineMinY = Math.Min(letterQuadLine.bounds.yMin, lineMinY);
            lineMaxY = Math.Max(letterQuadLine.bounds.yMax, lineMaxY);
        }

        // Essentially most of the baking of the text is making a widget around (0, 0) for a baseline, and then we move that around as we finally retrieve
        // the value for the vertices shortly after this.
        //       |
        //       |
        //       |
        // ------o------
        //       |
        //       |
        //       |
        // the bounding box we use for most of the positioning here is reapplicable to this widget.
        // the anchors and vert justification shift the widget we have dynamically.
        // hop and jump can align horizontally and vertically respectively based on these foundations.

        float shiftY = -1.0f * (lineMinY + (lineMaxY - lineMinY) * mAnchorY); // shiftY is the opposite of moving the shape according to the anchor, and that shift is within the bounding box lineMinY/lineMaxY
        // Example: lines spanning y from -10 to 30 with AnchorY 0.5 give -(-10 + 40*0.5) = -10,
        // which puts the block's middle at 0. Then the font's centering offset, scaled by the
        // anchor, is added.
        shiftY += mAnchorY * mFont.VerticalCenteringOffset;

        for (int m = 0; m < numberOfLetterQuadLines; m++)
        {
            FLetterQuadLine letterQuadLine = mLetterQuadLines[m];

            // Example: a 120-wide line with AnchorX 0.5 starts at -60 and ends at 60.
            float lineOffsetX = -1 * letterQuadLine.bounds.width * mAnchorX;

            minX = Math.Min(lineOffsetX, minX);
            maxX = Math.Max(lineOffsetX + letterQuadLine.bounds.width, maxX);

            for (int l = 0, lengthL = letterQuadLine.quads.Count; l < lengthL; l++)
            {
                letterQuadLine.quads[l].CalculateVectors(lineOffsetX, shiftY, ScaleX * mLocalScale.x);
            }
        }

        // mTextRect stays unscaled; its width spans the widest line and its y is the shifted
        // bottom edge.
        mTextRect.x = minX;
        mTextRect.y = lineMinY + shiftY;
        mTextRect.width = maxX - minX;
        mTextRect.height = lineMaxY - lineMinY;

        // Only the flag is set here; PopulateRenderLayer writes the vertices themselves.
        mMeshIsDirty = true;
    }

    public void UpdateJustification()
    {
        mDoesJustificationNeedUpdate = false;

        // Without constraints or computable extents, the position, anchors and clip sizes are left
        // unchanged.
        if (!HasConstraints()) return;
        if (!CalculateExtents()) return;
        // Clip sizes are converted to unscaled font units by dividing by the combined scale. For
        // example, extents 200 wide with ScaleX 1 and local scale 0.5 give ClipWidth 400. They are
        // stored in mTextParams, which CreateTextQuads passes to the font.
        if (mClipX) mTextParams.ClipWidth = 1.0f / (ScaleX * mLocalScale.x) * mExtents.width;
        if (mClipY) mTextParams.ClipHeight = 1.0f / (ScaleY * mLocalScale.y) * mExtents.height;

        // Each case moves the node to that edge or the centre of the extents and sets the matching
        // anchor, so the text's own edge lands there. Any other Sides value leaves that axis
        // unchanged.
        switch (mJustificationX)
        {
            case FNode.Sides.Left:
                mPosition.x = mExtents.xMin;
                mAnchorX = 0.0f;
                break;
            case FNode.Sides.Right:
                mPosition.x = mExtents.xMax;
                mAnchorX = 1.0f;
                break;
            case FNode.Sides.CenterX:
                mPosition.x = mExtents.center.x;
                mAnchorX = 0.5f;
                break;
        }

        switch (mJustificationY)
        {
            case FNode.Sides.Bottom:
                mPosition.y = mExtents.yMin;
                mAnchorY = 0.0f;
                break;
            case FNode.Sides.Top:
                mPosition.y = mExtents.yMax;
                mAnchorY = 1.0f;
                break;
            case FNode.Sides.CenterY:
                mPosition.y = mExtents.center.y;
                mAnchorY = 0.5f;
                break;
        }

        // The anchors may have changed, so the quads must be shifted again.
        mDoesLocalPositionNeedUpdate = true;
    }

    /// <summary>
    /// The order matters: restore the shader, rebuild the quads, re-justify (which can change the
    /// anchors), reposition, then upload vertices only if something flagged the mesh.
    /// </summary>
    public override void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
    {
        if (mShader == null) // this can happen when someone mechanically changes an outline, shadow, or other attribute used in the shader in a modify phase
        {
            UpdateShader();
        }

        if (mDoesTextNeedUpdate)
        {
            CreateTextQuads();
        }

        if (wasMatrixDirty || shouldForceDirty || shouldUpdateDepth) mMeshIsDirty = true;
        if (wasAlphaDirty || shouldForceDirty) mMeshIsDirty = true;
        if (mDoesJustificationNeedUpdate) UpdateJustification();
        if (mDoesLocalPositionNeedUpdate) UpdateLocalPosition();

        if (mMeshIsDirty) PopulateRenderLayer();
    }

    public override void PopulateRenderLayer()
    {
        // When the label is off stage or has no quads, nothing is written and mMeshIsDirty stays
        // set, so a later redraw retries the upload.
        if (mOnStage && mNumberOfQuadsNeeded > 0)
        {
            mMeshIsDirty = false;

            FLetterQuad letterQuad;

            FRenderLayerSpriteAtlas mySpriteAtlas; // Our render quad is located in this parent container
            int atlasIndex; // And at this index in its vertex buffer
            GetRenderQuadInfo(out mySpriteAtlas, out atlasIndex);

            Vector3[] vertices = mySpriteAtlas.vertices;
            Vector2[] uvs = mySpriteAtlas.uvs;
            Color[] colors = mySpriteAtlas.colors;
            Vector4[] colors2 = mySpriteAtlas.colors2;

            // The label's quads occupy consecutive atlas slots from atlasIndex, four vertices each
            // in the order top-left, top-right, bottom-right, bottom-left. The indices advance by
            // 4 per letter across all lines.
            int tl = atlasIndex * 4;
            int tr = tl + 1;
            int br = tl + 2;
            int bl = tl + 3;

            Vector4 extraTintColor = ConcatenatedAdditiveTintColor;
            // Every vertex gets this one colour, with the concatenated alpha folded in, plus the
            // same additive tint.
            Color myConcColor = mConcatenatedColor.CloneWithMultipliedAlpha(mConcatenatedAlpha);

            for (int j = 0, lengthJ = mLetterQuadLines.Count; j < lengthJ; j++)
            {
                List<FLetterQuad> letterQuadLine = mLetterQuadLines[j].quads;
                for (int i = 0, lengthI = letterQuadLine.Count; i < lengthI; i++)
                {
                    letterQuad = letterQuadLine[i];

                    mLocalConcatenatedMatrix.ApplyVector3FromLocalVector2(ref vertices[tl], letterQuad.topLeft, 0.0f);
                    mLocalConcatenatedMatrix.ApplyVector3FromLocalVector2(ref vertices[tr], letterQuad.topRight, 0.0f);
                    mLocalConcatenatedMatrix.ApplyVector3FromLocalVector2(ref vertices[br], letterQuad.bottomRight, 0.0f);
                    mLocalConcatenatedMatrix.ApplyVector3FromLocalVector2(ref vertices[bl], letterQuad.bottomLeft, 0.0f);

                    uvs[tl] = letterQuad.uvTopLeft;
                    uvs[tr] = letterQuad.uvTopRight;
                    uvs[br] = letterQuad.uvBottomRight;
                    uvs[bl] = letterQuad.uvBottomLeft;

                    colors[tl] = myConcColor;
                    colors[tr] = myConcColor;
                    colors[br] = myConcColor;
                    colors[bl] = myConcColor;

                    colors2[tl] = extraTintColor;
                    colors2[tr] = extraTintColor;
                    colors2[br] = extraTintColor;
                    colors2[bl] = extraTintColor;

                    tl += 4;
                    tr += 4;
                    br += 4;
                    bl += 4;
                }
            }

            mySpriteAtlas.HandleVertsChange();
        }

        base.PopulateRenderLayer();
    }

    public override void HandleResize()
    {
        // On resize, re-centres on the extents, then re-justifies and repositions at once rather
        // than waiting for the redraw, and then passes the resize on to every child.
        if (HasConstraints() && CalculateExtents())
        {
            Position = mExtents.center;
            UpdateJustification();
            UpdateLocalPosition();
        }

        for (int i = 0; i < mChildNodes.Count; i++)
        {
            mChildNodes[i].HandleResize();
        }
    }

    public void Justify(FNode.Sides jx, FNode.Sides jy = FNode.Sides.CenterY)
    {
        JustificationX = jx;
        JustificationY = jy;
    }

    /// <summary>
    /// One switch for clipping on both axes and for wrapping.
    /// </summary>
    public void ClipAndWrap(bool enabled = true)
    {
        ClipX = enabled;
        ClipY = enabled;
        Wrap = enabled;
    }
}
