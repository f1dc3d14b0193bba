/*
 * Cycles a setting through values chosen by caller delegates. The current value is shown through
 * settingToString in a ValueElement. Moves, clicks and submit pass the setting's value to
 * nextSetting or prevSetting and write the result back. Any delegate left null gets a default, and
 * both default steps return the value unchanged, so without callbacks input only rewrites the same
 * value.
 */
using System;
using UnityEngine.EventSystems;
using UnityShared.IO;

namespace UnityShared.Menu {
    /// <summary>
    /// Flip element through a selected subset of options. By default move left <br/>
    /// and move right are empty methods, unless callbacks are set. This callback  <br/>
    /// should end up with result getData() is consumed and is ready for getData().
    /// </summary>
    public class ValueSetting : IMenuActionHandler {
        public Func<object, string> settingToString;
        public Func<object, object> nextSetting;
        public Func<object, object> prevSetting;
        /// <summary>
        /// The last value seen from AttachTo or onChange, used only for display.
        /// </summary>
        private object currentSetting;
        private ValueElement value;
        private MenuEventTriggers triggers;
        private ISetting setting;

        public ValueSetting(ISetting setting) {
            this.setting = setting;
            Init();
        }

        /// <summary>
        /// setup runs before Init, so delegates it sets win over the defaults.
        /// </summary>
        public ValueSetting(ISetting setting, Action<ValueSetting> setup) {
            this.setting = setting;
            setup(this);
            Init();
        }

        private void Init() {
            if (settingToString == null) {
                settingToString = DefaultSettingToString;
            }
            if (nextSetting == null) {
                nextSetting = DefaultNextSetting;
            }
            if (prevSetting == null) {
                // The default for going back is the same identity step used for going forward.
                prevSetting = DefaultNextSetting;
            }
            setting.onChange += OnSettingChange;
        }

        private void OnSettingChange(object val) {
            currentSetting = val;
            if (value != null) {
                value.SetValue(settingToString(currentSetting));
            }
        }

        public void AttachTo(UIBehaviour element) {
            triggers = element.GetComponent<MenuEventTriggers>();
            value = element.GetComponentInChildren<ValueElement>();
            // Reads the value at attach time so the display is right before any change event
            // arrives.
            currentSetting = setting.BoxedValue;
            value.SetValue(settingToString(currentSetting));
            triggers.onSubmit += OnSubmit;
            triggers.onPointerClick += OnPointerClick;
            triggers.onMove += OnMove;
        }

        private void OnMove(BaseEventData data) {
            AxisEventData axis = data as AxisEventData;
            // Only left and right act, each with the action sound.
            if (axis.moveDir == MoveDirection.Left) {
                SubMenu.PlayActionSound();
                ExecuteReversed();
            }
            if (axis.moveDir == MoveDirection.Right) {
                SubMenu.PlayActionSound();
                Execute();
            }
        }

        private void OnPointerClick(BaseEventData data) {
            PointerEventData pointer = data as PointerEventData;
            if (pointer.button == PointerEventData.InputButton.Left) {
                Execute();
            } else {
                // Any button other than left steps back.
                ExecuteReversed();
            }
        }

        private void OnSubmit(BaseEventData data) {
            Execute();
        }

        public void Execute() {
            // Steps from the stored setting rather than currentSetting, so the result always
            // builds on the setting's present value.
            setting.BoxedValue = nextSetting(setting.BoxedValue);
        }

        public void ExecuteReversed() {
            setting.BoxedValue = prevSetting(setting.BoxedValue);
        }

        private static string DefaultSettingToString(object setting) {
            return setting.ToString();
        }

        private static object DefaultNextSetting(object value) {
            return value;
        }

        /// <summary>
        /// AttachTo must run first, since triggers is only set there.
        /// </summary>
        public void CleanUp() {
            triggers.onSubmit -= OnSubmit;
            triggers.onPointerClick -= OnPointerClick;
            triggers.onMove -= OnMove;
            setting.onChange -= OnSettingChange;
        }
    }
}
