using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The framework's engine object. Futile.Instance is a behaviour on its own GameObject, made on first
/// use (and again after the engine destroyed it); its Update runs each frame, in this order: the
/// screen's size check (SignalOrientationChange and a relayout of the stages on a change), the touch
/// dispatch, SignalUpdate, the node actions, the stages' redraw, then the disposes of the frame.
/// </summary>
public class Futile : MonoBehaviour
{
	private static Futile sInstance;

	private readonly FScreen mScreen = new FScreen();
	private readonly FTouchManager mTouchManager = new FTouchManager();
	private readonly List<FStage> mStages = new List<FStage>();
	private readonly List<FNode> mActionNodes = new List<FNode>();
	private readonly List<FNode> mDelayedDisposes = new List<FNode>();

	/// <summary>Raised once a frame, after the touches are dispatched and before the stages redraw.</summary>
	public event Action SignalUpdate;

	public static Futile Instance
	{
		get
		{
			if (sInstance == null)
			{
				GameObject gameObject = new GameObject("Futile");
				sInstance = gameObject.AddComponent<Futile>();
			}
			return sInstance;
		}
	}

	public static FScreen Screen { get { return Instance.mScreen; } }

	public static FAtlasManager AtlasManager { get { return FAtlasManager.Instance; } }

	public static FTouchManager Touches { get { return Instance.mTouchManager; } }

	/// <summary>The stage of that name, made (on top of the others) on first use.</summary>
	public static FStage GetStage(string name)
	{
		Futile futile = Instance;
		foreach (FStage stage in futile.mStages)
		{
			if (stage.Name == name) return stage;
		}
		FStage added = new FStage(name);
		futile.mStages.Add(added);
		return added;
	}

	/// <summary>The stages, bottom first.</summary>
	public static IList<FStage> Stages { get { return Instance.mStages.AsReadOnly(); } }

	/// <summary>A node with actions, advanced each frame while it has actions and is on a stage.</summary>
	public static void RegisterActionNode(FNode node)
	{
		List<FNode> nodes = Instance.mActionNodes;
		if (!nodes.Contains(node)) nodes.Add(node);
	}

	/// <summary>The node's DelayedDispose runs at the end of this frame.</summary>
	public static void QueueDelayedDispose(FNode node)
	{
		Instance.mDelayedDisposes.Add(node);
	}

	private void Update()
	{
		if (mScreen.CheckSize())
		{
			foreach (FStage stage in mStages.ToArray()) stage.HandleResize();
		}

		mTouchManager.Update();

		if (SignalUpdate != null) SignalUpdate();

		foreach (FNode node in mActionNodes.ToArray())
		{
			if (node.OnStage && node.HasActions) node.AdvanceActions(Time.deltaTime);
			else mActionNodes.Remove(node);
		}

		foreach (FStage stage in mStages.ToArray()) stage.Update();

		FNode[] disposes = mDelayedDisposes.ToArray();
		mDelayedDisposes.Clear();
		foreach (FNode node in disposes) node.DelayedDispose();
	}
}
