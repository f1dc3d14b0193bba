/*
 * Shows a key binding's current code in a ValueElement. On submit or click it starts a key probe
 * through GameMenu, and uses the joystick probe when the setting is a JoystickConfig.JoyMapping.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityShared.IO;
using UnityShared.Input;

namespace UnityShared.Menu {
    public class KeySetting : IMenuActionHandler {
        private ISetting<GameKeyCode> setting;
        private ValueElement value;
        private string actionName;
        private MenuEventTriggers triggers;

        public KeySetting(ISetting<GameKeyCode> setting, string actionName) {
            this.setting = setting;
            this.actionName = actionName;

            setting.onChange += OnSettingChange;
        }

        private void OnSettingChange(object val) {
            if (value != null) {
                // Shows the code's enum name, which for a JoyMapping is the concrete code for its
                // joystick.
                value.SetValue(val.ToString());
            }
        }

        public void AttachTo(UIBehaviour element) {
            this.triggers = element.GetComponent<MenuEventTriggers>();
            this.value = element.GetComponentInChildren<ValueElement>();
            value.SetValue(setting.Value.ToString());
            this.triggers.onSubmit += OnSubmit;
            triggers.onPointerClick += OnSubmit;

        }

        private void OnSubmit(BaseEventData data) {
            Execute();
        }

        public void Execute() {
            // JoyMapping needs its own probe, so it is checked before falling back to the generic
            // key probe.
            if (setting is JoystickConfig.JoyMapping) {
                GameMenu.ProbeJoystickConfigKey(actionName, setting as JoystickConfig.JoyMapping);
            } else {
                GameMenu.ProbeKey(actionName, setting);
            }
        }

        /// <summary>
        /// AttachTo must have run first, since triggers is only set there.
        /// </summary>
        public void CleanUp() {
            triggers.onSubmit -= OnSubmit;
            triggers.onPointerClick -= OnSubmit;

            setting.onChange -= OnSettingChange;
        }
    }
}
