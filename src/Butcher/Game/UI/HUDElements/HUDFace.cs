/*
 * Drives a portrait whose expression follows a health-like value. Each update picks a face set
 * through a threshold search over faces sorted by valueLevel, starting from the dead set. A drop
 * in value triggers a brief shocked sprite, and a change of face set restarts the idle glance
 * loop. Only one coroutine runs at a time, because every switch stops all coroutines first.
 */
using System;
using Butcher;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityShared.Common;

namespace Butcher.Game.UI.HUDElements
{
	public class HUDFace : HUDValue
	{
		public enum FaceMode
		{
			NORMAL,
			SHOCKED
		}

		[Serializable]
		public class FaceAnim
		{
			public int valueLevel;
			public Sprite front;
			public Sprite left;
			public Sprite right;
			public Sprite shocked;
		}

		private Image image;
		[SerializeField]
		private FaceAnim[] faces;
		[SerializeField]
		private FaceAnim dead;
		private FaceAnim currentFace;
		/// <summary>
		/// -1 means there is no earlier value, so the first update after Reset only counts as a
		/// drop if it is below -1.
		/// </summary>
		private float oldValue = -1f;

		public override void Reset()
		{
			this.oldValue = -1f;
		}

		public override void SetValue(int index, float value)
		{
			FaceAnim old = currentFace;
			// dead is assigned first and passed by reference, so it remains the face whenever the
			// search does not set another one.
			currentFace = dead;
			Utils.BinarySearchThreshold(faces, value, IsAboveThreshold, ref currentFace);

			// A drop shocks even when the face set is unchanged; a rise only matters if the set
			// changed.
			if (value < oldValue)
			{
				Shock();
			}
			else if (old != currentFace)
			{
				this.LookAround();
			}
			
			this.oldValue = value;
		}

		private bool IsAboveThreshold(FaceAnim face, float value)
		{
			return value >= face.valueLevel;
		}

		private void Shock()
		{
			// The dead face has its own animation, so it loops that animation instead of showing a
			// shocked sprite.
			if (currentFace == dead)
			{
				this.LookAround();
				return;
			}

			this.StopAllCoroutines();
			this.StartCoroutine(this.ShockCoroutine());
		}

		private void LookAround()
		{
			this.StopAllCoroutines();

			IEnumerator func = currentFace != dead ? LookAroundCoroutine() : DeadCoroutine();
			this.StartCoroutine(func);
		}

		public override void SetValue(int index, string value)
		{
			int intVal;
			if (int.TryParse(value, out intVal))
			{
				SetValue(index, intVal);
			}
		}

		private void Awake()
		{
			this.image = this.GetComponent<Image>();

			// Sorting ascending by valueLevel puts the highest threshold last, and Awake shows
			// that face first.
			Array.Sort(faces, FaceComparison);

			currentFace = faces[faces.Length-1];
			image.sprite = currentFace.front;
		}

		private int FaceComparison(FaceAnim a, FaceAnim b)
		{
			// Example: levels 20 and 50 give -30, so 20 sorts first.
			return a.valueLevel - b.valueLevel;
		}

		public void SetMode(FaceMode m)
		{
			if (m == FaceMode.SHOCKED)
			{
				this.Shock();
			}
			else
			{
				this.LookAround();
			}
		}

		private IEnumerator LookAroundCoroutine()
		{
			while (true)
			{
				this.image.sprite = this.currentFace.front;
				// Idle loop: the front sprite for 1 to 5 seconds, then left or right at even odds
				// for 1 to 3 seconds.
				yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 5f));
				this.image.sprite = UnityEngine.Random.value >= 0.5f ? this.currentFace.left : this.currentFace.right;
				yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
			}
		}

		private IEnumerator ShockCoroutine()
		{
			this.image.sprite = this.currentFace.shocked;
			yield return new WaitForSeconds(1.4f);
			// After 1.4 seconds the shock ends, and LookAround restarts the idle or dead loop for
			// the current face.
			this.LookAround();
		}

		private IEnumerator DeadCoroutine()
		{
			var wait = new WaitForSeconds(0.1f);

			while (true)
			{
				// Cycles all four dead sprites in 0.1-second steps, completing one full cycle
				// every 0.4 seconds.
				this.image.sprite = this.dead.front;
				yield return wait;
				this.image.sprite = this.dead.left;
				yield return wait;
				this.image.sprite = this.dead.right;
				yield return wait;
				this.image.sprite = this.dead.shocked;
				yield return wait;
			}
		}
	}
}
