// Stand-in for UnityEngine's QualitySettings, RenderSettings, Profiler and Display (the engine is not here): settings kept as set,
// memory figures from the runtime, and the one display there is.
using System;

namespace UnityEngine {
	public static class QualitySettings {
		// 0: frames are not synchronised with the screen.
		public static int vSyncCount = 1;
	}

	public static class RenderSettings {
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
	}

	// Memory in bytes, as the .NET runtime reports it.
	public static class Profiler {
		public static long GetTotalAllocatedMemory() {
			// This counts only the .NET managed heap, unlike Unity, which reports the memory that
			// the engine itself has allocated.
			return GC.GetTotalMemory(false);
		}

		public static long GetTotalReservedMemory() {
			return Math.Max(GetTotalAllocatedMemory(), System.Diagnostics.Process.GetCurrentProcess().PrivateMemorySize64);
		}

		public static long GetTotalUnusedReservedMemory() {
			return GetTotalReservedMemory() - GetTotalAllocatedMemory();
		}
	}

	public class Display {
		static readonly Display mainDisplay = new Display();

		Display() {
		}

		public static Display[] displays {
			get { return new[] { mainDisplay }; }
		}

		public static Display main {
			get { return mainDisplay; }
		}
	}
}
