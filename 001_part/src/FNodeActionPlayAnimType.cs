using System;
using System.Collections.Generic;

/// <summary>
/// Plays an animation of the figure (the first FGameObjectNode in the node's subtree) by its type ID
/// (FAnimDefManager.GetAnimTypeID, or an AnimTypes value), telling the responder, if any, of each tag
/// the animation reaches. With waitForCompletion the action lasts the animation's length (by the
/// node's anim speed), else it ends once the animation has started. A looping animation starts over
/// at its end and the action never ends (until the node's actions are stopped). A figure without
/// that animation plays nothing and the action ends at once.
/// </summary>
public class FNodeActionPlayAnimType : FNodeAction
{
	protected int mAnimType;
	protected bool mWaitForCompletion;
	protected IAnimTagResponder mResponder;
	protected bool mLoop;

	protected float mLength;
	protected List<FAnimTag> mTags;
	protected int mNextTag;
	protected float mElapsed;

	public FNodeActionPlayAnimType(AnimTypes animType, bool waitForCompletion = true, IAnimTagResponder responder = null, bool loop = false)
		: this((int)animType, waitForCompletion, responder, loop)
	{
	}

	public FNodeActionPlayAnimType(int animTypeID, bool waitForCompletion = true, IAnimTagResponder responder = null, bool loop = false)
	{
		mAnimType = animTypeID;
		mWaitForCompletion = waitForCompletion;
		mResponder = responder;
		mLoop = loop;
	}

	public override void Begin(FNode node)
	{
		base.Begin(node);
		mTags = null;
		mNextTag = 0;
		mElapsed = 0.0f;
		FGameObjectNode figure = node.FindNodeOfType<FGameObjectNode>();
		if (figure == null || figure.AnimDef == null || !figure.AnimDef.HasAnim(mAnimType)) return;
		figure.PlayingAnimType = mAnimType;
		mLength = figure.AnimDef.GetLength(mAnimType);
		mTags = figure.AnimDef.GetTags(mAnimType);
	}

	public override bool Advance(float deltaTime)
	{
		if (mTags == null) return true;
		mElapsed += deltaTime;
		while (true)
		{
			while (mNextTag < mTags.Count && mTags[mNextTag].Time <= mElapsed)
			{
				FAnimTag tag = mTags[mNextTag++];
				if (mResponder != null) mResponder.FireTag(tag);
			}
			if (!mLoop || mLength <= 0.0f || mElapsed < mLength) break;
			// Around again: the time past the end counts into the next round.
			mElapsed -= mLength;
			mNextTag = 0;
		}
		if (mLoop)
		{
			// A looping animation without length reaches its tags once a frame.
			if (mLength <= 0.0f) mNextTag = 0;
			return false;
		}
		return !mWaitForCompletion || mElapsed >= mLength;
	}
}
