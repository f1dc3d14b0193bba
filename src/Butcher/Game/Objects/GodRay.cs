/*
 * Draws a light-ray sprite whose thickness and length map straight onto the ray transform's X and
 * Y scale. Its colour is always kept fully opaque.
 */
using UnityEngine;
using Butcher.Game.Level;

namespace Butcher.Game.Objects {
	public class GodRay:MonoBehaviour {

		[SerializeField]
		private Transform rayTransform;

		[SerializeField]
		private SpriteRenderer spriteRenderer;

		private int thickness;
		private int length;

		[Spawner(4)]
		public int Thickness {
			get {
				return thickness;
			}
			set {
				thickness = value;

				// The scale is copied and only one axis is changed, so setting Thickness leaves
				// the Length scale alone and the other way round.
				var scale = rayTransform.localScale;

				scale.x = thickness;

				rayTransform.localScale = scale;
			}
		}

		[Spawner(128)]
		public int Length {
			get {
				return length;
			}
			set {
				length = value;

				var scale = rayTransform.localScale;

				scale.y = length;

				rayTransform.localScale = scale;
			}
		}

		[Spawner]
		public Color Color {
			get {
				return spriteRenderer.color;
			}
			set {
				// Any incoming alpha is overwritten with 1, so a ray cannot be made see-through
				// through this property.
				value.a = 1;

				spriteRenderer.color = value;
			}
		}
	}
}
