/*
 * Casts one ray from the previous position to the current one, using collisionMask. It reports the
 * nearest hit to onCollision with no filtering, and the sweep restarts from the new position each
 * frame.
 */
using System;
using Butcher.Core;
using UnityEngine;

namespace Butcher.Game.Particles.CommonComponents
{
	[RequireComponent(typeof(PhysicalComponent))]
	public class SimpleRaycastingComponent : PausableMonoBehaviour
	{
		public Action<Vector2, Vector2, Collider> onCollision;
		[SerializeField]
		LayerMask collisionMask = 0;
		Vector2 oldPosition;
		PhysicalComponent physical;
		RaycastHit hit;

		private void Awake()
		{
			physical = GetComponent<PhysicalComponent>();
		}

		private void OnReset()
		{
			oldPosition = physical.RealPosition;
		}

		private void Update()
		{
			Vector2 diff = physical.RealPosition - oldPosition;
			// The ray length is the distance moved this frame, so only the path covered since the
			// last Update is tested.
			if (Physics.Raycast(new Ray(oldPosition, diff), out hit, diff.magnitude, collisionMask))
			{
				if (onCollision != null)
				{
					onCollision(hit.normal, hit.point, hit.collider);
				}
			}

			oldPosition = physical.RealPosition;
		}
	}
}
