// Stand-in for UnityEngine.Application (the engine is not here): the data folders and Quit.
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
			get { return false; }
		}

		public static RuntimePlatform platform {
			get { return RuntimePlatform.LinuxPlayer; }
		}

		public static void Quit() {
			Host.QuitRequested = true;
		}
	}
}
