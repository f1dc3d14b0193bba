/*
 * Cycles a SpriteRenderer through a range of sprite frames on a repeating timer whose interval
 * SetDelay sets.
 */
using Butcher.Core;
using UnityEngine;

namespace Butcher.Game.Components
{
	public class SpriteAnimation : PausableMonoBehaviour
	{
		[SerializeField]
		private SpriteRenderer spriteRenderer;

		[SerializeField]
		private float startDelay = 0.2f;

		public SpriteRenderer SpriteRenderer
		{
			get
			{
				return spriteRenderer;
			}
		}

		[SerializeField] private Sprite[] spriteFrames = new Sprite[0];
		private int start = 0, total = 0;
		[HideInInspector] public int animationFrame = 0;

		private void Awake()
		{
			if (spriteRenderer == null)
			{
				spriteRenderer = GetComponent<SpriteRenderer>();
			}

			total = spriteFrames.Length;

            SetDelay(startDelay);
		}

		public void SetFrames(Sprite[] sprites)
		{
			SetFrames(sprites, 0, sprites.Length);
		}

		public void SetFrames(Sprite[] sprites, int start, int total)
		{
			spriteFrames = sprites;
			this.start = start;
			this.total = total;

			// Shows the next frame at once instead of waiting for the timer; animationFrame is not
			// reset here.
			Animation();
		}

		public void SetDelay(float delay)
		{
			// Cancelling first keeps at most one repeating timer.
			CancelInvoke("Animation");
			InvokeRepeating("Animation", delay, delay);
		}

		private void Animation()
		{
			if (spriteFrames.Length > 0 && total > 0)
			{
				// Steps through start to start + total - 1 and wraps; the double modulo stays
				// non-negative when animationFrame is below start. For example, start 5, total 3
				// and frame 0 give 5 + 2 = 7.
				animationFrame = start + ((animationFrame - start + 1) % total + total) % total;
				spriteRenderer.sprite = spriteFrames[Mathf.Clamp(animationFrame, 0, spriteFrames.Length - 1)];
			}
		}
	}
}
