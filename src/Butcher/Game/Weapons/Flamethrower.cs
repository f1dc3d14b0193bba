/*
 * Fires a burst of pooled flame parts after each shooting callback, then lets napalm drip from the
 * muzzle. The callback only arms a frame counter, and Update counts it down and spawns the flames.
 * The calm flame shows and the sound parameter drops to 0 whenever no burst is running. Releasing
 * the trigger cancels the rest of a burst.
 */
using Butcher.Game.Particles;
using UnityEngine;
using UnityShared.Sound;
using UnityShared.Common;
using Butcher.Core;

namespace Butcher.Game.Weapons
{
	[RequireComponent(typeof(Weapon))]
	public class Flamethrower : PausableMonoBehaviour
	{
		#region Inspector
		[SerializeField]
		private ExplosionPart[] flamePrefabs;
		[SerializeField]
		private int maxShotPeriod = 16;
		[SerializeField]
		private FMODAudioSource shootingSound;
		[SerializeField]
		private ParticleSystem calmFlame;
		[SerializeField]
		private GameObject actionFlame;
		[SerializeField]
		private LayerMask damageMask;
		#endregion

		#region Private Members
		int drippingNapalm = 0;
		int maxDrippingNapalm = 30 * 6;

		int oneShotPeriod = 0;
		private Weapon weapon;
		private Vector3 velocity;
		int shootingFrequency = 4;
		#endregion

		#region Particles
		private ParticleSystemData napalmDropsParticles;
		#endregion

		#region Unity Callbacks
		void Awake () {
			napalmDropsParticles = SharedParticleSystem.GetParticleSystem ("NapalmDrops");
			weapon = GetComponent<Weapon>();
			weapon.shootingCallback = this.ShootCallback;
			calmFlame.enableEmission = true;
			shootingSound.SetParameter(0, 0);
		}

		void OnBecameInvisible () {
			shootingSound.Stop();
		}

		void OnBecameVisible () {
			shootingSound.Play();
		}

		void OnEnable () {
			oneShotPeriod = 0;
		}

		void Update () {
			if (drippingNapalm > 0) {
				drippingNapalm--;
				// drippingNapalm is decremented before this test, so the interval runs from 16
				// frames just after a shot (179 of 180 left) to 40 frames as it empties. Drop
				// speed and size shrink the same way.
				if (GameManager.LevelFrames % (int)(40f - 24f * drippingNapalm / maxDrippingNapalm) == 0) {
					Vector2 velocity = (transform.TransformPoint(Vector3.right) - transform.position).normalized;
					SharedParticleSystem.Emit(napalmDropsParticles, 1, weapon.muzzle.position, velocity * (5f * drippingNapalm / maxDrippingNapalm), 2f * drippingNapalm / maxDrippingNapalm, 2f, new Color(255f, 160f, 30f));
				}
			}
			calmFlame.enableEmission = oneShotPeriod == 0;
			shootingSound.SetParameter (0, oneShotPeriod > 0 ? 1 : 0);
			if (oneShotPeriod > 0) {
				oneShotPeriod--;
				// With maxShotPeriod 16 and frequency 4, the counter values 15, 11, 7 and 3 match,
				// so one callback gives four flames, the first in the next Update.
				if (oneShotPeriod % shootingFrequency == (maxShotPeriod - 1) % shootingFrequency) {
					ShootFlame (weapon.ComputeBulletVelocity (), weapon.owner.SightPosition);
				}
			}
			// The trigger is checked after the countdown, so the frame in which a release is seen
			// can still fire.
			if (!weapon.IsTriggerPulled) {
				oneShotPeriod = 0;
			}
		}
		#endregion

		/// <summary>
		/// The passed velocity and position are ignored. ShootFlame reads fresh ones when it fires,
		/// so later flames follow the current aim.
		/// </summary>
		private MonoBehaviour ShootCallback (Vector2 velocity, Vector3 sightPosition, int index, float distribution) {
			oneShotPeriod = maxShotPeriod;
			return null;
		}

		private void ShootFlame (Vector2 velocity, Vector3 sightPosition) {
			// Random.Range with ints excludes the upper bound, so any prefab index can be picked.
			var prefab = flamePrefabs[Random.Range(0, flamePrefabs.Length)];
			var bullet = ObjectPool.Next<ExplosionPart> (prefab);
			bullet.flameParticleLifeMul = 0.2f;
			bullet.childFlameParticleLifeMul = 0.8f;
			bullet.owner = weapon.owner;
			bullet.physical.angularVelocity = 0f;
			bullet.physical.gravity.y = -0.03f;
			bullet.life = Random.Range(20, 30);
			bullet.warmingDelay = 40;
			bullet.actorBurnDamage = 15;
			bullet.deathOnCollision = false;
			bullet.physical.RealPosition = sightPosition;
			bullet.physical.velocity = velocity;
			bullet.flameInterval = 2;
			bullet.childFlameInterval = 3;
			ObjectPool.Done(bullet);
			// Each flame refills the drip counter to its maximum, restarting the fast drip.
			drippingNapalm = maxDrippingNapalm;
		}
	}
}
