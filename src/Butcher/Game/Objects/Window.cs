/*
 * A tinted, resizable window sprite. Its colour is forced opaque, and its Width and Height in
 * world units are turned into scale factors from the sprite's texture size.
 */
using Butcher.CameraUtils;
using Butcher.Game.Level;
using UnityEngine;

namespace Butcher.Game.Objects
{
	[RequireComponent(typeof(SpriteRenderer))]
	public class Window : MonoBehaviour
	{
		private SpriteRenderer spriteRenderer;

		private float width;
		private float height;

		private Color color = Color.white;

		[Spawner]
		public Color OutsideLightColor
		{
			get { return color; }
			set
			{
				value.a = 1;
				color = spriteRenderer.color = value;
			}
		}

		[Spawner(32)]
		public float Width
		{
			get { return width; }
			set
			{
				width = value;
				// A 16-pixel-wide texture with Width 32 gets an x scale of 2. This needs the
				// renderer cached in Awake.
				transform.localScale = new Vector3(
					width / spriteRenderer.sprite.texture.width, transform.localScale.y,
					transform.localScale.z);
			}
		}

		[Spawner(32)]
		public float Height
		{
			get { return height; }
			set
			{
				height = value;
				transform.localScale = new Vector3(
					transform.localScale.x, height / spriteRenderer.sprite.texture.height, transform.localScale.z);
			}
		}

		private void Awake()
		{
			spriteRenderer = GetComponent<SpriteRenderer>();
			spriteRenderer.color = color;
		}
	}


}
