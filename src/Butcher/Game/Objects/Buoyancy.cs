/*
 * Acts as a liquid volume: it measures points against the top of its collider bounds to report a
 * lift force or submersion, and forwards trigger enter and exit to the entering object.
 */
using UnityEngine;

namespace Butcher.Game.Objects
{
	[RequireComponent(typeof(Collider))]
	public class Buoyancy : MonoBehaviour
	{
		public const float buoyancyForce = 0.10f;
		public const float neutralMargin = 2;
		public const float submergedMargin = 4;

		private Collider ownCollider;

		public float GetBuoyancyForce(Vector2 pos)
		{
			// The strip is 3 plus a wave of ±1.5 over time and x, so 1.5 to 4.5 below the top;
			// with top y 100 and sine 0, points below 97 get the force.
			if (IsBelowStrip(pos, (neutralMargin + 1.5f * Mathf.Sin(Time.time * 7 + pos.x * buoyancyForce)) + 1)) {
				return buoyancyForce;
			}
			return 0;
		}

		public bool IsSubmerged(Vector2 pos)
		{
			return IsBelowStrip(pos, submergedMargin);
		}

		private void Awake()
		{
			ownCollider = GetComponent<Collider>();
		}

		private void OnTriggerEnter(Collider collider)
		{
			this.SendMessageToColliderParent("OnLiquidEnter", collider);
		}

		private void OnTriggerExit(Collider collider)
		{
			this.SendMessageToColliderParent("OnLiquidExit", collider);
		}

		private void SendMessageToColliderParent(string message, Collider collider)
		{
			var gameObject = collider.gameObject;
			// Messages go to the rigidbody's object when there is one, so compound bodies receive
			// them once at their root.
			if(collider.attachedRigidbody != null) {
				gameObject = collider.attachedRigidbody.gameObject;
			}
			gameObject.SendMessage(message, this, SendMessageOptions.DontRequireReceiver);
		}

		private bool IsBelowStrip(Vector2 pos, float strip)
		{
			float neutralTresh = ownCollider.bounds.max.y - strip;
			return pos.y < neutralTresh;
		}
	}
}
