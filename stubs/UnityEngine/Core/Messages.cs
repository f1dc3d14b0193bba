// Part of the Unity engine stand-in: calls a script's method by name, as Unity does for Awake, Update, SendMessage and Invoke.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	static class Messages {
		static Dictionary<KeyValuePair<Type, string>, MethodInfo> cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

		internal static MethodInfo Find(Type type, string name) {
			var key = new KeyValuePair<Type, string>(type, name);
			MethodInfo method;
			if (cache.TryGetValue(key, out method)) return method;
			for (Type t = type; t != null && method == null; t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition) {
						method = m;
						if (m.GetParameters().Length == 0) break;
					}
				}
			}
			cache[key] = method;
			return method;
		}

		internal static object Call(Component target, string name, object arg) {
			MethodInfo method = Find(target.GetType(), name);
			if (method == null) return null;
			return Invoke(target, method, arg);
		}

		internal static object Invoke(Component target, MethodInfo method, object arg) {
			ParameterInfo[] parameters = method.GetParameters();
			object[] args = new object[parameters.Length];
			if (parameters.Length == 1) {
				Type p = parameters[0].ParameterType;
				args[0] = arg == null && p.IsValueType ? Activator.CreateInstance(p) : arg;
			}
			try {
				return method.Invoke(target, args);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		internal static bool Send(GameObject go, string name, object arg) {
			if (go.isAsset || !go.activeInHierarchy) return false;
			bool received = false;
			foreach (Component c in go.components.ToArray()) {
				if (!(c is MonoBehaviour) || c.isDestroyed) continue;
				MethodInfo method = Find(c.GetType(), name);
				if (method == null) continue;
				received = true;
				Invoke(c, method, arg);
			}
			return received;
		}
	}
}
