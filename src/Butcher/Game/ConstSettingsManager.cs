/*
 * Scene component that publishes itself as a static instance in Awake and loads Config there. Its
 * static helpers derive blood colours and map the saved story difficulty to a multiplier. Main and
 * GetBloodColor read that instance, so Awake must have run first.
 */
using UnityEngine;

namespace Butcher.Game {
	public class ConstSettingsManager : MonoBehaviour {
		private static ConstSettingsManager instance;

		[SerializeField]
		public float levelRestartTime = 1f;

		[SerializeField]
		public float dropDestroyTime = 6f;

		private ConstSettingsManager() {
		}

		public static ConstSettingsManager Main {
			get { return instance; }
		}

		[SerializeField]
		private Color startBloodColor = Color.white;

		[SerializeField]
		private Color endBloodColor = Color.white;

		/// <summary>
		/// Scales each channel to 60% and alpha to 50%, truncating: (200, 100, 50, 255) becomes
		/// (120, 60, 30, 127).
		/// </summary>
		public static Color32 GetStainBloodColor(Color32 c) {
			return new Color32((byte) (c.r*0.6f), (byte)(c.g*0.6f), (byte)(c.b*0.6f), (byte)(c.a * 0.5f));
		}

		public static Color32 GetBloodColor() {
			return Color.Lerp(instance.startBloodColor, instance.endBloodColor, Random.value);
		}

		public static float GetDifficultyMultiplier() {
			switch (SaveGame.saveData.storyDifficulty) {
				case Difficulty.HARD: return 1.5f;
				case Difficulty.HARDER: return 1f;
				case Difficulty.THE_HARDEST: return 1f;
				case Difficulty.IMPOSSIBLE: return 0.5f;
				default: return 1f;
			}
		}
		
		void Awake() {
			instance = this;

			Config.Load();
		}
	}
}
