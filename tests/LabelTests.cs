using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using UnityEngine;
using Xunit;

public class LabelTests
{
    /// <summary>
    /// A label sized by constraints, wrapping and shrinking to fit: new text shows only on the next
    /// frame, and then its lines fill the label's box without leaving it, at a size between the
    /// minimum and the desired one.
    /// </summary>
    [Fact]
    public void WrappedShrinkingLabelFitsItsBoxFromTheNextFrame()
    {
        EngineLoop.Reset();
        FStage stage = Futile.GetStage("LabelTest");
        FLabel label = new FLabel("Title", FLabel.Fonts.DimboBody, "Short");
        label.PointSize = 48.0f;
        label.ShrinkToFitContainer(true, 48.0f, 14.0f);
        label.ClipAndWrap();
        label.AddSimpleConstraintX(300.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
        label.AddSimpleConstraintY(200.0f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
        stage.AddChild(label);
        EngineLoop.Step(0.02f);

        float shortHeight = label.TextHeight;
        Vector3[] before = stage.RenderLayer.vertices.ToArray();
        label.Text = "Match three gems of a kind to clear them and fill the bar before the turns run out";
        Assert.Equal(before, stage.RenderLayer.vertices.Take(before.Length));

        EngineLoop.Step(0.02f);

        Rect box = label.Extents;
        Assert.True(label.TextHeight > shortHeight * 1.5f, "the text wraps onto several lines");
        // Lines wrap at the box's width at the fitted size, so the widest one nearly fills it.
        Assert.InRange(label.TextWidth, box.width * 0.8f, box.width);
        Assert.True(label.TextHeight <= box.height);
        Assert.InRange(label.PointSize, 14.0f, 44.0f);
        foreach (Vector3 v in stage.RenderLayer.vertices)
        {
            Assert.InRange(v.x, box.xMin - 1.0f, box.xMax + 1.0f);
            Assert.InRange(v.y, box.yMin - 1.0f, box.yMax + 1.0f);
        }
    }

    /// <summary>A label that can't shrink breaks a word longer than its box between letters.</summary>
    [Fact]
    public void WrappingBreaksAWordWiderThanTheBox()
    {
        EngineLoop.Reset();
        FStage stage = Futile.GetStage("LabelTest");
        FLabel label = new FLabel(FLabel.Fonts.DimboBodyStroke, string.Empty);
        label.ClipAndWrap();
        label.AddSimpleConstraintX(200.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
        label.AddSimpleConstraintY(300.0f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
        stage.AddChild(label);
        EngineLoop.Step(0.02f);

        label.Text = "Unbelievably";
        EngineLoop.Step(0.02f);

        Assert.InRange(label.TextWidth, 100.0f, 200.0f);
        Assert.InRange(label.TextHeight, 100.0f, 200.0f);
    }

    /// <summary>A label of an SDF font has a shader again on the frame after its outline changes.</summary>
    [Fact]
    public void SdfLabelGetsAShaderBackAfterItsOutlineChanges()
    {
        EngineLoop.Reset();
        FStage stage = Futile.GetStage("LabelTest");
        Futile.AtlasManager.GetFontWithName(FLabel.Fonts.DimboBody);
        XmlDocument metrics = new XmlDocument();
        metrics.LoadXml("<Font name=\"Sdf\" size=\"64\" lineHeight=\"68\" ascent=\"50\" descent=\"14\" advance=\"30\" sdf=\"true\"/>");
        Dictionary<string, FFont> fonts = (Dictionary<string, FFont>)typeof(FAtlasManager).GetField("mFonts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Futile.AtlasManager);
        fonts["Sdf"] = new FFont(metrics.DocumentElement, Futile.AtlasManager.GetElementWithName("Fonts/Sdf", false));
        FLabel label = new FLabel("Sdf", "Outlined");
        stage.AddChild(label);
        EngineLoop.Step(0.02f);

        label.OutlineColor = Color.red;
        EngineLoop.Step(0.02f);

        Assert.NotNull(typeof(FQuadNode).GetField("mShader", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(label));
    }
}
