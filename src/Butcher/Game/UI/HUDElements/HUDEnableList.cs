/*
 * Keeps at most one child element active. A new index zeroes the previous child first, and an
 * out-of-range index only clears the selection.
 */
using UnityEngine;

namespace Butcher.Game.UI.HUDElements {
	public class HUDEnableList : HUDValue {
		public HUDValue[] values;

		private int enabledElement = -1;

		private void OnHUDDisable() {
			enabledElement = -1;
			for (int i = 0; i < values.Length; i++) {
				values[i].SetValue(i, 0);
			}
		}
            
		public override void SetValue(int index, float value) {
			if (enabledElement >= 0 && values[enabledElement]) {
				values[enabledElement].SetValue(enabledElement, 0);
			}
			if (index < 0 || index >= values.Length) {
				enabledElement = -1;
				return;
			}
			if (values[index] != null) {
				// Each child receives its own position as the index. The string form parses to an
				// int value.
				values[index].SetValue(index, value);
			}
			enabledElement = index;
		}

		public override void SetValue(int index, string value) {
			int v;
			if (int.TryParse(value, out v)) {
				SetValue(index, v);
			}
		}
	}
}
