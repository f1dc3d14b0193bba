/*
 * Holds named multicast callbacks for one GameObject. On and Once add listeners under a string
 * key, Off removes them, and Trigger invokes everything under that key with this object as sender.
 * After Disable, new registrations are ignored, but existing listeners can still be triggered and
 * removed. The IEnumerator overload of On lets a coroutine wait until an event fires once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Butcher.Core;


namespace Butcher.Core
{

    public class EventObject : MonoBehaviour
    {
        bool isDisabled;
        Dictionary<string, EventCallback> listenersMap = new Dictionary<string, EventCallback>();
        public bool IsDisabled => isDisabled;
        private void Awake()
        {

        }
        public void Once(string eventName, EventCallback listener)
        {
            if (isDisabled) return;
            // Declared before assignment so the anonymous method can refer to itself when it
            // unsubscribes after its first call.
            EventCallback wrapper = null;
            wrapper = delegate (EventObject sender, object data)
            {
                listener(sender, data);
                // Removing during Trigger does not affect the call in progress, because a
                // delegate's invocation list is fixed when it is invoked.
                this.Off(eventName, wrapper);
            };
            this.On(eventName, wrapper);
        }

        public IEnumerator On(string eventName)
        {
            if (!isDisabled) {
                bool finished = false;
                this.Once(eventName, (sender, data) => { finished = true; });
                // Yields one frame at a time; if the event never fires, the coroutine never ends.
                while (!finished) { yield return null; }
            }
        }
        public void On(string eventName, EventCallback listener)
        {
            if (isDisabled) return;
            if (!this.listenersMap.ContainsKey(eventName)) {
                this.listenersMap.Add(eventName, null);
            }
            // Delegate.Combine allows duplicates, so registering the same listener twice makes it
            // run twice per Trigger.
            this.listenersMap[eventName] = (EventCallback)Delegate.Combine(this.listenersMap[eventName], listener);
        }
        public void Off(string eventName, EventCallback listener)
        {
            if (this.listenersMap.ContainsKey(eventName)) {
                // Delegate.Remove takes out the last matching entry; when none are left the key
                // remains with a null value, which Trigger checks for.
                this.listenersMap[eventName] = (EventCallback)Delegate.Remove(this.listenersMap[eventName], listener);
            }
        }
        public void Trigger(string eventName)
        {
            this.Trigger(eventName, null);
        }
        public void Trigger(string eventName, object data)
        {
            if (this.listenersMap.ContainsKey(eventName) && this.listenersMap[eventName] != null) {
                this.listenersMap[eventName](this, data);
            }
        }
        public void Disable() {
            isDisabled = true;
        }
    }
}
