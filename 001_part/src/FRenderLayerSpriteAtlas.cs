using UnityEngine;

/// <summary>
/// The vertex arrays of a stage's quads, four vertices a quad (top left, top right, bottom right,
/// bottom left), with uvs, colours and additive tint colours. Quad nodes reserve runs of quads in it
/// and fill them; nothing draws it (the renderer is not rebuilt).
/// </summary>
public class FRenderLayerSpriteAtlas
{
    public Vector3[] vertices = new Vector3[0];
    public Vector2[] uvs = new Vector2[0];
    public Color[] colors = new Color[0];
    public Vector4[] colors2 = new Vector4[0];

    protected int mQuadCount;
    protected int mGeneration;
    protected int mChangeCount;

    /// <summary>Goes up on every Clear; a node's reservation from an older generation is void.</summary>
    public int Generation { get { return mGeneration; } }

    /// <summary>How many times quads were refilled (HandleVertsChange); the mesh would be sent on each.</summary>
    public int ChangeCount { get { return mChangeCount; } }

    /// <summary>Reserves numberOfQuads quads after those reserved so far and returns the first one's index.</summary>
    public int Reserve(int numberOfQuads)
    {
        int first = mQuadCount;
        mQuadCount += numberOfQuads;

        int neededVertices = mQuadCount * 4;
        if (neededVertices > vertices.Length)
        {
            int size = Mathf.Max(neededVertices, vertices.Length * 2);
            System.Array.Resize(ref vertices, size);
            System.Array.Resize(ref uvs, size);
            System.Array.Resize(ref colors, size);
            System.Array.Resize(ref colors2, size);
        }
        return first;
    }

    /// <summary>Empties the layer (every quad collapses to nothing) so the nodes reserve again in order.</summary>
    public void Clear()
    {
        System.Array.Clear(vertices, 0, vertices.Length);
        System.Array.Clear(colors, 0, colors.Length);
        mQuadCount = 0;
        mGeneration++;
    }

    /// <summary>A node has refilled its quads; the mesh is out of date.</summary>
    public void HandleVertsChange()
    {
        mChangeCount++;
    }
}
