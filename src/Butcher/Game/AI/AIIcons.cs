/*
 * Shows a short-lived animated icon above an AI character. SetAttack and SetConfusion swap in a
 * sprite set and keep it running for 0.5 s or 2 s. After that time the component, its
 * SpriteAnimation and its SpriteRenderer are all switched off again. Starting a new icon stops the
 * running one first, so only one timer coroutine is live at a time. While the icon is shown, it is
 * kept inside the camera's vertical view.
 */
using UnityEngine;
using System.Collections;
using Butcher.Game.Components;
using Butcher.CameraUtils;

namespace Butcher.Game.AI {
	public class AIIcons : MonoBehaviour {
		public Sprite[] attack;
		public Sprite[] confusion;
		
		private SpriteAnimation spriteAnimation;
		private SpriteRenderer spriteRenderer;
		private Coroutine currentMode;
		
		private Vector3 originalPosition;
		
		void Awake() {
			spriteAnimation = GetComponent<SpriteAnimation>();
			spriteRenderer = GetComponent<SpriteRenderer>();
			SetEnabled(false);
		}
		
		void Start() {
			originalPosition = transform.localPosition;
		}
		
		public void SetAttack() {
			SetAnimation(attack, 0.5f);
		}
		
		public void SetConfusion() {
			SetAnimation(confusion, 2f);
		}
		
		public void Reset() {
			Stop();
		}
		
		void SetAnimation(Sprite[] variant, float maxTime) {
			Stop();
			SetEnabled(true);
			currentMode = StartCoroutine(SetAnimationCoroutine(variant, maxTime));
		}
		
		void Stop() {
			if (currentMode != null) {
				StopCoroutine(currentMode);
			}
			SetEnabled(false);
		}
		
		void SetEnabled(bool enabled) {
			// Disabling this component also stops LateUpdate, so the icon is only repositioned
			// while it is shown.
			this.enabled = enabled;
			spriteAnimation.enabled = enabled;
			spriteRenderer.enabled = enabled;
		}
		
		IEnumerator SetAnimationCoroutine(Sprite[] variant, float maxTime) {
			spriteAnimation.SetFrames(variant);
			// Example: called at Time.time 10 with maxTime 2, the icon hides on the first frame at
			// or after 12 s.
			float targetTime = Time.time + maxTime;
			while (Time.time < targetTime) {
				yield return null;
			}
			currentMode = null;
			SetEnabled(false);
		}
			
		void LateUpdate() {
			var pixelation = Pixelation.Instance;
			var pos = SideScroller.Instance.transform.position;
			var ownPos = transform.parent.position;
			int halfHeight = pixelation.pixelHeight/2;
			// Example: pixelHeight 180 gives halfHeight 90. The icon is only adjusted when the
			// parent lies within 98 units of the camera vertically, and it is then clamped to 80
			// units above or below the camera.
			if (ownPos.y > pos.y - halfHeight - 8 && ownPos.y < pos.y + halfHeight + 8) {
				// Restoring the original offset before clamping keeps the clamp from accumulating
				// over frames.
				transform.localPosition = originalPosition;
				Vector3 pos2 = transform.position;
				pos2.y = Mathf.Clamp(pos2.y, pos.y-halfHeight+10, pos.y+halfHeight-10);
				transform.position = pos2;
			}
		}
	} 
}
