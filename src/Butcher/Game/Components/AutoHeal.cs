/*
 * Heals its own object on a frame timer: while canHeal is set, every healInterval frames it sends
 * HealMessageFraction with healthFraction to the components on this object, and OnStagger starts
 * the count again from zero.
 */
using UnityEngine;
using Butcher.Core;

namespace Butcher.Game.Components
{
	public class AutoHeal : PausableMonoBehaviour
	{
		[SerializeField] private int healInterval = 10;
		[SerializeField] private float healthFraction = 10f;
		[HideInInspector] public bool canHeal = true;

		private int healFrames = 0;

		private void OnStagger()
		{
			healFrames = 0;
		}

		private void Update()
		{
			if (canHeal)
			{
				if (healFrames >= healInterval)
				{
					SendMessage("HealMessageFraction", healthFraction, SendMessageOptions.DontRequireReceiver);
					healFrames = 0;
				}
				healFrames++;
			}
		}
	}
}
