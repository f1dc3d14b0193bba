// Stand-in for UnityEngine.Sprite (the engine is not here): a rectangle of a texture with a pivot; its bounds in world units follow from
// its size in pixels and its pixels per unit.
using System;

namespace UnityEngine {
	public class Sprite : Object {
		Texture2D textureValue;
		Rect rectValue;
		// In pixels from the rectangle's bottom left corner.
		Vector2 pivotValue;
		float pixelsPerUnit = 100f;

		// pivot: the rectangle's point that the sprite is placed by, in fractions of its size (0.5, 0.5 is the middle).
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) {
			return Create(texture, rect, pivot, 100f);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) {
			if (texture == null) throw new ArgumentNullException("texture");
			if (pixelsPerUnit <= 0) throw new ArgumentException("pixelsPerUnit must be positive");
			var sprite = new Sprite();
			sprite.textureValue = texture;
			sprite.rectValue = rect;
			sprite.pivotValue = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			sprite.pixelsPerUnit = pixelsPerUnit;
			sprite.name = texture.name;
			return sprite;
		}

		public Texture2D texture {
			get { return textureValue; }
		}

		// Where the sprite is in its texture, in pixels.
		public Rect rect {
			get { return rectValue; }
		}

		// The same as rect: sprites here are not packed into atlases.
		public Rect textureRect {
			get { return rectValue; }
		}

		public Vector2 pivot {
			get { return pivotValue; }
		}

		// In the sprite's own space: the pivot is at the origin.
		public Bounds bounds {
			get {
				Vector3 size = new Vector3(rectValue.width, rectValue.height, 0f) / pixelsPerUnit;
				Vector3 center = new Vector3(rectValue.width * 0.5f - pivotValue.x, rectValue.height * 0.5f - pivotValue.y, 0f) / pixelsPerUnit;
				return new Bounds(center, size);
			}
		}
	}
}
