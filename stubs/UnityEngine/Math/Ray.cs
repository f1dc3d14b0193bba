// Stand-in for UnityEngine's Ray (engine is not here): an origin and a normalised direction, as the game hands to Physics.Raycast(All).
using System;

namespace UnityEngine {
	[Serializable]
	public struct Ray {
		Vector3 m_origin;
		Vector3 m_direction;

		public Ray(Vector3 origin, Vector3 direction) {
			m_origin = origin;
			m_direction = direction.normalized;
		}

		/// <summary>
		/// Read-only here; Unity's Ray can set both.
		/// </summary>
		public Vector3 origin { get { return m_origin; } }
		public Vector3 direction { get { return m_direction; } }

		// The point distance along the ray.
		public Vector3 GetPoint(float distance) {
			return m_origin + m_direction * distance;
		}

		public override string ToString() {
			return "Origin: " + m_origin + ", Dir: " + m_direction;
		}
	}
}
