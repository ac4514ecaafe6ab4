/*
 * Draws a polyline as one quad per segment in a sprite atlas, with a constant width, mitred joints
 * and a per-point colour gradient. When points or colours are flagged dirty, the per-frame update
 * hook rebuilds the local quad corners and reports any change in the quad count to the stage. The
 * redraw then transforms those corners into the atlas. Each segment's quad uses the previous joint
 * normal at its start and its own joint normal at its end, so adjacent quads share corners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FLineNode : FQuadNode
{
    /// <summary>
    /// Full width in local units; each side of the centre line gets half.
    /// </summary>
    protected float mLineWidth= 1.0f;

    /// <summary>
    /// Parallel lists where colour i belongs to point i. PopulateRenderLayer reads colours q and
    /// q+1 for segment q, so Colors needs at least as many entries as Points.
    /// </summary>
    protected List<Vector2> mPoints = new List<Vector2>();
    protected List<Color> mColors = new List<Color>();
    /// <summary>
    /// Four corners per segment in local space, built by UpdateLocalVertices.
    /// </summary>
    protected List<Vector2> mLocalVertices = new List<Vector2>();
    protected bool mIsMeshDirty = true;
    protected bool mAreLocalVerticesDirty = true;

    protected FLineNode()
    {
    }

    public FLineNode(float lineWidth = 1.0f)
    {
        this.LineWidth = lineWidth;

        // Only this element's centre UV is used (see PopulateRenderLayer).
        mElement = Futile.AtlasManager.GetElementWithName("WhiteSquare.png", false);
        mShader = FShader.DefaultShader;

        // No quads until points are supplied and the first update has run.
        mNumberOfQuadsNeeded = 0;

        HandleElementChanged();
    }

    public float LineWidth { get { return mLineWidth; } set { mLineWidth = value; } }

    /// <summary>
    /// Replacing the list marks the vertices dirty. Adding to the existing list, including through
    /// AddPoint, does not, so Invalidate is needed afterwards.
    /// </summary>
    public List<Vector2> Points
    {
        get
        {
            return mPoints;
        }

        set
        {
            mPoints = value;
            mAreLocalVerticesDirty = true;
        }
    }

    public List<Color> Colors
    {
        get
        {
            return mColors;
        }

        set
        {
            mColors = value;
            mAreLocalVerticesDirty = true;
        }
    }

    public void Invalidate() { mAreLocalVerticesDirty = true; }

    public override void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
    {
        if (wasMatrixDirty || wasAlphaDirty || shouldForceDirty || shouldUpdateDepth) mIsMeshDirty = true;

        if (mIsMeshDirty) PopulateRenderLayer();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Vertex rebuilds are driven by Futile's update signal, not by the redraw, so they start
        // only once the node is on the stage.
        Futile.Instance.SignalUpdate += HandleUpdate;
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        if (mAreLocalVerticesDirty)
        {
            int oldNumberOfQuads = mNumberOfQuadsNeeded;

            UpdateLocalVertices();

            // Quad count changes are reported to the stage before the next redraw writes into the
            // atlas.
            if (oldNumberOfQuads != mNumberOfQuadsNeeded)
            {
                mStage.HandleQuadsChanged();
            }
        }
    }

    protected virtual void UpdateLocalVertices()
    {
        mAreLocalVerticesDirty = false;
        mIsMeshDirty = true;

        // Fewer than two points yields no quads; the local vertex list is left as it was.
        if (mPoints.Count < 2)
        {
            mNumberOfQuadsNeeded = 0;
            return;
        }

        mNumberOfQuadsNeeded = mPoints.Count - 1;

        // calculate vertices
        mLocalVertices.Clear();

        // Left-hand normal of the first segment; the start of the line is cut square to it.
        Vector2 prevLineNormal = new Vector2(mPoints[0].y - mPoints[1].y, mPoints[1].x - mPoints[0].x);
        prevLineNormal.Normalize();

        Vector2 thisLineNormal;

        int p1 = 0;
        float halfLineWidth = 0.5f * this.LineWidth;
        for (int p2 = 1; p2 < mPoints.Count; p1++, p2++)
        {
            Vector2 p1ToP2LineNormal = new Vector2(mPoints[p1].y - mPoints[p2].y, mPoints[p2].x - mPoints[p1].x);
            p1ToP2LineNormal.Normalize();

            // The final point has no following segment, so the line's end is cut square to the
            // last segment.
            if (p2 == mPoints.Count - 1)
            {
                thisLineNormal = p1ToP2LineNormal;
            }
            else
            {
                Vector2 p1ToP2UnitDir = mPoints[p2] - mPoints[p1];
                p1ToP2UnitDir.Normalize();

                Vector2 p2ToP3UnitDir = mPoints[p2 + 1] - mPoints[p2];
                p2ToP3UnitDir.Normalize();

                // Interior joint. Example, a right-angle turn from direction (1,0) to (0,1): the
                // sum normalises to (0.707, 0.707), giving normal (-0.707, 0.707). Its dot with
                // the segment normal (0,1) is 0.707, so it is scaled by 1.414 to (-1, 1), the
                // outer mitre corner. Dots under 0.05, from very sharp turns, cap the scale at 20.
                Vector2 sum = p1ToP2UnitDir + p2ToP3UnitDir;
                float sumMagnitude = sum.magnitude;
                if (sumMagnitude > FUtil.Epsilon)
                {
                    sum *= 1.0f / sumMagnitude;
                    thisLineNormal = new Vector2(-sum.y, sum.x);

                    float angleNormalInverse = Vector2.Dot(thisLineNormal, p1ToP2LineNormal);
                    float normalScale;
                    if (angleNormalInverse < 0.05f)
                    {
                        normalScale = 20.0f;
                    }
                    else
                    {
                        normalScale = 1.0f / angleNormalInverse;
                    }

                    thisLineNormal *= normalScale;
                }
                else
                {
                    // The directions cancel when the line doubles back; the sum is then near zero
                    // and the incoming segment's own normal is used.
                    thisLineNormal = new Vector2(-p1ToP2UnitDir.y, p1ToP2UnitDir.x);
                }
            }

            // The two corners at p1 use the previous joint normal and the two at p2 use this one.
            // The next segment reuses this normal, so neighbouring quads meet exactly.
            mLocalVertices.Add(mPoints[p1] - halfLineWidth * prevLineNormal);
            mLocalVertices.Add(mPoints[p1] + halfLineWidth * prevLineNormal);

            mLocalVertices.Add(mPoints[p2] + halfLineWidth * thisLineNormal);
            mLocalVertices.Add(mPoints[p2] - halfLineWidth * thisLineNormal);

            prevLineNormal = thisLineNormal;
        }
    }

    public override void PopulateRenderLayer()
    {
        if (mOnStage && mNumberOfQuadsNeeded > 0)
        {
            mIsMeshDirty = false;

            FRenderLayerSpriteAtlas mySpriteAtlas;
            int atlasIndex;
            GetRenderQuadInfo(out mySpriteAtlas, out atlasIndex);

            Vector3[] vertices = mySpriteAtlas.vertices;
            Vector2[] uvs = mySpriteAtlas.uvs;
            Color[] colors = mySpriteAtlas.colors;
            Vector4[] colors2 = mySpriteAtlas.colors2;

            Vector4 extraTintColor = ConcatenatedAdditiveTintColor;
            // Transformed copies of all local corners are computed first, then copied into the
            // atlas.
            Vector3[] newVertices = new Vector3[mLocalVertices.Count];

            for (int p = 0; p < mLocalVertices.Count; p++)
            {
                mConcatenatedMatrix.ApplyVector3FromLocalVector2(ref newVertices[p], mLocalVertices[p], 0.0f);
            }

            // for uvs, we just use the center point of the sprite we're rendering against
            // this doesn't really help here, but we can still integrate texture mapping against newly made quads in line mode
            // this case is only valid if the backing texture is repeating
            Vector2 uvCenter = 0.5f * (mElement.uvBottomLeft + mElement.uvTopRight);

            // Assign uvs and colors2
            int t = atlasIndex * 4;
            // Each quad fills four consecutive slots starting at atlasIndex*4.
            int numVertices = mNumberOfQuadsNeeded * 4;

            for (int m = 0; m < numVertices; m++)
            {
                vertices[t] = newVertices[m];
                uvs[t] = uvCenter;
                colors2[t] = extraTintColor;

                t++;
            }

            Color concatenatedColor = mConcatenatedColor.CloneWithMultipliedAlpha(mConcatenatedAlpha);
            for (int q = 0; q < mNumberOfQuadsNeeded; q++)
            {
                // The two start corners take point q's colour and the two end corners take point
                // q+1's, giving a gradient along each segment. Each colour is multiplied by the
                // node colour with its alpha applied.
                colors[(atlasIndex + q) * 4] = mColors[q] * concatenatedColor;
                colors[(atlasIndex + q) * 4 + 1] = mColors[q] * concatenatedColor;
                colors[(atlasIndex + q) * 4 + 2] = mColors[q + 1] * concatenatedColor;
                colors[(atlasIndex + q) * 4 + 3] = mColors[q + 1] * concatenatedColor;
            }

            mySpriteAtlas.HandleVertsChange();
        }

        base.PopulateRenderLayer();
    }

    public void AddPoint(Vector2 p, Color c)
    {
        Points.Add(p);
        Colors.Add(c);
    }
}
