/*
 * Timed explosive projectile that detonates on impact, on coming near a target, or when its frame
 * countdown runs out. Awake registers two callbacks on the raycasting component: PrepareCollision
 * filters out the grenade itself, its owner's vehicle and flesh, and OnCollision decides for each
 * hit whether to blow up. Update also feeds nearby colliders through OnCollision via a proximity
 * test. Explode uses life as a fired flag, and OnReset and OnRevive refill life and clear
 * ownership before each use.
 */
using UnityEngine;
using UnityShared.Common;
using Butcher.Game.Particles.CommonComponents;

using Butcher.Game.Actors;
using Butcher.Game.Components;

using Butcher.Game.GameObjects;
using Butcher.Game.Level;
using Butcher.Core;

namespace Butcher.Game.Particles
{
	[RequireComponent(typeof(PhysicalComponent))]
	public class Grenade : PausableMonoBehaviour
	{

		private const float explosionStrength = 1f;

		[HideInInspector]
		public PhysicalComponent physical;
		public PlatformerActor owner;
		[HideInInspector]
		public bool hurtOwnerFully;

		RaycastingComponent raycasting;

		[SerializeField]
		SpriteRenderer spriteRenderer;

		LayerMask hostileLayer;

		public int maxLife = 60;
		int life;

		[SerializeField]
		float strength = explosionStrength;
		[SerializeField]
		float explosionRadius = 12;
		[SerializeField]
		float proximityRadius = 4;

		ParticleSystemData smokeParticles;

		void Awake()
		{
			smokeParticles = SharedParticleSystem.GetParticleSystem("Smoke");

			physical = GetComponent<PhysicalComponent>();
			raycasting = GetComponent<RaycastingComponent>();
			if (spriteRenderer == null)
			{
				spriteRenderer = GetComponent<SpriteRenderer>();
			}
			raycasting.onCollision += OnCollision;
			raycasting.prepareCollision += PrepareCollision;
		}

		/// <summary>
		/// Returns false for colliders the grenade should pass through: its own body, the vehicle
		/// its owner rides as a passenger, and anything with the flesh material. Everything else,
		/// including a null collider, returns true.
		/// </summary>
		private bool PrepareCollision(Vector2 normal, Vector2 point, Collider collider)
		{
			if (collider == null) return true;
			if (collider.attachedRigidbody != null)
			{
				if (collider.attachedRigidbody.gameObject == gameObject) return false;

				if (owner != null && owner.IsPassenger &&
					collider.attachedRigidbody.gameObject == owner.vehicle.gameObject) return false;
			}
			else if (collider.gameObject == gameObject) return false;

			if (collider.sharedMaterial == PhysicsManager.Instance.materials.flesh) return false;

			return true;
		}

		/// <summary>
		/// Returns true only when it has called ExplodeMe; a false result means the grenade flies
		/// on.
		/// </summary>
		private bool OnCollision(Vector2 normal, Vector2 point, Collider collider)
		{
			if (collider == null) return false;

			if ((1 << collider.gameObject.layer & GameManager.actorObstacleMask.value) > 0 
				&& collider.attachedRigidbody != null)
			{
				// Actor obstacles with a rigidbody are broken by a 40-hurt DestructionData without
				// detonating the grenade, which carries on through them.
				DestructionData destroyed = new DestructionData() { hurt = 40, point = point, force = Vector2.zero, attacker = owner };
				collider.attachedRigidbody.SendMessage("DestroyMessage", destroyed, SendMessageOptions.DontRequireReceiver);

				return false;
			}
			if ((1 << collider.gameObject.layer & GameManager.shieldMask.value) > 0)
			{
				ExplodeMe(normal, point);
				return true;
			}

			// Solid non-one-way geometry detonates the grenade, unless it is a vehicle the owner
			// is riding.
			if ((1 << collider.gameObject.layer & GameManager.physicalNoOneWayMask.value) > 0)
			{
				var vehicle = collider.GetComponent<Vehicle>();
				if (vehicle != null && vehicle.IsPassenger(owner)) return false;

				ExplodeMe(normal, point);
				return true;
			}

			PlatformerActor actor = collider.attachedRigidbody == null ? null : 
				collider.attachedRigidbody.GetComponent<PlatformerActor>();

			if (actor == null) 
			{
				ExplodeMe(normal, point);
				return true;
			}

			// A living actor detonates the grenade only if it is hostile to the owner or there is
			// no owner. Corpses and friendly actors fall through to false.
			if (!actor.IsCorpse)
			{
				if (owner == null || owner.IsHostile(actor))
				{
					ExplodeMe(normal, point);
					return true;
				}
			}

			return false;
		}
		private bool ProximitySieveTest(Collider c)
		{
			return c.sharedMaterial == PhysicsManager.Instance.materials.flesh ||
				c.gameObject.layer == (int)GameManager.physicalNoOneWayMask ;
		}
		private T GetColliderComponent<T>(Collider c) where T : Component
		{
			return c.attachedRigidbody == null ? null : c.attachedRigidbody.GetComponent<T>();
		}
		/// <summary>
		/// Deactivates first, then snaps to the contact point and detonates one unit off the
		/// surface along the normal.
		/// </summary>
		private void ExplodeMe(Vector2 normal, Vector2 point)
		{
			gameObject.SetActive(false);
			physical.RealPosition = point;
			Explode(point + normal);
		}
		public void Explode()
		{
			Explode(transform.position);
		}
		public void Explode(Vector3 position)
		{
			// Zeroing life here means any later Explode call does nothing.
			if (life > 0)
			{
				GameManager.Instance.Explosion(position, strength, explosionRadius, owner, hurtOwnerFully);
				life = 0;
			}
			
		}

		void OnRevive()
		{
			owner = null;
			life = maxLife;
			hurtOwnerFully = false;
		}

		void OnReset()
		{
			// The enemy mask is whatever the WORLD class is hostile to, and the same mask feeds
			// the proximity test in Update.
			life = maxLife;
			hostileLayer = HostilityRelations.GetHostileLayer(HostilityClass.WORLD);
			raycasting.SetEnemyMask(hostileLayer);
		}

		// Update is called once per frame
		void Update()
		{
			// This is a post-decrement check. With maxLife 60 the grenade survives 60 updates and
			// explodes on the 61st, when life was already 0. This path calls Explosion without the
			// life guard or hurtOwnerFully.
			if (life-- <= 0)
			{
				GameManager.Instance.Explosion(transform.position, strength, explosionRadius, owner);
				gameObject.SetActive(false);
				return;
			}

			// Each frame, nearby hostile or solid colliders that pass ProximitySieveTest go to
			// OnCollision, so the grenade can burst without touching anything.
			Utils.TestProximity(physical.RealPosition, proximityRadius, hostileLayer | GameManager.physicalNoOneWayMask, ProximitySieveTest, OnCollision);

			// Leaves a smoke trail every third level frame: one puff at the grenade and one half a
			// frame's velocity ahead of it.
			if (GameManager.LevelFrames % 3 == 0)
			{
				InstantiateTravelSmoke();
			}
		}

       

		private void InstantiateTravelSmoke()
		{
            SharedParticleSystem.Emit(smokeParticles, 1, transform.position);
            SharedParticleSystem.Emit(smokeParticles, 1, (Vector2)transform.position + physical.velocity * 0.5f);

			
		}
	}
}
