/*
 * A burning chunk that drops Flame objects as it flies. PhysicalComponent moves it, and
 * RaycastingComponent reports hits through PrepareCollision, which filters actors, and
 * ProcessCollision. After warmingDelay, Update emits a pooled Flame every flameInterval frames
 * until life runs out. On a hit, ProcessCollision may damage objects, burn and stick to an actor,
 * bounce, or end life and release the remaining flames at once.
 */
using System;
using UnityEngine;
using Butcher.Game.Level;
using Butcher.Game.Actors;
using Butcher.Game.Particles.CommonComponents;
using Butcher.Core;

namespace Butcher.Game.Particles
{
	[RequireComponent(typeof(PhysicalComponent))]
	[RequireComponent(typeof(RaycastingComponent))]
	public class ExplosionPart : PausableMonoBehaviour
	{
		[HideInInspector]
		public PhysicalComponent physical;
		[HideInInspector]
		public RaycastingComponent raycasting;
		[HideInInspector]
		public int flameInterval = 4;
		[HideInInspector]
		public int childFlameInterval = 4;
		public bool deathOnCollision = true;
		public float actorBurnDamage = 10;
		public float flameParticleLifeMul = 1;
		public float childFlameParticleLifeMul = 1;
		[SerializeField]
		Sprite[] lifeSprites;
		[SerializeField]
		SpriteRenderer visual;
		Tracer tracer;

		int maxLife = 100;
		public int life;
		public int warmingDelay;
		int maxFrames;
		public Flame[] flamePrefabs;
		Vector3 stickToOffset = Vector3.zero;
		public PlatformerActor owner;
		Transform stickTo;
		PlatformerActor collidedActor;
		ParticleSystemData flameDebrisParticles;

		void OnRevive()
		{
			tracer.enabled = true;
			physical.enabled = true;
			owner = null;
			collidedActor = null;
			stickTo = null;
			life = maxLife;
			flameParticleLifeMul = 1;
			childFlameParticleLifeMul = 1;
			flameInterval = 4;
			childFlameInterval = 4;
			warmingDelay = 0;
		}

		void OnReset()
		{
			maxFrames = life + warmingDelay;
		}

		void Awake()
		{
			flameDebrisParticles = SharedParticleSystem.GetParticleSystem("FlameDebris");
			physical = GetComponent<PhysicalComponent>();
			raycasting = GetComponent<RaycastingComponent>();
			tracer = GetComponent<Tracer>();
			raycasting.prepareCollision += PrepareCollision;
			// Plain assignment replaces any existing handler, whereas prepareCollision is added
			// with +=.
			raycasting.onCollision = ProcessCollision;
			// Mask 0 leaves only the inspector collisionMask in effect.
			raycasting.SetEnemyMask(0);
		}

		bool PrepareCollision(Vector2 normal, Vector2 point, Collider collider)
		{
			// Skips the owner, fire-immune actors and corpses. Other flesh is accepted, and its
			// actor (possibly null) is stored for ProcessCollision.
			if (collider != null && collider.sharedMaterial == PhysicsManager.Instance.materials.flesh)
			{
				PlatformerActor col = collider.attachedRigidbody.GetComponent<PlatformerActor>();
				if (col != null)
				{
					if (col == owner || col.immuneToFire || col.IsCorpse == true)
					{
						return false;
					}
				}
				collidedActor = col;
			}
			return true;
		}

		bool ProcessCollision(Vector2 n, Vector2 p, Collider c)
		{
			//Doesnt hit triggers (temp fix)
			if (c != null && c.isTrigger == true)
			{
				return false;
			}

			//Hurt and Destroy objects that aren't actors or for stacks of wood
			if (((1 << c.gameObject.layer) & GameManager.actorObstacleMask) > 0
				&& c.attachedRigidbody != null)
			{
				SendDestruction(p, c, 40);

				return false;
			}

			//Destroy objects that cannot be passed through
			if (((1 << c.gameObject.layer) & GameManager.physicalNoOneWayMask) > 0
				&& c.attachedRigidbody != null)
			{
				SendDestruction(p, c, 20);
				EmitRemainingFlames();
				life = 0;

				return true;
			}

			//Extinguishes inside water
			if (c != null)
			{
				bool waterLayer = (1 << c.gameObject.layer & GameManager.waterMask) > 0;

				if (waterLayer)
				{
					EmitRemainingFlames();
					life = 0;

					return true;
				}
			}

			//Burn the collided actor
			if (actorBurnDamage > 0 && collidedActor != null)
			{
				//Stick to non-player actors
				if (!collidedActor.IsPlayer && stickTo == null)
				{
					stickTo = collidedActor.transform;
					stickToOffset = transform.position - stickTo.position;
					tracer.enabled = false;
					physical.enabled = false;
					transform.localScale = new Vector3(0.5f, 1, 1);
					transform.localRotation = Quaternion.Euler(0, 0, -90);
				}
				collidedActor.BurnMessage(actorBurnDamage);
			}

			if (deathOnCollision)
			{
				EmitRemainingFlames();
				life = 0;
			}

			// Moves one unit off the surface and reflects the inward part of the velocity with
			// factor 1.2. Example: velocity (0,-5), n (0,1) gives velNormal -5, so the velocity
			// becomes (0,1).
			if (stickTo == null)
			{
				Vector2 point = p + n;
				physical.RealPosition = point;

				float velNormal = Vector2.Dot(physical.velocity, n);
				if (velNormal < 0)
				{
					physical.velocity -= 1.2f * n * velNormal;
				}
			}

			// Debris appears with a 10% chance, and only when no actor was stored.
			if (collidedActor == null && UnityEngine.Random.value > 0.9f)
			{
				SharedParticleSystem.Emit(flameDebrisParticles, 1, transform.position, 0, 10);
			}

			return true;
		}

		void SendDestruction(Vector2 p, Collider c, float amount)
		{
			DestructionData data = new DestructionData
			{
				hurt = amount,
				point = p,
				force = Vector2.zero,
				attacker = owner
			};

			c.attachedRigidbody.SendMessage("DestroyMessage", data, SendMessageOptions.DontRequireReceiver);
		}

		void Update()
		{
			if (life > 0)
			{
				// Frame index from elapsed frames: with life 100 and no warming, life 70 gives
				// (100-70)/10 = 3. While stuck, the animation advances every 2 frames.
				visual.sprite = lifeSprites[((maxFrames - warmingDelay - life) / (stickTo == null ? 10 : 2)) % lifeSprites.Length];

				//Stick to collided actors
				if (stickTo != null)
				{
					transform.position = stickTo.position + stickToOffset;
					physical.velocity = Vector2.zero;
				}

				if (warmingDelay > 0)
				{
					warmingDelay--;
				}
				else
				{
					// With interval 4, flames come at life 100, 96, … 4, which makes 25 flames.
					if (life % flameInterval == 0)
					{
						Emit();
					}

					life--;
				}
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		void EmitRemainingFlames()
		{
			// Example: life 37 with interval 4 gives 9 flames at once. Callers then set life to 0,
			// so the next Update deactivates the object.
			int flamesLeft = life / flameInterval;
			for (int n = 0; n < flamesLeft; n++)
			{
				Emit();
			}
		}

		void Emit()
		{
			Flame flame = flamePrefabs[UnityEngine.Random.Range(0, flamePrefabs.Length)];
			Flame realInstance = ObjectPool.Next<Flame>(flame);
			realInstance.owner = owner;
			realInstance.physical.RealPosition = physical.RealPosition;
			realInstance.physical.velocity = physical.velocity * 0.5f;
			// Integer Random.Range excludes its maximum, so the base life is 20–39 frames before
			// the multiplier.
			realInstance.life = (int)(UnityEngine.Random.Range(20, 40) * flameParticleLifeMul);
			realInstance.childFlameLifeMul = childFlameParticleLifeMul;
			realInstance.childFlamesDelay = childFlameInterval;
			ObjectPool.Done(realInstance);
		}
	}
}
