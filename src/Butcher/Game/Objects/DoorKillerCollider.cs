/*
 * Forwards every trigger entry to the assigned Door for a kill check.
 */
using UnityEngine;
using Butcher.Game.Actors;

namespace Butcher.Game.Objects
{
	public class DoorKillerCollider : MonoBehaviour
	{
		public Door parent;

		void OnTriggerEnter(Collider collider)
		{
			parent.KillObject(collider);
		}
	}
}
