// Stand-in for UnityEngine.UI.Selectable and Navigation (the engine is not here): a UI element that can be selected. It follows its
// navigation on move events (explicit neighbours, or the nearest interactable Selectable in that direction) and keeps its state
// (normal, highlighted, pressed, disabled) from the pointer and the selection; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	/// <summary>
	/// Pointer and selection handlers set the pointerInside, pointerDown and hasSelection flags and
	/// then call Transition, which derives the state from them and passes it to DoStateTransition.
	/// Move events find a neighbour through the FindSelectableOn methods and hand it to the event
	/// as its selected object.
	/// </summary>
	[Serializable]
	public struct Navigation {
		[Flags]
		public enum Mode {
			None = 0,
			Horizontal = 1,
			Vertical = 2,
			Automatic = 3,
			Explicit = 4
		}

		public Mode mode;
		public Selectable selectOnUp;
		public Selectable selectOnDown;
		public Selectable selectOnLeft;
		public Selectable selectOnRight;

		public static Navigation defaultNavigation {
			get { return new Navigation { mode = Mode.Automatic }; }
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler,
		ISelectHandler, IDeselectHandler {
		protected enum SelectionState {
			Normal,
			Highlighted,
			Pressed,
			Disabled
		}

		static List<Selectable> enabledSelectables = new List<Selectable>();

		// The navigation, kept field by field so that Instantiate points the neighbours into the clone.
		[SerializeField] Navigation.Mode navigationMode = Navigation.Mode.Automatic;
		[SerializeField] Selectable selectOnUp;
		[SerializeField] Selectable selectOnDown;
		[SerializeField] Selectable selectOnLeft;
		[SerializeField] Selectable selectOnRight;
		[SerializeField] bool interactableValue = true;
		[SerializeField] Graphic targetGraphicValue;

		[NonSerialized] bool pointerInside;
		[NonSerialized] bool pointerDown;
		[NonSerialized] bool hasSelection;
		[NonSerialized] SelectionState shownState;

		/// <summary>The enabled Selectables on active objects.</summary>
		public static List<Selectable> allSelectables {
			get {
				enabledSelectables.RemoveAll(s => s == null);
				return enabledSelectables;
			}
		}

		public Navigation navigation {
			get {
				return new Navigation {
					mode = navigationMode, selectOnUp = selectOnUp, selectOnDown = selectOnDown, selectOnLeft = selectOnLeft, selectOnRight = selectOnRight
				};
			}
			set {
				navigationMode = value.mode;
				selectOnUp = value.selectOnUp;
				selectOnDown = value.selectOnDown;
				selectOnLeft = value.selectOnLeft;
				selectOnRight = value.selectOnRight;
			}
		}

		/// <summary>When set false, it also stops being the selected object.</summary>
		public bool interactable {
			get { return interactableValue; }
			set {
				if (interactableValue == value) return;
				interactableValue = value;
				if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) {
					EventSystem.current.SetSelectedGameObject(null);
				}
				Transition();
			}
		}

		public Graphic targetGraphic {
			get { return targetGraphicValue; }
			set { targetGraphicValue = value; }
		}

		public virtual bool IsInteractable() {
			// Only the interactable flag counts here. Unity also returns false when an enclosing
			// CanvasGroup blocks interaction, but this stub never checks CanvasGroups.
			return interactableValue;
		}

		protected SelectionState currentSelectionState {
			get {
				if (!IsInteractable()) return SelectionState.Disabled;
				if (pointerDown) return SelectionState.Pressed;
				if (hasSelection || pointerInside) return SelectionState.Highlighted;
				return SelectionState.Normal;
			}
		}

		protected override void Awake() {
			base.Awake();
			if (targetGraphicValue == null) targetGraphicValue = GetComponent<Graphic>();
		}

		protected override void OnEnable() {
			base.OnEnable();
			if (!enabledSelectables.Contains(this)) enabledSelectables.Add(this);
			hasSelection = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
			Transition();
		}

		protected override void OnDisable() {
			enabledSelectables.Remove(this);
			pointerInside = pointerDown = hasSelection = false;
			Transition();
			base.OnDisable();
		}

		void Transition() {
			DoStateTransition(currentSelectionState, false);
		}

		/// <summary>Shows the state (here it is only kept: nothing is drawn).</summary>
		protected virtual void DoStateTransition(SelectionState state, bool instant) {
			shownState = state;
		}

		/// <summary>Makes it the EventSystem's selected object.</summary>
		public virtual void Select() {
			EventSystem system = EventSystem.current;
			if (system == null || system.alreadySelecting) return;
			system.SetSelectedGameObject(gameObject);
		}

		public virtual void OnSelect(BaseEventData eventData) {
			hasSelection = true;
			Transition();
		}

		public virtual void OnDeselect(BaseEventData eventData) {
			hasSelection = false;
			Transition();
		}

		/// <summary>Selects the neighbour in the move's direction, as the navigation says.</summary>
		public virtual void OnMove(AxisEventData eventData) {
			switch (eventData.moveDir) {
				case MoveDirection.Left: Navigate(eventData, FindSelectableOnLeft()); break;
				case MoveDirection.Right: Navigate(eventData, FindSelectableOnRight()); break;
				case MoveDirection.Up: Navigate(eventData, FindSelectableOnUp()); break;
				case MoveDirection.Down: Navigate(eventData, FindSelectableOnDown()); break;
			}
		}

		void Navigate(AxisEventData eventData, Selectable next) {
			if (next != null && next.IsActive()) eventData.selectedObject = next.gameObject;
		}

		public virtual void OnPointerDown(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left) return;
			if (IsInteractable() && navigationMode != Navigation.Mode.None && EventSystem.current != null) {
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			}
			pointerDown = true;
			Transition();
		}

		public virtual void OnPointerUp(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left) return;
			pointerDown = false;
			Transition();
		}

		public virtual void OnPointerEnter(PointerEventData eventData) {
			pointerInside = true;
			Transition();
		}

		public virtual void OnPointerExit(PointerEventData eventData) {
			pointerInside = false;
			Transition();
		}

		public virtual Selectable FindSelectableOnLeft() {
			if (navigationMode == Navigation.Mode.Explicit) return selectOnLeft;
			if ((navigationMode & Navigation.Mode.Horizontal) != 0) return FindSelectable(transform.rotation * Vector3.left);
			return null;
		}

		public virtual Selectable FindSelectableOnRight() {
			if (navigationMode == Navigation.Mode.Explicit) return selectOnRight;
			if ((navigationMode & Navigation.Mode.Horizontal) != 0) return FindSelectable(transform.rotation * Vector3.right);
			return null;
		}

		public virtual Selectable FindSelectableOnUp() {
			if (navigationMode == Navigation.Mode.Explicit) return selectOnUp;
			if ((navigationMode & Navigation.Mode.Vertical) != 0) return FindSelectable(transform.rotation * Vector3.up);
			return null;
		}

		public virtual Selectable FindSelectableOnDown() {
			if (navigationMode == Navigation.Mode.Explicit) return selectOnDown;
			if ((navigationMode & Navigation.Mode.Vertical) != 0) return FindSelectable(transform.rotation * Vector3.down);
			return null;
		}

		/// <summary>The interactable, navigable Selectable whose centre lies most nearly in this direction and nearest, or null.</summary>
		public Selectable FindSelectable(Vector3 direction) {
			direction = direction.normalized;
			Vector3 from = WorldCenter();
			Selectable best = null;
			float bestScore = float.NegativeInfinity;
			foreach (Selectable other in allSelectables) {
				if (other == this || !other.IsInteractable() || other.navigationMode == Navigation.Mode.None) continue;
				Vector3 toOther = other.WorldCenter() - from;
				float along = Vector3.Dot(direction, toOther);
				if (along <= 0) continue;
				float score = along / toOther.sqrMagnitude;
				if (score > bestScore) {
					bestScore = score;
					best = other;
				}
			}
			return best;
		}

		Vector3 WorldCenter() {
			RectTransform rt = transform as RectTransform;
			if (rt == null) return transform.position;
			Rect r = rt.rect;
			return rt.TransformPoint(new Vector3(r.x + r.width / 2, r.y + r.height / 2, 0));
		}
	}
}
