/*
 * Every frame, tints a sprite with the global explosion or blood flash intensity from GameManager,
 * and hides the sprite whenever that intensity is zero or below.
 */
using Butcher;
using UnityEngine;

namespace Butcher.Game.UI.HUDElements
{
	public class HUDExplosionFlash : MonoBehaviour
	{
		private SpriteRenderer flashSprite;
		[SerializeField]
		public Color color = Color.red;
		[SerializeField]
		public float maxAlpha = 0.5f;
		[SerializeField]
		public bool isBlood;

		private void Awake()
		{
			this.flashSprite = this.GetComponent<SpriteRenderer>();
			this.flashSprite.enabled = false;
		}

		private void OnUnpauseGame()
		{
			// Hides the sprite; Update turns it back on the next frame if the flash value is still
			// positive.
			this.flashSprite.enabled = false;
		}

		private void Update()
		{
			float value = isBlood ? GameManager.Instance.bloodFlash.Value : GameManager.Instance.explosionFlash.Value;
			if (value > 0f)
			{
				this.flashSprite.enabled = true;
				// Alpha scales with intensity: a flash value of 0.6 with maxAlpha 0.5 gives an
				// alpha of 0.3.
				this.flashSprite.color = new Color(this.color.r, this.color.g, this.color.b, value * this.maxAlpha);
			}
			else
			{
				this.flashSprite.enabled = false;
			}
		}
	}
}
