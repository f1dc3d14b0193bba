// Stand-in for UnityEngine's Collision and ContactPoint (the engine is not here): what OnCollisionEnter/OnCollisionExit receive
// when two solid colliders, one of them on a moving rigidbody, start or stop overlapping (see Physics.Simulate).
namespace UnityEngine {
	public class Collision {
		readonly Collider otherCollider;
		readonly Vector3 velocity;
		readonly ContactPoint[] contactPoints;

		internal Collision(Collider other, Vector3 relativeVelocity, ContactPoint[] contacts) {
			otherCollider = other;
			velocity = relativeVelocity;
			contactPoints = contacts;
		}

		// The other object's collider.
		public Collider collider {
			get { return otherCollider; }
		}

		// The receiver's velocity relative to the other object's.
		public Vector3 relativeVelocity {
			get { return velocity; }
		}

		public ContactPoint[] contacts {
			get { return contactPoints; }
		}
	}

	public struct ContactPoint {
		Vector3 m_Point;
		Collider m_ThisCollider;

		internal ContactPoint(Vector3 point, Collider thisCollider) {
			m_Point = point;
			m_ThisCollider = thisCollider;
		}

		public Vector3 point {
			get { return m_Point; }
		}

		// The receiver's own collider of the two.
		public Collider thisCollider {
			get { return m_ThisCollider; }
		}
	}
}
