/*
 * Named HUD that registers itself in a static lookup and routes values to HUDValue elements by
 * field name. Awake merges every entry sharing a field name into one list, so an update reaches
 * all of them. Enable and Disable toggle the object and message every value element. HideAll hides
 * every registered HUD, and RestoreAll brings back only those not disabled.
 */
using System;
using System.Collections.Generic;
using Butcher.Game.UI.HUDElements;
using UnityEngine;

namespace Butcher.Game.UI {
	public class HUD : MonoBehaviour {
		[Serializable]
		public class HUDEntry {
			public string fieldName;
			public HUDValue[] values;
		}

		public string hudName = "default";
		public bool initEnabled = true;
		public HUDEntry[] entries;
		private Dictionary<string, List<HUDValue> > entriesMap = new Dictionary<string, List<HUDValue>>();

		public HUDMessages messageBox;
		public HUDMessages largeMessageBox;

		[SerializeField]
		private HUDFace face;

		/// <summary>
		/// Keyed by hudName. A later HUD with the same name replaces the earlier one, and an empty
		/// name is never registered. Get returns null for an unknown name.
		/// </summary>
		private static Dictionary<string, HUD> huds = new Dictionary<string, HUD>();
		
		/// <summary>
		/// Only Enable and Disable set this, so HideAll leaves it unchanged and RestoreAll can tell
		/// hidden HUDs from disabled ones.
		/// </summary>
		private bool isDisabled = false;

		public static HUD Get(string name) {
			if (huds.ContainsKey(name)) {
				return huds[name];
			}
			return null;
		}

		public static void HideAll() {
			foreach (var hud in huds.Values) {
				hud.gameObject.SetActive(false);
			}
		}
		
		public static void RestoreAll() {
			foreach (var hud in huds.Values) {
				hud.gameObject.SetActive(!hud.isDisabled);
			}
		}

		private void Awake() {
			if (hudName.Length > 0) {
				huds[hudName] = this;
			}

			for (int i = 0; i < entries.Length; i++) {
				HUDEntry entry = entries[i];
				if (!entriesMap.ContainsKey(entry.fieldName)) {
					entriesMap[entry.fieldName] = new List<HUDValue>();
				}
				entriesMap[entry.fieldName].AddRange(entry.values);
			}
		}

		private void OnLoadLevel() {
			if (initEnabled) {
				Enable();
			} else {
				Disable();
			}
		}

		public void Enable() {
			gameObject.SetActive(true);
			isDisabled = false;
			SendMessageToValues("OnHUDEnable");
		}

		public void Disable() {
			gameObject.SetActive(false);
			isDisabled = true;
			// HUDEnableList handles OnHUDDisable by zeroing its children. DontRequireReceiver lets
			// elements without a handler ignore the message.
			SendMessageToValues("OnHUDDisable");
		}

		private void SendMessageToValues(string msg) {
			for (int i = 0; i < entries.Length; i++) {
				HUDValue[] values = entries[i].values;
				for (int j = 0; j < values.Length; j++) {
					values[j].SendMessage(msg, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
		
		/// <summary>
		/// Resets every value element; HUDChangeFlash, for example, drops its baseline so the next
		/// value does not flash.
		/// </summary>
		private void OnRunLevelScript() {
			for (int i = 0; i < entries.Length; i++) {
				HUDEntry entry = entries[i];
				for (int j = 0; j < entry.values.Length; j++) {
					entry.values[j].Reset();
				}
			}
		}

		public void UpdateValue(string fieldName, float value) {
			UpdateValue(fieldName, 0, value);
		}
		
		public void UpdateValue(string fieldName, string value) {
			UpdateValue(fieldName, 0, value);
		}

		public void UpdateValue(string fieldName, int index, float value) {
			List<HUDValue> values = null;
			if (!entriesMap.TryGetValue(fieldName, out values)) {
				return;
			}
			for (int i = 0; i < values.Count; i++) {
				values[i].SetValue(index, value);
			}
		}
		
		/// <summary>
		/// Sends values[j] to index j of each element for the field, so ("ammo", 3, 7) sets index 0
		/// to 3 and index 1 to 7. An unknown field name is ignored.
		/// </summary>
		public void UpdateAllValues(string fieldName, params float[] values) {
			List<HUDValue> valueList = null;
			if (!entriesMap.TryGetValue(fieldName, out valueList)) {
				return;
			}
			for (int i = 0; i < valueList.Count; i++) {
				for (int j = 0; j < values.Length; j++) {
					valueList[i].SetValue(j, values[j]);
				}
			}
		}
		
		public void UpdateValue(string fieldName, int index, string value) {
			List<HUDValue> values = null;
			if (!entriesMap.TryGetValue(fieldName, out values)) {
				return;
			}
			for (int i = 0; i < values.Count; i++) {
				values[i].SetValue(index, value);
			}
		}

		/// <summary>
		/// The one-argument form uses a 4-second timeout, and the large form uses 1 second. A
		/// missing message box makes these calls do nothing.
		/// </summary>
		public void SetMessage(string message) {
			SetMessage(message, 4.0f);
		}

		public void SetMessage(string message, float timeout) {
			if (messageBox != null) {
				messageBox.SetMessage(message, timeout);
			}
		}
		
		public void SetLargeMessage(string message) {
			SetLargeMessage(message, 1.0f);
		}

		public void SetLargeMessage(string message, float timeout) {
			if (largeMessageBox != null) {
				largeMessageBox.SetMessage(message, timeout);
			}
		}
		
		public void SetFaceMode(HUDFace.FaceMode mode) {
			if(face != null) {
				face.SetMode(mode);
			}
		}
	}
}
