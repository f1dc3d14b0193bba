// Stand-in for UnityEngine.GUIStyle, GUISkin, GUIContent and TextAnchor (IMGUI; the engine is not here): data holders that keep
// what is set; a skin holds the named styles of the controls.
using System;

namespace UnityEngine {
	public enum TextAnchor {
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	[Serializable]
	public class GUIStyle {
		public string name = "";
		public TextAnchor alignment = TextAnchor.UpperLeft;
		public int fontSize;

		public GUIStyle() {
		}

		public GUIStyle(GUIStyle other) {
			if (other == null) return;
			name = other.name;
			alignment = other.alignment;
			fontSize = other.fontSize;
		}

		internal GUIStyle(string name, TextAnchor alignment) {
			this.name = name;
			this.alignment = alignment;
		}

		public override string ToString() {
			return "GUIStyle '" + name + "'";
		}
	}

	public class GUIContent {
		public string text = "";
		public Texture image;
		public string tooltip = "";

		public GUIContent() {
		}

		public GUIContent(string text) {
			this.text = text;
		}

		public GUIContent(Texture image) {
			this.image = image;
		}

		public GUIContent(string text, Texture image) {
			this.text = text;
			this.image = image;
		}
	}

	/// <summary>The styles of the controls; the start registers one under a Resources path (GUI/Minimal) where the game loads one.</summary>
	public class GUISkin : Object {
		public GUIStyle box = new GUIStyle("box", TextAnchor.UpperCenter);
		public GUIStyle label = new GUIStyle("label", TextAnchor.UpperLeft);
		public GUIStyle button = new GUIStyle("button", TextAnchor.MiddleCenter);
		public GUIStyle toggle = new GUIStyle("toggle", TextAnchor.UpperLeft);
		public GUIStyle textField = new GUIStyle("textfield", TextAnchor.UpperLeft);
		public GUIStyle window = new GUIStyle("window", TextAnchor.UpperCenter);
		public GUIStyle scrollView = new GUIStyle("scrollview", TextAnchor.UpperLeft);
		public GUIStyle[] customStyles = new GUIStyle[0];

		public GUISkin() {
			name = "GUISkin";
		}

		/// <summary>The style of this name (case does not matter); an error and an empty style when there is none.</summary>
		public GUIStyle GetStyle(string styleName) {
			foreach (GUIStyle style in new[] { box, label, button, toggle, textField, window, scrollView }) {
				if (style != null && string.Equals(style.name, styleName, StringComparison.OrdinalIgnoreCase)) return style;
			}
			foreach (GUIStyle style in customStyles) {
				if (style != null && string.Equals(style.name, styleName, StringComparison.OrdinalIgnoreCase)) return style;
			}
			Debug.LogError("Unable to find style '" + styleName + "' in skin '" + name + "'");
			return new GUIStyle { name = styleName };
		}
	}
}
