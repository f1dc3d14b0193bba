// Stand-in for UnityEngine's Vector4 (engine is not here): a plain four-float value (mesh tangents, shader vectors); only the members the game calls.
using System;

namespace UnityEngine {
	[Serializable]
	public struct Vector4 {
		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4(float x, float y, float z, float w) {
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static implicit operator Vector4(Vector2 v) {
			return new Vector4(v.x, v.y, 0, 0);
		}

		public static implicit operator Vector4(Vector3 v) {
			return new Vector4(v.x, v.y, v.z, 0);
		}

		public override string ToString() {
			return "(" + x.ToString("F1") + ", " + y.ToString("F1") + ", " + z.ToString("F1") + ", " + w.ToString("F1") + ")";
		}
	}
}
