/*
 * Menu option that cycles through Screen.resolutions and labels the choice via
 * Config.ResolutionToString. AttachTo must run before input or CleanUp: it finds the triggers and
 * the label, starts at Screen.currentResolution and subscribes the handlers, which CleanUp
 * removes. Right, left click and submit step forward; left and other mouse buttons step back. Each
 * step wraps at both ends and passes the resolution to onChange.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityShared.Menu;

namespace Butcher.UI.Menu {
    public class ResolutionSetting : IMenuActionHandler {
        ValueElement value;
        MenuEventTriggers triggers;

        Action<Resolution> onChange;

        int index = -1;

        public ResolutionSetting(Action<Resolution> onChange) {
            this.onChange = onChange;
            Init();
        }

        private void Init() {
            // Throws on construction when no resolution is listed.
            if (Screen.resolutions.Length == 0) {
                throw new Exception("There's no available resolution.");
            }
        }

        #region IMenuActionHandler implementation
        public void AttachTo(UIBehaviour element) {
            triggers = element.GetComponent<MenuEventTriggers>();
            value = element.GetComponentInChildren<ValueElement>();

            // IndexOf returns -1 when the current resolution is not in the list, yet the label
            // still shows it. Execute then moves to the first entry, and ExecuteReversed to the
            // last.
            index = Array.IndexOf(Screen.resolutions, Screen.currentResolution);
            value.SetValue(Butcher.Game.Config.ResolutionToString(Screen.currentResolution));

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
            index++;
            if (index >= Screen.resolutions.Length) {
                index = 0;
            }
            OnChange();
        }

        public void ExecuteReversed() {
            index--;
            // Wraps before the start: from index 0 with five resolutions, it steps to 4.
            if (index < 0) {
                index = Screen.resolutions.Length - 1;
            }
            OnChange();
        }

        void OnChange() {
            // With a null onChange, only the label is updated.
            if (index >= 0 && index < Screen.resolutions.Length) {
                Resolution resolution = Screen.resolutions[index];
                value.SetValue(Butcher.Game.Config.ResolutionToString(resolution));

                if (onChange != null) {
                    onChange(resolution);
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
