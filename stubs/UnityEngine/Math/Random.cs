// Stand-in for UnityEngine's Random (engine is not here): one System.Random with a fixed seed, so every run draws the same numbers.
using System;

namespace UnityEngine {
	public static class Random {
		public const int DefaultSeed = 12345;

		static System.Random generator = new System.Random(DefaultSeed);

		// Starts the sequence over from the given seed.
		public static void InitState(int seed) {
			generator = new System.Random(seed);
		}

		// 0..1, both ends included.
		public static float value {
			get { return (float)(generator.Next(0, 16777217) / 16777216.0); }
		}

		// min..max, both ends included.
		public static float Range(float min, float max) {
			return min + (max - min) * value;
		}

		// min..max-1; min when max <= min.
		public static int Range(int min, int max) {
			if (max <= min) {
				return min;
			}
			return min + (int)(generator.NextDouble() * ((long)max - min));
		}

		// A point inside the circle of radius 1 around the origin, spread evenly over its area.
		public static Vector2 insideUnitCircle {
			get {
				while (true) {
					float x = value * 2f - 1f;
					float y = value * 2f - 1f;
					if (x * x + y * y <= 1f) {
						return new Vector2(x, y);
					}
				}
			}
		}
	}
}
