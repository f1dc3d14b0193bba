// Stand-in for UnityEngine.Event and EventType (IMGUI; the engine is not here): the event that the OnGUI methods are running for,
// made by GUI.RunOnGUI from the device's input. mousePosition is in GUI pixels (origin top left), inside the current clip.
namespace UnityEngine {
	public enum EventType {
		MouseDown = 0,
		MouseUp = 1,
		MouseMove = 2,
		MouseDrag = 3,
		KeyDown = 4,
		KeyUp = 5,
		ScrollWheel = 6,
		Repaint = 7,
		Layout = 8,
		Ignore = 11,
		Used = 12,
		// The older lower-case names, which the scripts also use.
		keyDown = 4,
		repaint = 7
	}

	public class Event {
		Vector2 screenMouse;

		public static Event current { get; set; }

		public EventType type { get; set; }

		public int button { get; set; }

		public KeyCode keyCode { get; set; }

		/// <summary>The mouse movement since the last event, in GUI pixels (y down).</summary>
		public Vector2 delta { get; set; }

		public Event() {
		}

		internal Event(EventType type, Vector2 guiMouse) {
			this.type = type;
			screenMouse = guiMouse;
		}

		public Vector2 mousePosition {
			get { return GUIUtility.ScreenToGUIPoint(screenMouse); }
			set { screenMouse = GUIUtility.GUIToScreenPoint(value); }
		}

		public void Use() {
			// Every type becomes Used here; Unity logs an error for a Repaint or Layout event and
			// leaves its type as it is.
			type = EventType.Used;
		}

		public override string ToString() {
			return "Event:" + type;
		}
	}
}
