// Stand-in for UnityEngine.Application (the engine is not here): the data folders, the platform (a player, or Unity's editor under the
// start's option --editor) and Quit.
using System;
using System.IO;

namespace UnityEngine {
	public enum RuntimePlatform {
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		LinuxPlayer = 13
	}

	public static class Application {
		/// <summary>The environment variable that points persistentDataPath elsewhere (tests and tries use a fresh folder).</summary>
		public const string PersistentDataVariable = "BUTCHER_DATA_PATH";

		public static int targetFrameRate = -1;

		/// <summary>Set by the start's option --editor: the game runs as in Unity's editor (isEditor, an editor platform).</summary>
		public static bool runsInEditor;

		public static string streamingAssetsPath {
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets"); }
		}

		public static string persistentDataPath {
			get {
				string path = Environment.GetEnvironmentVariable(PersistentDataVariable);
				if (string.IsNullOrEmpty(path)) {
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config/Butcher");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static bool isEditor {
			get { return runsInEditor; }
		}

		public static RuntimePlatform platform {
			get { return runsInEditor ? RuntimePlatform.WindowsEditor : RuntimePlatform.LinuxPlayer; }
		}

		public static void Quit() {
			Host.QuitRequested = true;
		}
	}
}
