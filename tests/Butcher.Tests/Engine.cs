using System;
using System.IO;
using UnityEngine;
using Xunit;

// The tests share the engine's static state (the scene, the clock, singletons): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Butcher.Tests {
	/// <summary>A fresh engine for each test: empty scene, clock at zero, a new persistent data folder.</summary>
	public abstract class EngineTest : IDisposable {
		protected readonly string dataPath;

		protected EngineTest() {
			Host.Reset();
			UnityEngine.Random.InitState(UnityEngine.Random.DefaultSeed);
			dataPath = Path.Combine(Path.GetTempPath(), "butcher-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dataPath);
			Environment.SetEnvironmentVariable(Application.PersistentDataVariable, dataPath);
		}

		protected static void Frames(int count) {
			for (int i = 0; i < count; i++) Host.Step();
		}

		public void Dispose() {
			Host.Reset();
			try {
				Directory.Delete(dataPath, true);
			} catch (IOException) {
			}
		}
	}
}
