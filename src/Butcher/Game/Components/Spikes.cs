/*
 * Sets up a spike object from its Variant: the sprite, the matching blood sprite for the hook, and
 * a box collider fitted to the sprite.
 */
using Butcher.Core;
using Butcher.Game.Level;
using UnityEngine;
using UnityShared.Common;


namespace Butcher.Game.Components
{
	public class Spikes : PausableMonoBehaviour
	{
		[SerializeField] private HookCore hookCore;
		[SerializeField] private SpriteRenderer spriteRenderer;
		[SerializeField] private Sprite[] normalSprites;
		[SerializeField] private Sprite[] bloodSprites;
		[Spawner(0)][HideInInspector] public int Variant;

		private void Start()
		{
			// With no sprites, the object keeps its prefab look and collider.
			if (normalSprites.Length == 0)
			{
				return;
			}
			Variant = Mathf.Clamp(Variant, 0, normalSprites.Length - 1);
			var normal = normalSprites[Variant];

			spriteRenderer.sprite = normal;
			var normalBounds = normal.bounds;

			// bloodSprites needs an entry at every index normalSprites has, since the same clamped
			// Variant indexes both.
			hookCore.bloodSprite = bloodSprites[Variant];

			var boxCollider = GetComponent<BoxCollider>();

			// The collider is the sprite's bounds shrunk by four Const.unit on x and y.
			boxCollider.size = new Vector3(normalBounds.size.x - Const.unit*4, normalBounds.size.y - Const.unit*4, normalBounds.size.z);
			boxCollider.center = normalBounds.center;
		}
	}
}
