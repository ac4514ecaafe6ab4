using System;
using UnityEngine;

/// <summary>
/// A timed step a node runs (FNode.AddAction): begun on the node, advanced each frame by the frame's
/// time until it reports that it has finished.
/// </summary>
public abstract class FNodeAction
{
	protected FNode mNode;
	protected bool mStopped;

	/// <summary>Starts the action on the node (again, when a repeat runs it once more).</summary>
	public virtual void Begin(FNode node)
	{
		mNode = node;
		mStopped = false;
	}

	/// <summary>Advances the action by deltaTime seconds; true when it has finished.</summary>
	public abstract bool Advance(float deltaTime);

	/// <summary>The node's actions were stopped (FNode.StopAllActions) before this one finished.</summary>
	public virtual void Stop()
	{
		mStopped = true;
	}
}
