/*
 * Menu option that cycles through Display.displays and shows the selected index. AttachTo must run
 * before any input or CleanUp: it finds the triggers and the label, starts at Display.main and
 * subscribes the handlers, which CleanUp removes. Right, left click and submit step forward; left
 * and other mouse buttons step back. Each step wraps and reports the display to onChange.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityShared.Menu;

namespace Butcher.UI.Menu {
    public class DisplayNumberSetting : IMenuActionHandler {
        ValueElement value;
        MenuEventTriggers triggers;

        Action<Display, int> onChange;

        int index = -1;

        public DisplayNumberSetting(Action<Display, int> onChange) {
            this.onChange = onChange;
            Init();
        }

        private void Init() {
            // Constructing this with no displays throws.
            if (Display.displays.Length == 0) {
                throw new Exception("There's no available display.");
            }
        }

        #region IMenuActionHandler implementation
        public void AttachTo(UIBehaviour element) {
            triggers = element.GetComponent<MenuEventTriggers>();
            value = element.GetComponentInChildren<ValueElement>();

            // IndexOf gives -1 if Display.main is not in the list, and the label then reads "-1".
            // Execute next selects 0, and ExecuteReversed selects the last display.
            index = Array.IndexOf(Display.displays, Display.main);
            value.SetValue(index.ToString());

            triggers.onSubmit += OnSubmit;
            triggers.onPointerClick += OnPointerClick;
            triggers.onMove += OnMove;
        }

        void OnMove(BaseEventData data) {
            var axisData = data as AxisEventData;
            if (axisData.moveDir == MoveDirection.Left) {
                SubMenu.PlayActionSound();
                ExecuteReversed();
            }
            if (axisData.moveDir == MoveDirection.Right) {
                SubMenu.PlayActionSound();
                Execute();
            }
        }

        void OnPointerClick(BaseEventData data) {
            var pointerData = data as PointerEventData;
            if (pointerData.button == PointerEventData.InputButton.Left) {
                Execute();
            } else {
                ExecuteReversed();
            }
        }

        void OnSubmit(BaseEventData data) {
            Execute();
        }

        public void Execute() {
            // Wraps past the end: with two displays, index 1 steps to 0.
            index++;
            if (index >= Display.displays.Length) {
                index = 0;
            }
            OnChange();
        }

        public void ExecuteReversed() {
            index--;
            if (index < 0) {
                index = Display.displays.Length - 1;
            }
            OnChange();
        }

        void OnChange() {
            // Guards the label and the callback against an index outside the list. A null onChange
            // is skipped.
            if (index >= 0 && index < Display.displays.Length) {
                Display display = Display.displays[index];
                value.SetValue(index.ToString());

                if (onChange != null) {
                    onChange(display, index);
                }
            }
        }

        public void CleanUp() {
            triggers.onSubmit -= OnSubmit;
            triggers.onPointerClick -= OnPointerClick;
            triggers.onMove -= OnMove;
        }
        #endregion
    }
}
