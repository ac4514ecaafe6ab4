using System;

/// <summary>
/// What a node implements to take touches (the touch dispatch, FTouchManager, looks for it). A touch
/// that begins is offered to the touchable nodes under its point, topmost first (last stage, last
/// child first), that are on stage, visible with their containers, and whose GetLocalRect holds the
/// point; the first whose HandleTouchBegan returns true owns the touch, and no other node sees it. The
/// owner then gets HandleTouchMoved for each move and HandleTouchEnded when it lifts (wherever it
/// lifts: the owner checks the point if it cares), or HandleTouchCanceled when the touch is cancelled
/// or the owner leaves the stage first.
/// </summary>
public interface IFTouchable
{
	bool HandleTouchBegan(FTouch touch);
	void HandleTouchMoved(FTouch touch);
	void HandleTouchEnded(FTouch touch);
	void HandleTouchCanceled(FTouch touch);
}
