// Stand-in for UnityEngine's Collider, BoxCollider, CapsuleCollider and MeshCollider (the engine is not here): each keeps its shape;
// its world bounds follow the transform. Physics queries and trigger/collision messages use them (see Physics.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public abstract class Collider : Component {
		internal static List<Collider> all = new List<Collider>();

		bool enabledValue = true;
		public bool isTrigger;
		public PhysicMaterial sharedMaterial;

		protected Collider() {
			all.Add(this);
		}

		public bool enabled {
			get { return enabledValue; }
			set { enabledValue = value; }
		}

		// The rigidbody on this object or the nearest parent that has one.
		public Rigidbody attachedRigidbody {
			get {
				for (Transform t = transform; t != null; t = t.parent) {
					Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
					if (body != null) return body;
				}
				return null;
			}
		}

		// World axis-aligned box around the collider.
		public Bounds bounds {
			get { return Shape().bounds; }
		}

		public Vector3 ClosestPointOnBounds(Vector3 position) {
			return bounds.ClosestPoint(position);
		}

		internal bool Live {
			get { return enabledValue && !isDestroyed && gameObjectRef != null && gameObjectRef.activeInHierarchy; }
		}

		// The collider's center in its own space (the rigidbody's center of mass is made from these).
		internal abstract Vector3 LocalCenter { get; }

		internal abstract Shape Shape();
	}

	public class BoxCollider : Collider {
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override Vector3 LocalCenter {
			get { return center; }
		}

		internal override Shape Shape() {
			return UnityEngine.Shape.Box(transform, center, size);
		}
	}

	public class CapsuleCollider : Collider {
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float height = 2f;
		// The local axis the capsule runs along: 0 = x, 1 = y, 2 = z.
		int direction = 1;

		internal override Vector3 LocalCenter {
			get { return center; }
		}

		internal override Shape Shape() {
			return UnityEngine.Shape.Capsule(transform, center, radius, height, direction);
		}
	}

	// Stands in its queries as the box of its mesh's bounds.
	public class MeshCollider : Collider {
		public Mesh sharedMesh;

		internal override Vector3 LocalCenter {
			get { return sharedMesh != null ? sharedMesh.bounds.center : Vector3.zero; }
		}

		internal override Shape Shape() {
			Bounds local = sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
			return UnityEngine.Shape.Box(transform, local.center, local.size);
		}
	}
}
