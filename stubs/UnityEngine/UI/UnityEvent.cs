// Stand-in for UnityEngine.Events.UnityEvent and UnityAction (the engine is not here): a list of listeners called in the order
// they were added. Button.onClick and Toggle.onValueChanged are these.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent {
		List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) {
			if (call != null) listeners.Add(call);
		}

		public void RemoveListener(UnityAction call) {
			listeners.Remove(call);
		}

		public void RemoveAllListeners() {
			listeners.Clear();
		}

		/// <summary>Calls every listener; one that throws is logged and the others still run.</summary>
		public void Invoke() {
			foreach (UnityAction call in listeners.ToArray()) {
				try {
					call();
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
		}
	}

	public class UnityEvent<T0> {
		List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) {
			if (call != null) listeners.Add(call);
		}

		public void RemoveListener(UnityAction<T0> call) {
			listeners.Remove(call);
		}

		public void RemoveAllListeners() {
			listeners.Clear();
		}

		public void Invoke(T0 arg0) {
			foreach (UnityAction<T0> call in listeners.ToArray()) {
				try {
					call(arg0);
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
		}
	}
}
