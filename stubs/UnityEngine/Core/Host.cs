// Part of the Unity engine stand-in: what the Unity player does around the scripts. It keeps the scene's objects, calls
// Awake/OnEnable/Start/FixedUpdate/Update/LateUpdate/OnGUI/OnDisable/OnDestroy/OnApplicationQuit as Unity does, runs coroutines
// and Invoke, destroys at the end of the frame, and registers what Resources.Load returns. The start (src/Start) drives it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public static class Host {
		internal class Invocation {
			public string methodName;
			public float time;
			public float repeatRate;

			public Invocation(string methodName, float time, float repeatRate) {
				this.methodName = methodName;
				this.time = time;
				this.repeatRate = repeatRate;
			}
		}

		static List<GameObject> objects = new List<GameObject>();
		static List<Object> pendingDestroy = new List<Object>();
		static List<KeyValuePair<Object, float>> timedDestroy = new List<KeyValuePair<Object, float>>();
		internal static Dictionary<string, Object> resources = new Dictionary<string, Object>();
		static float fixedAccumulator;
		static bool quitting;

		/// <summary>True once Application.Quit was called.</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>Registers an asset (a prefab, a texture...) that Resources.Load returns under this path.</summary>
		public static void RegisterResource(string path, Object asset) {
			resources[path] = asset;
		}

		/// <summary>A new GameObject that is an asset (a prefab), not in the scene: its scripts do not run; Instantiate puts copies of it in the scene.</summary>
		public static GameObject CreatePrefab(string name, Transform parent = null) {
			GameObject go = new GameObject(name, false);
			go.isAsset = true;
			if (parent != null) go.transform.SetParent(parent, false);
			return go;
		}

		/// <summary>True for a prefab made by CreatePrefab and its children.</summary>
		public static bool IsPrefab(GameObject go) {
			return go.isAsset;
		}

		/// <summary>Empties the scene and the engine's clocks and input, for a fresh start (as a player, not the editor).</summary>
		public static void Reset() {
			foreach (GameObject go in objects.ToArray()) {
				foreach (Component c in go.components) c.isDestroyed = true;
				go.isDestroyed = true;
			}
			objects.Clear();
			pendingDestroy.Clear();
			timedDestroy.Clear();
			resources.Clear();
			fixedAccumulator = 0;
			QuitRequested = false;
			quitting = false;
			Application.runsInEditor = false;
			Time.Reset();
			Input.Reset();
		}

		internal static List<GameObject> AllObjects() {
			objects.RemoveAll(go => go.isDestroyed);
			return new List<GameObject>(objects);
		}

		internal static void Register(GameObject go) {
			if (go.registered) return;
			go.registered = true;
			objects.Add(go);
		}

		internal static List<Object> FindObjects(Type type) {
			var found = new List<Object>();
			foreach (GameObject go in AllObjects()) {
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components) {
					if (type.IsInstanceOfType(c) && !c.isDestroyed) found.Add(c);
				}
			}
			return found;
		}

		static void Call(Component target, string method) {
			MethodInfo m = Messages.Find(target.GetType(), method);
			if (m == null) return;
			object result = Messages.Invoke(target, m, null);
			if (result is System.Collections.IEnumerator && target is MonoBehaviour && !target.isDestroyed && target.gameObject.activeInHierarchy) {
				((MonoBehaviour)target).StartCoroutine((System.Collections.IEnumerator)result);
			}
		}

		internal static void Activate(GameObject root) {
			if (!root.activeInHierarchy || root.isAsset) return;
			var subtree = new List<GameObject>();
			Collect(root, subtree, true);
			foreach (GameObject go in subtree) {
				foreach (Component c in go.components.ToArray()) Awaken(c);
			}
		}

		internal static void Awaken(Component c) {
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb.isDestroyed || mb.gameObject.isAsset || !mb.gameObject.activeInHierarchy) return;
			if (!mb.awoken) {
				mb.awoken = true;
				Call(mb, "Awake");
			}
			if (mb.enabled && !mb.enableCalled && !mb.isDestroyed && mb.gameObject.activeInHierarchy) {
				mb.enableCalled = true;
				Call(mb, "OnEnable");
			}
		}

		static void Disable(MonoBehaviour mb) {
			if (!mb.enableCalled) return;
			mb.enableCalled = false;
			Call(mb, "OnDisable");
		}

		static void Collect(GameObject go, List<GameObject> list, bool onlyActive) {
			if (onlyActive && !go.activeSelf) return;
			list.Add(go);
			foreach (Transform child in go.transform.children.ToArray()) Collect(child.gameObject, list, onlyActive);
		}

		internal static void ActivationChanged(GameObject go, bool before) {
			bool after = go.activeInHierarchy;
			if (before == after) return;
			if (after) {
				Activate(go);
				return;
			}
			var subtree = new List<GameObject>();
			Collect(go, subtree, false);
			subtree.RemoveAll(g => !g.activeSelf && g != go);
			foreach (GameObject g in subtree) {
				foreach (Component c in g.components.ToArray()) {
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null) continue;
					Disable(mb);
					mb.StopAllCoroutines();
				}
			}
		}

		internal static void EnabledChanged(Behaviour b) {
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || mb.gameObject == null || !mb.gameObject.activeInHierarchy) return;
			if (b.enabled) {
				Awaken(mb);
			} else {
				Disable(mb);
			}
		}

		internal static void ScheduleDestroy(Object obj, float delay) {
			if (Object.IsNull(obj)) return;
			// Prefabs from CreatePrefab are destroyed like scene objects here, while Unity refuses
			// to Destroy an asset and logs an error instead.
			if (delay > 0) {
				timedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
			} else if (!obj.pendingDestroy) {
				obj.pendingDestroy = true;
				pendingDestroy.Add(obj);
			}
		}

		internal static void DestroyNow(Object obj) {
			if (Object.IsNull(obj)) return;
			GameObject go = obj as GameObject;
			if (go != null) {
				if (go.transform.parentRef != null) go.transform.parentRef.children.Remove(go.transform);
				go.transform.parentRef = null;
				var subtree = new List<GameObject>();
				Collect(go, subtree, false);
				foreach (GameObject g in subtree) {
					foreach (Component c in g.components.ToArray()) DestroyComponent(c);
				}
				foreach (GameObject g in subtree) g.isDestroyed = true;
				return;
			}
			Component component = obj as Component;
			if (component != null) {
				// A Transform is marked destroyed here too, though it stays in the component list;
				// Unity refuses to destroy a Transform component and logs an error.
				DestroyComponent(component);
				if (!(component is Transform)) component.gameObject.components.Remove(component);
				return;
			}
			obj.isDestroyed = true;
		}

		static void DestroyComponent(Component c) {
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) {
				Disable(mb);
				mb.StopAllCoroutines();
				if (mb.awoken) Call(mb, "OnDestroy");
			}
			c.isDestroyed = true;
		}

		static List<MonoBehaviour> Behaviours() {
			var list = new List<MonoBehaviour>();
			foreach (GameObject go in AllObjects()) {
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components) {
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && !mb.isDestroyed) list.Add(mb);
				}
			}
			return list;
		}

		static bool Live(MonoBehaviour mb) {
			return !mb.isDestroyed && mb.gameObject.activeInHierarchy;
		}

		static void RunStarts() {
			foreach (MonoBehaviour mb in Behaviours()) {
				if (mb.awoken && !mb.started && mb.enabled && Live(mb)) {
					mb.started = true;
					Call(mb, "Start");
				}
			}
		}

		static void CallAll(List<MonoBehaviour> behaviours, string method) {
			foreach (MonoBehaviour mb in behaviours) {
				if (mb.enabled && mb.started && Live(mb)) Call(mb, method);
			}
		}

		static void RunCoroutines(List<MonoBehaviour> behaviours, Coroutine.Wait phase) {
			foreach (MonoBehaviour mb in behaviours) {
				foreach (Coroutine c in mb.coroutines.ToArray()) {
					if (Live(mb) && c.Ready(phase)) c.Advance();
				}
			}
		}

		static void RunInvokes(List<MonoBehaviour> behaviours) {
			foreach (MonoBehaviour mb in behaviours) {
				foreach (Invocation i in mb.invocations.ToArray()) {
					if (!Live(mb) || i.time > Time.time || !mb.invocations.Contains(i)) continue;
					if (i.repeatRate >= 0) {
						i.time += Mathf.Max(i.repeatRate, Time.fixedDeltaTime);
					} else {
						mb.invocations.Remove(i);
					}
					Messages.Call(mb, i.methodName, null);
				}
			}
		}

		/// <summary>Runs one frame of 1/60 s (scaled by Time.timeScale).</summary>
		public static void Step() {
			Time.BeginFrame();
			Input.BeginFrame();
			RunStarts();
			fixedAccumulator += Time.deltaTime;
			while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0) {
				fixedAccumulator -= Time.fixedDeltaTime;
				CallAll(Behaviours(), "FixedUpdate");
				Physics.Simulate(Time.fixedDeltaTime);
			}
			RunStarts();
			List<MonoBehaviour> list = Behaviours();
			CallAll(list, "Update");
			RunInvokes(list);
			RunCoroutines(list, Coroutine.Wait.Frame);
			CallAll(list, "LateUpdate");
			Renderer.UpdateVisibility();
			GUI.RunOnGUI(Behaviours().FindAll(mb => mb.enabled && mb.started && Messages.Find(mb.GetType(), "OnGUI") != null));
			RunCoroutines(Behaviours(), Coroutine.Wait.EndOfFrame);
			EndFrame();
			Input.EndFrame();
			if (QuitRequested && !quitting) Quit();
		}

		static void EndFrame() {
			foreach (var timed in timedDestroy.ToArray()) {
				if (timed.Value <= Time.time) {
					timedDestroy.Remove(timed);
					ScheduleDestroy(timed.Key, 0);
				}
			}
			while (pendingDestroy.Count > 0) {
				Object[] batch = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object obj in batch) {
					obj.pendingDestroy = false;
					DestroyNow(obj);
				}
			}
		}

		/// <summary>Ends the game as when the window is closed: OnApplicationQuit, then OnDisable and OnDestroy of every object.</summary>
		public static void Quit() {
			quitting = true;
			foreach (MonoBehaviour mb in Behaviours()) Call(mb, "OnApplicationQuit");
			foreach (GameObject go in AllObjects()) {
				if (go.transform.parentRef == null) DestroyNow(go);
			}
			QuitRequested = true;
		}
	}
}
