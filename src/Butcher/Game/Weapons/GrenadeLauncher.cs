/*
 * Awake registers ShootGrenade as the weapon's shooting callback. Each shot takes a pooled grenade
 * and gives it the sight position, shot velocity, the weapon's bullet life and the owner.
 */
using Butcher.Game.Particles;
using UnityEngine;
using UnityShared.Sound;
using UnityShared.Common;
using Butcher.Core;

namespace Butcher.Game.Weapons
{
	[RequireComponent(typeof(Weapon))]
	public class GrenadeLauncher : MonoBehaviour
	{
		#region Inspector
		[SerializeField]
		private Grenade grenadePrefab;
		#endregion

		private Weapon weapon;
		void Awake () {
			weapon = GetComponent<Weapon>();
			weapon.shootingCallback = this.ShootGrenade;
		}

		private MonoBehaviour ShootGrenade (Vector2 velocity, Vector3 sightPosition, int index, float distribution) {
			var bullet = ObjectPool.Next( grenadePrefab );
			bullet.physical.RealPosition = sightPosition;
			bullet.physical.velocity = velocity;
			bullet.maxLife = weapon.bulletLife;
			bullet.owner = weapon.owner;
			ObjectPool.Done(bullet);
			// The configured grenade is returned to the weapon as the spawned object.
			return bullet;
		}
	}
}
