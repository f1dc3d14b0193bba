/*
 * Detects collisions like RaycastingComponent, but for a wide projectile. It casts three parallel
 * rays, one central and two shifted sideways by sphereRadius, and keeps the nearest accepted hit
 * across all three. The start-point check also tests the level foreground mask at those three
 * points and reports a foreground hit with a null collider. Callers supply prepareCollision to
 * accept or reject each hit, and onCollision to handle the chosen one.
 */
using System;
using Butcher.Core;
using Butcher.Game.Level;
using UnityEngine;

namespace Butcher.Game.Particles.CommonComponents
{
	[RequireComponent(typeof(PhysicalComponent))]
	public class RailgunRaycastingComponent : PausableMonoBehaviour
	{
		public Func<Vector2, Vector2, Collider, bool> prepareCollision;
		public Func<Vector2, Vector2, Collider, bool> onCollision;
		public float sphereRadius = 1;
		public LayerMask layersThatDontNeedStartPoint;
		[SerializeField]
		LayerMask collisionMask = 0;

		LayerMask inGameMask = 0;
		PhysicalComponent physical;
		Vector2 oldPosition;

		public void SetEnemyMask(LayerMask mask)
		{
			// inGameMask is 0 until this is called, so no ray hits anything before then.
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
			// The pseudo-normal points against travel, and the offset is perpendicular to it.
			// Example: velocity (3,0) gives pseudoNormal (-1,0) and offset (0,-1)*sphereRadius.
			Vector2 pseudoNormal = -physical.velocity.normalized;
			Vector2 offset = new Vector2(-pseudoNormal.y, pseudoNormal.x) * sphereRadius;

			// Excluded layers skip the depth-ray test but are still covered by the foreground
			// check, which uses the full inGameMask.
			int usedLayers = (inGameMask & ~layersThatDontNeedStartPoint);
			
			Vector3 vOldPosition = oldPosition;
			Vector3 vOldPositionF = oldPosition + offset;
			Vector3 vOldPositionR = oldPosition - offset;

			if (LevelManager.Instance.Foreground.CheckMask(vOldPosition, inGameMask)
			|| LevelManager.Instance.Foreground.CheckMask(vOldPositionF, inGameMask)
			|| LevelManager.Instance.Foreground.CheckMask(vOldPositionR, inGameMask))
			{
				if (prepareCollision(pseudoNormal, vOldPosition, null))
				{
					return onCollision(pseudoNormal, vOldPosition, null);
				}
			}
			
			// Each ray runs along +z from 1000 units behind, across 2000 units, so it hits any
			// collider overlapping that 2D point at any depth. || stops at the first side that
			// reports a collision.
			return CheckStartingPoint(Physics.RaycastAll(new Ray(vOldPosition + Vector3.back * 1000, Vector3.forward), 2000, usedLayers), pseudoNormal)
					|| CheckStartingPoint(Physics.RaycastAll(new Ray(vOldPositionF + Vector3.back * 1000, Vector3.forward), 2000, usedLayers), pseudoNormal)
					|| CheckStartingPoint(Physics.RaycastAll(new Ray(vOldPositionR + Vector3.back * 1000, Vector3.forward), 2000, usedLayers), pseudoNormal);
		}

		bool CheckStartingPoint(RaycastHit[] hits, Vector2 pseudoNormal)
		{
			for (int n = 0; n < hits.Length; n++)
			{
				RaycastHit hit = hits[n];
				Collider collider = hit.collider;

				// The hit is reported at oldPosition, not at the offset point whose ray found it.
				if (prepareCollision(pseudoNormal, oldPosition, collider))
				{
					return onCollision(pseudoNormal, oldPosition, collider);
				}
			}
			return false;
		}

		private void Update()
		{
			Vector2 diff = physical.RealPosition - oldPosition;

			float distance = diff.magnitude;
			
			// If the start-point check returns true, the sweep is skipped for this frame.
			bool collided = CheckCollisionAtStartPoint();

			if (!collided && onCollision != null)
			{
				RaycastHit finalHit = new RaycastHit();
				float distanceHit = Mathf.Infinity;
				Vector2 normDiff = diff / distance;
				Vector2 offset = new Vector2(-normDiff.y, normDiff.x) * sphereRadius;

				// Rays start 0.1 behind oldPosition and run 0.1 past the move, so colliders right
				// at the start are caught. For side rays, the counter-offset moves the hit point
				// back onto the centre line.
				CheckHits(Physics.RaycastAll(new Ray(oldPosition - normDiff * 0.1f + offset, normDiff), distance + 0.1f, inGameMask), -offset, ref finalHit, ref distanceHit, ref collided);
				CheckHits(Physics.RaycastAll(new Ray(oldPosition - normDiff * 0.1f, normDiff), distance + 0.1f, inGameMask), Vector2.zero, ref finalHit, ref distanceHit, ref collided);
				CheckHits(Physics.RaycastAll(new Ray(oldPosition - normDiff * 0.1f - offset, normDiff), distance + 0.1f, inGameMask), offset, ref finalHit, ref distanceHit, ref collided);
				
				if (collided)
				{
					onCollision(finalHit.normal, finalHit.point, finalHit.collider);
				}
			}
			// Updated every frame, so the next sweep starts where this one ended.
			oldPosition = physical.RealPosition;
		}

		/// <summary>
		/// max and selected are passed by ref across the three calls, so the final pick is the
		/// nearest accepted hit over all rays.
		/// </summary>
		void CheckHits(RaycastHit[] hits, Vector2 offset, ref RaycastHit selected, ref float max, ref bool collided)
		{
			for (int n = 0; n < hits.Length; n++)
			{
				RaycastHit cur = hits[n];
				cur.point = (Vector2)cur.point + offset;

				if (cur.distance < max && prepareCollision(cur.normal, cur.point, cur.collider))
				{
					max = cur.distance;
					selected = cur;
					collided = true;
				}
			}
		}
	}
}
