// Stand-in for UnityEngine.MonoBehaviour (the engine is not here): coroutines and Invoke run by the frame loop of Host.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class MonoBehaviour : Behaviour {
		[NonSerialized] internal List<Coroutine> coroutines = new List<Coroutine>();
		[NonSerialized] internal List<Host.Invocation> invocations = new List<Host.Invocation>();
		public bool useGUILayout = true;

		public Coroutine StartCoroutine(IEnumerator routine) {
			if (routine == null) throw new ArgumentNullException("routine");
			if (!gameObjectRef.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			coroutines.Add(c);
			c.Advance();
			return c;
		}

		public void StopCoroutine(Coroutine routine) {
			if (routine == null) return;
			routine.Stop();
		}

		public void StopCoroutine(IEnumerator routine) {
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.Runs(routine)) c.Stop();
			}
		}

		public void StopAllCoroutines() {
			foreach (Coroutine c in coroutines.ToArray()) c.Stop();
		}

		public void Invoke(string methodName, float time) {
			invocations.Add(new Host.Invocation(methodName, Time.time + time, -1));
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate) {
			invocations.Add(new Host.Invocation(methodName, Time.time + time, repeatRate));
		}

		public void CancelInvoke(string methodName) {
			invocations.RemoveAll(i => i.methodName == methodName);
		}
	}
}
