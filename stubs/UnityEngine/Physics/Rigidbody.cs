// Stand-in for UnityEngine.Rigidbody (the engine is not here): a body that the fixed step moves by its velocity, gravity and the forces
// added to it (see Physics.Simulate); a non-kinematic one stops against the static colliders in its way (Physics.Move).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum ForceMode {
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	[Flags]
	public enum RigidbodyConstraints {
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezePosition = 14,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezeRotation = 112,
		FreezeAll = 126
	}

	public class Rigidbody : Component {
		internal static List<Rigidbody> all = new List<Rigidbody>();
		// Unity's defaults for what the game does not set.
		const float AngularDrag = 0.05f;
		const float MaxAngularVelocity = 7f;

		public float mass = 1f;
		public float drag;
		public bool useGravity = true;
		public bool isKinematic;
		public RigidbodyConstraints constraints;

		[NonSerialized] Vector3 velocityValue;
		[NonSerialized] Vector3 angularVelocityValue;
		// Velocity changes waiting for the next fixed step (forces already turned into velocity for one step).
		[NonSerialized] Vector3 pendingVelocity;
		[NonSerialized] Vector3 pendingAngular;
		[NonSerialized] Vector3? movePosition;
		[NonSerialized] bool sleeping;
		// The velocity that colliders in its way took from it in the last step (what it hit them with).
		[NonSerialized] internal Vector3 stopped;

		public Rigidbody() {
			all.Add(this);
		}

		public Vector3 velocity {
			get { return velocityValue; }
			set {
				velocityValue = value;
				sleeping = false;
			}
		}

		// Radians per second around each axis.
		public Vector3 angularVelocity {
			get { return angularVelocityValue; }
			set {
				angularVelocityValue = value;
				sleeping = false;
			}
		}

		public Vector3 position {
			get { return transform.position; }
			set { transform.position = value; }
		}

		// The mean of the centers of the colliders on this object, in its own space.
		public Vector3 centerOfMass {
			get {
				Collider[] colliders = GetComponents<Collider>();
				if (colliders.Length == 0) return Vector3.zero;
				Vector3 sum = Vector3.zero;
				foreach (Collider c in colliders) sum += c.LocalCenter;
				return sum / colliders.Length;
			}
		}

		public Vector3 worldCenterOfMass {
			get { return transform.TransformPoint(centerOfMass); }
		}

		// Diagonal of the inertia tensor: the first collider's box (a capsule as its enclosing box) of this mass; a unit box without one.
		public Vector3 inertiaTensor {
			get {
				Vector3 size = Vector3.one;
				Collider c = GetComponent<Collider>();
				if (c != null) {
					Shape s = c.Shape();
					size = s.isCapsule ? s.bounds.size : s.half * 2f;
				}
				float x2 = size.x * size.x, y2 = size.y * size.y, z2 = size.z * size.z;
				return new Vector3(y2 + z2, x2 + z2, x2 + y2) * (mass / 12f);
			}
		}

		public void AddForce(Vector3 force) {
			AddForce(force, ForceMode.Force);
		}

		public void AddForce(Vector3 force, ForceMode mode) {
			pendingVelocity += VelocityChange(force, mode, mass);
			sleeping = false;
		}

		// A torque applied over one fixed step: the spin changes by it over the inertia tensor.
		public void AddTorque(Vector3 torque) {
			Vector3 inertia = inertiaTensor;
			Vector3 change = torque * Time.fixedDeltaTime;
			pendingAngular += new Vector3(Divide(change.x, inertia.x), Divide(change.y, inertia.y), Divide(change.z, inertia.z));
			sleeping = false;
		}

		static Vector3 VelocityChange(Vector3 amount, ForceMode mode, float mass) {
			switch (mode) {
			case ForceMode.Force:
				return amount * (Time.fixedDeltaTime / mass);
			case ForceMode.Acceleration:
				return amount * Time.fixedDeltaTime;
			case ForceMode.Impulse:
				return amount / mass;
			default:
				return amount;
			}
		}

		static float Divide(float a, float b) {
			return b == 0 ? 0 : a / b;
		}

		// A kinematic body goes there in the next fixed step (and has the velocity of that move); another body is put there.
		public void MovePosition(Vector3 position) {
			movePosition = position;
			sleeping = false;
		}

		public void Sleep() {
			sleeping = true;
			velocityValue = Vector3.zero;
			angularVelocityValue = Vector3.zero;
			pendingVelocity = Vector3.zero;
			pendingAngular = Vector3.zero;
		}

		// The velocity of a point of the body (in world space): its own velocity plus the spin around its center of mass.
		public Vector3 GetPointVelocity(Vector3 worldPoint) {
			return velocityValue + Vector3.Cross(angularVelocityValue, worldPoint - worldCenterOfMass);
		}

		internal bool Live {
			get { return !isDestroyed && gameObjectRef != null && !gameObjectRef.isAsset && gameObjectRef.activeInHierarchy; }
		}

		internal void Integrate(float dt, Vector3 gravity) {
			Transform t = transform;
			stopped = Vector3.zero;
			if (movePosition.HasValue) {
				Vector3 target = movePosition.Value;
				movePosition = null;
				if (isKinematic) {
					velocityValue = dt > 0 ? (target - t.position) / dt : Vector3.zero;
				}
				t.position = target;
				if (isKinematic) return;
			}
			if (isKinematic) {
				velocityValue = Vector3.zero;
				pendingVelocity = pendingAngular = Vector3.zero;
				return;
			}
			if (sleeping) return;
			Vector3 v = velocityValue + pendingVelocity;
			Vector3 w = angularVelocityValue + pendingAngular;
			pendingVelocity = pendingAngular = Vector3.zero;
			if (useGravity) v += gravity * dt;
			v *= Mathf.Clamp01(1f - drag * dt);
			w *= Mathf.Clamp01(1f - AngularDrag * dt);
			if (w.magnitude > MaxAngularVelocity) w = w.normalized * MaxAngularVelocity;
			if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
			if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
			if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
			if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0;
			if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0;
			if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0;
			velocityValue = v != Vector3.zero ? Physics.Move(this, v, dt) : v;
			stopped = v - velocityValue;
			angularVelocityValue = w;
			if (w != Vector3.zero) t.rotation = Quaternion.Euler(w * (Mathf.Rad2Deg * dt)) * t.rotation;
		}
	}
}
