/*
 * Detects hazards near an actor every 0.1 seconds: a dangerous drop just ahead and the nearest
 * danger to the left or right. ChangeFeed then turns that result into a run away from the nearer
 * danger.
 */
using UnityEngine;
using Butcher.Game.Actors;
using Butcher.Game.Level;

namespace Butcher.Game.Components
{
	[RequireComponent(typeof(PlatformerActor))]
	public class Fear : MonoBehaviour
	{
		private LayerMask raycastMask;
		private LayerMask dangersMask;
		[HideInInspector] public bool isOnDangerousEdge = false;
		[HideInInspector] public bool dangerLeft = false;
		[HideInInspector] public bool dangerRight = false;
		[HideInInspector] public bool isFear = false;
		public bool raycast = true;
		public bool dontFallToLava = true;
		private PlatformerActor actor;

		[SerializeField] private int fearDistance = 64;
		[SerializeField] private LayerMask additionalRaycastMask = 0;
		[SerializeField] private LayerMask additionalDangersMask = 0;

		private void Awake()
		{
			raycastMask = GameManager.physicsDangersMask | GameManager.dangersMask | GameManager.levelObstacleMask | GameManager.levelOneWayMask;
			dangersMask = GameManager.physicsDangersMask | GameManager.dangersMask;
			actor = GetComponent<PlatformerActor>();
			// The first call happens after 0.1 seconds, so the additional masks added below are
			// already in place by then.
			InvokeRepeating("UpdateFear", 0.1f, 0.1f);
			raycastMask |= additionalRaycastMask;
			dangersMask |= additionalDangersMask;
		}

		private void UpdateFear()
		{
			isOnDangerousEdge = false;
			dangerLeft = false;
			dangerRight = false;
			RaycastHit hit;
			if (dontFallToLava)
			{
				// Probes 8 units ahead in the facing direction. If that point is open, a ray goes
				// down up to 300 units, and the first hit being on a danger layer marks the edge
				// as dangerous.
				Vector2 point = actor.SightPosition + Vector2.right * (int)actor.Direction * 8f;
				if (!(LevelManager.Instance.Foreground.CheckMask(point, raycastMask)) &&
				    Physics.Raycast(new Ray(point, Vector3.down), out hit, 300, raycastMask) &&
				    (dangersMask & 1 << hit.collider.gameObject.layer) != 0)
				{
					isOnDangerousEdge = true;
				}
			}
			if (raycast)
			{
				float d1 = Mathf.Infinity;
				if (Physics.Raycast(new Ray(actor.SightPosition, Vector3.left), out hit, fearDistance, raycastMask) &&
				    (dangersMask & 1 << hit.collider.gameObject.layer) != 0)
				{
					dangerLeft = true;
					d1 = hit.distance;
				}
				if (Physics.Raycast(new Ray(actor.SightPosition, Vector3.right), out hit, fearDistance, raycastMask) &&
				    (dangersMask & 1 << hit.collider.gameObject.layer) != 0)
				{
					dangerRight = true;
					// If both sides are dangerous, only the closer one stays set. For example,
					// left at 40 and right at 20 leaves only dangerRight. Equal distances keep
					// only dangerLeft.
					if (hit.distance < d1) dangerLeft = false;
					else dangerRight = false;
				}
				isFear = dangerLeft || dangerRight;
			}
			else
			{
				isFear = false;
			}
			if (actor.IsDrowning)
			{
				isFear = true;
			}
		}

		public void ChangeFeed(ref MovementController.Feed feed)
		{
			// Runs away from the danger: a danger on the left makes the actor run right, and the
			// reverse.
			if (dangerLeft)
			{
				feed.moveRight = true;
				feed.run = true;
			}
			if (dangerRight)
			{
				feed.moveLeft = true;
				feed.run = true;
			}
		}
	}
}
