/*
 * Breakable physics prop with hit points. Damage arrives through DestroyMessage, which subtracts
 * hurt, swaps damage sprites and pushes the rigidbody. It can also come from collisions: a fast
 * enough impact, or any contact on the dedicated destruction collider, breaks the object outright.
 * Breaking plays a sound, bursts the current sprite into three particles per pixel plus smoke, and
 * removes the object. Pixel particle lists are built once per sprite and kept in a static cache
 * shared by every instance.
 */
using System;
using System.Collections.Generic;
using Butcher.CameraUtils;
using Butcher.Core;
using Butcher.Game.Actors;
using Butcher.Game.Level;
using Butcher.Game.Particles;
using Butcher.InGameEditor;
using UnityEngine;
using UnityShared;
using UnityShared.Sound;
using Random = UnityEngine.Random;

namespace Butcher.Game.Objects
{
	[RequireComponent(typeof(SpriteRenderer))]
	[RequireComponent(typeof(Collider))]
	public class Destructible : MonoBehaviour
	{
		/// <summary>
		/// One list of damage sprites per sprite variant, indexed by the same Variant number.
		/// </summary>
		[Serializable]
		public class DestructibleHPVariant
		{
			public Sprite[] hpSprites;
		}

		#region Internals (Unity Editor variables)
		SpriteRenderer ownSpriteRenderer;
		[SerializeField] Collider destructionCollider;
		[SerializeField] private FMODAudioSource fallSounds;
		[SerializeField] private FMODAudioSource destroySounds;
		[SerializeField] private FMODAudioSource partiallyDestroySounds;
		
		[SerializeField] Sprite[] variants;
		[SerializeField] DestructibleHPVariant[] hpVariants;
		[SerializeField] bool useHPVariants;
		[SerializeField] bool randomizeVariantOnRespawn;
		#endregion Internals (Unity Editor variables)
		/// <summary>
		/// Keyed by sprite and shared by all instances; entries are never removed here, so each
		/// distinct sprite is scanned at most once.
		/// </summary>
		static Dictionary<Sprite, ParticleDefinition[]> spriteToParts = new Dictionary<Sprite, ParticleDefinition[]>();

		#region Privates
		ParticleDefinition[] parts = null;
		Rigidbody rigidbody;
		int variant;

		/// <summary>
		/// Current hit points; the serialized value is also the starting value, copied into maxLife
		/// in Awake. Zero or less means already destroyed, which turns later collisions and damage
		/// messages into no-ops.
		/// </summary>
		[SerializeField] float life;
		float maxLife;
		bool kinematic;
		ParticleSystemData smokeParticles;
		ParticleSystemData objectPartParticles;
		#endregion Privates

		#region Settables
		/// <summary>
		/// Impact speed (relative velocity magnitude) at or above which a collision breaks the
		/// object.
		/// </summary>
		[SerializeField] float
			FallDestroyThreshold = 70f;

		/// <summary>
		/// The stored index is kept even when out of range; only an in-range index that picks a
		/// different sprite changes the renderer and rebuilds parts.
		/// </summary>
		[Spawner(0)] public int Variant
		{
			get { return variant; }
			set
			{
				variant = value;
				if (variant >= 0 && variant < variants.Length)
				{
					if (ownSpriteRenderer.sprite != variants[variant])
					{
						ownSpriteRenderer.sprite = variants[variant];
						UpdateParts();
					}
				}
			}
		}

		[Spawner(false)] public bool Kinematic
		{
			get { return kinematic; }
			set
			{
				kinematic = value;
				// In editor mode the body stays kinematic whatever value is set, while the
				// requested value is still remembered.
				rigidbody.isKinematic = value || EditorManager.Instance.IsEditorMode;
			}
		}
		#endregion Settables

		#region MonoBehaviour events
		void Awake()
		{
			smokeParticles = SharedParticleSystem.GetParticleSystem("Smoke");
			objectPartParticles = SharedParticleSystem.GetParticleSystem("ObjectPart");

			rigidbody = GetComponent<Rigidbody>();
			rigidbody.Sleep();
			ownSpriteRenderer = GetComponent<SpriteRenderer>();
			// ownSpriteRenderer must already be assigned here and before the Variant setter below,
			// since both read it.
			UpdateParts();
			maxLife = life;

			if (randomizeVariantOnRespawn && !EditorManager.Instance.IsEditorMode)
				Variant = UnityEngine.Random.Range(0, variants.Length);
		}

		void UpdateParts()
		{
			Sprite sprite = ownSpriteRenderer.sprite;
			// On a cache miss, three identical particle definitions are made for every pixel of
			// the sprite rect, with offsets measured from the pivot; a 16×16 sprite yields 768
			// entries.
			if (!spriteToParts.TryGetValue(sprite, out parts))
			{
				Color32[] colors = sprite.GetColors32();
				int width = (int) sprite.rect.width,
					height = (int) sprite.rect.height;
				Vector2 offset = sprite.pivot;
				List<ParticleDefinition> pl = new List<ParticleDefinition>();
				for (int x = 0; x < width; ++x)
					for (int y = 0; y < height; ++y)
					{
						for (int i = 0; i < 3; ++i)
						{
							pl.Add(new ParticleDefinition()
							{
								offset = new Vector2(x, y) - offset,
								generalVelocity = Vector2.zero,
								speedMul = 1,
								lifeMul = 0.5f,
								color = colors[x + width * y]
							});
						}
					}
				parts = pl.ToArray();
				spriteToParts[sprite] = parts;
			}
		}

		/// <summary>
		/// Checks for collision with attack
		/// </summary>
		/// <param name="c">Collision object</param>
		void OnCollisionEnter(Collision c)
		{
			if (life <= 0)
				return;

			var m = c.relativeVelocity.magnitude;
			if (m > 1 && c.contacts.Length > 0)
			{
				if (fallSounds != null)
				{
					// Volume rises linearly to full at speed 500: speed 100 gives 0.2, and speeds
					// of 50 or less are too quiet to play.
					float volume = Mathf.Clamp01(m / 500);
					if (volume > 0.1f)
						fallSounds.PlayOneShot(c.contacts[0].point, volume);
				}
				if (m >= FallDestroyThreshold)
				{
					DestroyMe(c.contacts[0].point);
					return;
				}
			}
			// A contact on the destruction collider breaks the object at any speed, including
			// impacts too slow for the sound and threshold checks.
			foreach (var p in c.contacts)
				if (p.thisCollider == destructionCollider)
				{
					DestroyMe(p.point);
					return;
				}
		}

		void DestroyMessage(DestructionData data)
		{
			if (life > 0)
			{
				// The push below still runs on the hit that destroys the object.
				life -= data.hurt;
				if (useHPVariants) UpdateHPVariant(data.point);
				if (life <= 0)
					DestroyMe(data.point);
				if (!kinematic)
				{
					// Force is divided by mass and then by the fixed timestep before being added
					// to velocity. Spin uses the z part of the lever arm (hit point minus world
					// center of mass) crossed with force, divided by z inertia and the fixed
					// timestep.
					var speed = data.force/rigidbody.mass;
					var linearSpeed = (Vector3) speed/Time.fixedDeltaTime;
					var angularSpeed =
						Vector3.Cross(data.point - (Vector2) rigidbody.worldCenterOfMass,
							data.force).z/rigidbody.inertiaTensor.z/Time.fixedDeltaTime;
					rigidbody.velocity += linearSpeed;
					rigidbody.angularVelocity= new Vector3(rigidbody.angularVelocity.x,rigidbody.angularVelocity.y,rigidbody.angularVelocity.z+angularSpeed);
				}
			}
		}

		private void UpdateHPVariant(Vector2 point)
		{
			if (variant >= 0 && variant < hpVariants.Length)
			{
				var spritesData = hpVariants[variant];
				if (spritesData.hpSprites != null && spritesData.hpSprites.Length > 0)
				{
					var sprites = spritesData.hpSprites;
					int size = sprites.Length;
					// Maps lost health onto the sprite list. With 4 sprites, life at 90% gives
					// round(0.2)-1 = -1, so nothing changes. At 50% it gives round(1.8)-1 = 1, and
					// at 0% it gives round(3.8)-1 = 3, the last sprite.
					int spriteId = Mathf.RoundToInt((0.95f - life/maxLife)*size) - 1;
					if (spriteId >= 0)
					{
						Sprite sprite = sprites[Mathf.Min(size - 1, spriteId)];
						if (ownSpriteRenderer.sprite != sprite)
						{
							// The sound plays only when the sprite actually changes, not on every
							// hit.
							if (partiallyDestroySounds != null)
							{
								partiallyDestroySounds.PlayOneShot(point);
							}
							ownSpriteRenderer.sprite = sprite;
						}
					}
				}
			}
		}

		private void DestroyMe(Vector2 point)
		{
			life = 0; // set to zero in case of multiple hits
			if (destroySounds != null)
			{
				destroySounds.PlayOneShot(point);
			}
			EmitParts();
			SharedParticleSystem.Emit(smokeParticles, 4, rigidbody.worldCenterOfMass);
			// Deactivating hides the object and stops its callbacks at once, since Destroy takes
			// effect only later in the frame.
			gameObject.SetActive(false);
			Destroy(gameObject);
		}

		void EmitParts()
		{
			if (parts != null)
			{
				Vector2 center = rigidbody.centerOfMass;
				for (int i = 0; i < parts.Length; ++i)
				{
					var p = parts[i];
					// Each piece flies outward from the body's center of mass at 3 to 5 times its
					// offset, plus the body's velocity. It starts within one unit of the object's
					// position on each axis.
					p.generalVelocity = (p.offset - center)*Random.Range(3f, 5f) + (Vector2) rigidbody.velocity;
					p.position = (Vector2) transform.position +
					             new Vector2(UnityEngine.Random.Range(-1f, 1), UnityEngine.Random.Range(-1f, 1));
				}
				SharedParticleSystem.EmitBulk(objectPartParticles, parts);
			}
		}
		#endregion MonoBehaviour events
	}
}
