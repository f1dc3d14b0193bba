/*
 * Fires bullets for the Weapon on the same GameObject. Awake registers ShootBullet as that
 * weapon's shootingCallback. Each call takes a bullet from ObjectPool and copies position,
 * velocity, life, owner, damage and energy transfer onto it from the weapon. It then passes the
 * bullet to ObjectPool.Done and returns it.
 */
using Butcher.Core;
using Butcher.CameraUtils;
using Butcher.Game.Particles;
using UnityEngine;

namespace Butcher.Game.Weapons
{
	public class BulletShooter : PausableMonoBehaviour
	{
		[SerializeField]
		protected Bullet bulletParticle;
		private Weapon weapon;
		[SerializeField]
		protected float bulletEnergyTransfer = 0.01f;
		
		void Awake()
		{
			// The Weapon must sit on the same GameObject; the callback is replaced on every Awake.
			weapon = GetComponent<Weapon>();
			weapon.shootingCallback = ShootBullet;
		}

		private MonoBehaviour ShootBullet(Vector2 muzzleVelocity, Vector3 sightPosition, int i, float distribution)
		{
			//Updated bullets to be pooled.
			Bullet bullet = ObjectPool.Next<Bullet>(bulletParticle);
			bullet.physical.RealPosition = sightPosition;
			bullet.physical.velocity = muzzleVelocity;
			// Life grows toward the edges of the distribution. For example, with bulletLife 20 and
			// range 10, distribution 0 gives 20 + round(10*0.5) = 25, and 0.5 gives 20.
			bullet.maxLife = weapon.bulletLife + Mathf.RoundToInt((weapon.bulletLifeRange)*Mathf.Abs(0.5f - distribution));
			bullet.owner = weapon.owner;
			bullet.hurtAmount = weapon.bulletHurt;
			bullet.energyTransfer = bulletEnergyTransfer;

			ObjectPool.Done(bullet);

			return bullet;
		}
	}
}
