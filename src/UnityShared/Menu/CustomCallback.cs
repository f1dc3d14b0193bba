/*
 * Hands a menu element's component of type T to caller events. At AttachTo, attach fires and then
 * settingChange fires so T can show the setting's state. Later setting changes fire settingChange
 * again, and submit or click fires userChange.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityShared.IO;

namespace UnityShared.Menu {
    /// <summary>
    /// This callback allows you to hook into an element handled by menu.
    /// This assumes everything is interactable by the user.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CustomCallback<T> : IMenuActionHandler where T : UnityEngine.Object {
        private T t;
        public event Action<T> attach;
        public event Action<T> settingChange;
        public event Action<T> userChange;

        private ISetting setting;
        private MenuEventTriggers triggers;
        private Action<BaseEventData> dataCallback;

        /// <summary>
        /// With no setting, settingChange fires only once, inside AttachTo.
        /// </summary>
        public CustomCallback() { }

        // set is optional if user does not need to set initial state
        public CustomCallback(ISetting setting) {
            this.setting = setting;
            setting.onChange += OnSettingChange;
        }

        private void OnSettingChange(object data) {
            // t is null before AttachTo, so setting changes that come earlier are ignored.
            if (settingChange != null && t != null) {
                settingChange.Invoke(t);
            }
        }

        public void AttachTo(UIBehaviour element) {
            triggers = element.GetComponent<MenuEventTriggers>();
            t = element.GetComponentInChildren<T>();
            if (attach != null) {
                attach.Invoke(t);
            }
            if (settingChange != null) {
                settingChange.Invoke(t);
            }
            dataCallback = (BaseEventData data) => {
                Execute();
            };
            triggers.onSubmit += dataCallback;
            triggers.onPointerClick += dataCallback;
        }

        public void CleanUp() {
            triggers.onSubmit -= dataCallback;
            triggers.onPointerClick -= dataCallback;
            // The setting is null when the parameterless constructor was used, so there is nothing
            // to unsubscribe.
            if (setting != null) {
                setting.onChange -= OnSettingChange;
            }
        }

        public void Execute() {
            // Does nothing before AttachTo or when no userChange handler is set.
            if (t != null && userChange != null) {
                userChange.Invoke(t);
            }
        }
    }
}
