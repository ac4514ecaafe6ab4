using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The touch dispatch (Futile.Touches): each frame it reads the engine's touches and hands them to the
/// touchable nodes (IFTouchable) of the stages.
/// </summary>
public class FTouchManager
{
	private readonly Dictionary<int, IFTouchable> mOwners = new Dictionary<int, IFTouchable>();
	private readonly Dictionary<int, Vector2> mLastPositions = new Dictionary<int, Vector2>();

	public void Update()
	{
		foreach (Touch engineTouch in Input.touches)
		{
			FTouch touch = new FTouch(engineTouch.fingerId, Futile.Screen.ScreenToGlobal(engineTouch.position), engineTouch.phase);
			Dispatch(touch);
		}
	}

	/// <summary>Hands one touch to its owner, or for a touch that begins, to the topmost node that takes it.</summary>
	public void Dispatch(FTouch touch)
	{
		IFTouchable owner;
		mOwners.TryGetValue(touch.FingerId, out owner);
		mLastPositions[touch.FingerId] = touch.Position;
		switch (touch.Phase)
		{
			case TouchPhase.Began:
				if (owner != null)
				{
					mOwners.Remove(touch.FingerId);
					owner.HandleTouchCanceled(touch);
				}
				IList<FStage> stages = Futile.Stages;
				for (int i = stages.Count - 1; i >= 0; i--)
				{
					IFTouchable taker = OfferTouch(stages[i], touch);
					if (taker != null)
					{
						mOwners[touch.FingerId] = taker;
						return;
					}
				}
				break;
			case TouchPhase.Moved:
			case TouchPhase.Stationary:
				if (owner != null) owner.HandleTouchMoved(touch);
				break;
			case TouchPhase.Ended:
				mOwners.Remove(touch.FingerId);
				if (owner != null) owner.HandleTouchEnded(touch);
				break;
			case TouchPhase.Canceled:
				mOwners.Remove(touch.FingerId);
				if (owner != null) owner.HandleTouchCanceled(touch);
				break;
		}
	}

	/// <summary>Offers the touch to node's subtree, topmost first; the node that took it, or null.</summary>
	private static IFTouchable OfferTouch(FNode node, FTouch touch)
	{
		if (!node.Visible || !node.OnStage) return null;
		if (ClipsTouches(node) && !node.GetLocalRect().Contains(node.GlobalToLocal(touch.Position))) return null;
		for (int i = node.ChildCount - 1; i >= 0; i--)
		{
			IFTouchable taker = OfferTouch(node.GetChildAt(i), touch);
			if (taker != null) return taker;
		}
		IFTouchable touchable = node as IFTouchable;
		if (touchable == null) return null;
		Rect rect = node.GetLocalRect();
		if (!rect.Contains(node.GlobalToLocal(touch.Position))) return null;
		return touchable.HandleTouchBegan(touch) ? touchable : null;
	}

	/// <summary>A scroll view set to clip: no touch outside its rect reaches it or its content.</summary>
	private static bool ClipsTouches(FNode node)
	{
		FScrollNode scroll = node as FScrollNode;
		if (scroll != null) return scroll.ClipToExtents;
		FUIScrollList list = node as FUIScrollList;
		return list != null && list.ClipToExtents;
	}

	/// <summary>A node left the stage: the touches it owned are cancelled.</summary>
	public void HandleNodeRemoved(FNode node)
	{
		IFTouchable touchable = node as IFTouchable;
		if (touchable == null) return;
		foreach (KeyValuePair<int, IFTouchable> pair in new List<KeyValuePair<int, IFTouchable>>(mOwners))
		{
			if (pair.Value == touchable)
			{
				mOwners.Remove(pair.Key);
				touchable.HandleTouchCanceled(new FTouch(pair.Key, mLastPositions[pair.Key], TouchPhase.Canceled));
			}
		}
	}
}
