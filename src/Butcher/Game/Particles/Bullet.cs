/*
 * Moves a projectile, detects what it hits, and applies damage or destruction. PhysicalComponent
 * moves it each frame, and RaycastingComponent checks the path from the previous position to the
 * new one. For each candidate hit, RaycastingComponent calls PrepareCollision, which decides
 * whether the hit stops the bullet; some hits are damaged on the spot and passed through. It then
 * calls OnCollision for the nearest accepted hit. PrepareCollision stores the struck actor in
 * collidedActor so that OnCollision can hurt it. Update counts life down each frame, and OnRevive
 * and OnReset restore per-shot state.
 */
using System;
using UnityEngine;
using Butcher.Game.Level;
using Butcher.Game.Actors;
using Butcher.Game.Particles.CommonComponents;
using Butcher.Core;
using UnityShared.Sound;

namespace Butcher.Game.Particles
{
	[RequireComponent(typeof(PhysicalComponent))]
	public class Bullet : PausableMonoBehaviour
	{
		[HideInInspector]
		public PhysicalComponent physical;
		public float hurtAmount;
		public PlatformerActor owner;
		Tracer tracer;
		RaycastingComponent raycasting;
		[SerializeField]
		bool destroyOnImpact;
		[SerializeField]
		SpriteRenderer spriteRenderer;
		[SerializeField]
		FMODAudioSource flybyClips;
		[SerializeField]
		FMODAudioSource impactClips;

		public int maxLife = 60;
		public int life;
		public float energyTransfer = 0.01f;
		float destructibleEnergyTransfer = 0.2f;
		object lastCollided;
		bool playedFlyby;
		bool isInWater;
		PlatformerActor collidedActor;
		[SerializeField]
		bool emitSmoke = true;
		ParticleSystemData smokeParticles;
		ParticleSystemData gunSparkParticles;

		void Awake()
		{
			smokeParticles = SharedParticleSystem.GetParticleSystem("Smoke");
			gunSparkParticles = SharedParticleSystem.GetParticleSystem("GunSpark");
			
			physical = GetComponent<PhysicalComponent>();
			raycasting = GetComponent<RaycastingComponent>();
			if (spriteRenderer == null)
			{
				spriteRenderer = GetComponent<SpriteRenderer>();
			}
			tracer = GetComponent<Tracer>();
			raycasting.onCollision += OnCollision;
			raycasting.prepareCollision += PrepareCollision;
		}

		/// <summary>
		/// Returning true makes the hit a candidate that can stop the bullet; returning false lets
		/// the bullet pass through.
		/// </summary>
		bool PrepareCollision(Vector2 normal, Vector2 point, Collider collider)
		{
			if (collider == null)
			{
				return true;
			}

			// lastCollided is set in OnCollision, so a collider that already stopped the bullet
			// (for example, one found again by the start-point check after the bullet was moved
			// onto the impact point) is passed through.
			if (object.ReferenceEquals(lastCollided, collider))
			{
				return false;
			}

			//Ignore the vehicle the owner rides as a passenger
			if (owner != null && owner.IsPassenger && collider.attachedRigidbody != null && owner.vehicle.gameObject == collider.attachedRigidbody.gameObject)
			{
				return false;
			}

			if (collider.sharedMaterial == PhysicsManager.Instance.materials.flesh)
			{
				PlatformerActor col = collider.attachedRigidbody.GetComponent<PlatformerActor>();
				if (owner != null && !owner.IsHostile(col))
				{
					//dont hurt if not hostile
					return false;
				}
				else if (col.IsCorpse == true)
				{
					HurtActor(col, point);
					return false;
				}
				// OnCollision only receives the collider, so the actor is kept here for HurtActor.
				collidedActor = col;
			}
			else
			{
				// Layer bit test: layer 5 gives 1 << 5 = 32, and a nonzero AND with the mask means
				// the layer is in that mask.
				bool destroyableLayer = (1 << collider.gameObject.layer & GameManager.destroyableMask) > 0;
				bool waterLayer = (1 << collider.gameObject.layer & GameManager.waterMask) > 0;

				//Dodge the ripples
				if (waterLayer)
				{
					// Only the first water collider in a flight gets through to the DestroyMessage
					// below; later water hits are skipped until OnRevive clears isInWater.
					if (isInWater == false)
					{
						isInWater = true;
					}
					else
					{
						return false;
					}
				}
			
				// Destroyable and water objects take damage, but the bullet keeps flying.
				if (destroyableLayer || waterLayer)
				{
					DestructionData data = GenerateDestructionData(point, collider);

					collider.SendMessage("DestroyMessage", data, SendMessageOptions.DontRequireReceiver);

					return false;
				}
			}
			
			return true;
		}

		/// <summary>
		/// Snaps the bullet to the impact point. Flesh goes to HurtActor; anything else gets a
		/// DestroyMessage, sparks and the impact sound.
		/// </summary>
		bool OnCollision(Vector2 normal, Vector2 point, Collider collider)
		{
			lastCollided = collider;

			bool colliderFlesh = collider != null && collider.sharedMaterial == PhysicsManager.Instance.materials.flesh;

			if (destroyOnImpact)
			{
				// The remaining steps of this call still run after the object is deactivated.
				gameObject.SetActive(false);
			}

			physical.RealPosition = point;

			if (colliderFlesh)
			{
				HurtActor(collidedActor, point);
			}
			else
			{
				if (collider != null)
				{
					DestructionData data = GenerateDestructionData(point, collider);

					collider.SendMessage("DestroyMessage", data, SendMessageOptions.DontRequireReceiver);
				}

				InstantiateParticles(normal);
				if (impactClips != null)
				{
					impactClips.PlayOneShot(physical.RealPosition);
				}
				if (destroyOnImpact && spriteRenderer != null)
				{
					spriteRenderer.enabled = false;
				}
			}

			return true;
		}

		/// <summary>
		/// Force is an inelastic-style blend of the bullet (weight 0.2) and the body's mass,
		/// relative to the body, scaled by 0.2. Point velocity is multiplied by fixedDeltaTime to
		/// match physical.velocity's per-frame units. Example: velocity (10,0), resting body of
		/// mass 1 gives 0.2*10/1.2 = 1.667, times 0.2 = (0.333,0).
		/// </summary>
		DestructionData GenerateDestructionData(Vector2 point, Collider collider)
		{
			Vector2 velocity = physical.velocity;
			Vector2 colliderAttachedVelocity = Vector2.zero;
			float mass = 1;
			if (collider.attachedRigidbody != null)
			{
				colliderAttachedVelocity = collider.attachedRigidbody.GetPointVelocity(point) * Time.fixedDeltaTime;
				mass = collider.attachedRigidbody.mass;
			}
			DestructionData data = new DestructionData
			{
				hurt = hurtAmount,
				point = point,
				force = (((destructibleEnergyTransfer * velocity) + mass * colliderAttachedVelocity) / (destructibleEnergyTransfer + mass) - colliderAttachedVelocity) * destructibleEnergyTransfer,
				attacker = owner
			};
			return data;
		}

		/// <summary>
		/// Kick is e*(v + actorVelocity*e)/(1+e) with e = energyTransfer. Example: e 0.01, v
		/// (20,0), resting actor gives 0.2/1.01 ≈ (0.198,0).
		/// </summary>
		void HurtActor(PlatformerActor collidedActor, Vector2 point)
		{
			collidedActor.attacker = owner;
			collidedActor.KickMessage((energyTransfer * (physical.velocity + (Vector2)collidedActor.platformer.velocity *
				energyTransfer)) / (1 + energyTransfer));
			collidedActor.HurtMessage(hurtAmount, point, physical.velocity.normalized);
		}
	
		void OnRevive()
		{
			lastCollided = null;
			owner = null;
			life = maxLife;
			hurtAmount = 0;
			playedFlyby = false;
			isInWater = false;
			// The sprite is re-enabled only when there is no Tracer.
			if (tracer == null && spriteRenderer != null)
			{
				spriteRenderer.enabled = true;
			}
		}

		void OnReset()
		{
			life = maxLife;
			// With no owner the bullet hits the world's hostile layer; otherwise it hits the
			// owner's.
			raycasting.SetEnemyMask(owner == null ? HostilityRelations.GetHostileLayer(HostilityClass.WORLD) : owner.hostileLayer);
		}

		void Update()
		{
			// Post-decrement: with maxLife 60, the frame that reads 0 deactivates, so the bullet
			// lives 60 frames.
			if (life-- <= 0)
			{
				gameObject.SetActive(false);
				return;
			}

			if (emitSmoke)
			{
				SharedParticleSystem.Emit(smokeParticles, 1, transform.position);

				//Emit smoke in the middle
				SharedParticleSystem.Emit(smokeParticles, 1, (Vector2)transform.position + physical.velocity * 0.5f);
			}
			

			// Fires once, on the fourth update, when life first drops below 57.
			if (flybyClips != null && !playedFlyby && life < maxLife - 3)
			{
				flybyClips.PlayOneShot(physical.RealPosition);
				playedFlyby = true;
			}
		}

		void InstantiateParticles(Vector2 normal)
		{
			// Eight sparks along the surface normal, jittered by ±0.5 per axis, at 0.1–3 units
			// divided by deltaTime.
			for (int n = 0; n < 8; n++)
			{
				Vector2 direction = (normal + new Vector2(UnityEngine.Random.Range(-0.5f, 0.5f), UnityEngine.Random.Range(-0.5f, 0.5f))).normalized;
				SharedParticleSystem.Emit(gunSparkParticles, 1, transform.position, direction * UnityEngine.Random.Range(0.1f, 3) / Time.deltaTime, 5, UnityEngine.Random.Range(0.01f, 0.2f));
			}
		}
	}
}
