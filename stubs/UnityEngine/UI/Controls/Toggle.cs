// Stand-in for UnityEngine.UI.Toggle (the engine is not here): a Selectable with an on/off state that a click (left button) or
// submit flips; onValueChanged hears each change.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler {
		public class ToggleEvent : UnityEvent<bool> {
		}

		[SerializeField] bool isOnValue;

		// Listeners added at run time are not copied by Instantiate.
		[NonSerialized] ToggleEvent onValueChangedValue = new ToggleEvent();

		public ToggleEvent onValueChanged {
			get { return onValueChangedValue; }
			set { onValueChangedValue = value; }
		}

		public bool isOn {
			get { return isOnValue; }
			set {
				if (isOnValue == value) return;
				isOnValue = value;
				onValueChangedValue.Invoke(value);
			}
		}

		void InternalToggle() {
			if (!IsActive() || !IsInteractable()) return;
			isOn = !isOn;
		}

		public virtual void OnPointerClick(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left) return;
			InternalToggle();
		}

		public virtual void OnSubmit(BaseEventData eventData) {
			InternalToggle();
		}
	}
}
