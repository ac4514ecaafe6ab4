using UnityEngine;

/// <summary>Colour helpers the framework's quad nodes use.</summary>
public static class ColorExtensions
{
    /// <summary>The colour with its alpha multiplied by alpha, e.g. (1, 1, 1, 0.5) by 0.5 gives alpha 0.25.</summary>
    public static Color CloneWithMultipliedAlpha(this Color color, float alpha)
    {
        return new Color(color.r, color.g, color.b, color.a * alpha);
    }
}
