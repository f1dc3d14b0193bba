// Stand-in for the event data of UnityEngine.EventSystems (the engine is not here): what the EventSystem passes to the handlers.
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
	public enum MoveDirection {
		Left = 0,
		Up = 1,
		Right = 2,
		Down = 3,
		None = 4
	}

	public class BaseEventData {
		readonly EventSystem eventSystem;

		public BaseEventData(EventSystem eventSystem) {
			this.eventSystem = eventSystem;
		}

		public bool used { get; private set; }

		public void Use() {
			used = true;
		}

		public void Reset() {
			used = false;
		}

		/// <summary>The EventSystem's selected object; setting it selects another one.</summary>
		public GameObject selectedObject {
			get { return eventSystem == null ? null : eventSystem.currentSelectedGameObject; }
			set {
				if (eventSystem != null) eventSystem.SetSelectedGameObject(value, this);
			}
		}
	}

	public class AxisEventData : BaseEventData {
		public AxisEventData(EventSystem eventSystem) : base(eventSystem) {
			moveDir = MoveDirection.None;
		}

		public MoveDirection moveDir { get; set; }

		public Vector2 moveVector { get; set; }
	}

	public class PointerEventData : BaseEventData {
		public enum InputButton {
			Left = 0,
			Right = 1,
			Middle = 2
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) {
		}

		/// <summary>Screen pixels, origin at the bottom left.</summary>
		public Vector2 position { get; set; }

		public Vector2 delta { get; set; }

		public Vector2 pressPosition { get; set; }

		public Vector2 scrollDelta { get; set; }

		public InputButton button { get; set; }

		public int clickCount { get; set; }

		/// <summary>The object under the pointer (the topmost raycast hit).</summary>
		public GameObject pointerEnter { get; set; }

		/// <summary>The object that took the press and gets the click.</summary>
		public GameObject pointerPress { get; set; }

		public override string ToString() {
			return "PointerEventData " + button + " at " + position;
		}
	}

	/// <summary>One object hit by a raycaster: the topmost comes first.</summary>
	public struct RaycastResult {
		public GameObject gameObject;
		public BaseRaycaster module;
		public float distance;
		public int index;
		public int depth;
		public int sortingOrder;
		public Vector2 screenPosition;

		public bool isValid {
			get { return module != null && gameObject != null; }
		}

		public void Clear() {
			this = new RaycastResult();
		}

		public override string ToString() {
			return "RaycastResult " + (gameObject == null ? "none" : gameObject.name);
		}
	}
}
