using UnityEngine;

/// <summary>
/// One glyph of laid-out text: its box in line space (baseline at y 0, line start at x 0), the
/// texture coordinates of its corners, and its corners once the label has placed the line.
/// </summary>
public class FLetterQuad
{
    public Rect rect;

    public Vector2 topLeft;
    public Vector2 topRight;
    public Vector2 bottomRight;
    public Vector2 bottomLeft;

    public Vector2 uvTopLeft;
    public Vector2 uvTopRight;
    public Vector2 uvBottomRight;
    public Vector2 uvBottomLeft;

    /// <summary>
    /// Places the corners at the box moved by the offset. The lower left corner is rounded to a whole
    /// pixel at the given scale (glyph units to pixels), so glyphs don't straddle pixels, e.g. x 10.3
    /// at scale 1 lands on 10; a scale of 0 or less leaves it unrounded.
    /// </summary>
    public void CalculateVectors(float offsetX, float offsetY, float scale)
    {
        float left = rect.x + offsetX;
        float bottom = rect.y + offsetY;

        if (scale > 0.0f)
        {
            left = Mathf.Round(left * scale) / scale;
            bottom = Mathf.Round(bottom * scale) / scale;
        }

        float right = left + rect.width;
        float top = bottom + rect.height;

        topLeft = new Vector2(left, top);
        topRight = new Vector2(right, top);
        bottomRight = new Vector2(right, bottom);
        bottomLeft = new Vector2(left, bottom);
    }
}
