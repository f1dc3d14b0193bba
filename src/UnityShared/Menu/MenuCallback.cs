/*
 * Runs a plain action when its element is submitted or clicked; CleanUp must follow AttachTo.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityShared.IO;

namespace UnityShared.Menu {
    public class MenuCallback : IMenuActionHandler {
        private Action callback;
        private Action<BaseEventData> dataCallback;
        private MenuEventTriggers triggers;

        public MenuCallback(Action callback) {
            this.callback = callback;
        }

        public void AttachTo(UIBehaviour element) {
            triggers = element.GetComponent<MenuEventTriggers>();
            dataCallback = (BaseEventData data) => {
                Execute();
            };
            triggers.onSubmit += dataCallback;
            triggers.onPointerClick += dataCallback;
        }

        public void CleanUp() {
            triggers.onSubmit -= dataCallback;
            triggers.onPointerClick -= dataCallback;
        }

        public void Execute() {
            // The action is called without a null check, so one must always be supplied.
            callback();
        }
    }
}
