// Stand-in for UnityEngine's Vector3 (engine is not here): real math, only the members the game calls.
using System;

namespace UnityEngine {
	/// <summary>
	/// A three-float value with component-by-component operators and length, dot, cross and
	/// interpolation math; == treats points closer than 1e-5 as equal, while Equals and GetHashCode
	/// compare the exact components.
	/// </summary>
	[Serializable]
	public struct Vector3 {
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		// z = 0.
		public Vector3(float x, float y) {
			this.x = x;
			this.y = y;
			this.z = 0f;
		}

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
		public static Vector3 left { get { return new Vector3(-1f, 0f, 0f); } }
		public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
		public static Vector3 back { get { return new Vector3(0f, 0f, -1f); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

		// Same direction, length 1; zero for a (nearly) zero vector.
		public Vector3 normalized {
			get {
				float m = magnitude;
				if (m > 1e-5f) {
					return new Vector3(x / m, y / m, z / m);
				}
				return zero;
			}
		}

		public static float Dot(Vector3 a, Vector3 b) {
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}

		public static Vector3 Cross(Vector3 a, Vector3 b) {
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		// Component by component product.
		public static Vector3 Scale(Vector3 a, Vector3 b) {
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		// t is clamped to 0..1.
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
			t = Mathf.Clamp01(t);
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		// Turns the direction of a toward b along the arc between them while the length goes linearly; t is clamped to 0..1.
		public static Vector3 Slerp(Vector3 a, Vector3 b, float t) {
			t = Mathf.Clamp01(t);
			float lenA = a.magnitude;
			float lenB = b.magnitude;
			if (lenA < 1e-6f || lenB < 1e-6f) {
				return Lerp(a, b, t);
			}
			Vector3 da = a / lenA;
			Vector3 db = b / lenB;
			float len = lenA + (lenB - lenA) * t;
			float cos = Mathf.Clamp(Dot(da, db), -1f, 1f);
			float omega = (float)Math.Acos(cos);
			Vector3 dir;
			if (omega < 1e-5f) {
				dir = Lerp(da, db, t).normalized;
			} else if (Math.PI - omega < 1e-5f) {
				// Opposite directions: turn about some axis perpendicular to a.
				Vector3 axis = Cross(da, forward);
				if (axis.sqrMagnitude < 1e-8f) {
					axis = Cross(da, up);
				}
				dir = Quaternion.AngleAxis(180f * t, axis) * da;
			} else {
				float sin = (float)Math.Sin(omega);
				float wa = (float)Math.Sin((1f - t) * omega) / sin;
				float wb = (float)Math.Sin(t * omega) / sin;
				dir = da * wa + db * wb;
			}
			return dir * len;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator *(float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

		// Equal when closer than 1e-5 (squared distance under 1e-10).
		public static bool operator ==(Vector3 a, Vector3 b) {
			return (a - b).sqrMagnitude < 1e-10f;
		}

		public static bool operator !=(Vector3 a, Vector3 b) {
			return !(a == b);
		}

		public override bool Equals(object other) {
			if (!(other is Vector3)) {
				return false;
			}
			Vector3 v = (Vector3)other;
			return x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z);
		}

		public override int GetHashCode() {
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
		}

		public override string ToString() {
			return "(" + x.ToString("F1") + ", " + y.ToString("F1") + ", " + z.ToString("F1") + ")";
		}
	}
}
