// Stand-in for UnityEngine.Camera (the engine is not here): an orthographic camera looking along its forward axis (+z unrotated):
// its view rectangle, world-to-screen mapping and target texture. Nothing is drawn, but each frame every enabled camera runs its
// scripts' OnPreRender, then every script's OnRenderObject, then its scripts' OnPostRender and OnRenderImage, as when Unity renders it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class Camera : Behaviour {
		static List<Camera> all = new List<Camera>();

		// Half the view's height in world units.
		public float orthographicSize = 5f;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public RenderTexture targetTexture;
		// Set through pixelRect; else the camera covers its whole target.
		Rect? pixelRectValue;

		public Camera() {
			all.Add(this);
		}

		// The first enabled camera tagged "MainCamera".
		public static Camera main {
			get {
				all.RemoveAll(c => c.isDestroyed);
				foreach (Camera c in all) {
					if (c.isActiveAndEnabled && !c.gameObject.isAsset && c.CompareTag("MainCamera")) return c;
				}
				return null;
			}
		}

		// The part of its target (the screen, or targetTexture) it draws to, in pixels.
		public Rect pixelRect {
			get {
				if (pixelRectValue.HasValue) return pixelRectValue.Value;
				if (targetTexture != null) return new Rect(0, 0, targetTexture.width, targetTexture.height);
				return new Rect(0, 0, Screen.width, Screen.height);
			}
			set { pixelRectValue = value; }
		}

		float Aspect {
			get {
				Rect r = pixelRect;
				return r.height > 0 ? r.width / r.height : 1f;
			}
		}

		// Pixel coordinates in pixelRect's space (origin at its bottom left); z is the distance in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Rect r = pixelRect;
			float halfHeight = orthographicSize, halfWidth = orthographicSize * Aspect;
			float x = halfWidth != 0 ? (local.x / halfWidth + 1f) * 0.5f : 0.5f;
			float y = halfHeight != 0 ? (local.y / halfHeight + 1f) * 0.5f : 0.5f;
			return new Vector3(r.x + x * r.width, r.y + y * r.height, local.z);
		}

		// Whether a world box meets the view rectangle (seen in the camera's own space).
		internal bool Sees(Bounds world) {
			Quaternion rotation = transform.rotation;
			Vector3 origin = transform.position, lo = world.min, hi = world.max;
			float minX = lo.x - origin.x, maxX = hi.x - origin.x, minY = lo.y - origin.y, maxY = hi.y - origin.y;
			if (rotation.x != 0f || rotation.y != 0f || rotation.z != 0f) {
				Quaternion inverse = Quaternion.Inverse(rotation);
				minX = minY = float.MaxValue;
				maxX = maxY = float.MinValue;
				for (int i = 0; i < 8; i++) {
					Vector3 corner = new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z);
					Vector3 local = inverse * (corner - origin);
					minX = Math.Min(minX, local.x);
					maxX = Math.Max(maxX, local.x);
					minY = Math.Min(minY, local.y);
					maxY = Math.Max(maxY, local.y);
				}
			}
			float halfHeight = orthographicSize, halfWidth = orthographicSize * Aspect;
			return maxX >= -halfWidth && minX <= halfWidth && maxY >= -halfHeight && minY <= halfHeight;
		}

		// Renders this camera now: its render callbacks run once.
		public void Render() {
			RunCallbacks();
		}

		internal static void RenderAll() {
			all.RemoveAll(c => c.isDestroyed);
			foreach (Camera c in all.ToArray()) {
				if (!c.isDestroyed && c.isActiveAndEnabled) c.RunCallbacks();
			}
		}

		void RunCallbacks() {
			List<MonoBehaviour> own = Scripts(gameObject);
			foreach (MonoBehaviour mb in own) Messages.Call(mb, "OnPreRender", null);
			foreach (GameObject go in Host.AllObjects()) {
				if (!go.activeInHierarchy) continue;
				foreach (MonoBehaviour mb in Scripts(go)) Messages.Call(mb, "OnRenderObject", null);
			}
			foreach (MonoBehaviour mb in own) {
				if (mb.isActiveAndEnabled) Messages.Call(mb, "OnPostRender", null);
			}
			RunImageEffects(own);
		}

		// Each script with OnRenderImage(source, destination) in turn, the last one writing to the target (null: the screen).
		void RunImageEffects(List<MonoBehaviour> scripts) {
			var effects = new List<KeyValuePair<MonoBehaviour, MethodInfo>>();
			foreach (MonoBehaviour mb in scripts) {
				MethodInfo m = mb.GetType().GetMethod("OnRenderImage", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
					new[] { typeof(RenderTexture), typeof(RenderTexture) }, null);
				if (m != null) effects.Add(new KeyValuePair<MonoBehaviour, MethodInfo>(mb, m));
			}
			if (effects.Count == 0) return;
			Rect r = pixelRect;
			RenderTexture source = RenderTexture.GetTemporary((int)r.width, (int)r.height, 24);
			for (int i = 0; i < effects.Count; i++) {
				bool last = i == effects.Count - 1;
				RenderTexture destination = last ? targetTexture : RenderTexture.GetTemporary((int)r.width, (int)r.height, 0);
				if (effects[i].Key.isActiveAndEnabled) {
					try {
						effects[i].Value.Invoke(effects[i].Key, new object[] { source, destination });
					} catch (TargetInvocationException e) {
						Debug.LogException(e.InnerException);
					}
				}
				RenderTexture.ReleaseTemporary(source);
				source = destination;
			}
		}

		static List<MonoBehaviour> Scripts(GameObject go) {
			var list = new List<MonoBehaviour>();
			foreach (Component c in go.components) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.isDestroyed && mb.isActiveAndEnabled) list.Add(mb);
			}
			return list;
		}
	}
}
