/*
 * Slides target along y by distance over a fixed number of Update calls, interpolating linearly
 * from its start and truncating each y to whole units.
 */
namespace Butcher.Game.Cutscenes
{
	using UnityEngine;
	public class CreditsScroll : MonoBehaviour {
		public float distance;
		public int frames;
		public Transform target;
		private float from;
		private float position;
		private int currentFrame;

		private void Awake () {
			position = from = target.position.y;
			target.position = new Vector3 (target.position.x, (int)position, target.position.z);
			currentFrame = 0;
			
		}

		private void Update () {
			if (currentFrame < frames) {
				// Step k of frames reaches k/frames of the way, so the last step lands exactly on
				// from + distance.
				position = Mathf.Lerp (from, from + distance, (float)(currentFrame + 1) / frames);	
				target.position = new Vector3 (target.position.x, (int)position, target.position.z);
				currentFrame++;
			}
		}
	}
}
