using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The game's log: each message goes to the engine console and to a log file under
/// Application.persistentDataPath, which a bug report attaches. The file starts afresh with each
/// run. Handlers may rewrite a message before it is written, once for the console and once for
/// the file (FWorld prefixes the file's lines with its update number).
/// </summary>
public static class FLog
{
	public delegate void UpdateLogHandler(ref string text, bool forUnityConsole);

	private const string cLogFilename = "Log.txt";

	private static readonly object sLock = new object();
	private static List<UpdateLogHandler> sUpdateLogHandlers = new List<UpdateLogHandler>();
	private static bool sFileStarted = false;

	private static string LogFilePath
	{
		get
		{
			return Path.Combine(Application.persistentDataPath, cLogFilename);
		}
	}

	public static void AddUpdateLogHandler(UpdateLogHandler handler)
	{
		lock (sLock)
		{
			sUpdateLogHandlers.Add(handler);
		}
	}

	public static void RemoveUpdateLogHandler(UpdateLogHandler handler)
	{
		lock (sLock)
		{
			sUpdateLogHandlers.Remove(handler);
		}
	}

	/// <summary>
	/// Adds the log file to the list when there is one (the files sent with a bug report).
	/// </summary>
	public static void AddFilenameList(List<string> filenames)
	{
		lock (sLock)
		{
			string path = LogFilePath;
			if (File.Exists(path) && !filenames.Contains(path))
			{
				filenames.Add(path);
			}
		}
	}

	public static void Log(string text)
	{
		Write(text, false);
	}

	public static void LogWarning(string text)
	{
		Write(text, true);
	}

	private static void Write(string text, bool warning)
	{
		string consoleText = text;
		string fileText = text;
		lock (sLock)
		{
			foreach (UpdateLogHandler handler in sUpdateLogHandlers.ToArray())
			{
				handler(ref consoleText, true);
				handler(ref fileText, false);
			}
		}

		if (warning)
		{
			Debug.LogWarning(consoleText);
		}
		else
		{
			Debug.Log(consoleText);
		}

		string line = DateTime.Now.ToString("HH:mm:ss.fff") + (warning ? " Warning: " : " ") + fileText + Environment.NewLine;
		lock (sLock)
		{
			try
			{
				if (sFileStarted)
				{
					File.AppendAllText(LogFilePath, line);
				}
				else
				{
					File.WriteAllText(LogFilePath, line);
					sFileStarted = true;
				}
			}
			catch (IOException e)
			{
				Debug.LogWarning("FLog: cannot write the log file: " + e.Message);
			}
		}
	}
}
