// Part of the Unity engine stand-in: what the UI shows, as text, for the device's screen print. Not a Unity type.
using System.Collections.Generic;
using System.Text;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	internal static class UIScreen {
		/// <summary>The active objects, depth first, in hierarchy order.</summary>
		internal static List<GameObject> Hierarchy() {
			var list = new List<GameObject>();
			foreach (GameObject go in Host.AllObjects()) {
				if (go.transform.parent == null) Walk(go, list);
			}
			return list;
		}

		static void Walk(GameObject go, List<GameObject> list) {
			if (!go.activeSelf) return;
			list.Add(go);
			for (int i = 0; i < go.transform.childCount; i++) Walk(go.transform.GetChild(i).gameObject, list);
		}

		// Shown: enabled on an active object, and every Canvas above it enabled.
		static bool Shown(Behaviour b) {
			if (!b.isActiveAndEnabled) return false;
			foreach (Canvas canvas in b.GetComponentsInParent<Canvas>()) {
				if (!canvas.enabled) return false;
			}
			return true;
		}

		/// <summary>The Texts on the screen, in hierarchy order.</summary>
		internal static List<Text> VisibleTexts() {
			var texts = new List<Text>();
			foreach (GameObject go in Hierarchy()) {
				foreach (Text text in go.GetComponents<Text>()) {
					if (Shown(text)) texts.Add(text);
				}
			}
			return texts;
		}

		/// <summary>The screen as lines of text: each shown UI Text ("[x] " or "[ ] " before the first text of a Toggle, or alone when
		/// it has none; "> " before what lies in the EventSystem's selected object, or "> [name]" for a selected object without text),
		/// then the texts that OnGUI drew in this frame.</summary>
		internal static List<string> Lines() {
			var lines = new List<string>();
			EventSystem system = EventSystem.current;
			GameObject selected = system == null ? null : system.currentSelectedGameObject;
			bool selectedShown = false;
			var marks = new Dictionary<Text, string>();
			foreach (GameObject go in Hierarchy()) {
				bool inSelected = selected != null && go.transform.IsChildOf(selected.transform);
				string prefix = inSelected ? "> " : "";
				foreach (Toggle toggle in go.GetComponents<Toggle>()) {
					if (!Shown(toggle)) continue;
					string mark = toggle.isOn ? "[x]" : "[ ]";
					Text label = null;
					foreach (Text text in toggle.GetComponentsInChildren<Text>()) {
						if (Shown(text) && text.text.Length > 0 && !marks.ContainsKey(text)) {
							label = text;
							break;
						}
					}
					if (label != null) {
						marks[label] = mark + " ";
					} else {
						lines.Add(prefix + mark);
						selectedShown |= inSelected;
					}
				}
				foreach (Text text in go.GetComponents<Text>()) {
					if (!Shown(text) || text.text.Length == 0) continue;
					string mark;
					marks.TryGetValue(text, out mark);
					lines.Add(prefix + mark + text.text.Replace("\r", "").Replace("\n", " / "));
					selectedShown |= inSelected;
				}
			}
			if (selected != null && !selectedShown && selected.activeInHierarchy) lines.Add("> [" + selected.name + "]");
			lines.AddRange(GUI.drawnTexts);
			return lines;
		}
	}
}
