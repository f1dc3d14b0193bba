/*
 * Integrates a simple per-frame motion model. Velocity is in units per frame. Each Update adds
 * gravity, multiplies by velocityDamping, records oldPosition and moves the transform. OnRevive
 * restores the inspector gravity and damping.
 */
using Butcher.Core;
using UnityEngine;

namespace Butcher.Game.Particles.CommonComponents
{
	public class PhysicalComponent : PausableMonoBehaviour
	{
		[HideInInspector]
		public float angularVelocity;
		[HideInInspector]
		public Vector2 velocity;
		[HideInInspector]
		public Vector2 gravity;
		[HideInInspector]
		public float velocityDamping;
		public Vector2 OldPosition
		{
			get
			{ return oldPosition; }
		}
		public Vector2 RealPosition
		{
			set { transform.position = value; }
			get { return transform.position; }
		}
		[SerializeField]
		Vector2 originalGravity = Vector2.zero;
		[SerializeField]
		float originalVelocityDamping = 1;
		Vector2 oldPosition;

		void OnRevive()
		{
			angularVelocity = 0;
			velocity = Vector2.zero;
			gravity = originalGravity;
			velocityDamping = originalVelocityDamping;
		}

		void OnReset()
		{
			oldPosition = transform.position;
		}

		void Update()
		{
			// No deltaTime is used, so motion depends on frame rate. Example: velocity (1,0),
			// gravity (0,-0.1), damping 0.9 gives (0.9,-0.09).
			velocity.x += gravity.x;
			velocity.y += gravity.y;
			velocity.x *= velocityDamping;
			velocity.y *= velocityDamping;
			oldPosition.x = transform.position.x;
			oldPosition.y = transform.position.y;
			Vector3 position = transform.position;
			transform.position = new Vector3(position.x + velocity.x, position.y + velocity.y, position.z);
			if (angularVelocity != 0)
			{
				transform.Rotate(Vector3.forward, angularVelocity);
			}
		}
	}
}
