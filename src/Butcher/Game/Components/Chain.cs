/*
 * Stretches a tiled chain sprite from its own position to targetPosition, or to otherEnd when that
 * is set, each LateUpdate. It does this by rotating the sprite and scaling it along x.
 */
using UnityEngine;

namespace Butcher.Game.Components
{
	public class Chain : MonoBehaviour
	{
		[SerializeField] private SpriteRenderer chainTile;
		[SerializeField] public Transform otherEnd;

		private Transform chainTransform;
		private MaterialPropertyBlock mpb;
		[HideInInspector] public Vector2 targetPosition;

		private int tileProperty = Shader.PropertyToID("_Tile");

		private void Start()
		{
			chainTransform = chainTile.transform;
			mpb = new MaterialPropertyBlock();
			chainTile.GetPropertyBlock(mpb);
			// Starts at zero length until the first LateUpdate.
			chainTransform.localScale = new Vector3(0, 1, 1);
			targetPosition = transform.position;
		}

		public void Hide()
		{
			chainTile.gameObject.SetActive(false);
		}

		private void LateUpdate()
		{
			if (otherEnd != null)
				targetPosition = otherEnd.position;

			Vector2 lv = targetPosition - (Vector2)chainTransform.position;
			float chainLen = lv.magnitude;
			chainTransform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(lv.y, lv.x) * Mathf.Rad2Deg);

			// Length is measured in sprite-pixel widths. For example, 64 units with a
			// 16-pixel-wide sprite gives a scale of 4, and the shader's _Tile is set to 4 so the
			// texture repeats instead of stretching.
			float tileSize = chainLen / chainTile.sprite.rect.width;
			chainTransform.localScale = new Vector3(tileSize, 1, 1);
			mpb.SetFloat(tileProperty, tileSize);
			chainTile.SetPropertyBlock(mpb);
		}
	}
}
