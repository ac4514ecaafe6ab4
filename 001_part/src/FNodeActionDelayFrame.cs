using System;
using UnityEngine;

/// <summary>Waits for a number of frames after the one it began in.</summary>
public class FNodeActionDelayFrame : FNodeAction
{
	protected int mFrames;
	protected int mStartFrame;

	public FNodeActionDelayFrame(int frames)
	{
		mFrames = frames;
	}

	public override void Begin(FNode node)
	{
		base.Begin(node);
		mStartFrame = Time.frameCount;
	}

	public override bool Advance(float deltaTime)
	{
		return Time.frameCount - mStartFrame >= mFrames;
	}
}
