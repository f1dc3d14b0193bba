// Stand-in for UnityEngine.Resources (the engine is not here): returns what the start registered under a path
// (Host.RegisterResource), and blank placeholders for textures and sprites that are not there.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public static class Resources {
		static Object Resolve(Object asset, Type type) {
			if (type.IsInstanceOfType(asset)) return asset;
			GameObject go = asset as GameObject;
			if (go != null && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
			return null;
		}

		public static Object Load(string path) {
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type type) {
			Object asset;
			if (Host.resources.TryGetValue(path, out asset)) {
				Object found = Resolve(asset, type);
				if (found != null) return found;
			}
			// When nothing fitting is registered, this stub gives a blank 16x16 texture or sprite,
			// or null for other types, unlike Unity, which gives null for any asset it cannot
			// find.
			return Placeholder(path, type);
		}

		public static T Load<T>(string path) where T : Object {
			return (T)Load(path, typeof(T));
		}

		public static Object[] LoadAll(string path) {
			return LoadAll(path, typeof(Object));
		}

		public static Object[] LoadAll(string path, Type type) {
			string prefix = path.TrimEnd('/');
			var found = new List<Object>();
			foreach (var entry in Host.resources) {
				if (prefix.Length > 0 && entry.Key != prefix && !entry.Key.StartsWith(prefix + "/")) continue;
				Object asset = Resolve(entry.Value, type);
				if (asset != null) found.Add(asset);
			}
			return found.ToArray();
		}

		public static T[] LoadAll<T>(string path) where T : Object {
			return Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o);
		}

		/// <summary>
		/// Empty in this stub, unlike Unity, which unloads the asset from memory.
		/// </summary>
		public static void UnloadAsset(Object asset) {
		}

		public static AsyncOperation UnloadUnusedAssets() {
			return new AsyncOperation();
		}

		static Object Placeholder(string path, Type type) {
			Object blank = null;
			if (type == typeof(Sprite)) {
				blank = Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f), 1f);
			} else if (type.IsAssignableFrom(typeof(Texture2D))) {
				blank = new Texture2D(16, 16);
			}
			if (blank != null) blank.name = path.Substring(path.LastIndexOf('/') + 1);
			return blank;
		}
	}

	public class AsyncOperation : YieldInstruction {
		public bool isDone {
			get { return true; }
		}
	}
}
