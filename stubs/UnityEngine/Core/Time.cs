// Stand-in for UnityEngine.Time (the engine is not here): every frame is a fixed 1/60 s, so every run repeats exactly.
namespace UnityEngine {
	public static class Time {
		internal const float FrameLength = 1f / 60f;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float fixedDeltaTime { get; set; }
		public static float maximumDeltaTime { get; set; }
		public static float timeScale { get; set; }
		public static int frameCount { get; private set; }

		static Time() {
			Reset();
		}

		internal static void Reset() {
			time = deltaTime = unscaledDeltaTime = 0;
			fixedDeltaTime = FrameLength;
			maximumDeltaTime = 1f / 3f;
			timeScale = 1;
			frameCount = 0;
		}

		internal static void BeginFrame() {
			frameCount++;
			unscaledDeltaTime = FrameLength;
			deltaTime = FrameLength * timeScale;
			time += deltaTime;
		}
	}
}
