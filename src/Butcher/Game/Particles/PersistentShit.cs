/*
 * Physics debris that bounces around, plays a throttled impact sound and splashes blood when it
 * hits something. Once it comes to rest on something, it stamps its sprite into the level
 * foreground or onto a paintable object and disappears. OnCollisionEnter and OnCollisionExit keep
 * a contact count and a per-collider record of the paintable and moving platform under it. Update
 * compares the body's motion with that platform's speed to detect rest. Lava or an expired life
 * deactivates the piece without stamping.
 */
using UnityEngine;
using Butcher.Game.Particles.CommonComponents;
using Butcher.Game.Objects;
using UnityShared.Sound;
using System.Collections.Generic;
using Butcher.Game;
using Butcher.Game.Level;
using Butcher.Core;

namespace Butcher.Game.Particles
{
	[RequireComponent(typeof(UnityPhysicalComponent))]
	public class PersistentShit : PausableMonoBehaviour
	{
		[SerializeField]
		bool randomizeSpriteOnRevive = true;
		public Sprite[] sprites;
				
		[HideInInspector]
		public UnityPhysicalComponent unityPhysical;
				
		PaintableObject currentPaintable;
		IVelocityPlatform currentVelocityPlatform;
		SpriteRenderer spriteRenderer;

		public int maxLife = 400;
		int life;
		int collisions;

		public float forceToVolume = 0.002f;
		[SerializeField]
		bool spawnBloodOnCollision = true;
		
		[SerializeField]
		public FMODAudioSource onCollisionClips;

		/// <summary>
		/// Records what a contacted collider's parent offers: a surface to paint on and,
		/// optionally, a platform whose speed counts as resting.
		/// </summary>
		public struct PaintableRecord
		{
			public PaintableObject paintable;
			public IVelocityPlatform velocityPlatform;
		}

		Dictionary<Collider, PaintableRecord> collidingPaintables = new Dictionary<Collider, PaintableRecord>();

		/// <summary>
		/// Static, so the 0.1 s sound cooldown is shared by every piece, and a burst of
		/// simultaneous impacts plays one clip.
		/// </summary>
		public static float lastPlayedSound = 0;


		void Awake()
		{
			spriteRenderer = GetComponent<SpriteRenderer>();
			unityPhysical = GetComponent<UnityPhysicalComponent>();
		}

		void OnRevive()
		{
			life = maxLife;
			if (randomizeSpriteOnRevive) spriteRenderer.sprite = sprites[Random.Range(0, sprites.Length)];
		}

		public void SetSprite(Sprite s)
		{
			spriteRenderer.sprite = s;
		}


		/// <summary>
		/// Clears the current paintable or platform only when it came from the collider being left.
		/// </summary>
		void OnCollisionExit(Collision collision)
		{
			if (collisions > 0) collisions--;
			PaintableRecord r;
			if (collidingPaintables.TryGetValue(collision.collider, out r))
			{
				if (r.paintable == currentPaintable)
				{
					currentPaintable = null;
				}
				if (r.velocityPlatform == currentVelocityPlatform)
				{
					currentVelocityPlatform = null;
				}
				collidingPaintables.Remove(collision.collider);
			}
		}


		void OnCollisionEnter(Collision collision)
		{
			collisions++;

			// Slow contacts still count toward collisions, but they skip the lava check, sound,
			// paint tracking and blood.
			if (collision.relativeVelocity.magnitude < 0.1f) return;

			if (collision.collider.sharedMaterial == PhysicsManager.Instance.materials.lava)
			{
				life = 0;
				gameObject.SetActive(false);
				return;
			}
			
			if (onCollisionClips != null && Time.time > lastPlayedSound)
			{
				// Volume scales with impact speed: a relative speed of 50 at the default
				// forceToVolume gives a volume of 0.1.
				onCollisionClips.PlayOneShot(unityPhysical.RealPosition, collision.relativeVelocity.magnitude * forceToVolume);
				lastPlayedSound = Time.time + 0.1f;
			}
			Transform t = collision.collider.transform.parent;
			PaintableObject pObject = t.GetComponent<PaintableObject>();
			IVelocityPlatform vPlatform = null;
			if (pObject != null)
			{
				currentPaintable = pObject;
				vPlatform = t.GetComponent<IVelocityPlatform>();
				if (vPlatform != null) currentVelocityPlatform = vPlatform;
			}

			// Only the first record per collider is kept, which OnCollisionExit later matches
			// against the current paintable and platform.
			if (!collidingPaintables.ContainsKey(collision.collider))
			{
				collidingPaintables.Add(collision.collider, new PaintableRecord()
				{
					paintable = pObject,
					velocityPlatform = vPlatform
				});
			}
			
			if (spawnBloodOnCollision)
			{
				// Spawns four blood drops in random directions at speeds of 0.1 to 0.3.
				for (int i = 0; i < 4; i++)
				{
					float angle = Random.Range(0, 360);
					PaintSystem.Current.Spawn(unityPhysical.RealPosition, new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * Random.Range(0.1f, 0.3f),
						Random.Range(40, 50), true, ConstSettingsManager.GetBloodColor(), 0, Random.value > 0.5f);
				}
			}
		}

		// Update is called once per frame
		void Update()
		{
			bool canBePainted = false;

			life--;
			Vector2 velocity = Vector2.zero;
			if (currentVelocityPlatform != null)
			{
				currentVelocityPlatform.GetPlatformExactSpeed(ref velocity);
			}
			if (life >= 1)
			{
				if (Mathf.Abs(unityPhysical.AngularVelocity) < 0.01f)
				{
					// At rest means spin under 0.01 and speed within 0.01 of the platform beneath,
					// so pieces riding a moving platform still count as resting.
					if ((unityPhysical.Velocity - velocity).magnitude < 0.01f)
					{
						if (collisions > 0)
						{
							life = 1;		// prepare for laying phase :3
							canBePainted = true;
						}
					}
				}
			}
			// The sprite is stamped only once. life is now 1, so the next Update drops it to 0,
			// skips the rest test and deactivates the piece.
			if (canBePainted && collisions > 0)
			{
				// The position is rounded to whole units; on a paintable object it is lowered by
				// one more unit.
				Vector2 pos = new Vector2(Mathf.Round(unityPhysical.RealPosition.x), Mathf.Round(unityPhysical.RealPosition.y));
				if (currentPaintable == null)
				{
					
					LevelManager.Instance.Foreground.DrawSprite(spriteRenderer.sprite, pos, transform.rotation.eulerAngles.z * Mathf.Deg2Rad);
				}
				else
				{
					pos.y -= 1;

					currentPaintable.PaintLayingSprite(spriteRenderer.sprite, pos, transform.rotation.eulerAngles.z * Mathf.Deg2Rad);
				}
			}

			if (life <= 0)
			{
				
				gameObject.SetActive(false);
			}
		}
	}
}
