using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// A base for tests that start the game as the host does, each in a fresh save folder deleted
/// afterwards.
/// </summary>
public abstract class AppTest : IDisposable
{
	protected const float cFrame = 1.0f / 30.0f;

	private readonly string mDataPath = Path.Combine(Path.GetTempPath(), "AppTest" + Guid.NewGuid().ToString("N"));

	protected AppTest()
	{
		EngineLoop.Reset();
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", mDataPath);
		Screen.SetResolution(640, 960, false);
	}

	/// <summary>FApp on the scene and a second of frames: the main menu is up.</summary>
	protected static void StartGame()
	{
		new GameObject("App").AddComponent<FApp>();
		Run(1.0f);
	}

	protected static void Run(float seconds)
	{
		for (float t = 0; t < seconds; t += cFrame) EngineLoop.Step(cFrame);
	}

	/// <summary>A touch at a node's centre, lifted at once; then a second of frames.</summary>
	protected static void Tap(FNode node)
	{
		Vector2 centre = node.GetScreenRect().center;
		Input.QueueFrame(new Touch(0, centre, TouchPhase.Began));
		Input.QueueFrame(new Touch(0, centre, TouchPhase.Ended));
		Run(1.0f);
	}

	/// <summary>Every node of that name under root (root's own children first).</summary>
	protected static List<FNode> Named(FNode root, string name)
	{
		List<FNode> found = new List<FNode>();
		for (int i = 0; i < root.ChildCount; i++)
		{
			if (root.GetChildAt(i).Name == name) found.Add(root.GetChildAt(i));
			found.AddRange(Named(root.GetChildAt(i), name));
		}
		return found;
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		if (Directory.Exists(mDataPath)) Directory.Delete(mDataPath, true);
	}
}
