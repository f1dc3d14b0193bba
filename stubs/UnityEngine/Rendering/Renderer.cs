// Stand-in for UnityEngine's Renderer, SpriteRenderer and MeshRenderer (the engine is not here): data holders for what a renderer is
// given (material, sorting, sprite, color, property block); nothing is drawn. Once a frame (after LateUpdate) the particles advance,
// each renderer's bounds are compared with the main camera's view, sending OnBecameVisible/OnBecameInvisible when that changes,
// and the enabled cameras run their scripts' render callbacks (see Camera.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Renderer : Component {
		internal static List<Renderer> all = new List<Renderer>();
		static List<string> sortingLayers = new List<string> { "Default" };

		bool enabledValue = true;
		Material sharedMaterialValue;
		string sortingLayerNameValue = "Default";
		public int sortingOrder;
		// Whether sharedMaterial is this renderer's own copy (made the first time material is read).
		[NonSerialized] bool ownsMaterial;
		[NonSerialized] List<MaterialProperty> propertyBlock = new List<MaterialProperty>();
		[NonSerialized] bool visible;

		public Renderer() {
			all.Add(this);
		}

		public bool enabled {
			get { return enabledValue; }
			set { enabledValue = value; }
		}

		public Material sharedMaterial {
			get { return sharedMaterialValue; }
			set {
				sharedMaterialValue = value;
				ownsMaterial = false;
			}
		}

		// This renderer's own material: reading it copies a shared material first, so that changes to it stay on this renderer.
		public Material material {
			get {
				if (sharedMaterialValue == null) {
					sharedMaterialValue = new Material((Shader)null);
					ownsMaterial = true;
				} else if (!ownsMaterial) {
					sharedMaterialValue = new Material(sharedMaterialValue);
					sharedMaterialValue.name += " (Instance)";
					ownsMaterial = true;
				}
				return sharedMaterialValue;
			}
			set {
				sharedMaterialValue = value;
				ownsMaterial = true;
			}
		}

		public string sortingLayerName {
			get { return sortingLayerNameValue; }
			set { sortingLayerNameValue = value ?? "Default"; }
		}

		// A number for the sorting layer's name, the same for the same name ("Default" is 0).
		public int sortingLayerID {
			get {
				int id = sortingLayers.IndexOf(sortingLayerNameValue);
				if (id < 0) {
					id = sortingLayers.Count;
					sortingLayers.Add(sortingLayerNameValue);
				}
				return id;
			}
			set { sortingLayerNameValue = value >= 0 && value < sortingLayers.Count ? sortingLayers[value] : "Default"; }
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties) {
			propertyBlock = properties == null ? new List<MaterialProperty>() : new List<MaterialProperty>(properties.properties);
		}

		public void GetPropertyBlock(MaterialPropertyBlock dest) {
			dest.properties.Clear();
			dest.properties.AddRange(propertyBlock);
		}

		// World axis-aligned box around what it shows.
		public Bounds bounds {
			get { return WorldBounds(LocalBounds()); }
		}

		// What it shows in its object's own space; a plain renderer is a point.
		internal virtual Bounds LocalBounds() {
			return new Bounds(Vector3.zero, Vector3.zero);
		}

		Bounds WorldBounds(Bounds local) {
			Transform t = transform;
			Vector3 position = t.position, scale = t.lossyScale;
			Quaternion rotation = t.rotation;
			Vector3 lo = local.min, hi = local.max;
			var world = new Bounds();
			if (rotation.x == 0f && rotation.y == 0f && rotation.z == 0f) {
				Vector3 a = position + Vector3.Scale(scale, lo), b = position + Vector3.Scale(scale, hi);
				world.SetMinMax(new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)), new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)));
				return world;
			}
			Vector3 min = Vector3.zero, max = Vector3.zero;
			for (int i = 0; i < 8; i++) {
				Vector3 corner = new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z);
				corner = position + rotation * Vector3.Scale(scale, corner);
				if (i == 0) {
					min = max = corner;
				} else {
					min = new Vector3(Math.Min(min.x, corner.x), Math.Min(min.y, corner.y), Math.Min(min.z, corner.z));
					max = new Vector3(Math.Max(max.x, corner.x), Math.Max(max.y, corner.y), Math.Max(max.z, corner.z));
				}
			}
			world.SetMinMax(min, max);
			return world;
		}

		// Called by Host once a frame, after LateUpdate: where Unity renders.
		internal static void UpdateVisibility() {
			all.RemoveAll(r => r.isDestroyed);
			ParticleSystem.StepAll(Time.deltaTime);
			Camera main = Camera.main;
			foreach (Renderer r in all.ToArray()) {
				if (r.isDestroyed) continue;
				bool live = r.enabledValue && !r.gameObject.isAsset && r.gameObject.activeInHierarchy;
				bool now = live && main != null && main.Sees(r.bounds);
				if (now == r.visible) continue;
				r.visible = now;
				if (r.gameObject.activeInHierarchy) Messages.Send(r.gameObject, now ? "OnBecameVisible" : "OnBecameInvisible", null);
			}
			Camera.RenderAll();
		}
	}

	public class SpriteRenderer : Renderer {
		public Sprite sprite;
		public Color color = Color.white;

		internal override Bounds LocalBounds() {
			return sprite != null ? sprite.bounds : base.LocalBounds();
		}
	}

	public class MeshRenderer : Renderer {
		// The bounds of the mesh of the MeshFilter beside it.
		internal override Bounds LocalBounds() {
			MeshFilter filter = GetComponent<MeshFilter>();
			return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : base.LocalBounds();
		}
	}
}
