/*
 * Thrust and homing steering for a rocket built on a Grenade, whose physics body and detonation it
 * reuses. Each Update pushes the body along its current facing and caps its speed. Once
 * OnSetHomingTarget has supplied a target, the facing swings toward it over time and sideways
 * drift is damped. OnReset aligns the facing with the launch velocity and records that angle as
 * the starting point of the turn.
 */
using UnityEngine;
using Butcher.Game.Particles.CommonComponents;
using Butcher.Game.Weapons;

using Butcher.Game.Level;
using Butcher.Core;

namespace Butcher.Game.Particles
{
	[RequireComponent(typeof(PhysicalComponent))]
	public class Missile : PausableMonoBehaviour
	{
		Grenade grenade;

		public int invincible;
		public float acceleration = 0.5f;

		Transform homingTarget;
		Vector2 homingOffset = Vector2.zero;

		[SerializeField]
		Transform particlePosition;
		[SerializeField]
		float homingDelay = 0.3f;
		[SerializeField]
		float lessOwnerHurtDelay = 1.5f;
		Coroutine homingCoroutine;
		float homingTime;
		float homingZ;
		float originalZ;
		ParticleSystemData gunSparkParticles;

		void Awake()
		{
			gunSparkParticles = SharedParticleSystem.GetParticleSystem("GunSpark");

			grenade = GetComponent<Grenade>();
		}

		void OnRevive()
		{
			homingTarget = null;
			homingOffset = Vector2.zero;
			invincible = 8;
			if (homingCoroutine != null)
			{
				StopCoroutine(homingCoroutine);
				homingCoroutine = null;
			}
		}
		void OnReset()
		{
			transform.rotation = Quaternion.Euler(0, 0, 
				Mathf.Rad2Deg * Mathf.Atan2(grenade.physical.velocity.y, grenade.physical.velocity.x));
			originalZ = homingZ = transform.rotation.eulerAngles.z;
		}

		private void OnSetHomingTarget(Weapon.HomingTarget target)
		{
			homingTarget = target.transform;
			homingOffset = target.offset;

			homingTime = Time.time;
		}

		void Update()
		{
			float z = transform.rotation.eulerAngles.z * Mathf.Deg2Rad;
			float sin = Mathf.Sin(z);
			float cos = Mathf.Cos(z);

			Vector2 addition = acceleration * new Vector2(cos, sin);

			if (homingTarget)
			{
				float t = Time.time - (homingTime);
				// For the first homingDelay seconds the target direction is the current facing, so
				// the missile flies straight before it turns.
				bool delayed = t < homingDelay;
				
				Vector2 targetDir = delayed ? new Vector2(cos, sin) : (Vector2)(homingTarget.position - transform.position) + homingOffset;
				// The owner takes full explosion damage only within lessOwnerHurtDelay seconds of
				// the target being set.
				grenade.hurtOwnerFully = t < lessOwnerHurtDelay;

				homingZ = Mathf.Rad2Deg * Mathf.Atan2(targetDir.y, targetDir.x);
				// The turn blends from the launch angle, not the current one. The blend factor is
				// 0 at t=0.2 s and 0.5 at t=0.35 s; from 0.5 s on, the facing equals homingZ.
				transform.rotation = Quaternion.Euler(0, 0, Mathf.LerpAngle(originalZ, homingZ, Mathf.Clamp01((t-0.2f)/(0.3f))));

				Vector2 side = new Vector2(-sin, cos);
				float vProj = Vector2.Dot(side, grenade.physical.velocity);

				// Strips 2% of the sideways velocity each frame. The speed cap is 1.8 here, below
				// the unguided 3, so homing missiles curve tightly.
				Vector2 sideForce = vProj * side * 0.02f;

				grenade.physical.velocity += addition - sideForce;
				grenade.physical.velocity = Vector2.ClampMagnitude(grenade.physical.velocity, 1.8f);
			}
			else
			{
				grenade.physical.velocity += addition;
				grenade.physical.velocity = Vector2.ClampMagnitude(grenade.physical.velocity, 3f);
			}

			if (invincible > 0) invincible--;

			// Sparks fly opposite the thrust. With acceleration 0.5 their speed is 0.5*80/0.04 =
			// 1000.
			SharedParticleSystem.Emit(gunSparkParticles, 1, particlePosition.position, -addition * 80 / 0.04f, 1f, 0.2f);
		}
	}
}
