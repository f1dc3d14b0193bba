/*
 * Briefly shows its GameObject when a value arrives, either on every update or only when the value
 * rises or falls, then hides it after timeout seconds through a named Invoke. Updates within
 * minDelayBetweenEvents of the last shown one are ignored, but they are still recorded as the
 * previous value.
 */
using Butcher;
using UnityEngine;

namespace Butcher.Game.UI.HUDElements
{
	public class HUDEnableTimeout : HUDValue
	{
		[SerializeField]
		private float timeout = 1f;
		[SerializeField]
		private float minDelayBetweenEvents;
		[SerializeField]
		private bool disableBeforeReEnable = true;
		[SerializeField]
		private bool enableOnNegative = true;
		[SerializeField]
		private bool enableOnPositive = true;
		[SerializeField]
		private bool alwaysEnable = true;

		/// <summary>
		/// -1 marks that there is no previous value, so a real value of -1 is treated the same way.
		/// </summary>
		private float oldValue = -1f;
		private float lastTime = float.NegativeInfinity;

		public override void Reset()
		{
			this.gameObject.SetActive(false);
			this.oldValue = -1f;
		}

		public override void SetValue(int index, float value)
		{
			if (Time.time >= this.lastTime + this.minDelayBetweenEvents)
			{
				// Example: old 10 and new 7 give a difference of -3, which shows the object only
				// if enableOnNegative is set.
				if (this.alwaysEnable || (this.oldValue != -1f && ((this.enableOnPositive && value - this.oldValue > 0f) || (this.enableOnNegative && value - this.oldValue < 0f))))
				{
					// Cancelling first restarts the countdown, so a burst of updates keeps the
					// object visible until timeout seconds after the last one.
					this.CancelInvoke("Disable");

					if (disableBeforeReEnable)
					{
						this.gameObject.SetActive(false);
					}

					this.gameObject.SetActive(true);
					this.Invoke("Disable", this.timeout);

					this.lastTime = Time.time;
				}
			}

			this.oldValue = value;
		}

		public override void SetValue(int index, string value)
		{
			// The text is ignored and 0 is compared like a number, which counts as a drop from any
			// positive previous value.
			this.SetValue(index, 0f);
		}

		private void Disable()
		{
			this.gameObject.SetActive(false);
		}
	}
}
