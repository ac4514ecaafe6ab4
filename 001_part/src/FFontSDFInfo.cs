using UnityEngine;

/// <summary>
/// The look of a label in a signed-distance-field font: outline, drop shadow and edge smoothing. A
/// label of an SDF font has its own; labels of plain fonts have none.
/// </summary>
public class FFontSDFInfo
{
    public Color OutlineColor = Color.black;
    public Color ShadowColor = new Color(0.0f, 0.0f, 0.0f, 0.5f);
    public float ShadowOffsetX = 2.0f;
    public float ShadowOffsetY = -2.0f;
    public bool ShadowEnabled = false;
    public float SmoothingFactor = 1.0f;
    public float OutlineCenter = 0.5f;
    public float OutlineEnd = 0.5f;
}
