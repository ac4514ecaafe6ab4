using System;
using System.IO;

// Engine stand-in: the application's folders and life, as far as the scripts ask for them.
namespace UnityEngine
{
	public static class Application
	{
		/// <summary>
		/// The folder the game saves into: GAME_DATA_PATH if set, else a folder under the user's local data.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Game");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static bool isPlaying { get { return true; } }

		public static void Quit() { EngineLoop.QuitRequested = true; }

		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
	}
}
