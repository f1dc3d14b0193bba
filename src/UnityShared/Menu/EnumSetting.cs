/*
 * Acts as one choice of an enum setting. Its toggle is on only while the setting equals trueValue,
 * and selecting it stores trueValue. Whenever the setting raises onChange, handlers that share the
 * setting but hold different trueValues each recompute their toggle.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityShared.IO;

namespace UnityShared.Menu {
    /// <summary>
    /// Handles &lt;select&gt; element with 'enumSetting' attribute.
    /// </summary>
    public class EnumSetting : IMenuActionHandler {
        private Toggle toggle;
        private ISetting setting;
        private object trueValue;
        private MenuEventTriggers triggers;
        private Action<BaseEventData> dataCallback;

        public EnumSetting(ISetting setting, object trueValue) {
            this.setting = setting;
            this.trueValue = trueValue;
            // Throws before subscribing, so a failed constructor leaves no handler attached to the
            // setting.
            if (!setting.GetWrappedType().IsEnum) {
                throw new Exception("Enum is required for this handler.");
            }
            setting.onChange += OnSettingChange;
        }

        private void OnSettingChange(object val) {
            // This is equality of boxed values, so trueValue must be a value of the same enum
            // type; a boxed int with the same number would not match.
            bool selected = val.Equals(trueValue);
            if (toggle != null && toggle.isOn != selected) {
                toggle.isOn = selected;
            }
        }

        public void AttachTo(UIBehaviour element) {
            triggers = element.GetComponent<MenuEventTriggers>();
            toggle = element.GetComponentInChildren<Toggle>();
            toggle.isOn = setting.BoxedValue.Equals(trueValue);
            dataCallback = (BaseEventData data) => {
                Execute();
            };
            triggers.onSubmit += dataCallback;
            triggers.onPointerClick += dataCallback;
        }

        public void Execute() {
            // Reselecting the already chosen value still writes trueValue again.
            setting.BoxedValue = trueValue;
        }

        public void CleanUp() {
            triggers.onSubmit -= dataCallback;
            triggers.onPointerClick -= dataCallback;
            setting.onChange -= OnSettingChange;
        }
    }
}
