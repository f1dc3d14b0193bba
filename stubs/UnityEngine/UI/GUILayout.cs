// Stand-in for UnityEngine.GUILayout, GUILayoutUtility and GUILayoutOption (IMGUI; the engine is not here): a plain layout that
// places each control after the last one in its group (rows for horizontal groups, columns otherwise), sized by its text or by
// Width/Height options; controls return their values as GUI's do. The mouse wheel over a scroll view scrolls it, a line (16 pixels) a notch.
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class GUILayoutOption {
		internal enum Kind { Width, Height }

		internal Kind kind;
		internal float value;

		internal GUILayoutOption(Kind kind, float value) {
			this.kind = kind;
			this.value = value;
		}
	}

	public static class GUILayout {
		public static GUILayoutOption Width(float width) {
			return new GUILayoutOption(GUILayoutOption.Kind.Width, width);
		}

		public static GUILayoutOption Height(float height) {
			return new GUILayoutOption(GUILayoutOption.Kind.Height, height);
		}

		public static void Label(string text, params GUILayoutOption[] options) {
			GUILayoutUtility.GetRect(new GUIContent(text), GUI.skin.label, options);
			GUI.Record(text);
		}

		public static bool Button(string text, params GUILayoutOption[] options) {
			return Button(new GUIContent(text), options);
		}

		public static bool Button(GUIContent content, params GUILayoutOption[] options) {
			GUILayoutUtility.GetRect(content, GUI.skin.button, options);
			return GUI.DoButton(content);
		}

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) {
			Rect position = GUILayoutUtility.GetRect(new GUIContent("[x] " + text), GUI.skin.toggle, options);
			return GUI.DoToggle(position, value, text);
		}

		public static string TextField(string text, params GUILayoutOption[] options) {
			Rect position = GUILayoutUtility.GetRect(new GUIContent(text), GUI.skin.textField, options);
			return GUI.DoTextField(position, text);
		}

		/// <summary>The value unchanged: the device does not drag sliders.</summary>
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) {
			GUILayoutUtility.Reserve(100, 12, options);
			return value;
		}

		public static void Space(float pixels) {
			GUILayoutUtility.Space(pixels);
		}

		/// <summary>
		/// The options are ignored here, unlike Unity, where a Width or Height option sizes the
		/// group.
		/// </summary>
		public static void BeginHorizontal(params GUILayoutOption[] options) {
			GUILayoutUtility.BeginGroup(true);
		}

		public static void EndHorizontal() {
			GUILayoutUtility.EndGroup();
		}

		/// <summary>
		/// The options are ignored here, as in BeginHorizontal, unlike Unity.
		/// </summary>
		public static void BeginVertical(params GUILayoutOption[] options) {
			GUILayoutUtility.BeginGroup(false);
		}

		public static void EndVertical() {
			GUILayoutUtility.EndGroup();
		}

		public static void BeginArea(Rect screenRect) {
			GUI.PushClip(new Vector2(screenRect.x, screenRect.y));
			GUILayoutUtility.BeginRoot(screenRect.width);
		}

		public static void EndArea() {
			GUILayoutUtility.EndRoot();
			GUI.PopClip();
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) {
			Rect area = GUILayoutUtility.Reserve(GUILayoutUtility.AvailableWidth(), 100, options);
			Event e = Event.current;
			if (e != null && e.type == EventType.ScrollWheel && area.Contains(e.mousePosition)) {
				scrollPosition.y = Mathf.Max(0, scrollPosition.y + e.delta.y * 16);
				e.Use();
			}
			GUI.PushClip(new Vector2(area.x, area.y) - scrollPosition);
			GUILayoutUtility.BeginRoot(area.width);
			return scrollPosition;
		}

		public static void EndScrollView() {
			GUILayoutUtility.EndRoot();
			GUI.PopClip();
		}
	}

	public static class GUILayoutUtility {
		const float Spacing = 4;
		const float CharWidth = 7;
		const float LineHeight = 16;
		const float Padding = 4;

		class Group {
			public Vector2 origin;
			public bool horizontal;
			public bool root;
			public float width;
			public float cursor;
			public float breadth;
		}

		static List<Group> groups = new List<Group>();

		// A fresh layout over the whole screen, for each OnGUI call.
		internal static void Begin() {
			groups.Clear();
			BeginRoot(Screen.width);
		}

		// A new layout inside a new clip (area, scroll view, window): its origin is the clip's.
		internal static void BeginRoot(float width) {
			groups.Add(new Group { root = true, width = width });
		}

		internal static void EndRoot() {
			while (groups.Count > 1) {
				Group top = groups[groups.Count - 1];
				groups.RemoveAt(groups.Count - 1);
				if (top.root) return;
			}
		}

		static Group Top {
			get {
				if (groups.Count == 0) Begin();
				return groups[groups.Count - 1];
			}
		}

		static Vector2 Cursor(Group g) {
			return g.horizontal ? new Vector2(g.origin.x + g.cursor, g.origin.y) : new Vector2(g.origin.x, g.origin.y + g.cursor);
		}

		internal static float AvailableWidth() {
			Group g = Top;
			return Mathf.Max(0, g.horizontal ? g.width - g.cursor : g.width);
		}

		internal static void BeginGroup(bool horizontal) {
			Group parent = Top;
			groups.Add(new Group { origin = Cursor(parent), horizontal = horizontal, width = AvailableWidth() });
		}

		internal static void EndGroup() {
			Group g = Top;
			if (g.root) return;
			groups.RemoveAt(groups.Count - 1);
			float used = Mathf.Max(0, g.cursor - Spacing);
			if (g.horizontal) {
				Reserve(used, g.breadth, null);
			} else {
				Reserve(g.breadth, used, null);
			}
		}

		internal static void Space(float pixels) {
			Top.cursor += pixels;
		}

		// Places a control of this size (or the options' size) after the last one of the current group.
		internal static Rect Reserve(float width, float height, GUILayoutOption[] options) {
			if (options != null) {
				foreach (GUILayoutOption option in options) {
					if (option == null) continue;
					if (option.kind == GUILayoutOption.Kind.Width) width = option.value;
					if (option.kind == GUILayoutOption.Kind.Height) height = option.value;
				}
			}
			Group g = Top;
			Vector2 at = Cursor(g);
			g.cursor += (g.horizontal ? width : height) + Spacing;
			g.breadth = Mathf.Max(g.breadth, g.horizontal ? height : width);
			return new Rect(at.x, at.y, width, height);
		}

		/// <summary>The rectangle of the next control of this content: its text's size, or the options' size.</summary>
		public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options) {
			string text = content == null || content.text == null ? "" : content.text;
			string[] lines = text.Split('\n');
			int longest = 0;
			foreach (string line in lines) longest = Mathf.Max(longest, line.Length);
			float charWidth = style != null && style.fontSize > 0 ? style.fontSize * 0.5f : CharWidth;
			float lineHeight = style != null && style.fontSize > 0 ? style.fontSize + 4 : LineHeight;
			return Reserve(longest * charWidth + 2 * Padding, lines.Length * lineHeight + Padding, options);
		}
	}
}
