// Part of the Unity engine stand-in: what Object.Instantiate does. A GameObject is cloned with its children and their components;
// serialized fields are copied, and references that point into the original hierarchy point into the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine {
	static class Cloner {
		static Assembly engineAssembly = typeof(Object).Assembly;
		static Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

		public static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation) {
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject sourceObject = original as GameObject;
			Component sourceComponent = original as Component;
			if (sourceComponent != null) sourceObject = sourceComponent.gameObject;
			if (sourceObject == null) {
				Object copy = (Object)CopyObject(original, new Dictionary<object, object>());
				copy.name = original.name + "(Clone)";
				return copy;
			}

			var map = new Dictionary<object, object>();
			var sources = new List<GameObject>();
			Collect(sourceObject, sources);
			foreach (GameObject src in sources) {
				GameObject dst = new GameObject(src.name, false);
				dst.tag = src.tag;
				dst.layer = src.layer;
				dst.activeSelfValue = src.activeSelfValue;
				map[src] = dst;
				foreach (Component c in src.components) {
					if (c is Transform && c == src.transform && c.GetType() == typeof(Transform)) {
						map[c] = dst.transform;
						continue;
					}
					Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
					if (c == src.transform) {
						dst.components[0] = nc;
					} else {
						dst.components.Add(nc);
					}
					nc.gameObjectRef = dst;
					map[c] = nc;
				}
			}
			foreach (GameObject src in sources) {
				foreach (Component c in src.components) {
					CopyFields(c, map[c], map);
				}
			}
			foreach (GameObject src in sources) {
				Transform st = src.transform, dt = ((GameObject)map[src]).transform;
				foreach (Transform child in st.children) {
					Transform nc = ((GameObject)map[child.gameObject]).transform;
					nc.parentRef = dt;
					dt.children.Add(nc);
				}
			}
			GameObject root = (GameObject)map[sourceObject];
			root.name = sourceObject.name + "(Clone)";
			if (parent != null) {
				root.transform.parentRef = parent;
				parent.children.Add(root.transform);
			}
			if (position.HasValue) root.transform.position = position.Value;
			if (rotation.HasValue) root.transform.rotation = rotation.Value;
			foreach (GameObject src in sources) {
				Host.Register((GameObject)map[src]);
			}
			Host.Activate(root);
			return sourceComponent != null ? (Object)map[sourceComponent] : root;
		}

		static void Collect(GameObject go, List<GameObject> list) {
			list.Add(go);
			foreach (Transform child in go.transform.children) {
				Collect(child.gameObject, list);
			}
		}

		static List<FieldInfo> Fields(Type type) {
			List<FieldInfo> fields;
			if (fieldCache.TryGetValue(type, out fields)) return fields;
			fields = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsNotSerialized || f.IsLiteral) continue;
					bool engineField = t.Assembly == engineAssembly;
					if (!engineField) {
						if (f.IsInitOnly) continue;
						if (!f.IsPublic && f.GetCustomAttributes(typeof(SerializeField), true).Length == 0) continue;
						if (!Serializable(f.FieldType)) continue;
					}
					fields.Add(f);
				}
			}
			fieldCache[type] = fields;
			return fields;
		}

		static bool Serializable(Type t) {
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if (t.IsValueType) return true;
			return t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !t.IsInterface;
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map) {
			foreach (FieldInfo f in Fields(src.GetType())) {
				f.SetValue(dst, CopyValue(f.GetValue(src), map));
			}
		}

		static object CopyObject(object src, Dictionary<object, object> map) {
			Type t = src.GetType();
			object dst;
			try {
				dst = Activator.CreateInstance(t, true);
			} catch (MissingMethodException) {
				dst = FormatterServices.GetUninitializedObject(t);
			}
			map[src] = dst;
			CopyFields(src, dst, map);
			return dst;
		}

		static object CopyValue(object value, Dictionary<object, object> map) {
			if (value == null) return null;
			object mapped;
			// Plain objects reached twice through the map stay shared in the clone, whereas Unity
			// serializes plain classes by value, so each reference there gets its own copy.
			if (!(value is ValueType) && map.TryGetValue(value, out mapped)) return mapped;
			if (value is Object || value is string || value is Delegate) return value;
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum) return value;
			if (t.IsArray) {
				Array source = (Array)value;
				// A multidimensional array is shallow-cloned here, while Unity does not serialize
				// such arrays, so it carries no such value over to the clone.
				if (source.Rank != 1) return source.Clone();
				Array copy = Array.CreateInstance(t.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++) copy.SetValue(CopyValue(source.GetValue(i), map), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value) copy.Add(CopyValue(item, map));
				return copy;
			}
			if (t.IsValueType) {
				if (t.Assembly == engineAssembly || t.IsPrimitive) return value;
				object boxed = value;
				foreach (FieldInfo f in Fields(t)) f.SetValue(boxed, CopyValue(f.GetValue(value), map));
				return boxed;
			}
			// A dictionary field reaches this line and the clone shares the original's instance;
			// Unity does not serialize dictionaries, so it copies no such field at all.
			if (t.IsSerializable && !(value is IDictionary) && t.Assembly != engineAssembly) return CopyObject(value, map);
			return value;
		}
	}
}
