using System;
using UnityEngine;

/// <summary>
/// A touch as the framework hands it to nodes: its position in stage space (origin at the screen
/// centre, y up), its phase and the finger it belongs to.
/// </summary>
public class FTouch
{
	public int FingerId;
	public Vector2 Position;
	public TouchPhase Phase;

	public FTouch(int fingerId, Vector2 position, TouchPhase phase)
	{
		FingerId = fingerId;
		Position = position;
		Phase = phase;
	}
}
