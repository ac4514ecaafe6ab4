using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// A font as its metrics file (Resources/Fonts/Fonts.xml) gives it: native point size, line height,
/// ascent and descent, letter spacing and each glyph's advance, all in glyph units at the native
/// size. Lays text out into lines of glyph quads. The glyph art is missing, so every glyph shows the
/// font's blank element.
/// </summary>
public class FFont
{
    protected FAtlasElement mElement;
    protected float mPointSize;
    protected float mLineHeight;
    protected float mAscent;
    protected float mDescent;
    protected float mLetterSpacing;
    protected float mDefaultAdvance;
    protected float mSpaceAdvance;
    protected float mVerticalCenteringOffset;
    protected bool mUseSDF;
    protected Dictionary<char, float> mAdvances = new Dictionary<char, float>();

    /// <summary>
    /// Reads one &lt;Font&gt; entry of the metrics file; each &lt;Glyphs chars=".." advance=".."/&gt; child gives
    /// the advance of its characters, and the font's advance attribute that of all others.
    /// </summary>
    public FFont(XmlElement metrics, FAtlasElement element)
    {
        mElement = element;
        mPointSize = ReadFloat(metrics, "size");
        mLineHeight = ReadFloat(metrics, "lineHeight");
        mAscent = ReadFloat(metrics, "ascent");
        mDescent = ReadFloat(metrics, "descent");
        mLetterSpacing = ReadFloat(metrics, "letterSpacing");
        mDefaultAdvance = ReadFloat(metrics, "advance");
        mSpaceAdvance = ReadFloat(metrics, "spaceAdvance");
        mVerticalCenteringOffset = ReadFloat(metrics, "verticalCenteringOffset");
        mUseSDF = metrics.GetAttribute("sdf") == "true";

        foreach (XmlNode node in metrics.ChildNodes)
        {
            XmlElement glyphs = node as XmlElement;
            if (glyphs == null || glyphs.Name != "Glyphs") continue;

            float advance = ReadFloat(glyphs, "advance");
            foreach (char c in glyphs.GetAttribute("chars"))
            {
                mAdvances[c] = advance;
            }
        }
    }

    protected static float ReadFloat(XmlElement element, string attribute)
    {
        string value = element.GetAttribute(attribute);
        return value.Length == 0 ? 0.0f : float.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>The element the glyphs are cut from (a labels' quad node is set up with it).</summary>
    public FAtlasElement element { get { return mElement; } }

    public float PointSize { get { return mPointSize; } }

    public bool UseSDF { get { return mUseSDF; } }

    /// <summary>
    /// How far the middle of the glyphs' ink sits from the middle of the ascent-descent box; the
    /// label adds it in proportion to its vertical anchor.
    /// </summary>
    public float VerticalCenteringOffset { get { return mVerticalCenteringOffset; } }

    protected float AdvanceOf(char c)
    {
        float advance;
        return mAdvances.TryGetValue(c, out advance) ? advance : mDefaultAdvance;
    }

    /// <summary>
    /// Lays the text out: one line per '\n' at least, lines a line height apart going down from the
    /// first baseline at y 0. With textParams.Wrap and a ClipWidth, words move to a new line where
    /// they would pass the clip width (taken at shrinkScale, see FTextParams.ClipWidthAtScale). A
    /// word longer than a whole line stays whole while shrinkToFit is set (the label shrinks until it
    /// fits); otherwise it is broken between letters.
    /// </summary>
    public List<FLetterQuadLine> GetQuadInfoForText(string text, FTextParams textParams, bool shrinkToFit, float shrinkScale)
    {
        List<FLetterQuadLine> lines = new List<FLetterQuadLine>();

        float wrapWidth = float.MaxValue;
        if (textParams.Wrap && textParams.ClipWidth > 0.0f)
        {
            wrapWidth = textParams.ClipWidthAtScale(shrinkScale);
        }

        string[] paragraphs = (text ?? string.Empty).Replace("\r", string.Empty).Split('\n');
        for (int p = 0; p < paragraphs.Length; p++)
        {
            FLetterQuadLine line = AddLine(lines);
            float penX = 0.0f;

            string[] words = paragraphs[p].Replace('\t', ' ').Split(' ');
            for (int w = 0; w < words.Length; w++)
            {
                // The space before a word is dropped when the word goes to a new line.
                if (w > 0) penX += mSpaceAdvance + mLetterSpacing;

                string word = words[w];
                float wordWidth = 0.0f;
                for (int i = 0; i < word.Length; i++)
                {
                    wordWidth += AdvanceOf(word[i]) + (i > 0 ? mLetterSpacing : 0.0f);
                }

                bool breakWord = !shrinkToFit && wordWidth > wrapWidth;
                if (!breakWord && line.quads.Count > 0 && penX + wordWidth > wrapWidth)
                {
                    line = AddLine(lines);
                    penX = 0.0f;
                }

                for (int i = 0; i < word.Length; i++)
                {
                    float advance = AdvanceOf(word[i]);
                    if (breakWord && line.quads.Count > 0 && penX + advance > wrapWidth)
                    {
                        line = AddLine(lines);
                        penX = 0.0f;
                    }

                    AddQuad(line, penX, advance);
                    penX += advance + mLetterSpacing;
                }
            }
        }

        return lines;
    }

    protected FLetterQuadLine AddLine(List<FLetterQuadLine> lines)
    {
        FLetterQuadLine line = new FLetterQuadLine();
        float baseline = -lines.Count * mLineHeight;
        line.bounds = new Rect(0.0f, baseline - mDescent, 0.0f, mAscent + mDescent);
        lines.Add(line);
        return line;
    }

    protected void AddQuad(FLetterQuadLine line, float x, float advance)
    {
        FLetterQuad quad = new FLetterQuad();
        quad.rect = new Rect(x, line.bounds.y, advance, line.bounds.height);
        quad.uvTopLeft = mElement.uvTopLeft;
        quad.uvTopRight = mElement.uvTopRight;
        quad.uvBottomRight = mElement.uvBottomRight;
        quad.uvBottomLeft = mElement.uvBottomLeft;
        line.quads.Add(quad);

        line.bounds.width = x + advance;
    }
}
