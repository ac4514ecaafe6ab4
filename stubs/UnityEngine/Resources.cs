using System;
using System.IO;

// Engine stand-in: loads the game's data files from the Resources folder beside the program.
namespace UnityEngine
{
	public static class Resources
	{
		public static string RootPath = Path.Combine(AppContext.BaseDirectory, "Resources");

		/// <summary>
		/// Loads the file at path (relative to Resources, without its extension); null where there is none.
		/// </summary>
		public static Object Load(string path)
		{
			string folder = Path.GetDirectoryName(Path.Combine(RootPath, path));
			string fileName = Path.GetFileName(path);
			if (!Directory.Exists(folder)) return null;
			foreach (string file in Directory.GetFiles(folder, fileName + ".*"))
			{
				if (Path.GetFileNameWithoutExtension(file) == fileName)
				{
					return new TextAsset(fileName, File.ReadAllBytes(file));
				}
			}
			return null;
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path) as T;
		}

		/// <summary>Nothing is held beyond its users, so there is nothing to unload.</summary>
		public static void UnloadUnusedAssets() { }
	}
}
