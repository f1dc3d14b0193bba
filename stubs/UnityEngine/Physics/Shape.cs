// Part of the physics stand-in (the engine is not here): a collider's shape in world space, an oriented box or a capsule,
// with the geometry the queries need: closest point, overlap with a sphere or another shape, and casting a ray or a sphere.
using System;

namespace UnityEngine {
	sealed class Shape {
		const float Epsilon = 1e-4f;

		public bool isCapsule;
		// Box: its center, unit axes and half sizes along them; axisAligned when the axes are the world's.
		public Vector3 center;
		public Vector3 ax, ay, az;
		public Vector3 half;
		public bool axisAligned;
		// Capsule: the segment between the centers of its end spheres, and their radius.
		public Vector3 p0, p1;
		public float radius;
		// The world axis-aligned box around it.
		public Vector3 min, max;

		public Bounds bounds {
			get {
				var b = new Bounds();
				b.SetMinMax(min, max);
				return b;
			}
		}

		public static Shape Box(Vector3 position, Quaternion rotation, Vector3 scale, Vector3 localCenter, Vector3 localSize) {
			Shape s = new Shape();
			s.half = new Vector3(Math.Abs(localSize.x * scale.x), Math.Abs(localSize.y * scale.y), Math.Abs(localSize.z * scale.z)) * 0.5f;
			s.ax = Vector3.right;
			s.ay = Vector3.up;
			s.az = Vector3.forward;
			if (rotation.x == 0f && rotation.y == 0f && rotation.z == 0f) {
				s.axisAligned = true;
				s.center = position + Vector3.Scale(scale, localCenter);
				s.min = s.center - s.half;
				s.max = s.center + s.half;
				return s;
			}
			s.center = position + rotation * Vector3.Scale(scale, localCenter);
			s.ax = rotation * Vector3.right;
			s.ay = rotation * Vector3.up;
			s.az = rotation * Vector3.forward;
			Vector3 e = new Vector3(
				Math.Abs(s.ax.x) * s.half.x + Math.Abs(s.ay.x) * s.half.y + Math.Abs(s.az.x) * s.half.z,
				Math.Abs(s.ax.y) * s.half.x + Math.Abs(s.ay.y) * s.half.y + Math.Abs(s.az.y) * s.half.z,
				Math.Abs(s.ax.z) * s.half.x + Math.Abs(s.ay.z) * s.half.y + Math.Abs(s.az.z) * s.half.z);
			s.min = s.center - e;
			s.max = s.center + e;
			return s;
		}

		// direction: 0 = along x, 1 = along y, 2 = along z (local axes). The radius scales with the larger of the other two axes, as in Unity.
		public static Shape Capsule(Vector3 position, Quaternion rotation, Vector3 scale, Vector3 localCenter, float radius, float height, int direction) {
			Shape s = new Shape();
			s.isCapsule = true;
			float sx = Math.Abs(scale.x), sy = Math.Abs(scale.y), sz = Math.Abs(scale.z);
			float along = direction == 0 ? sx : direction == 2 ? sz : sy;
			float across = direction == 0 ? Math.Max(sy, sz) : direction == 2 ? Math.Max(sx, sy) : Math.Max(sx, sz);
			s.radius = Math.Abs(radius) * across;
			float halfSegment = Math.Max(0f, Math.Abs(height) * along * 0.5f - s.radius);
			Vector3 axis = rotation * (direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up);
			s.center = position + rotation * Vector3.Scale(scale, localCenter);
			s.p0 = s.center - axis * halfSegment;
			s.p1 = s.center + axis * halfSegment;
			s.min = new Vector3(Math.Min(s.p0.x, s.p1.x), Math.Min(s.p0.y, s.p1.y), Math.Min(s.p0.z, s.p1.z)) - Vector3.one * s.radius;
			s.max = new Vector3(Math.Max(s.p0.x, s.p1.x), Math.Max(s.p0.y, s.p1.y), Math.Max(s.p0.z, s.p1.z)) + Vector3.one * s.radius;
			return s;
		}

		public bool BoundsIntersect(Shape other) {
			return min.x <= other.max.x && max.x >= other.min.x
				&& min.y <= other.max.y && max.y >= other.min.y
				&& min.z <= other.max.z && max.z >= other.min.z;
		}

		static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p) {
			Vector3 ab = b - a;
			float len2 = ab.sqrMagnitude;
			if (len2 < 1e-12f) return a;
			float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
			return a + ab * t;
		}

		// The point of the shape nearest to p (p itself when inside).
		public Vector3 ClosestPoint(Vector3 p) {
			if (isCapsule) {
				Vector3 s = ClosestOnSegment(p0, p1, p);
				Vector3 v = p - s;
				float d = v.magnitude;
				return d <= radius ? p : s + v * (radius / d);
			}
			if (axisAligned) return new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
			Vector3 local = p - center;
			return center
				+ ax * Mathf.Clamp(Vector3.Dot(local, ax), -half.x, half.x)
				+ ay * Mathf.Clamp(Vector3.Dot(local, ay), -half.y, half.y)
				+ az * Mathf.Clamp(Vector3.Dot(local, az), -half.z, half.z);
		}

		// 0 inside.
		public float Distance(Vector3 p) {
			return (p - ClosestPoint(p)).magnitude;
		}

		public bool OverlapsSphere(Vector3 c, float r) {
			if (c.x < min.x - r || c.x > max.x + r || c.y < min.y - r || c.y > max.y + r || c.z < min.z - r || c.z > max.z + r) return false;
			return Distance(c) <= r;
		}

		public bool Overlaps(Shape other) {
			if (!BoundsIntersect(other)) return false;
			if (!isCapsule && !other.isCapsule) return (axisAligned && other.axisAligned) || BoxesOverlap(this, other);
			if (isCapsule) return SegmentDistance(other, p0, p1) <= radius;
			return SegmentDistance(this, other.p0, other.p1) <= other.radius;
		}

		// Smallest distance from the segment a-b to the shape: the distance is convex along the segment, so a ternary search finds it.
		static float SegmentDistance(Shape shape, Vector3 a, Vector3 b) {
			float lo = 0f, hi = 1f;
			for (int i = 0; i < 40; i++) {
				float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
				if (shape.Distance(Vector3.Lerp(a, b, m1)) <= shape.Distance(Vector3.Lerp(a, b, m2))) {
					hi = m2;
				} else {
					lo = m1;
				}
			}
			return shape.Distance(Vector3.Lerp(a, b, (lo + hi) * 0.5f));
		}

		// Separating axis test of two oriented boxes (their 3 + 3 face axes and the 9 cross products).
		static bool BoxesOverlap(Shape a, Shape b) {
			Vector3[] aa = { a.ax, a.ay, a.az };
			Vector3[] ba = { b.ax, b.ay, b.az };
			Vector3 d = b.center - a.center;
			for (int i = 0; i < 3; i++) {
				if (Separates(aa[i], a, b, d) || Separates(ba[i], a, b, d)) return false;
			}
			for (int i = 0; i < 3; i++) {
				for (int j = 0; j < 3; j++) {
					Vector3 axis = Vector3.Cross(aa[i], ba[j]);
					if (axis.sqrMagnitude < 1e-10f) continue;
					if (Separates(axis, a, b, d)) return false;
				}
			}
			return true;
		}

		static bool Separates(Vector3 axis, Shape a, Shape b, Vector3 d) {
			return Math.Abs(Vector3.Dot(d, axis)) > a.Radius(axis) + b.Radius(axis);
		}

		// Half the box's extent along an axis.
		float Radius(Vector3 axis) {
			return Math.Abs(Vector3.Dot(ax, axis)) * half.x + Math.Abs(Vector3.Dot(ay, axis)) * half.y + Math.Abs(Vector3.Dot(az, axis)) * half.z;
		}

		// Moves a sphere of radius r (0 for a ray) from origin along the unit direction, up to maxDistance, and finds where it first touches
		// the shape: the distance travelled, the contact point on the shape, and the surface normal there. A shape that already holds the
		// origin is not found (the caller asks OverlapsSphere for that).
		public bool Cast(Vector3 origin, Vector3 direction, float r, float maxDistance, out float distance, out Vector3 point, out Vector3 normal) {
			distance = 0f;
			point = Vector3.zero;
			normal = Vector3.zero;
			float tEnter, tExit;
			Vector3 enterNormal;
			Vector3 grow = new Vector3(r, r, r);
			if (isCapsule || axisAligned) {
				Vector3 c = (min + max) * 0.5f, h = (max - min) * 0.5f + grow;
				if (!Slab(origin, direction, c, Vector3.right, Vector3.up, Vector3.forward, h, out tEnter, out tExit, out enterNormal)) return false;
			} else {
				if (!Slab(origin, direction, center, ax, ay, az, half + grow, out tEnter, out tExit, out enterNormal)) return false;
			}
			if (!isCapsule && r == 0f) {
				if (tEnter < 0f || tEnter > maxDistance) return false;
				distance = tEnter;
				point = origin + direction * tEnter;
				normal = enterNormal;
				return true;
			}
			// Inside the enlarged box the true surface is nearer than the distance to it: advance by that distance until touching.
			float t = Math.Max(tEnter, 0f), limit = Math.Min(tExit, maxDistance);
			if (t > limit) return false;
			for (int i = 0; i < 64; i++) {
				Vector3 p = origin + direction * t;
				float gap = Distance(p) - r;
				if (gap <= Epsilon) {
					distance = t;
					point = ClosestPoint(p);
					Vector3 n = p - point;
					normal = n.sqrMagnitude > 1e-12f ? n.normalized : enterNormal;
					return true;
				}
				t += gap;
				if (t > limit) return false;
			}
			return false;
		}

		// Slab test against a box given by center, unit axes and half sizes: where the line enters and leaves it, and the face it enters by.
		static bool Slab(Vector3 origin, Vector3 direction, Vector3 c, Vector3 ux, Vector3 uy, Vector3 uz, Vector3 h, out float tEnter, out float tExit, out Vector3 enterNormal) {
			Vector3 rel = origin - c;
			tEnter = float.NegativeInfinity;
			tExit = float.PositiveInfinity;
			enterNormal = -direction;
			return SlabAxis(rel, direction, ux, h.x, ref tEnter, ref tExit, ref enterNormal)
				&& SlabAxis(rel, direction, uy, h.y, ref tEnter, ref tExit, ref enterNormal)
				&& SlabAxis(rel, direction, uz, h.z, ref tEnter, ref tExit, ref enterNormal)
				&& tExit >= 0f;
		}

		static bool SlabAxis(Vector3 rel, Vector3 direction, Vector3 axis, float h, ref float tEnter, ref float tExit, ref Vector3 enterNormal) {
			float o = Vector3.Dot(rel, axis);
			float d = Vector3.Dot(direction, axis);
			if (Math.Abs(d) < 1e-9f) return o >= -h && o <= h;
			float t1 = (-h - o) / d, t2 = (h - o) / d;
			if (t1 > t2) {
				float tmp = t1;
				t1 = t2;
				t2 = tmp;
			}
			if (t1 > tEnter) {
				tEnter = t1;
				enterNormal = d > 0 ? -axis : axis;
			}
			if (t2 < tExit) tExit = t2;
			return tEnter <= tExit;
		}
	}
}
