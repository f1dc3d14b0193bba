// Stand-in for UnityEngine's Graphics, GL and Gizmos (the engine is not here): drawing calls that draw nothing.
namespace UnityEngine {
	public static class Graphics {
		public static void Blit(Texture source, RenderTexture dest) {
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat) {
		}

		public static void DrawTexture(Rect screenRect, Texture texture) {
		}

		public static void DrawTexture(Rect screenRect, Texture texture, Material mat) {
		}
	}

	public static class GL {
		public static void PushMatrix() {
		}

		public static void PopMatrix() {
		}

		public static void LoadPixelMatrix(float left, float right, float bottom, float top) {
		}
	}

	// Editor drawing aids; the color is kept.
	public static class Gizmos {
		public static Color color = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to) {
		}

		public static void DrawRay(Vector3 from, Vector3 direction) {
		}

		public static void DrawWireCube(Vector3 center, Vector3 size) {
		}
	}
}
