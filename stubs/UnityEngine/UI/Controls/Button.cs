// Stand-in for UnityEngine.UI.Button (the engine is not here): a Selectable whose click (left button) or submit calls onClick.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public class Button : Selectable, IPointerClickHandler, ISubmitHandler {
		public class ButtonClickedEvent : UnityEvent {
		}

		// Listeners added at run time are not copied by Instantiate.
		[NonSerialized] ButtonClickedEvent onClickValue = new ButtonClickedEvent();

		public ButtonClickedEvent onClick {
			get { return onClickValue; }
			set { onClickValue = value; }
		}

		void Press() {
			if (!IsActive() || !IsInteractable()) return;
			onClickValue.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left) return;
			Press();
		}

		public virtual void OnSubmit(BaseEventData eventData) {
			Press();
		}
	}
}
