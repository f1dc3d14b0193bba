/*
 * Finds another actor by casting a ray along z through this actor's center. It records which side
 * the other actor is on and whether it is within 2 units. Repel reads those fields, so
 * IsNearSomeoneElse must run first in the same frame.
 */
using Butcher.Game.Actors;
using UnityEngine;
namespace Butcher.Game.Components
{
	public class OthersDetector : MonoBehaviour
	{
		[SerializeField]
		private PlatformerActor actor;

		[SerializeField]
		private LayerMask othersMask;

		[SerializeField]
		private Collider ignoreCollider;

		private int ignoreLayer;

		public float near;

		public bool left;

		public bool locked;

		private void Awake()
		{
			ignoreLayer = LayerMask.NameToLayer("Ignore Raycast");
		}

		public bool IsNearSomeoneElse()
		{
			bool result = false;
			int layer = ignoreCollider.gameObject.layer;
			// The ray could hit this actor's own collider, so the collider is moved to Ignore
			// Raycast for the cast. Its original layer is restored before returning.
			ignoreCollider.gameObject.layer = ignoreLayer;
			locked = false;
			near = 0f;
			// The ray starts 1000 units behind the actor and runs 2000 forward, so it spans depth
			// on both sides.
			if (Physics.Raycast(actor.CenterPosition + Vector3.back * 1000f, Vector3.forward, out RaycastHit hitInfo, 2000f, othersMask))
			{
				float offsetX = hitInfo.collider.transform.position.x - actor.transform.position.x;
				if (offsetX == 0f)
				{
					locked = true;
				}
				float side = Mathf.Sign(offsetX);
				// For example, an offset of 1.5 gives near = 1, an offset of -1.5 gives near = -1,
				// and an offset of 3 gives near = 0.
				near = Mathf.Abs(offsetX) < 2f ? side : 0f;
				// True when the other actor is at a greater x. Repel then sets moveLeft, which
				// steers away from it.
				left = side > 0f;
				result = true;
			}
			ignoreCollider.gameObject.layer = layer;
			return result;
		}

		public void Repel(MovementController.Feed feed)
		{
			if (locked)
			{
				// When the two actors overlap exactly, a random one-unit nudge separates them.
				actor.platformer.position.x -= Random.value > 0.5f ? -1 : 1;
			}
			else if (Mathf.Sign(near) * actor.platformer.velocity.x > 0f)
			{
				// Velocity is damped only while moving toward a nearby actor; if near is 0, the
				// sign test fails and nothing changes.
				actor.platformer.velocity.x -= near * 0.1f;
			}
			feed.moveLeft = left;
			feed.moveRight = !left;
		}
	}
}
