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
///   dotnet run --project host -- [StartClass] [--seconds N] [--fps N]
/// </summary>
public static class Program
{
	private const string cDefaultStartClass = "FApp";

	private static readonly Dictionary<string, Action<string[]>> sCommands = new Dictionary<string, Action<string[]>>();
	private static readonly BlockingCollection<string> sInput = new BlockingCollection<string>();
	private static readonly Stopwatch sClock = new Stopwatch();
	private static double sWaitUntil;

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
			if (now >= sWaitUntil && !RunNextCommand() && seconds < 0) break;
			EngineLoop.Step((float)(now - last));
			last = now;
			Thread.Sleep(Math.Max(1, 1000 / fps));
		}
		return 0;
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
