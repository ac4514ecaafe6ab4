using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The root of a node tree (Futile.GetStage names them). It is always on stage; each frame it redraws
/// its tree, and when the screen changes it lays the tree out again.
/// </summary>
public class FStage : FNode
{
	private bool mQuadsChanged = true;
	private readonly FRenderLayerSpriteAtlas mRenderLayer = new FRenderLayerSpriteAtlas();

	/// <summary>The arrays the stage's quad nodes fill (nothing draws them).</summary>
	public FRenderLayerSpriteAtlas RenderLayer { get { return mRenderLayer; } }

	public FStage(string name) : base(name)
	{
		mStage = this;
		mOnStage = true;
	}

	/// <summary>A quad node's count of quads changed (or the tree changed): depths are redone on the next redraw.</summary>
	public void HandleQuadsChanged()
	{
		mQuadsChanged = true;
	}

	/// <summary>A stage covers the screen: the screen's rect in the stage's space.</summary>
	public override Rect GetLocalRect()
	{
		FScreen screen = Futile.Screen;
		Vector2 bottomLeft = GlobalToLocal(new Vector2(-screen.HalfWidth, -screen.HalfHeight));
		Vector2 topRight = GlobalToLocal(new Vector2(screen.HalfWidth, screen.HalfHeight));
		return new Rect(Mathf.Min(bottomLeft.x, topRight.x), Mathf.Min(bottomLeft.y, topRight.y), Mathf.Abs(topRight.x - bottomLeft.x), Mathf.Abs(topRight.y - bottomLeft.y));
	}

	/// <summary>Redraws the tree, with a depth update when quads changed since the last frame.</summary>
	public void Update()
	{
		bool updateDepth = mQuadsChanged;
		mQuadsChanged = false;
		// The quad nodes take their slots again on a depth update.
		if (updateDepth) mRenderLayer.Clear();
		Redraw(false, updateDepth);
	}
}
