using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

/// <summary>
/// The host example: does the engine's part of a run. It puts the start class on the scene's object,
/// steps frames in real time, and reads commands typed on standard input (or from a file), one a line.
/// Debug.Log prints to standard output. It ends when the game calls Application.Quit, on `quit`, at
/// end of input, or after the time given with --seconds.
///
/// Commands: `wait SECONDS`, `quit`, `screen` (prints every visible node), and the input commands
/// `tap X Y`, `drag X1 Y1 X2 Y2` and `size W H` (the device turned or resized), each followed by the
/// screen print once the frames it takes have run. Points are screen pixels from the bottom-left
/// corner, y up, as the print shows them. What the device sends: `back` (the back key, then the
/// print), `pause` and `resume` (to the background and back), `send OBJECT METHOD [ARGUMENT]` (the
/// platform's message to an object of the scene, on the next frame; not to the billing callback's).
///
///   dotnet run --project host -- [StartClass] [--seconds N] [--fps N]
/// </summary>
public static class Program
{
	private const string cDefaultStartClass = "FApp";
	/// <summary>The billing callback's scene object, which `send` does not reach.</summary>
	private const string cBillingCallbackObject = "zFYodo1PayCallback";

	private static readonly Dictionary<string, Action<string[]>> sCommands = new Dictionary<string, Action<string[]>>();
	private static readonly BlockingCollection<string> sInput = new BlockingCollection<string>();
	private static readonly Stopwatch sClock = new Stopwatch();
	private static double sWaitUntil;
	private static bool sPrintPending;

	/// <summary>Frames of a drag between its first and last touch.</summary>
	private const int cDragMoves = 8;

	public static int Main(string[] args)
	{
		string startClass = cDefaultStartClass;
		double seconds = -1;
		int fps = 60;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--seconds") seconds = double.Parse(args[++i], CultureInfo.InvariantCulture);
			else if (args[i] == "--fps") fps = int.Parse(args[++i], CultureInfo.InvariantCulture);
			else startClass = args[i];
		}

		Type type = typeof(MonoBehaviour).Assembly.GetType(startClass);
		if (type == null || !typeof(MonoBehaviour).IsAssignableFrom(type))
		{
			Console.Error.WriteLine("host: no start class " + startClass + " (a MonoBehaviour of the game)");
			return 2;
		}

		sCommands["quit"] = words => Application.Quit();
		sCommands["wait"] = words => sWaitUntil = sClock.Elapsed.TotalSeconds + double.Parse(words[1], CultureInfo.InvariantCulture);
		sCommands["screen"] = words => PrintScreen();
		sCommands["tap"] = words =>
		{
			Vector2 point = ReadPoint(words, 1);
			Input.QueueFrame(new Touch(0, point, TouchPhase.Began));
			Input.QueueFrame(new Touch(0, point, TouchPhase.Ended));
			sPrintPending = true;
		};
		sCommands["drag"] = words =>
		{
			Vector2 from = ReadPoint(words, 1);
			Vector2 to = ReadPoint(words, 3);
			Input.QueueFrame(new Touch(0, from, TouchPhase.Began));
			for (int i = 1; i <= cDragMoves; i++) Input.QueueFrame(new Touch(0, Vector2.Lerp(from, to, i / (float)cDragMoves), TouchPhase.Moved));
			Input.QueueFrame(new Touch(0, to, TouchPhase.Ended));
			sPrintPending = true;
		};
		sCommands["size"] = words =>
		{
			Screen.SetResolution(int.Parse(words[1], CultureInfo.InvariantCulture), int.Parse(words[2], CultureInfo.InvariantCulture), false);
			sPrintPending = true;
		};

		sCommands["back"] = words =>
		{
			Input.QueueKey(KeyCode.Escape);
			sPrintPending = true;
		};
		sCommands["pause"] = words => EngineLoop.Pause(true);
		sCommands["resume"] = words => EngineLoop.Pause(false);
		sCommands["send"] = words =>
		{
			string objectName = words[1], method = words[2];
			// A payment's answer comes only from the billing stand-in, which answers unpaid.
			if (objectName == cBillingCallbackObject)
			{
				Console.WriteLine("host: send does not reach " + objectName + ": billing answers come only from the store");
				return;
			}
			EngineLoop.Post(() =>
			{
				GameObject target = GameObject.Find(objectName);
				if (target == null) Console.WriteLine("host: no object " + objectName);
				else if (words.Length > 3) target.SendMessage(method, string.Join(" ", words, 3, words.Length - 3));
				else target.SendMessage(method);
			});
		};

		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = Console.In.ReadLine()) != null) sInput.Add(line);
			sInput.CompleteAdding();
		});
		reader.IsBackground = true;
		reader.Start();

		new GameObject(startClass).AddComponent(type);

		sClock.Start();
		double last = 0;
		while (!EngineLoop.QuitRequested)
		{
			double now = sClock.Elapsed.TotalSeconds;
			if (seconds >= 0 && now >= seconds) break;
			if (now >= sWaitUntil && !sPrintPending && !RunNextCommand() && seconds < 0) break;
			EngineLoop.Step((float)(now - last));
			last = now;
			// An input command's print waits until the frames it queued have run.
			if (sPrintPending && Input.QueuedFrames == 0)
			{
				sPrintPending = false;
				PrintScreen();
			}
			Thread.Sleep(Math.Max(1, 1000 / fps));
		}
		return 0;
	}

	private static Vector2 ReadPoint(string[] words, int index)
	{
		return new Vector2(float.Parse(words[index], CultureInfo.InvariantCulture), float.Parse(words[index + 1], CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Prints every visible node of the stages, bottom stage first, indented by depth: its type, name,
	/// rectangle in screen pixels (x, y of the bottom-left corner, width x height), what it shows and
	/// its alpha when it is see-through.
	/// </summary>
	private static void PrintScreen()
	{
		Console.WriteLine("screen " + Screen.width + "x" + Screen.height + " (pixels from the bottom-left, y up)");
		foreach (FStage stage in Futile.Stages) PrintNode(stage, 1);
	}

	private static void PrintNode(FNode node, int depth)
	{
		if (!node.Visible || node.Alpha <= 0.0f) return;
		Rect rect = node.GetScreenRect();
		string line = new string(' ', depth * 2) + node.GetType().Name + " \"" + node.Name + "\" "
			+ string.Format(CultureInfo.InvariantCulture, "[{0:0.#},{1:0.#} {2:0.#}x{3:0.#}]", rect.x, rect.y, rect.width, rect.height);
		string description = node.Describe();
		if (description != null) line += " " + description;
		if (node.Alpha < 1.0f) line += string.Format(CultureInfo.InvariantCulture, " alpha {0:0.##}", node.Alpha);
		Console.WriteLine(line);
		for (int i = 0; i < node.ChildCount; i++) PrintNode(node.GetChildAt(i), depth + 1);
	}

	/// <summary>Runs the next command typed, if one is there; false once input has ended.</summary>
	private static bool RunNextCommand()
	{
		string line;
		if (!sInput.TryTake(out line)) return !sInput.IsCompleted;
		string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return true;
		Action<string[]> command;
		if (!sCommands.TryGetValue(words[0], out command))
		{
			Console.WriteLine("host: unknown command " + words[0] + " (" + string.Join(", ", sCommands.Keys) + ")");
			return true;
		}
		try
		{
			command(words);
		}
		catch (Exception e)
		{
			Console.WriteLine("host: " + line + ": " + e.Message);
		}
		return true;
	}
}
