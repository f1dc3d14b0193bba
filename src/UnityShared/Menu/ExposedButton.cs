using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityShared.Menu {
    /// <summary>
    /// Simple button that exposed the inner workings of state transition & click sfx <br/>
    /// to other handlers. Useful when other handlers want to trigger button click sfx, <br />
    /// or force a button to highlight/normal/disable/pressed.
    /// </summary>
    public class ExposedButton : Button {
        /// <summary>
        /// Button handles left clicks itself. This wires the right button to the
        /// pressed/highlighted visuals, and only when MenuEventTriggers is present.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            MenuEventTriggers triggers = GetComponent<MenuEventTriggers>();
            if (triggers != null) {
                triggers.onPointerDown += OnPointerDown;
                triggers.onPointerUp += OnPointerUp;
            }
        }

        private void OnPointerDown(BaseEventData bed) {
            // The event data must be a PointerEventData; otherwise pointer is null and the next
            // line throws.
            PointerEventData pointer = bed as PointerEventData;
            if (pointer.button == PointerEventData.InputButton.Right) {
                SetPressed();
            }
        }

        private void OnPointerUp(BaseEventData bed) {
            PointerEventData pointer = bed as PointerEventData;
            if (pointer.button == PointerEventData.InputButton.Right) {
                SetHighlighted();
            }
        }

        public void SetPressed() {
            // false requests a normal, non-instant transition.
            DoStateTransition(SelectionState.Pressed, false);
        }

        public void SetHighlighted() {
            DoStateTransition(SelectionState.Highlighted, false);
        }

        public void SetNormal() {
            DoStateTransition(SelectionState.Normal, false);
        }
    }
}
