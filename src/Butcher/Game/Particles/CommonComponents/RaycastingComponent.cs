/*
 * Finds what a projectile touched between frames. It first casts along depth at the previous
 * position to catch a collider it starts inside. It then sweeps from oldPosition to the current
 * position and keeps the nearest hit that prepareCollision accepts. Callers supply
 * prepareCollision to filter hits and onCollision to handle the chosen one; SetEnemyMask decides
 * which layers count.
 */
using System;
using Butcher.Core;
using UnityEngine;

namespace Butcher.Game.Particles.CommonComponents
{
	[RequireComponent(typeof(PhysicalComponent))]
	public class RaycastingComponent : PausableMonoBehaviour
	{
		public Func<Vector2, Vector2, Collider, bool> prepareCollision;
		public Func<Vector2, Vector2, Collider, bool> onCollision;
		public LayerMask layersThatDontNeedStartPoint;
		[SerializeField]
		LayerMask collisionMask = 0;
		LayerMask inGameMask = 0;
		Vector2 oldPosition;
		PhysicalComponent physical;

		public void SetEnemyMask(LayerMask mask)
		{
			inGameMask = collisionMask | mask;
		}

		private void Awake()
		{
			physical = GetComponent<PhysicalComponent>();
		}

		private void OnReset()
		{
			oldPosition = physical.RealPosition;
		}

		bool CheckCollisionAtStartPoint()
		{
			// Layers in layersThatDontNeedStartPoint are left out of the start-point check only.
			RaycastHit[] hits = Physics.RaycastAll(new Ray((Vector3)oldPosition + Vector3.back * 1000, Vector3.forward), 2000, inGameMask & ~layersThatDontNeedStartPoint);
			
			if (hits.Length > 0)
			{
				for (int n = 0; n < hits.Length; n++)
				{
					RaycastHit hit = hits[n];
					Collider collider = hit.collider;
					
					Vector2 pseudoNormal = -physical.velocity.normalized;
					// The return value of onCollision becomes the result of this check; a false
					// value lets the sweep below still run.
					if (prepareCollision(pseudoNormal, oldPosition, collider))
					{
						return onCollision(pseudoNormal, oldPosition, collider);
					}
				}
			}
			return false;
		}

		private void Update()
		{
			Vector2 diff = physical.RealPosition - oldPosition;

			float distance = diff.magnitude;

			bool collided = CheckCollisionAtStartPoint();

			if (!collided && onCollision != null)
			{
				RaycastHit finalHit = new RaycastHit();
				float distanceHit = Mathf.Infinity;
				Vector2 normDiff = diff / distance;

				// Starts 0.1 behind and extends 0.1 past the move. A hit replaces the current
				// choice only if it is nearer and prepareCollision accepts it.
				foreach (RaycastHit vHit in Physics.RaycastAll(new Ray(oldPosition - normDiff * 0.1f, normDiff), distance + 0.1f, inGameMask))
				{
					if (vHit.distance < distanceHit && prepareCollision(vHit.normal, vHit.point, vHit.collider))
					{
						distanceHit = vHit.distance;
						finalHit = vHit;
						collided = true;
					}
				}

				if (collided)
				{
					onCollision(finalHit.normal, finalHit.point, finalHit.collider);
				}
			}

			// Saved after the checks, so the next frame sweeps from here.
			oldPosition = physical.RealPosition;
		}
	}
}
