// Stand-in for UnityEngine.RaycastHit (the engine is not here): what a ray or sphere cast found.
namespace UnityEngine {
	public struct RaycastHit {
		Vector3 m_Point;
		Vector3 m_Normal;
		float m_Distance;
		Collider m_Collider;

		internal RaycastHit(Vector3 point, Vector3 normal, float distance, Collider collider) {
			m_Point = point;
			m_Normal = normal;
			m_Distance = distance;
			m_Collider = collider;
		}

		public Vector3 point {
			get { return m_Point; }
			set { m_Point = value; }
		}

		public Vector3 normal {
			get { return m_Normal; }
		}

		public float distance {
			get { return m_Distance; }
		}

		public Collider collider {
			get { return m_Collider; }
		}

		/// <summary>
		/// Collider's transform in this stub; Unity returns the attached rigidbody's transform when
		/// one exists.
		/// </summary>
		public Transform transform {
			get { return m_Collider != null ? m_Collider.transform : null; }
		}

		public Rigidbody rigidbody {
			get { return m_Collider != null ? m_Collider.attachedRigidbody : null; }
		}
	}
}
