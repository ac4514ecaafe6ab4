// Replacement of the tween library, written from its callers: how a repeating tween starts each iteration.

/// <summary>
/// RestartFromBeginning jumps back to the start value each iteration; PingPong runs every other
/// iteration backwards, from the end value to the start value.
/// </summary>
public enum GoLoopType
{
	RestartFromBeginning,
	PingPong
}
