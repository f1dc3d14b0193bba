// Stand-in for UnityEngine.EventSystems.EventSystem (the engine is not here): keeps the selected object and, in its Update, turns the
// device's input into UI events: arrow keys -> move, Return/KeypadEnter/Space -> submit, Escape -> cancel (to the selected object,
// while sendNavigationEvents), the mouse -> pointer enter/exit/down/up/click on what the raycasters find under it, and a click by
// label (Input.clickLabel) -> a pointer click on the nearest click handler above an active Text with that text.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems {
	public class EventSystem : UIBehaviour {
		static List<EventSystem> systems = new List<EventSystem>();

		[SerializeField] GameObject firstSelected;
		[SerializeField] bool sendNavigation = true;

		[NonSerialized] GameObject selected;
		[NonSerialized] bool selecting;
		[NonSerialized] bool activated;
		[NonSerialized] GameObject hovered;
		[NonSerialized] GameObject[] pressed = new GameObject[3];
		[NonSerialized] Vector2 lastMouse;
		[NonSerialized] List<BaseRaycaster> failedRaycasters = new List<BaseRaycaster>();

		static readonly KeyValuePair<KeyCode, MoveDirection>[] moveKeys = {
			new KeyValuePair<KeyCode, MoveDirection>(KeyCode.LeftArrow, MoveDirection.Left),
			new KeyValuePair<KeyCode, MoveDirection>(KeyCode.RightArrow, MoveDirection.Right),
			new KeyValuePair<KeyCode, MoveDirection>(KeyCode.UpArrow, MoveDirection.Up),
			new KeyValuePair<KeyCode, MoveDirection>(KeyCode.DownArrow, MoveDirection.Down)
		};

		/// <summary>The first enabled EventSystem: the one that sends events.</summary>
		public static EventSystem current {
			get {
				systems.RemoveAll(s => s == null);
				return systems.Count > 0 ? systems[0] : null;
			}
			set {
				if (value == null) return;
				systems.Remove(value);
				systems.Insert(0, value);
			}
		}

		public GameObject firstSelectedGameObject {
			get { return firstSelected; }
			set { firstSelected = value; }
		}

		public bool sendNavigationEvents {
			get { return sendNavigation; }
			set { sendNavigation = value; }
		}

		public GameObject currentSelectedGameObject {
			get { return selected; }
		}

		public bool alreadySelecting {
			get { return selecting; }
		}

		public void SetSelectedGameObject(GameObject selection) {
			SetSelectedGameObject(selection, null);
		}

		/// <summary>Deselects the selected object (IDeselectHandler) and selects this one (ISelectHandler).</summary>
		public void SetSelectedGameObject(GameObject selection, BaseEventData pointer) {
			if (selecting) {
				Debug.LogError("Attempting to select " + selection + " while already selecting an object.");
				return;
			}
			if (selection == selected) return;
			if (pointer == null) pointer = new BaseEventData(this);
			selecting = true;
			try {
				ExecuteEvents.Execute(selected, pointer, ExecuteEvents.deselectHandler);
				selected = selection;
				ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
			} finally {
				selecting = false;
			}
		}

		/// <summary>What the enabled raycasters find under the pointer, the topmost first.</summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) {
			raycastResults.Clear();
			BaseRaycaster.all.RemoveAll(r => r == null);
			foreach (BaseRaycaster raycaster in BaseRaycaster.all.ToArray()) {
				if (!raycaster.IsActive()) continue;
				try {
					raycaster.Raycast(eventData, raycastResults);
				} catch (Exception e) {
					if (failedRaycasters.Contains(raycaster)) continue;
					failedRaycasters.Add(raycaster);
					Debug.LogException(e);
				}
			}
			for (int i = 0; i < raycastResults.Count; i++) {
				RaycastResult r = raycastResults[i];
				r.index = i;
				raycastResults[i] = r;
			}
			raycastResults.Sort((a, b) => {
				if (a.sortingOrder != b.sortingOrder) return b.sortingOrder.CompareTo(a.sortingOrder);
				if (a.depth != b.depth) return b.depth.CompareTo(a.depth);
				return a.index.CompareTo(b.index);
			});
			for (int i = 0; i < raycastResults.Count; i++) {
				RaycastResult r = raycastResults[i];
				r.index = i;
				raycastResults[i] = r;
			}
		}

		public bool IsPointerOverGameObject() {
			return hovered != null;
		}

		protected override void OnEnable() {
			base.OnEnable();
			if (!systems.Contains(this)) systems.Add(this);
		}

		protected override void OnDisable() {
			systems.Remove(this);
			activated = false;
			base.OnDisable();
		}

		protected virtual void Update() {
			if (current != this) return;
			if (!activated) {
				activated = true;
				lastMouse = Input.mousePosition;
				if (selected == null && firstSelected != null) SetSelectedGameObject(firstSelected);
			}
			if (sendNavigation) SendNavigationEvents();
			ClickByLabel();
			ProcessMouse();
		}

		void SendNavigationEvents() {
			if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Space)) {
				ExecuteEvents.Execute(selected, new BaseEventData(this), ExecuteEvents.submitHandler);
			}
			if (Input.GetKeyDown(KeyCode.Escape)) {
				ExecuteEvents.Execute(selected, new BaseEventData(this), ExecuteEvents.cancelHandler);
			}
			foreach (var key in moveKeys) {
				if (!Input.GetKeyDown(key.Key)) continue;
				var axis = new AxisEventData(this) { moveDir = key.Value, moveVector = MoveVector(key.Value) };
				ExecuteEvents.Execute(selected, axis, ExecuteEvents.moveHandler);
				break;
			}
		}

		static Vector2 MoveVector(MoveDirection direction) {
			switch (direction) {
				case MoveDirection.Left: return Vector2.left;
				case MoveDirection.Right: return Vector2.right;
				case MoveDirection.Up: return Vector2.up;
				case MoveDirection.Down: return Vector2.down;
			}
			return Vector2.zero;
		}

		// The device clicks a UI element by its label: the nearest interactable click handler at or above an active Text with that
		// text (exactly, else ignoring case) gets enter, down, up and click, as the mouse would give it.
		void ClickByLabel() {
			string label = Input.clickLabel;
			if (label == null) return;
			GameObject target = FindByLabel(label.Trim(), StringComparison.Ordinal) ?? FindByLabel(label.Trim(), StringComparison.OrdinalIgnoreCase);
			if (target == null) return;
			Input.clickLabel = null;
			Vector2 mouse = Input.mousePosition;
			var data = new PointerEventData(this) {
				button = PointerEventData.InputButton.Left, position = mouse, pressPosition = mouse, clickCount = 1, pointerPress = target
			};
			PointerEnterExit(data, target);
			Press(data, target);
			Release(data, target, target);
		}

		static GameObject FindByLabel(string label, StringComparison comparison) {
			foreach (Text text in UIScreen.VisibleTexts()) {
				if (!string.Equals(text.text.Trim(), label, comparison)) continue;
				GameObject handler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(text.gameObject);
				if (handler == null) continue;
				Selectable selectable = handler.GetComponent<Selectable>();
				if (selectable != null && !selectable.IsInteractable()) continue;
				return handler;
			}
			return null;
		}

		void ProcessMouse() {
			Vector2 mouse = Input.mousePosition;
			var data = new PointerEventData(this) { position = mouse, delta = mouse - lastMouse };
			lastMouse = mouse;
			GameObject over = null;
			if (BaseRaycaster.all.Count > 0) {
				var hits = new List<RaycastResult>();
				RaycastAll(data, hits);
				if (hits.Count > 0) over = hits[0].gameObject;
			}
			PointerEnterExit(data, over);
			for (int b = 0; b < 3; b++) {
				data.button = (PointerEventData.InputButton)b;
				if (Input.GetMouseButtonDown(b)) {
					data.pressPosition = data.position;
					pressed[b] = Press(data, over);
				}
				if (Input.GetMouseButtonUp(b)) {
					Release(data, pressed[b], over);
					pressed[b] = null;
				}
			}
		}

		// The pointer goes down on this object: the selection is dropped unless it is there, then IPointerDownHandler; the object that
		// takes the press (the down handler, else the click handler).
		GameObject Press(PointerEventData data, GameObject over) {
			GameObject selectHandler = ExecuteEvents.GetEventHandler<ISelectHandler>(over);
			if (selectHandler != selected) SetSelectedGameObject(null, data);
			GameObject press = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler);
			if (press == null) press = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
			data.pointerPress = press;
			return press;
		}

		// The pointer goes up: IPointerUpHandler on the pressed object, and a click when it is still over it.
		void Release(PointerEventData data, GameObject press, GameObject over) {
			if (press == null) return;
			data.pointerPress = press;
			ExecuteEvents.Execute(press, data, ExecuteEvents.pointerUpHandler);
			if (ExecuteEvents.GetEventHandler<IPointerClickHandler>(over) == press) {
				ExecuteEvents.Execute(press, data, ExecuteEvents.pointerClickHandler);
			}
		}

		// Exit to the old object and its parents that do not hold the new one, enter to the new one and its parents up to those.
		void PointerEnterExit(PointerEventData data, GameObject over) {
			if (over == hovered) return;
			var oldChain = Chain(hovered);
			var newChain = Chain(over);
			hovered = over;
			data.pointerEnter = over;
			foreach (GameObject go in oldChain) {
				if (newChain.Contains(go)) break;
				ExecuteEvents.Execute(go, data, ExecuteEvents.pointerExitHandler);
			}
			foreach (GameObject go in newChain) {
				if (oldChain.Contains(go)) break;
				ExecuteEvents.Execute(go, data, ExecuteEvents.pointerEnterHandler);
			}
		}

		static List<GameObject> Chain(GameObject go) {
			var chain = new List<GameObject>();
			if (go == null) return chain;
			for (Transform t = go.transform; t != null; t = t.parent) chain.Add(t.gameObject);
			return chain;
		}

		public override string ToString() {
			return "EventSystem, selected: " + selected;
		}
	}
}
