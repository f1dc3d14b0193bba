/*
 * Turns each shot into a melee cut: the weapon's shooting callback is replaced by Cut, which casts
 * two rays per shot and hands every hit to ProcessHits. Flesh hits hurt and push hostile actors
 * and switch on blood mode. Other hits destroy destroyable layers and push the owner back. Update
 * mirrors the inventory blood flag into the animator, drips blood and feeds the running state to
 * the audio parameter.
 */
using Butcher.Game.Actors;
using Butcher.Game.Particles;
using UnityEngine;
using UnityShared.Common;
using UnityShared.Sound;
using UnityEngine.Rendering;
using Butcher.Core;
using Butcher.Game.Components;

namespace Butcher.Game.Weapons
{
	[RequireComponent(typeof(Weapon))]
	public class Chainsaw : MonoBehaviour {

		private Weapon weapon;
		private Animator animator;
		[SerializeField]
		private FMODAudioSource audioSource;
		[SerializeField]
		private LayerMask destructionMask;
		[SerializeField]
		private FMODAudioSource fleshCutSounds;
		[SerializeField]
		private FMODAudioSource solidCutSounds;

		#region Unity Callbacks
		void Awake () {
			smokeParticles = SharedParticleSystem.GetParticleSystem ("Smoke");

			weapon = GetComponent<Weapon>();
			animator = GetComponent<Animator>();

			// Every shot the Weapon fires now runs Cut instead of spawning a projectile.
			weapon.shootingCallback = this.Cut;
		}

		void Start () {
			// Start runs after Awake and widens the mask with the owner's hostile layer, so the
			// rays in Cut also hit enemies.
			destructionMask |= weapon.owner.hostileLayer;
		}

		void OnBecameInvisible () {
			audioSource.Stop();
		}

		void OnBecameVisible () {
			audioSource.Play();
		}
		#endregion

		private Coroutine fadeCoroutine;
		private bool isBlood = false;
		// Flags for per-trigger kick options
		private bool selfKicked = false;

		private int actionHash = Animator.StringToHash("Action");
		private int bloodHash = Animator.StringToHash("Blood");
		private bool action = false;

		/// <summary>
		/// Clears the Action state on each enable, so a re-enabled saw does not resume its running
		/// animation.
		/// </summary>
		void OnEnable () {
			animator.SetBool(actionHash, false);
			action = false;
		}

		void OnTriggerPull () {
			if (!gameObject.activeSelf)
				return;
			animator.SetBool (actionHash, true);
			action = true;
		}

		void OnTriggerRelease () {
			if (!gameObject.activeSelf)
				return;
			animator.SetBool (actionHash, false);
			action = false;
		}

		#region Particles
		private ParticleSystemData smokeParticles;
		private void SmokePuff() {
			SharedParticleSystem.Emit(smokeParticles, 4, transform.position, Vector2.up * 10f + Random.insideUnitCircle * 3f);
		}
		#endregion

		/// <summary>
		/// Returns null, so the weapon gets no spawned object. Resetting selfKicked here allows at
		/// most one owner kick per Cut, across both rays. Calling OnTriggerPull starts the running
		/// animation even if no trigger-pull call came first.
		/// </summary>
		private MonoBehaviour Cut(Vector2 velocity, Vector3 sightPosition, int index, float distribution) {
			selfKicked = false;
			float kickStrength = 0.5f;
			float ownKickStrength = 0.3f;
			var ownKickbackVelocity = new Vector2 (velocity.x, velocity.y * 0.3f);
			if (!action)
				OnTriggerPull ();
			// This ray runs along the z axis from 1000 units behind the saw to 1000 in front,
			// catching whatever overlaps the saw's position.
			var hits = Physics.RaycastAll(transform.position + Vector3.back * 1000, Vector3.forward, 2000f, destructionMask);
			ProcessHits(velocity, kickStrength, ownKickStrength, hits, ownKickbackVelocity);
			// This ray sweeps 11 units along the shot direction, starting one unit below the saw.
			hits = Physics.RaycastAll(transform.position + Vector3.down, velocity, 11f, destructionMask);
			ProcessHits(velocity, kickStrength, ownKickStrength, hits, ownKickbackVelocity);
			return null;
		}

		private void ProcessHits(Vector2 velocity, float kickStrength, float ownKickStrength, RaycastHit[] hits, Vector2 ownKickbackVelocity) {
			for (int i = 0; i < hits.Length; i++) {
				var hit = hits[i];
				if (hit.collider.attachedRigidbody != null && hit.collider.attachedRigidbody.gameObject == weapon.owner.gameObject)
					continue;
				// Shift binds tighter than &, so this tests the collider's layer bit in the shield
				// mask. The break skips the rest of this ray's hits.
				if ((1 << hit.collider.gameObject.layer & GameManager.shieldMask) > 0) {
					Chainsaw.ApplyDestruction(velocity, kickStrength, weapon.owner, hit);
					break;
				}
				bool fleshIsHit = hit.collider.sharedMaterial == PhysicsManager.Instance.materials.flesh;
				// Flesh cut...
				if (fleshIsHit) {
					var victim = hit.collider.attachedRigidbody.GetComponent<PlatformerActor>();
					if (victim != null) {
						if (victim.immuneToHarm || !weapon.owner.IsHostile(victim))
							continue;
						victim.attacker = weapon.owner;
						victim.KickMessage(velocity * kickStrength);
						victim.HurtMessage(weapon.bulletHurt, hit.point, velocity);
						// Victim and owner are pushed with equal and opposite force: velocity (10,
						// 0) gives the victim (5, 0) and the owner (-5, 0).
						weapon.owner.KickMessage(-velocity * kickStrength);
						// Change blood mode
						animator.SetBool(bloodHash, true);
						fleshCutSounds.PlayOneShot(hit.point);
						if (weapon.owner.inventory != null)
							weapon.owner.inventory[InventoryItem.CHAINSAW_BLOOD] = 1;
						isBlood = true;
					}
				}
				// Destroyable wall cut...
				else {
					// Cut normal wall...
					bool hittingDestroyable = (1 << hit.collider.gameObject.layer & GameManager.destroyableMask) > 0;
					// ... or destroy diggable block
					if (hittingDestroyable) {
						Chainsaw.ApplyDestruction(velocity, kickStrength, weapon.owner, hit);
					}
					solidCutSounds.PlayOneShot(hit.point);
					// Kick self from ground only once
					if (!selfKicked) {
						// The y part is scaled twice by 0.3: velocity (10, 10) pushes the owner by
						// (-3, -0.9).
						weapon.owner.KickMessage(-ownKickbackVelocity * ownKickStrength);
						selfKicked = true;
					}
				}
				if (isBlood)
					DripBlood(weapon.muzzle.position, velocity * 2f, 1);
				SharedParticleSystem.Emit(smokeParticles, 2, weapon.muzzle.position, Vector2.up * 10f + Random.insideUnitCircle * 3f);
			}
		}

		private static void ApplyDestruction(Vector2 velocity, float kickStrength, PlatformerActor attacker, RaycastHit hit) {
			var destruction = new DestructionData {
				hurt = 10f,
				point = hit.point,
				force = kickStrength * velocity,
				attacker = attacker
			};
			// DontRequireReceiver keeps colliders without a DestroyMessage handler from raising an
			// error. Hurt is fixed at 10, whatever the weapon's bulletHurt is.
			hit.collider.SendMessage("DestroyMessage", destruction, SendMessageOptions.DontRequireReceiver);
		}

		void Update () {
			// Update the blood mode
			if (weapon.owner.inventory != null && weapon.owner.inventory[InventoryItem.CHAINSAW_BLOOD] > 0) {
				isBlood = true;
				animator.SetBool(bloodHash, true);
			}
			else
				animator.SetBool(bloodHash, false);

			// While blood mode is on, one drop falls every 20 level frames.
			if (isBlood && GameManager.LevelFrames % 20 == 0) {
				DripBlood(weapon.muzzle.position, Vector2.zero, 1);
			}
			// Update audio sound parameter
			audioSource.SetParameter(0, action ? 1 : 0);
		}

		private void DripBlood (Vector2 position, Vector2 velocity, int amount) {
			for (int i = 0; i < amount; i++)
			{
				// Each drop gets a random integer from 50 to 69, and its last flag is true on
				// about 30% of calls.
				PaintSystem.Current.Spawn (position, velocity, UnityEngine.Random.Range(50, 70), true, ConstSettingsManager.GetBloodColor(), 0, UnityEngine.Random.value > 0.7f);
			}
		}
	}
}
