// Stand-in for UnityEngine.Component and Behaviour (the engine is not here): a part of a GameObject, forwarding lookups and messages to it.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Component : Object {
		[NonSerialized] internal GameObject gameObjectRef;

		public GameObject gameObject {
			get { return gameObjectRef; }
		}

		public Transform transform {
			get { return gameObjectRef.transform; }
		}

		public override string name {
			get { return gameObjectRef.name; }
			set { gameObjectRef.name = value; }
		}

		public string tag {
			get { return gameObjectRef.tag; }
			// Any string is stored here; Unity throws a UnityException when the tag is not defined
			// in its tag manager.
			set { gameObjectRef.tag = value; }
		}

		public bool CompareTag(string tag) {
			// An undefined tag just gives false here, where Unity reports that the tag is not
			// defined.
			return gameObjectRef.tag == tag;
		}

		public Component GetComponent(Type type) {
			return gameObjectRef.GetComponent(type);
		}

		public Component GetComponent(string type) {
			return gameObjectRef.GetComponent(type);
		}

		public T GetComponent<T>() {
			return gameObjectRef.GetComponent<T>();
		}

		public T[] GetComponents<T>() {
			return gameObjectRef.GetComponents<T>();
		}

		public void GetComponents<T>(List<T> results) {
			gameObjectRef.GetComponents<T>(results);
		}

		public T GetComponentInChildren<T>() {
			return gameObjectRef.GetComponentInChildren<T>();
		}

		public T GetComponentInChildren<T>(bool includeInactive) {
			return gameObjectRef.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>() {
			return gameObjectRef.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive) {
			return gameObjectRef.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInParent<T>() {
			return gameObjectRef.GetComponentInParent<T>();
		}

		public T[] GetComponentsInParent<T>() {
			return gameObjectRef.GetComponentsInParent<T>();
		}

		public void SendMessage(string methodName) {
			gameObjectRef.SendMessage(methodName);
		}

		public void SendMessage(string methodName, object value) {
			gameObjectRef.SendMessage(methodName, value);
		}

		public void SendMessage(string methodName, SendMessageOptions options) {
			gameObjectRef.SendMessage(methodName, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options) {
			gameObjectRef.SendMessage(methodName, value, options);
		}

		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			gameObjectRef.SendMessageUpwards(methodName, value, options);
		}

		public void BroadcastMessage(string methodName) {
			gameObjectRef.BroadcastMessage(methodName);
		}

		public void BroadcastMessage(string methodName, object parameter) {
			gameObjectRef.BroadcastMessage(methodName, parameter);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options) {
			gameObjectRef.BroadcastMessage(methodName, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) {
			gameObjectRef.BroadcastMessage(methodName, parameter, options);
		}
	}

	public class Behaviour : Component {
		[NonSerialized] internal bool awoken;
		[NonSerialized] internal bool started;
		[NonSerialized] internal bool enableCalled;
		bool enabledValue = true;

		public bool enabled {
			get { return enabledValue; }
			set {
				if (value == enabledValue) return;
				enabledValue = value;
				Host.EnabledChanged(this);
			}
		}

		public bool isActiveAndEnabled {
			get { return enabledValue && gameObjectRef != null && gameObjectRef.activeInHierarchy; }
		}
	}
}
