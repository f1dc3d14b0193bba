// Stand-in for UnityEngine's Bounds (engine is not here): an axis-aligned box kept as center and extents, with real containment and intersection tests
// (the game reads center/size/max and calls SetMinMax; Contains, Intersects, ClosestPoint and IntersectRay serve the collider and renderer stand-ins).
using System;

namespace UnityEngine {
	[Serializable]
	public struct Bounds {
		Vector3 m_center;
		Vector3 m_extents;

		public Bounds(Vector3 center, Vector3 size) {
			m_center = center;
			m_extents = size * 0.5f;
		}

		public Vector3 center { get { return m_center; } set { m_center = value; } }

		// Half the size.
		public Vector3 extents { get { return m_extents; } set { m_extents = value; } }

		public Vector3 size {
			get { return m_extents * 2f; }
			set { m_extents = value * 0.5f; }
		}

		public Vector3 min { get { return m_center - m_extents; } }
		public Vector3 max { get { return m_center + m_extents; } }

		public void SetMinMax(Vector3 min, Vector3 max) {
			m_extents = (max - min) * 0.5f;
			m_center = min + m_extents;
		}

		// Faces count as inside.
		public bool Contains(Vector3 point) {
			Vector3 lo = min, hi = max;
			return point.x >= lo.x && point.x <= hi.x
				&& point.y >= lo.y && point.y <= hi.y
				&& point.z >= lo.z && point.z <= hi.z;
		}

		// Boxes that touch count as intersecting.
		public bool Intersects(Bounds other) {
			Vector3 lo = min, hi = max, olo = other.min, ohi = other.max;
			return lo.x <= ohi.x && hi.x >= olo.x
				&& lo.y <= ohi.y && hi.y >= olo.y
				&& lo.z <= ohi.z && hi.z >= olo.z;
		}

		// The point of the box nearest to point (point itself when inside).
		public Vector3 ClosestPoint(Vector3 point) {
			Vector3 lo = min, hi = max;
			return new Vector3(
				Mathf.Clamp(point.x, lo.x, hi.x),
				Mathf.Clamp(point.y, lo.y, hi.y),
				Mathf.Clamp(point.z, lo.z, hi.z));
		}

		// Slab test: true when the ray meets the box at or ahead of its origin; distance is how far along the ray's
		// (normalised) direction it enters, 0 when the origin is inside.
		public bool IntersectRay(Ray ray, out float distance) {
			Vector3 o = ray.origin, d = ray.direction, lo = min, hi = max;
			float[] os = { o.x, o.y, o.z };
			float[] ds = { d.x, d.y, d.z };
			float[] los = { lo.x, lo.y, lo.z };
			float[] his = { hi.x, hi.y, hi.z };
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			distance = 0f;
			for (int i = 0; i < 3; i++) {
				if (Math.Abs(ds[i]) < 1e-12f) {
					if (os[i] < los[i] || os[i] > his[i]) {
						return false;
					}
					continue;
				}
				float t1 = (los[i] - os[i]) / ds[i];
				float t2 = (his[i] - os[i]) / ds[i];
				if (t1 > t2) {
					float tmp = t1;
					t1 = t2;
					t2 = tmp;
				}
				if (t1 > tMin) {
					tMin = t1;
				}
				if (t2 < tMax) {
					tMax = t2;
				}
				if (tMin > tMax) {
					return false;
				}
			}
			if (tMax < 0f) {
				return false;
			}
			distance = tMin > 0f ? tMin : 0f;
			return true;
		}

		public override string ToString() {
			return "Center: " + m_center + ", Extents: " + m_extents;
		}
	}
}
