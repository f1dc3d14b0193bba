/*
 * Awake registers ShootMissile as the weapon's shooting callback. Each missile becomes a pooled
 * grenade with the weapon's bullet life and owner.
 */
using Butcher.Game.Particles;
using UnityEngine;
using UnityShared.Sound;
using Butcher.Core;

namespace Butcher.Game.Weapons
{
	public class PoliceCarMissile : PausableMonoBehaviour
	{
		[SerializeField]
		private Grenade grenadePrefab;

		private Weapon weapon;

		void Awake () {
			weapon = GetComponent<Weapon>();
			weapon.shootingCallback = this.ShootMissile;
		}

		private MonoBehaviour ShootMissile (Vector2 velocity, Vector3 sightPosition, int missileIndex, float distribution) {
			var bullet = ObjectPool.Next( grenadePrefab );
			bullet.physical.RealPosition = sightPosition;
			// Missiles 0 and 2 leave at a tenth of the speed: (20, 0) becomes (2, 0).
			if (missileIndex == 0 || missileIndex == 2) {
				velocity *= 0.1f;
			}
			bullet.physical.velocity = velocity;
			bullet.maxLife = weapon.bulletLife;
			bullet.owner = weapon.owner;
			ObjectPool.Done(bullet);
			return bullet;
		}
	}
}
