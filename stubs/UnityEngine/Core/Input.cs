// Stand-in for UnityEngine.Input, Screen and Cursor (the engine is not here): the device is a script of commands on standard input
// (see README.md, "The device"), applied between frames. Nothing is read from real hardware.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine {
	public static class Input {
		static HashSet<KeyCode> held = new HashSet<KeyCode>();
		static HashSet<KeyCode> down = new HashSet<KeyCode>();
		static HashSet<KeyCode> up = new HashSet<KeyCode>();
		static List<KeyValuePair<KeyCode, bool>> pending = new List<KeyValuePair<KeyCode, bool>>();
		static Dictionary<string, float> axes = new Dictionary<string, float>();
		static Vector3 mouse;

		/// <summary>The label of the GUI or UI button that the device clicks in this frame, or null.</summary>
		internal static string clickLabel;
		static string pendingClick;

		/// <summary>The text that the device types in this frame (into the focused GUI text field), or null.</summary>
		internal static string typedText;
		static string pendingText;

		// The project's input axis on the mouse wheel (Unity keeps it in the project's input settings): up is positive.
		const string WheelAxis = "mouse_wheel";

		/// <summary>The notches the wheel turns in this frame, toward the user (down) positive.</summary>
		internal static float wheel;
		static float pendingWheel;

		internal static void Reset() {
			held.Clear();
			down.Clear();
			up.Clear();
			pending.Clear();
			axes.Clear();
			mouse = Vector3.zero;
			clickLabel = pendingClick = null;
			typedText = pendingText = null;
			wheel = pendingWheel = 0;
		}

		/// <summary>Queues a key (or mouse button, as KeyCode.Mouse0...) press or release for the next frame.</summary>
		public static void SetKey(KeyCode key, bool pressed) {
			pending.Add(new KeyValuePair<KeyCode, bool>(key, pressed));
		}

		/// <summary>Queues a click on the GUI or UI button with this label, for the next frame.</summary>
		public static void Click(string label) {
			pendingClick = label;
		}

		/// <summary>Queues text typed on the keyboard, for the next frame.</summary>
		public static void Type(string text) {
			pendingText = text;
		}

		/// <summary>Queues a turn of the mouse wheel by this many notches (toward the user positive), for the next frame.</summary>
		public static void Scroll(float notches) {
			pendingWheel = notches;
		}

		/// <summary>Moves the mouse (screen pixels, origin at the bottom left).</summary>
		public static void MoveMouse(float x, float y) {
			mouse = new Vector3(x, y, 0);
		}

		/// <summary>Sets a named axis (as GetAxisRaw reads it).</summary>
		public static void SetAxis(string name, float value) {
			axes[name] = value;
		}

		internal static void BeginFrame() {
			foreach (var change in pending) {
				if (change.Value) {
					if (held.Add(change.Key)) down.Add(change.Key);
				} else if (held.Remove(change.Key)) {
					up.Add(change.Key);
				}
			}
			pending.Clear();
			clickLabel = pendingClick;
			pendingClick = null;
			typedText = pendingText;
			pendingText = null;
			wheel = pendingWheel;
			pendingWheel = 0;
		}

		internal static void EndFrame() {
			down.Clear();
			up.Clear();
			clickLabel = null;
			typedText = null;
			wheel = 0;
		}

		public static bool GetKey(KeyCode key) {
			return held.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key) {
			return down.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key) {
			return up.Contains(key);
		}

		public static bool GetMouseButton(int button) {
			return GetKey(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonDown(int button) {
			return GetKeyDown(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonUp(int button) {
			return GetKeyUp(KeyCode.Mouse0 + button);
		}

		public static Vector3 mousePosition {
			get { return mouse; }
		}

		public static float GetAxisRaw(string axisName) {
			if (wheel != 0 && axisName == WheelAxis) return -wheel;
			float value;
			return axes.TryGetValue(axisName, out value) ? value : 0;
		}

		public static string[] GetJoystickNames() {
			return new string[0];
		}
	}

	public struct Resolution {
		public int width;
		public int height;
		public int refreshRate;

		public override string ToString() {
			return width + " x " + height + " @ " + refreshRate + "Hz";
		}
	}

	public static class Screen {
		static Resolution current = new Resolution { width = 1280, height = 720, refreshRate = 60 };

		public static int width {
			get { return current.width; }
		}

		public static int height {
			get { return current.height; }
		}

		public static bool fullScreen { get; set; }

		public static Resolution currentResolution {
			get { return current; }
		}

		public static Resolution[] resolutions {
			get {
				return new[] {
					new Resolution { width = 640, height = 360, refreshRate = 60 },
					new Resolution { width = 1280, height = 720, refreshRate = 60 },
					new Resolution { width = 1920, height = 1080, refreshRate = 60 }
				};
			}
		}

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) {
			SetResolution(width, height, fullscreen);
		}

		public static void SetResolution(int width, int height, bool fullscreen) {
			current = new Resolution { width = width, height = height, refreshRate = current.refreshRate };
			fullScreen = fullscreen;
		}
	}

	public enum CursorLockMode {
		None = 0,
		Locked = 1,
		Confined = 2
	}

	public static class Cursor {
		public static bool visible = true;
		public static CursorLockMode lockState = CursorLockMode.None;
	}
}
