/*
 * Charges a shot in steps and fires one beam whose damage grows with the charge. For a player,
 * each shooting callback adds one energy level up to two, and releasing the trigger fires. Firing
 * then locks shooting for 40 level frames with no ammo used. For AI owners, the callback starts a
 * coroutine that charges both levels over time, fires and stays locked for 1.5 seconds. While
 * charged, UpdateFeedback drives the glow, loading sound and sparks, and Shoot resets all of it.
 */
using System.Collections;
using Butcher.Core;
using Butcher.Game.Particles;
using UnityEngine;
using Butcher.CameraUtils;
using UnityShared.Sound;

namespace Butcher.Game.Weapons
{
	public class Railgun : MonoBehaviour
	{
		const int maxEnergyLevels = 2;
		const float minimumEnergy = 0.2f;

		const float speed = 0.05f;

		[SerializeField]
		protected RailgunBullet bulletParticle;
		[SerializeField]
		private GameObject flameConeMax;
		[SerializeField]
		private GameObject flameConeNormal;
		[SerializeField]
		private GameObject flameConeLow;
		[SerializeField]
		private FMODAudioSource shot;
		[SerializeField]
		private FMODAudioSource loading;
		[SerializeField]
		private Transform flameSphere;
		[SerializeField]
		private SpriteRenderer flameLight;
		[SerializeField]
		private SpriteRenderer overloadFlameLight;
		private Weapon weapon;
		private Color originalLightColor;
		private float energy;
		[SerializeField]
		private int aiShootingDelay = 20;

		[SerializeField]
		private int feedbackCountPerLevel = 30;
		private int feedbackCount;
		private int energyLevel = 1;
		private int savedAmmo = -1;
		private long locked = 0;
		private bool origConsumeAmmo;
		private bool isLocked;
		private ParticleSystemData sparkParticles;

		#region Unity Callbacks
		void Awake()
		{
			sparkParticles = SharedParticleSystem.GetParticleSystem("Spark");

			weapon = GetComponent<Weapon>();
			weapon.shootingCallback = this.ShootRailgunBullet;
			originalLightColor = flameLight.color;
			flameSphere.gameObject.SetActive(false);
			flameLight.gameObject.SetActive(false);
			origConsumeAmmo = weapon.consumeAmmo;
			weapon.canAutoSwitch = CanAutoSwitch;
		}

		void OnEnable()
		{
			flameSphere.gameObject.SetActive(false);
			flameLight.gameObject.SetActive(false);
			weapon.consumeAmmo = origConsumeAmmo;
			energyLevel = 0;
		}

		void OnDisable()
		{
			// A savedAmmo of 0 or more marks a charge begun but not fired, so disabling gives back
			// the ammo it used. Shoot sets -1, which keeps what was spent.
			if (savedAmmo >= 0)
			{
				weapon.SetAmmo(savedAmmo);
				savedAmmo = -1;
			}
			loading.Stop();
			shot.Stop();
		}

		bool CanAutoSwitch()
		{
			// The weapon may be switched away automatically only while nothing is charged.
			return energyLevel == 0;
		}

		void Update()
		{
			if (GameManager.IsPaused) return;
			if (energyLevel > 0)
				UpdateFeedback();
			if (weapon.owner.IsPlayer)
			{
				// The lock ends once the level frame passes the stored frame, and ammo use is
				// restored.
				if (isLocked && locked < GameManager.LevelFrames)
				{
					weapon.consumeAmmo = origConsumeAmmo;
					isLocked = false;
				}
				// Releasing the trigger with any charge fires it. The next 40 level frames of
				// callbacks return early and use no ammo.
				if (!weapon.IsTriggerPulled && energyLevel > 0)
				{
					Shoot();
					isLocked = true;
					weapon.consumeAmmo = false;
					locked = GameManager.LevelFrames + 40;
				}
			}
		}

		void OnStagger()
		{
			// Staggering cancels an AI charge in progress. A player's charge is kept.
			if (!weapon.owner.IsPlayer)
			{
				StopAllCoroutines();
				energyLevel = 0;
				ResetFeedback();
				isLocked = false;
			}
		}

		#endregion

		private MonoBehaviour ShootRailgunBullet(Vector2 muzzleVelocity, Vector3 sightPosition, int i, float distribution)
		{
			if (isLocked)
			{
				return null;
			}
			if (!weapon.owner.IsPlayer)
			{
				StartCoroutine(AIShooting());
				return null;
			}
			// Each charge step below the maximum spends ammo as usual. At full charge, further
			// callbacks while the trigger is held spend none.
			if (energyLevel < maxEnergyLevels)
			{
				weapon.consumeAmmo = origConsumeAmmo;
				if (energyLevel == 0)
				{
					savedAmmo = weapon.GetAmmo();
					loading.Play();
					flameSphere.gameObject.SetActive(true);
					flameLight.gameObject.SetActive(true);
				}
				feedbackCount = 0;
				energyLevel++;
				EnergyLevelChangeZap();
			}
			else
				weapon.consumeAmmo = false;
			return null;
		}

		IEnumerator AIShooting()
		{
			var frame = new WaitForEndOfFrame();
			// Locking at once makes later callbacks return early until this coroutine ends. Each
			// level waits aiShootingDelay level frames, 40 frames in all by default, and pauses
			// stop the wait.
			isLocked = true;
			energyLevel = 0;

			loading.Play();
			flameSphere.gameObject.SetActive(true);
			flameLight.gameObject.SetActive(true);
			for (int i = 0; i < maxEnergyLevels; i++)
			{
				while (GameManager.IsPaused)
					yield return frame;
				long frames = GameManager.LevelFrames + aiShootingDelay;
				feedbackCount = 0;
				energyLevel++;
				EnergyLevelChangeZap();
				while (frames > GameManager.LevelFrames)
				{
					while (GameManager.IsPaused)
						yield return frame;
					UpdateFeedback();
					yield return frame;
				}
			}
			Shoot();
			yield return new WaitForSeconds(1.5f);
			isLocked = false;
		}

		private void ResetFeedback()
		{
			feedbackCount = 0;
			flameSphere.gameObject.SetActive(false);
			flameLight.gameObject.SetActive(false);
			loading.Stop();
		}

		private void UpdateFeedback()
		{
			if (feedbackCount < feedbackCountPerLevel)
				feedbackCount++;
			energy = (float)energyLevel / (float)maxEnergyLevels;
			// feedbackCount stops at feedbackCountPerLevel (30), so the parameter rises from 0 to
			// 0.5 at level 1 and from 0.5 to 1 at level 2.
			loading.SetParameter(0, energy - 0.5f + (float)feedbackCount / (2 * feedbackCountPerLevel));
			// Color.Lerp clamps its factor, so at level 1 the light flickers between 40% and 90%
			// and at level 2 it is mostly full.
			flameLight.color = Color.Lerp(Color.black, originalLightColor, energy * Random.Range(0.8f, 1.8f));
			flameSphere.localScale = Vector3.Lerp(Vector3.zero, Vector3.one * (Random.Range(0.8f, 1.2f)), energy);
			SharedParticleSystem.Emit(sparkParticles, 2, weapon.muzzle.position, 400 * energyLevel / (float)maxEnergyLevels, speed, new Color(1, 0, 0));

		}

		private void EnergyLevelChangeZap()
		{
			SharedParticleSystem.Emit(sparkParticles, 14, weapon.muzzle.position, 400f, speed, new Color(1f, 0.9f, 0.6f));
		}

		private void Shoot()
		{
			weapon.consumeAmmo = origConsumeAmmo;
			savedAmmo = -1;
			loading.Stop();
			flameSphere.gameObject.SetActive(false);
			flameLight.gameObject.SetActive(false);
			var bullet = ObjectPool.Next(bulletParticle);
			float aimAngle = weapon.CorrectAimAngle(weapon.owner.AimAngle);
			float rotationAngle = aimAngle * Mathf.Deg2Rad;
			bullet.transform.position = weapon.muzzle.position;
			bullet.direction = new Vector2(Mathf.Cos(rotationAngle), Mathf.Sin(rotationAngle));
			bullet.maxLife = weapon.bulletLife;
			bullet.transform.localRotation = Quaternion.Euler(0, 0, aimAngle);
			bullet.energy = energy;
			bullet.owner = weapon.owner;
			// Damage equals bulletHurt times the level to the power 0.7: about 1x at level 1 and
			// 1.62x at level 2.
			bullet.hurtAmount = weapon.bulletHurt * Mathf.Pow(energyLevel, 1.7f) / energyLevel;
			ObjectPool.Done(bullet);
			// The cone is spawned before energyLevel is cleared, so it still sees the charge
			// level.
			SpawnFlameCone(aimAngle);
			SideScroller.Instance.Shake(15 * energy);
			SideScroller.Instance.DirectionalShake(-7 * bullet.direction);
			shot.SetParameter(0, energy);
			FMOD.Studio.EventInstance instance = shot.CreateOneShot(weapon.muzzle.position);
			instance.setParameterValueByIndex(0, energy);
			instance.start();
			// The one-shot instance is released right after start, so FMOD frees it once it
			// finishes playing.
			instance.release();
			energyLevel = 0;
			feedbackCount = 0;
		}

		private void SpawnFlameCone(float angle)
		{
			GameObject prefab = flameConeLow;
			// A full charge uses the max cone with no rotation. Any lower charge uses the low cone
			// turned to the aim angle.
			if (energyLevel == maxEnergyLevels)
			{
				prefab = flameConeMax;
				angle = 0;
			}
			GameObject cone = ObjectPool.Next(prefab);
			cone.transform.rotation = Quaternion.Euler(0, 0, angle);


			var physical = cone.GetComponent<Butcher.Game.Particles.CommonComponents.PhysicalComponent>();
			physical.RealPosition = transform.position;
		}
	}
}
