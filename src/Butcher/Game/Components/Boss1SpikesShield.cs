/*
 * Forwards a destruction message from this shield to the parent boss, then releases the spikes on
 * the same object if there are any.
 */
using UnityEngine;
using Butcher.Game.Actors;
using Butcher.Core;

namespace Butcher.Game.Components
{
	public class Boss1SpikesShield : MonoBehaviour
	{
		private Boss1AI parent;
		private Boss1Spikes spikes;

		private void Awake()
		{
			parent = GetComponentInParent<Boss1AI>();
			spikes = GetComponent<Boss1Spikes>();
		}

		public void DestroyMessage(DestructionData dd)
		{
			parent.SendMessage("DestroyMessage", dd);
			if (spikes != null) spikes.Release();
		}
	}
}
