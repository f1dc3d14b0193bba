// Stand-in for UnityEngine.GameObject (the engine is not here): components, activation, tags and layers, lookups and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class GameObject : Object {
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal bool activeSelfValue = true;
		[NonSerialized] internal bool registered;
		[NonSerialized] internal bool isAsset;
		/// <summary>
		/// A plain field in this stub, so any string is kept; Unity's tag is a property that throws
		/// for a tag not defined in the tag manager.
		/// </summary>
		public string tag = "Untagged";
		public int layer;
		public bool isStatic;

		internal GameObject(string name, bool register) {
			this.name = name;
			Transform t = new Transform();
			t.gameObjectRef = this;
			components.Add(t);
			if (register) Host.Register(this);
		}

		public GameObject() : this("New Game Object") {
		}

		public GameObject(string name) : this(name, true) {
		}

		public GameObject(string name, params Type[] components) : this(name, true) {
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform {
			get { return (Transform)components[0]; }
		}

		public GameObject gameObject {
			get { return this; }
		}

		public bool activeSelf {
			get { return activeSelfValue; }
		}

		public bool activeInHierarchy {
			get {
				if (!activeSelfValue) return false;
				Transform parent = transform.parentRef;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value) {
			if (value == activeSelfValue) return;
			bool before = activeInHierarchy;
			activeSelfValue = value;
			Host.ActivationChanged(this, before);
		}

		public bool CompareTag(string tag) {
			return this.tag == tag;
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObjectRef = this;
			if (c is Transform) {
				Transform old = transform;
				Transform t = (Transform)c;
				t.CopyPlacement(old);
				components[0] = t;
				old.isDestroyed = true;
			} else {
				components.Add(c);
			}
			foreach (object attribute in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				RequireComponent rc = (RequireComponent)attribute;
				foreach (Type required in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 }) {
					if (required != null && !required.IsAbstract && GetComponent(required) == null) AddComponent(required);
				}
			}
			if (activeInHierarchy) Host.Awaken(c);
			return c;
		}

		public Component GetComponent(Type type) {
			foreach (Component c in components) {
				if (type.IsInstanceOfType(c) && !c.isDestroyed) return c;
			}
			return null;
		}

		public Component GetComponent(string type) {
			foreach (Component c in components) {
				if (c.GetType().Name == type && !c.isDestroyed) return c;
			}
			return null;
		}

		public T GetComponent<T>() {
			foreach (Component c in components) {
				if (c is T && !c.isDestroyed) return (T)(object)c;
			}
			return default(T);
		}

		public T[] GetComponents<T>() {
			var list = new List<T>();
			foreach (Component c in components) {
				if (c is T && !c.isDestroyed) list.Add((T)(object)c);
			}
			return list.ToArray();
		}

		public void GetComponents<T>(List<T> results) {
			results.Clear();
			results.AddRange(GetComponents<T>());
		}

		public T GetComponentInChildren<T>() {
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive) {
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() {
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive) {
			var list = new List<T>();
			CollectInChildren(this, includeInactive, list);
			return list.ToArray();
		}

		static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list) {
			if (!includeInactive && !go.activeInHierarchy) return;
			list.AddRange(go.GetComponents<T>());
			foreach (Transform child in go.transform.children) CollectInChildren(child.gameObject, includeInactive, list);
		}

		/// <summary>
		/// Inactive objects are searched too in this stub; Unity's default skips components on
		/// inactive GameObjects.
		/// </summary>
		public T GetComponentInParent<T>() {
			for (Transform t = transform; t != null; t = t.parentRef) {
				T c = t.gameObject.GetComponent<T>();
				if (c != null && !c.Equals(null)) return c;
			}
			return default(T);
		}

		/// <summary>
		/// Likewise collects from inactive objects, which Unity's parameterless overload leaves
		/// out.
		/// </summary>
		public T[] GetComponentsInParent<T>() {
			var list = new List<T>();
			for (Transform t = transform; t != null; t = t.parentRef) list.AddRange(t.gameObject.GetComponents<T>());
			return list.ToArray();
		}

		public void SendMessage(string methodName) {
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value) {
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options) {
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options) {
			if (!Messages.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver) {
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			bool received = false;
			for (Transform t = transform; t != null; t = t.parentRef) received |= Messages.Send(t.gameObject, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName) {
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter) {
			BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options) {
			BroadcastMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) {
			if (!Broadcast(this, methodName, parameter) && options == SendMessageOptions.RequireReceiver) {
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
			}
		}

		static bool Broadcast(GameObject go, string methodName, object parameter) {
			bool received = Messages.Send(go, methodName, parameter);
			foreach (Transform child in go.transform.children.ToArray()) received |= Broadcast(child.gameObject, methodName, parameter);
			return received;
		}

		public static GameObject Find(string name) {
			foreach (GameObject go in Host.AllObjects()) {
				// Only an exact name matches here; Unity also takes a path with slashes, such as a
				// parent name, a slash and a child name.
				if (go.activeInHierarchy && go.name == name) return go;
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag) {
			// An undefined tag gives an empty array here, while Unity throws a UnityException.
			return Host.AllObjects().FindAll(go => go.activeInHierarchy && go.tag == tag).ToArray();
		}
	}

	public enum SendMessageOptions {
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}
}
