// Stand-in for UnityEngine.Debug (the engine is not here): logs go to standard output and standard error; drawing does nothing.
using System;

namespace UnityEngine {
	public static class Debug {
		public static void Log(object message) {
			Console.Out.WriteLine(message);
		}

		/// <summary>
		/// Drops context, which Unity uses to point at the object.
		/// </summary>
		public static void Log(object message, Object context) {
			Log(message);
		}

		public static void LogWarning(object message) {
			Console.Error.WriteLine("Warning: " + message);
		}

		public static void LogWarning(object message, Object context) {
			LogWarning(message);
		}

		public static void LogError(object message) {
			Console.Error.WriteLine("Error: " + message);
		}

		public static void LogError(object message, Object context) {
			LogError(message);
		}

		public static void LogException(Exception exception) {
			Console.Error.WriteLine("Exception: " + exception);
		}

		public static void DrawLine(Vector3 start, Vector3 end) {
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color) {
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) {
		}

		public static void DrawRay(Vector3 start, Vector3 dir) {
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color) {
		}
	}
}
