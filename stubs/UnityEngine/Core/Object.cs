// Stand-in for UnityEngine.Object (the engine is not here): names, Instantiate as a deep clone, destruction at the end of the frame, null after destruction.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Object {
		static int nextId = 1;
		[NonSerialized] int instanceId = nextId++;
		[NonSerialized] internal bool isDestroyed;
		[NonSerialized] internal bool pendingDestroy;
		[NonSerialized] string objectName = "";
		public HideFlags hideFlags;

		public virtual string name {
			get { return objectName; }
			set { objectName = value; }
		}

		public int GetInstanceID() {
			return instanceId;
		}

		public override string ToString() {
			return name + " (" + GetType().FullName + ")";
		}

		internal static bool IsNull(Object o) {
			return ReferenceEquals(o, null) || o.isDestroyed;
		}

		public static bool operator ==(Object a, Object b) {
			bool aNull = IsNull(a), bNull = IsNull(b);
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) {
			return !(a == b);
		}

		public override bool Equals(object other) {
			if (other == null) return IsNull(this);
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode() {
			return instanceId;
		}

		public static implicit operator bool(Object o) {
			return !IsNull(o);
		}

		public static Object Instantiate(Object original) {
			return Cloner.Clone(original, null, null, null);
		}

		public static Object Instantiate(Object original, Transform parent) {
			return Cloner.Clone(original, parent, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			return Cloner.Clone(original, null, position, rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) {
			return Cloner.Clone(original, parent, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object {
			return (T)Cloner.Clone(original, null, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object {
			return (T)Cloner.Clone(original, parent, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			return (T)Cloner.Clone(original, null, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object {
			return (T)Cloner.Clone(original, parent, position, rotation);
		}

		public static void Destroy(Object obj) {
			Host.ScheduleDestroy(obj, 0);
		}

		public static void Destroy(Object obj, float t) {
			Host.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj) {
			Host.DestroyNow(obj);
		}

		/// <summary>
		/// Empty in this stub, so nothing changes for the object, unlike Unity, which keeps it
		/// alive when a new scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object obj) {
		}

		public static Object[] FindObjectsOfType(Type type) {
			return Host.FindObjects(type).ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object {
			return Host.FindObjects(typeof(T)).ConvertAll(o => (T)o).ToArray();
		}
	}

	public enum HideFlags {
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}
}
