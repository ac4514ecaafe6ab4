using System;
using UnityEngine;

/// <summary>
/// The screen as the framework sees it (Futile.Screen): the engine's screen size in points (one point a
/// pixel), with the stage's origin at its centre and y up.
/// </summary>
public class FScreen
{
	/// <summary>The screen the layouts are designed for; FNode.ScaleControls scale from it.</summary>
	public const float cDesignWidth = 640.0f;
	public const float cDesignHeight = 960.0f;

	/// <summary>Long side over short side from which a screen counts as widescreen (16:9 phones, not 3:2 or 4:3).</summary>
	public const float cWidescreenAspect = 1.7f;

	private int mWidth;
	private int mHeight;

	/// <summary>Raised when the engine's screen changes size (the device turned or the window resized), before the stages lay out again.</summary>
	public event Action SignalOrientationChange;

	public FScreen()
	{
		mWidth = UnityEngine.Screen.width;
		mHeight = UnityEngine.Screen.height;
	}

	public float Width { get { return mWidth; } }
	public float Height { get { return mHeight; } }
	public float HalfWidth { get { return mWidth * 0.5f; } }
	public float HalfHeight { get { return mHeight * 0.5f; } }

	public bool IsWidescreen()
	{
		float longSide = Mathf.Max(mWidth, mHeight);
		float shortSide = Mathf.Max(1, Mathf.Min(mWidth, mHeight));
		return longSide / shortSide >= cWidescreenAspect;
	}

	/// <summary>How much the design screen is scaled to fit this one (1 on the design screen).</summary>
	public float LayoutScale
	{
		get { return Mathf.Min(mWidth / cDesignWidth, mHeight / cDesignHeight); }
	}

	/// <summary>The factor a constraint's size and offset are multiplied by (see FNode.ScaleControls).</summary>
	public float GetLayoutScale(FNode.ScaleControls scaleControl)
	{
		float scale = LayoutScale;
		switch (scaleControl)
		{
			case FNode.ScaleControls.SizeAndPosition:
			case FNode.ScaleControls.Edges:
			case FNode.ScaleControls.Proportionally:
			case FNode.ScaleControls.SetGraphicWidth:
				return scale;
			case FNode.ScaleControls.InsideLimitsWhenScalingUp:
				return Mathf.Min(scale, 1.0f);
			case FNode.ScaleControls.IntScaleAndFloat:
				return scale >= 1.0f ? Mathf.Floor(scale) : scale;
			default:
				return 1.0f;
		}
	}

	/// <summary>A stage point in screen pixels (origin bottom-left, y up, as the engine's touches).</summary>
	public Vector2 GlobalToScreen(Vector2 global)
	{
		return new Vector2(global.x + HalfWidth, global.y + HalfHeight);
	}

	public Vector2 ScreenToGlobal(Vector2 screen)
	{
		return new Vector2(screen.x - HalfWidth, screen.y - HalfHeight);
	}

	/// <summary>Takes the engine's screen size; true (after SignalOrientationChange) when it changed.</summary>
	public bool CheckSize()
	{
		if (UnityEngine.Screen.width == mWidth && UnityEngine.Screen.height == mHeight) return false;
		mWidth = UnityEngine.Screen.width;
		mHeight = UnityEngine.Screen.height;
		if (SignalOrientationChange != null) SignalOrientationChange();
		return true;
	}
}
