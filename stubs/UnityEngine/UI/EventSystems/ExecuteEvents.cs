// Stand-in for UnityEngine.EventSystems.ExecuteEvents (the engine is not here): sends an event to the components of an object
// that implement its handler interface.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
	public static class ExecuteEvents {
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<IPointerEnterHandler> pointerEnterHandler {
			get { return (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d)); }
		}

		public static EventFunction<IPointerExitHandler> pointerExitHandler {
			get { return (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d)); }
		}

		public static EventFunction<IPointerDownHandler> pointerDownHandler {
			get { return (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d)); }
		}

		public static EventFunction<IPointerUpHandler> pointerUpHandler {
			get { return (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d)); }
		}

		public static EventFunction<IPointerClickHandler> pointerClickHandler {
			get { return (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d)); }
		}

		public static EventFunction<IScrollHandler> scrollHandler {
			get { return (h, d) => h.OnScroll(ValidateEventData<PointerEventData>(d)); }
		}

		public static EventFunction<ISelectHandler> selectHandler {
			get { return (h, d) => h.OnSelect(d); }
		}

		public static EventFunction<IDeselectHandler> deselectHandler {
			get { return (h, d) => h.OnDeselect(d); }
		}

		public static EventFunction<IMoveHandler> moveHandler {
			get { return (h, d) => h.OnMove(ValidateEventData<AxisEventData>(d)); }
		}

		public static EventFunction<ISubmitHandler> submitHandler {
			get { return (h, d) => h.OnSubmit(d); }
		}

		public static EventFunction<ICancelHandler> cancelHandler {
			get { return (h, d) => h.OnCancel(d); }
		}

		public static T ValidateEventData<T>(BaseEventData data) where T : class {
			T typed = data as T;
			if (typed == null) throw new ArgumentException("Invalid type: " + (data == null ? "null" : data.GetType().Name) + " passed to event expecting " + typeof(T).Name);
			return typed;
		}

		// The components of the object that take events of T: those that are Behaviours must be enabled on an active object.
		static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler {
			var list = new List<T>();
			if (target == null || !target.activeInHierarchy) return list;
			foreach (T handler in target.GetComponents<T>()) {
				Behaviour behaviour = handler as Behaviour;
				if (behaviour != null && !behaviour.isActiveAndEnabled) continue;
				list.Add(handler);
			}
			return list;
		}

		/// <summary>Sends the event to every handler of T on the object; false when there is none. A handler that throws is logged.</summary>
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler {
			List<T> handlers = Handlers<T>(target);
			foreach (T handler in handlers) {
				Object unityObject = handler as Object;
				if (!ReferenceEquals(unityObject, null) && unityObject == null) continue;
				try {
					functor(handler, eventData);
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
			return handlers.Count > 0;
		}

		public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler {
			return Handlers<T>(go).Count > 0;
		}

		/// <summary>The object itself or its nearest parent that has a handler of T.</summary>
		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler {
			if (root == null) return null;
			for (Transform t = root.transform; t != null; t = t.parent) {
				if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
			}
			return null;
		}

		/// <summary>Sends the event to the object or its nearest parent that handles it; that object, or null.</summary>
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler {
			GameObject handler = GetEventHandler<T>(root);
			if (handler != null) Execute(handler, eventData, callbackFunction);
			return handler;
		}
	}
}
