/*
 * Extension methods let any MonoBehaviour subscribe to, unsubscribe from, trigger or wait for
 * events on the EventObject attached to its GameObject. A null MonoBehaviour throws, while a
 * missing EventObject makes the call do nothing, or return null for the coroutine form. Collect
 * waits for one occurrence of a named event on every live, enabled EventObject in a collection,
 * then fires a single callback. It can do this through a listener or as a coroutine that yields
 * until that point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Butcher.Core{
    public delegate void EventCallback(EventObject sender, object data);
    public static class Events {
        private const string eventObjectNullError = "{0}: event object is null (event name: {1})";
        /// <summary>
        /// The callback form fires synchronously when nothing is registered, so finished may
        /// already be true before the loop; otherwise the loop yields a frame at a time until the
        /// last observed object has triggered.
        /// </summary>
        public static IEnumerator Collect(ICollection<MonoBehaviour> observedItems, string eventName)
        {
            bool finished = false;
            Collect(observedItems, eventName, () => finished = true);
            if (observedItems.Count == 0) {
                finished = true;
            }
            while (!finished) {
                yield return null;
            }
        }
        public static void OnceEvent(this MonoBehaviour obj, string eventName, EventCallback listener)
        {
            if (obj == null) {
                throw new System.Exception(string.Format(Events.eventObjectNullError, "Once", eventName));
            }
            EventObject eventObject = obj.GetComponent<EventObject>();
            if (eventObject != null) {
                eventObject.Once(eventName, listener);
            }
        }
        public static void OnEvent(this MonoBehaviour obj, string eventName, EventCallback listener)
        {
            if (obj == null) {
                throw new System.Exception(string.Format(Events.eventObjectNullError, "On", eventName));
            }
            EventObject eventObject = obj.GetComponent<EventObject>();
            if (eventObject != null) {
                eventObject.On(eventName, listener);
            }
        }
        public static void OffEvent(this MonoBehaviour obj, string eventName, EventCallback listener)
        {
            if (obj == null) {
                throw new System.Exception(string.Format(Events.eventObjectNullError, "On", eventName));
            }
            EventObject eventObject = obj.GetComponent<EventObject>();
            if (eventObject != null) {
                eventObject.Off(eventName, listener);
            }
        }
        public static Coroutine OnEvent(this MonoBehaviour obj, string eventName)
        {
            if (obj == null) {
                throw new System.Exception(string.Format(Events.eventObjectNullError, "On", eventName));
            }
            EventObject eventObject = obj.GetComponent<EventObject>();
            if (eventObject != null) {
                // The coroutine runs on obj, so stopping or destroying obj ends the wait.
                return obj.StartCoroutine(eventObject.On(eventName));
            }
            return null;
        }
        public static void TriggerEvent(this MonoBehaviour obj, string eventName, object data)
        {
            if (obj == null) {
                throw new System.Exception(string.Format(Events.eventObjectNullError, "Trigger", eventName));
            }
            EventObject eventObject = obj.GetComponent<EventObject>();
            if (eventObject != null) {
                eventObject.Trigger(eventName, data);
            }
        }
        public static void TriggerEvent(this MonoBehaviour obj, string eventName)
        {
            TriggerEvent(obj, eventName, null);
        }
        public static void Collect(ICollection<MonoBehaviour> observedItems, string eventName, CollectiveEventListener collectiveCallback)
        {
            // Counter shared through the closure: each registration adds one, each first trigger
            // from a registered object subtracts one. With three items where one was destroyed and
            // one has no EventObject, target is 1 and the first trigger fires collectiveCallback.
            int target = 0;
            EventCallback eventCallback = delegate (EventObject sender, object o)
            {
                target--;
                if (target == 0) {
                    collectiveCallback();
                }
            };
            foreach (MonoBehaviour item in observedItems) {
                if (item != null && item.gameObject != null) //sprawdz czy nie zostal usuniety
					{ 
                    EventObject eventObject = item.GetComponent<EventObject>();
                    if (eventObject != null && !eventObject.IsDisabled) {//sprawdz czy nie jest disabled
						target++;
                        // Once makes each object count only its first trigger; the same item
                        // listed twice registers twice and counts twice.
                        eventObject.Once(eventName, eventCallback);
                    }
                }
            }
            // Nothing to wait for, so the callback fires immediately.
            if (target == 0) {
                collectiveCallback();
            }
        }
    }
}
