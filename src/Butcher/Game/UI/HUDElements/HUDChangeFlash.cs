/*
 * Flashes a sprite when a tracked value moves in the chosen direction, down by default or up when
 * isNegativeFlash is false, then fades it out frame by frame in a coroutine. Only one fade runs at
 * a time. A new value or an unpause cancels it, and Reset hides the sprite.
 */
using System.Collections;
using UnityEngine;

namespace Butcher.Game.UI.HUDElements {
	public class HUDChangeFlash : HUDValue {
		private SpriteRenderer flashSprite;
		[SerializeField]
		private float fadeOutSpeed = 0.03f;
		[SerializeField]
		private float maxFlash = 0.3f;
		
		private float flash;
		private Coroutine currentFade;
		/// <summary>
		/// -1 means there is no baseline, so the next value is only stored. A negative value stored
		/// here makes the following call a baseline again.
		/// </summary>
		private float oldValue = -1f;

		public bool isNegativeFlash = true;
		public Color color = Color.red;

		void Awake() {
			flashSprite = GetComponent<SpriteRenderer>();
			flashSprite.enabled = false;
		}

		public override void Reset() {
			oldValue = -1f;
			flashSprite.enabled = false;
		}

		public override void SetValue(int index, float value) {
			UpdateVal(value);
		}

		void OnUnpauseGame() {
			flashSprite.enabled = false;
			if (currentFade != null) {
				StopCoroutine(currentFade);
				currentFade = null;
			}
		}

		private void UpdateVal(float value) {
			if (currentFade != null) {
				flashSprite.enabled = false;
				StopCoroutine(currentFade);
				currentFade = null;
			}

			if (oldValue < 0f) {
				flashSprite.enabled = false;
				oldValue = value;
				return;
			}

			float diffValue = value - oldValue;
			oldValue = value;
			if (isNegativeFlash && diffValue < 0f || !isNegativeFlash && diffValue > 0f) {
				// Alpha starts at maxFlash and drops by fadeOutSpeed each frame, so 0.3 and 0.03
				// give roughly ten frames.
				flash = maxFlash;
				currentFade = StartCoroutine(Fade());
			}
		}

		public IEnumerator Fade() {
			flashSprite.enabled = true;
			while (flash > 0f) {
				flashSprite.color = new Color(color.r, color.g, color.b, flash);
				flash -= fadeOutSpeed;
				if (flash < 0f) flash = 0f;
				yield return new WaitForEndOfFrame();
			}
			flash = 0f;
			flashSprite.enabled = false;
			currentFade = null;
		}

		public override void SetValue(int index, string value) {
			int v;
			if (int.TryParse(value, out v)) {
				UpdateVal(v);
			}
		}
	}
}
