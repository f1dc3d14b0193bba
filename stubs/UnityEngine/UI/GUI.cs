// Stand-in for UnityEngine.GUI and GUIUtility (IMGUI; the engine is not here): nothing is drawn. Each frame the OnGUI methods run
// once per event (Layout, the device's mouse, wheel and key events, a typing pass, a click pass, Repaint); controls return their values,
// a button returns true in the click pass when the device clicks its label, Mouse0 down on a toggle flips it and on a text field
// gives it the keyboard (its text selected), the typing pass types the device's text into that field, and the texts drawn in the
// Repaint pass are kept for the screen print.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public static class GUI {
		public delegate void WindowFunction(int id);

		/// <summary>The texts drawn in this frame's Repaint pass, in drawing order (read by the device's screen print).</summary>
		internal static List<string> drawnTexts = new List<string>();

		static GUISkin skinValue;
		static GUISkin defaultSkin;
		static Color colorValue = Color.white;
		static bool enabledValue = true;

		// The click pass: the event in which a button labelled Input.clickLabel returns true (once a frame).
		static bool clickPass;
		static bool clickTaken;
		// A modal window was opened in this frame's Layout pass: only the controls inside one can be clicked.
		static bool modalInLayout;
		static int modalDepth;
		// The GUI clips (BeginArea, scroll views, windows): the screen position of each one's origin.
		static List<Vector2> clips = new List<Vector2>();
		static Vector2 lastMouse;

		// The text field that has the keyboard (the screen place of its top left corner), whether its text is selected (as a click
		// leaves it: what is typed replaces it), and whether one took this event's mouse press.
		static Vector2? focus;
		static bool focusSelected;
		static bool focusTaken;
		// The typing pass: the event in which the focused text field takes Input.typedText.
		static bool typePass;

		public static GUISkin skin {
			get {
				if (skinValue != null) return skinValue;
				if (defaultSkin == null) defaultSkin = new GUISkin();
				return defaultSkin;
			}
			set { skinValue = value; }
		}

		public static Color color {
			get { return colorValue; }
			set { colorValue = value; }
		}

		public static bool enabled {
			get { return enabledValue; }
			set { enabledValue = value; }
		}

		/// <summary>True when a control changed its value (or a button was clicked) in this OnGUI call.</summary>
		public static bool changed { get; set; }

		public static int depth { get; set; }

		internal static bool IsRepaint {
			get { return Event.current != null && Event.current.type == EventType.Repaint; }
		}

		internal static Vector2 ClipOffset {
			get { return clips.Count > 0 ? clips[clips.Count - 1] : Vector2.zero; }
		}

		internal static void PushClip(Vector2 localOrigin) {
			clips.Add(ClipOffset + localOrigin);
		}

		internal static void PopClip() {
			if (clips.Count > 0) clips.RemoveAt(clips.Count - 1);
		}

		// Records a text drawn in the Repaint pass.
		internal static void Record(string text) {
			if (IsRepaint && !string.IsNullOrEmpty(text)) drawnTexts.Add(text);
		}

		// True in the click pass for the first enabled control with the clicked label (outside a modal window only when none is open).
		internal static bool Clicked(string label) {
			if (!clickPass || clickTaken || !enabledValue || string.IsNullOrEmpty(label)) return false;
			if (modalInLayout && modalDepth == 0) return false;
			if (label != Input.clickLabel) return false;
			clickTaken = true;
			changed = true;
			return true;
		}

		internal static bool DoButton(GUIContent content) {
			string text = content == null ? null : content.text;
			Record(string.IsNullOrEmpty(text) ? null : "[" + text + "]" + (enabledValue ? "" : " (disabled)"));
			return Clicked(text);
		}

		// True in the left mouse button's press when the mouse is over this control (outside a modal window only when none is open).
		static bool Pressed(Rect position) {
			Event e = Event.current;
			if (e == null || e.type != EventType.MouseDown || e.button != 0 || !enabledValue) return false;
			if (modalInLayout && modalDepth == 0) return false;
			return position.Contains(e.mousePosition);
		}

		internal static bool DoToggle(Rect position, bool value, string text) {
			Record((value ? "[x] " : "[ ] ") + text);
			if (Clicked(text)) {
				value = !value;
			} else if (Pressed(position)) {
				value = !value;
				changed = true;
			}
			return value;
		}

		internal static string DoTextField(Rect position, string text) {
			Vector2 at = GUIUtility.GUIToScreenPoint(new Vector2(position.x, position.y));
			if (Pressed(position)) {
				focus = at;
				focusSelected = true;
				focusTaken = true;
			}
			if (typePass && focus == at) {
				text = focusSelected ? Input.typedText : text + Input.typedText;
				focusSelected = false;
				changed = true;
			}
			Record("(field) " + text);
			return text;
		}

		static void BeginCall() {
			skinValue = null;
			colorValue = Color.white;
			enabledValue = true;
			changed = false;
			modalDepth = 0;
			clips.Clear();
			GUILayoutUtility.Begin();
		}

		/// <summary>Runs the OnGUI methods of this frame, once per event (called by Host.Step).</summary>
		internal static void RunOnGUI(List<MonoBehaviour> behaviours) {
			drawnTexts.Clear();
			clickTaken = false;
			modalInLayout = false;
			Vector2 mouse = ToGUI(Input.mousePosition);
			var events = new List<Event>();
			events.Add(new Event(EventType.Layout, mouse));
			for (int b = 0; b < 3; b++) {
				if (Input.GetMouseButtonDown(b)) events.Add(new Event(EventType.MouseDown, mouse) { button = b });
			}
			if (mouse != lastMouse) {
				for (int b = 0; b < 3; b++) {
					if (!Input.GetMouseButton(b) || Input.GetMouseButtonDown(b)) continue;
					events.Add(new Event(EventType.MouseDrag, mouse) { button = b, delta = mouse - lastMouse });
					break;
				}
			}
			for (int b = 0; b < 3; b++) {
				if (Input.GetMouseButtonUp(b)) events.Add(new Event(EventType.MouseUp, mouse) { button = b });
			}
			foreach (KeyCode key in Enum.GetValues(typeof(KeyCode))) {
				if (key == KeyCode.None || key >= KeyCode.Mouse0) continue;
				if (Input.GetKeyDown(key)) events.Add(new Event(EventType.KeyDown, mouse) { keyCode = key });
				if (Input.GetKeyUp(key)) events.Add(new Event(EventType.KeyUp, mouse) { keyCode = key });
			}
			if (Input.wheel != 0) events.Add(new Event(EventType.ScrollWheel, mouse) { delta = new Vector2(0, Input.wheel) });
			Event typing = null;
			if (Input.typedText != null) events.Add(typing = new Event(EventType.KeyDown, mouse));
			string label = Input.clickLabel;
			if (label != null) events.Add(new Event(EventType.Used, mouse));
			events.Add(new Event(EventType.Repaint, mouse));
			lastMouse = mouse;

			foreach (Event e in events) {
				clickPass = label != null && e.type == EventType.Used;
				typePass = e == typing;
				focusTaken = false;
				bool press = e.type == EventType.MouseDown && e.button == 0;
				Event.current = e;
				foreach (MonoBehaviour mb in behaviours) {
					if (mb.isDestroyed || !mb.isActiveAndEnabled) continue;
					BeginCall();
					Messages.Call(mb, "OnGUI", null);
				}
				if (press && !focusTaken) focus = null;
				clickPass = typePass = false;
			}
			Event.current = null;
			BeginCall();
			if (label != null && Input.clickLabel == label && !clickTaken) {
				Debug.LogWarning("click: nothing labelled '" + label + "' is on the screen");
			}
		}

		// Screen pixels (origin bottom left) to GUI pixels (origin top left).
		internal static Vector2 ToGUI(Vector3 screen) {
			return new Vector2(screen.x, Screen.height - screen.y);
		}

		public static void Label(Rect position, string text) {
			Record(text);
		}

		public static void Label(Rect position, string text, GUIStyle style) {
			Record(text);
		}

		public static void Label(Rect position, GUIContent content) {
			Record(content == null ? null : content.text);
		}

		public static void Box(Rect position, string text) {
			Record(text);
		}

		public static void Box(Rect position, GUIContent content) {
			Record(content == null ? null : content.text);
		}

		public static bool Button(Rect position, string text) {
			return DoButton(new GUIContent(text));
		}

		public static bool Button(Rect position, GUIContent content) {
			return DoButton(content);
		}

		public static bool Toggle(Rect position, bool value, string text) {
			return DoToggle(position, value, text);
		}

		public static void DrawTexture(Rect position, Texture image) {
		}

		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) {
		}

		public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text) {
			return ModalWindow(id, clientRect, func, text, skin.window);
		}

		// The window's contents run at once, inside the window's clip; only controls inside a modal window take clicks while one is open.
		public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) {
			if (Event.current != null && Event.current.type == EventType.Layout) modalInLayout = true;
			if (!string.IsNullOrEmpty(text)) Record("(window) " + text);
			modalDepth++;
			PushClip(new Vector2(clientRect.x, clientRect.y));
			GUILayoutUtility.BeginRoot(clientRect.width);
			try {
				if (func != null) func(id);
			} finally {
				GUILayoutUtility.EndRoot();
				PopClip();
				modalDepth--;
			}
			return clientRect;
		}

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical) {
			PushClip(new Vector2(position.x, position.y) - scrollPosition);
			GUILayoutUtility.BeginRoot(viewRect.width);
			return scrollPosition;
		}

		public static void EndScrollView() {
			GUILayoutUtility.EndRoot();
			PopClip();
		}
	}

	public static class GUIUtility {
		/// <summary>A point of the current GUI clip (area, scroll view, window) in GUI screen pixels.</summary>
		public static Vector2 GUIToScreenPoint(Vector2 guiPoint) {
			return guiPoint + GUI.ClipOffset;
		}

		public static Vector2 ScreenToGUIPoint(Vector2 screenPoint) {
			return screenPoint - GUI.ClipOffset;
		}
	}
}
