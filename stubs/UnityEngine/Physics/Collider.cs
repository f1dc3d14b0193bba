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
		// The world shape, kept while the transform stays where it was when it was made.
		[NonSerialized] bool shapeMade;
		[NonSerialized] Shape shape;
		[NonSerialized] Vector3 shapePosition;
		[NonSerialized] Quaternion shapeRotation;
		[NonSerialized] Vector3 shapeScale;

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
			get { return enabledValue && !isDestroyed && gameObjectRef != null && !gameObjectRef.isAsset && gameObjectRef.activeInHierarchy; }
		}

		// The collider's center in its own space (the rigidbody's center of mass is made from these).
		internal abstract Vector3 LocalCenter { get; }

		internal Shape Shape() {
			Transform t = transform;
			Vector3 position = t.position, scale = t.lossyScale;
			Quaternion rotation = t.rotation;
			if (!shapeMade || ParametersChanged() || !Same(position, shapePosition) || !Same(scale, shapeScale)
				|| rotation.x != shapeRotation.x || rotation.y != shapeRotation.y || rotation.z != shapeRotation.z || rotation.w != shapeRotation.w) {
				shape = MakeShape(position, rotation, scale);
				shapePosition = position;
				shapeRotation = rotation;
				shapeScale = scale;
				shapeMade = true;
			}
			return shape;
		}

		static bool Same(Vector3 a, Vector3 b) {
			return a.x == b.x && a.y == b.y && a.z == b.z;
		}

		// Subclasses call this when their own shape values change.
		internal void ForgetShape() {
			shapeMade = false;
		}

		internal virtual bool ParametersChanged() {
			return false;
		}

		internal abstract Shape MakeShape(Vector3 position, Quaternion rotation, Vector3 scale);
	}

	public class BoxCollider : Collider {
		Vector3 centerValue = Vector3.zero;
		Vector3 sizeValue = Vector3.one;

		public Vector3 center {
			get { return centerValue; }
			set {
				centerValue = value;
				ForgetShape();
			}
		}

		public Vector3 size {
			get { return sizeValue; }
			set {
				sizeValue = value;
				ForgetShape();
			}
		}

		internal override Vector3 LocalCenter {
			get { return centerValue; }
		}

		internal override Shape MakeShape(Vector3 position, Quaternion rotation, Vector3 scale) {
			return UnityEngine.Shape.Box(position, rotation, scale, centerValue, sizeValue);
		}
	}

	public class CapsuleCollider : Collider {
		Vector3 centerValue = Vector3.zero;
		float radiusValue = 0.5f;
		float heightValue = 2f;
		// The local axis the capsule runs along: 0 = x, 1 = y, 2 = z.
		int direction = 1;

		public float radius {
			get { return radiusValue; }
			set {
				radiusValue = value;
				ForgetShape();
			}
		}

		public float height {
			get { return heightValue; }
			set {
				heightValue = value;
				ForgetShape();
			}
		}

		internal override Vector3 LocalCenter {
			get { return centerValue; }
		}

		internal override Shape MakeShape(Vector3 position, Quaternion rotation, Vector3 scale) {
			return UnityEngine.Shape.Capsule(position, rotation, scale, centerValue, radiusValue, heightValue, direction);
		}
	}

	// Stands in its queries as the box of its mesh's bounds.
	public class MeshCollider : Collider {
		public Mesh sharedMesh;
		[NonSerialized] Mesh shapeMesh;
		[NonSerialized] Bounds shapeMeshBounds;

		internal override Vector3 LocalCenter {
			get { return sharedMesh != null ? sharedMesh.bounds.center : Vector3.zero; }
		}

		internal override bool ParametersChanged() {
			if (!ReferenceEquals(sharedMesh, shapeMesh)) return true;
			if (sharedMesh == null) return false;
			Bounds b = sharedMesh.bounds;
			return b.center.x != shapeMeshBounds.center.x || b.center.y != shapeMeshBounds.center.y || b.center.z != shapeMeshBounds.center.z
				|| b.extents.x != shapeMeshBounds.extents.x || b.extents.y != shapeMeshBounds.extents.y || b.extents.z != shapeMeshBounds.extents.z;
		}

		internal override Shape MakeShape(Vector3 position, Quaternion rotation, Vector3 scale) {
			shapeMesh = sharedMesh;
			Bounds local = sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
			shapeMeshBounds = local;
			return UnityEngine.Shape.Box(position, rotation, scale, local.center, local.size);
		}
	}
}
