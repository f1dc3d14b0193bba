/*
 * Short-lived flame particle that slides along the surfaces it hits, sheds child flame particles
 * on a fixed frame rhythm, and deactivates itself when its frame countdown ends. Awake caches
 * three shared particle systems and hooks OnCollision into the raycasting component, which reports
 * hits back here. Update then spends life one unit per frame. Whoever spawns the flame sets life
 * and its physics before use, and OnRevive restores the other per-use fields to their defaults.
 */
using UnityEngine;
using Butcher.Game.Particles.CommonComponents;
using System;

using Butcher.Game.Actors;

using Butcher.Game.Level;
using Butcher.Core;

namespace Butcher.Game.Particles
{
	[RequireComponent(typeof(SimpleRaycastingComponent))]
	[RequireComponent(typeof(PhysicalComponent))]
	[RequireComponent(typeof(UnityPhysicalComponent))]
	public class Flame : PausableMonoBehaviour
	{
		[HideInInspector]
		public PhysicalComponent physical;
		[HideInInspector]
		public SimpleRaycastingComponent raycasting;
		[HideInInspector]
		public bool stopOnBody = true;
		public int hurtOwnerAfterFrames;
		public LayerMask damageMask;
		public PlatformerActor owner;
				
		[HideInInspector]
		public int life = 10;
		[HideInInspector]
		public int childFlamesDelay = 4;
		[HideInInspector]
		public float childFlameLifeMul = 1.0f;


		[SerializeField]
		int childFlamesAmount = 4;


		Vector2 oldPosition;

		ParticleSystemData flameDebrisParticles;
		ParticleSystemData childFlamesParticles;
		ParticleSystemData persistentSmokeParticles;
				
		void Awake()
		{
			flameDebrisParticles = SharedParticleSystem.GetParticleSystem("FlameDebris");

			childFlamesParticles = SharedParticleSystem.GetParticleSystem("ChildFlames");

			persistentSmokeParticles = SharedParticleSystem.GetParticleSystem("PersistentSmoke");
			
			physical = GetComponent<PhysicalComponent>();
			raycasting = GetComponent<SimpleRaycastingComponent>();

			// Assigned with =, so this replaces any handler already on the raycasting component
			// rather than adding to it.
			raycasting.onCollision = OnCollision;
		}

		private void OnCollision(Vector2 normal, Vector2 point, Collider collider)
		{
			if (collider.isTrigger) return;

			// Hitting anything on the water layer zeroes life, so Update's countdown branch is
			// skipped from then on.
			if ((1 << collider.gameObject.layer & GameManager.waterMask.value) > 0)
			{
				life = 0;
				return;
			}

			// Removing the velocity component along the normal makes the flame slide instead of
			// bounce. The flame is then placed one unit off the contact point so it stays out of
			// the collider.
			float vProj = Vector2.Dot(physical.velocity, normal);
			physical.velocity -= normal * vProj;
			physical.RealPosition = point + normal;

			if (UnityEngine.Random.value > 0.9f)
			{
				SharedParticleSystem.Emit(flameDebrisParticles, 1, transform.position, 0, 10);
			}
		}
		void Update()
		{
			if (life > 0)
			{
				life--;
				physical.velocity.x += UnityEngine.Random.Range(-0.3f, 0.3f);

				// With the default delay of 4 and a life of 10, children spawn after the
				// decrements that leave life at 8, 4 and 0. childFlamesDelay must stay nonzero.
				if (life % childFlamesDelay == 0)
				{
					// The integer offsets fall in -8..7 horizontally and -4..3 vertically.
					// Children inherit 30% of the flame's per-step displacement.
					SharedParticleSystem.Emit(childFlamesParticles, childFlamesAmount, transform.position + new Vector3(UnityEngine.Random.Range(-8, 8), UnityEngine.Random.Range(-4, 4)),
						physical.velocity * 0.3f * Time.fixedDeltaTime, UnityEngine.Random.Range(0.2f, 2.8f), childFlameLifeMul * UnityEngine.Random.Range(0.5f, 1.2f));

				}

				if (life <= 0)
				{
					// There is a 30% chance of a lingering smoke puff as the flame dies.
					if (UnityEngine.Random.value > 0.7f)
					{
						SharedParticleSystem.Emit(persistentSmokeParticles, 1, transform.position, 0, 5);
					}
					gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// life is not reset here, so the spawner must set it.
		/// </summary>
		void OnRevive()
		{
			owner = null;
			stopOnBody = true;
			hurtOwnerAfterFrames = 0;
			childFlameLifeMul = 1.0f;
			childFlamesDelay = 4;
		}
	}
}
