/*
 * Bar that sets its RectTransform width in proportion to a value, ignoring the index.
 */
using UnityEngine;

namespace Butcher.Game.UI.HUDElements {
	public class HUDBarValue : HUDValue {
		public int maxValue = 100;

		private RectTransform rectTransform;
		public int alwaysAdd;

		private int maxSize;
            
		void Awake() {
			rectTransform = GetComponent<RectTransform>();
			maxSize = (int) rectTransform.sizeDelta.x - alwaysAdd;
		}

		private void UpdateVal(float value) {
			// Width is clamp(round(maxSize * value / maxValue), 0, maxSize) + alwaysAdd. With a
			// starting width of 210, alwaysAdd 10 and maxValue 100, a value of 50 gives 110, and a
			// value of 150 clamps to 210.
			rectTransform.sizeDelta = new Vector2(Mathf.Clamp(Mathf.RoundToInt(maxSize * value / maxValue), 0, maxSize) + alwaysAdd, rectTransform.sizeDelta.y);
		}

		public override void SetValue(int index, float value) {
			UpdateVal(value);
		}

		public override void SetValue(int index, string value) {
			int v;
			if (int.TryParse(value, out v)) {
				UpdateVal(v);
			}
		}
	}
}
