using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One line of laid-out text: its glyphs and its box (from the line start, x 0, to the end of its
/// last glyph; from the font's descent below its baseline to the ascent above).
/// </summary>
public class FLetterQuadLine
{
    public Rect bounds;
    public List<FLetterQuad> quads = new List<FLetterQuad>();
}
