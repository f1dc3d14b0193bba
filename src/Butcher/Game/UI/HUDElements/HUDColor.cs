/*
 * Colours a set of UI graphics by the level band a value reaches, ignoring the index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Butcher.Game.UI.HUDElements {
	public class HUDColor : HUDValue {
		[Serializable]
		public class ColorLevel {
			public float level;
			public Color color;
		}

		[SerializeField]
		private ColorLevel[] levels;
		[SerializeField]
		private Graphic[] coloredGraphics;

		private void UpdateVal(float value) {
			ColorLevel threshold = FindThreshold(value);
			if (threshold != null) {
				for (int i = 0; i < coloredGraphics.Length; i++) {
					coloredGraphics[i].color = threshold.color;
				}
			}
		}

		/// <summary>
		/// Returns the last level, in array order, whose threshold the value reaches, so levels
		/// must be ascending to get the highest. With levels 0, 30 and 70, a value of 50 picks 30.
		/// A value below every level returns null and leaves the colours unchanged.
		/// </summary>
		public ColorLevel FindThreshold(float value) {
			ColorLevel thresholdReached = null;
			for (int i = 0; i < levels.Length; i++) {
				ColorLevel threshold = levels[i];
				if (value >= threshold.level) {
					thresholdReached = threshold;
				}
			}

			return thresholdReached;
		}

		public override void SetValue(int index, float value) {
			UpdateVal(value);
		}

		public override void SetValue(int index, string value) {
			float v;
			if (float.TryParse(value, out v)) {
				SetValue(index, v);
			}
		}
	}
}
