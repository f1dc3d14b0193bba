using System;
using System.IO;
using System.Reflection;
using Butcher.Game;
using Butcher.Game.Cutscenes;
using Butcher.Game.Level;
using UnityShared.Input;
using UnityEngine;
using Xunit;

// The tests share the engine's static state (the scene, the clock, singletons): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Butcher.Tests {
	/// <summary>A fresh engine for each test: empty scene, clock at zero, a new persistent data folder.</summary>
	public abstract class EngineTest : IDisposable {
		protected readonly string dataPath;

		protected EngineTest() {
			// The scene and clock are cleared here and again in Dispose.
			Host.Reset();
			// These types keep static state for the whole process; a new type that does so must be
			// added here, or it leaks between tests.
			ResetStatics(typeof(MusicSystem), typeof(GameInput), typeof(Cutscene), typeof(LevelIO));
			// The same seed for every test, so random draws repeat from run to run.
			UnityEngine.Random.InitState(UnityEngine.Random.DefaultSeed);
			dataPath = Path.Combine(Path.GetTempPath(), "butcher-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dataPath);
			// The engine reads the persistent data folder from this variable.
			Environment.SetEnvironmentVariable(Application.PersistentDataVariable, dataPath);
		}

		/// <summary>Puts the static state that the game keeps for the whole process back to its first value, as in a new process.</summary>
		static void ResetStatics(params Type[] types) {
			foreach (Type t in types) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) {
					// Constants are skipped, since SetValue cannot write a literal field. Fields
					// go to zero or null first, so any field the initializer leaves alone starts
					// as in a new process.
					if (!f.IsLiteral) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
				}
				// Rerunning the static initializer then gives the fields it sets their first
				// values again.
				if (t.TypeInitializer != null) t.TypeInitializer.Invoke(null, null);
			}
		}

		protected static void Frames(int count) {
			for (int i = 0; i < count; i++) Host.Step();
		}

		protected static void Tap(KeyCode key) {
			Input.SetKey(key, true);
			// The key is held for two frames, then released for one.
			Frames(2);
			Input.SetKey(key, false);
			Frames(1);
		}

		/// <summary>From the main menu, a new game at that difficulty: the game intro skipped, the level browser's intermission, then gate1.</summary>
		protected static void NewGame(string difficulty) {
			Input.Click("NEW GAME");
			Frames(2);
			Input.Click(difficulty);
			Frames(30);
			Tap(KeyCode.Return);
			Frames(300);
		}

		public void Dispose() {
			Host.Reset();
			try {
				// A folder that cannot be deleted (a file still open) is left behind, so the test
				// does not fail over it.
				Directory.Delete(dataPath, true);
			} catch (IOException) {
			}
		}
	}
}
