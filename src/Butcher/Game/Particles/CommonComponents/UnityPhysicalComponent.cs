/*
 * Exposes a Rigidbody in the same per-frame units PhysicalComponent uses. Velocity converts by
 * fixedDeltaTime: with fixedDeltaTime 0.02, setting (0.2,0) gives a rigidbody velocity of (10,0).
 * OnRevive clears motion and restores gravity and the inspector drag.
 */
using Butcher.Core;
using UnityEngine;

namespace Butcher.Game.Particles.CommonComponents
{
	[RequireComponent(typeof(Rigidbody))]
	public class UnityPhysicalComponent : PausableMonoBehaviour
	{
		public float AngularVelocity
		{
			set { rigidbody.angularVelocity = new Vector3(0, 0, value); }
			get { return rigidbody.angularVelocity.z; }
		}
		public Vector2 Velocity
		{
			set { rigidbody.velocity = value / Time.fixedDeltaTime; }
			get { return rigidbody.velocity * Time.fixedDeltaTime; }
		}
		public Vector2 RealPosition
		{
			set { rigidbody.position = value; }
			get { return rigidbody.position; }
		}
		[HideInInspector]
		public Rigidbody rigidbody;
		[SerializeField]
		float originalVelocityDrag = 0.5f;

		private void Awake()
		{
			rigidbody = GetComponent<Rigidbody>();
		}

		void OnRevive()
		{
			rigidbody.angularVelocity = Vector3.zero;
			rigidbody.velocity = Vector2.zero;
			rigidbody.useGravity = true;
			rigidbody.drag = originalVelocityDrag;
		}

		void Update()
		{
		}
	}
}
