using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Finds atlas elements and fonts by name (Futile.AtlasManager). No atlas art ships with the game,
/// so any element name gives a blank placeholder of one default size, which a sprite's constraints
/// override. Fonts come from the metrics file Resources/Fonts/Fonts.xml.
/// </summary>
public class FAtlasManager
{
    public const float cDefaultElementSize = 64.0f;
    protected const string cFontMetricsPath = "Fonts/Fonts";

    protected static FAtlasManager sInstance;

    /// <summary>The one atlas manager (Futile.AtlasManager).</summary>
    public static FAtlasManager Instance
    {
        get
        {
            if (sInstance == null) sInstance = new FAtlasManager();
            return sInstance;
        }
    }

    protected Dictionary<string, FAtlasElement> mElements = new Dictionary<string, FAtlasElement>();
    protected Dictionary<string, FFont> mFonts;
    protected FFont mDefaultFont;

    /// <summary>
    /// The element of that name, made as a blank placeholder the first time it is asked for; that
    /// first time is logged when logIfMissing is set (the art the game asked for is absent).
    /// </summary>
    public FAtlasElement GetElementWithName(string elementName, bool logIfMissing = true)
    {
        FAtlasElement element;
        if (!mElements.TryGetValue(elementName, out element))
        {
            element = new FAtlasElement(elementName, new Vector2(cDefaultElementSize, cDefaultElementSize));
            mElements[elementName] = element;

            if (logIfMissing)
            {
                Debug.Log("FAtlasManager: no art for " + elementName + ", a blank placeholder stands in");
            }
        }
        return element;
    }

    /// <summary>
    /// The font of that name from the metrics file. An unknown name is logged as an error and gets
    /// the file's first font, so the text still shows.
    /// </summary>
    public FFont GetFontWithName(string fontName)
    {
        if (mFonts == null) LoadFonts();

        FFont font;
        if (fontName != null && mFonts.TryGetValue(fontName, out font)) return font;

        Debug.LogError("FAtlasManager: no font named " + fontName + " in Resources/" + cFontMetricsPath);
        return mDefaultFont;
    }

    protected void LoadFonts()
    {
        mFonts = new Dictionary<string, FFont>();

        TextAsset metrics = Resources.Load<TextAsset>(cFontMetricsPath);
        XmlDocument document = new XmlDocument();
        document.LoadXml(metrics.text);

        foreach (XmlNode node in document.DocumentElement.ChildNodes)
        {
            XmlElement fontMetrics = node as XmlElement;
            if (fontMetrics == null || fontMetrics.Name != "Font") continue;

            string fontName = fontMetrics.GetAttribute("name");
            FFont font = new FFont(fontMetrics, GetElementWithName("Fonts/" + fontName, false));
            mFonts[fontName] = font;
            if (mDefaultFont == null) mDefaultFont = font;
        }
    }
}
