/*
 * Binds a bool setting to a Toggle: submit or click flips the setting, and the setting's onChange
 * pushes the new value back into the toggle.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityShared.IO;

namespace UnityShared.Menu {
    public class BoolSetting : IMenuActionHandler {
        private Toggle toggle;
        private ISetting<bool> setting;
        private Action<BaseEventData> dataCallback;
        private MenuEventTriggers triggers;

        public BoolSetting(ISetting<bool> setting) {
            this.setting = setting;
            setting.onChange += OnSettingChange;
        }

        private void OnSettingChange(object val) {
            bool tog = (bool)val;
            // The toggle is null until AttachTo runs, and it is only written when its state
            // differs from the new value.
            if (toggle != null && toggle.isOn != tog) {
                toggle.isOn = tog;
            }
        }

        public void AttachTo(UIBehaviour element) {
            triggers = element.GetComponent<MenuEventTriggers>();
            toggle = element.GetComponentInChildren<Toggle>();
            toggle.isOn = setting.Value;
            dataCallback = (BaseEventData data) => {
                Execute();
            };
            triggers.onSubmit += dataCallback;
            triggers.onPointerClick += dataCallback;
        }

        public void Execute() {
            // Does not touch the toggle; the toggle only updates when the setting raises onChange.
            setting.Value = !setting.Value;
        }

        /// <summary>
        /// AttachTo must run first, since triggers is null until then.
        /// </summary>
        public void CleanUp() {
            triggers.onSubmit -= dataCallback;
            triggers.onPointerClick -= dataCallback;
            setting.onChange -= OnSettingChange;
        }
    }
}
