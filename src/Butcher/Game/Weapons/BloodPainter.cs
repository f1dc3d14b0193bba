/*
 * Implements a test weapon with two behaviours for PullTrigger. With shotActor set, it obeys
 * CanShoot and launches a spawned actor from the muzzle, and that actor takes the owner's layer
 * and tag, becomes an armed enemy and gets a pistol. Without shotActor, each pull sprays 5000
 * paint particles in random directions from the weapon, with colours between start and end; that
 * path skips CanShoot. Kickback is always zero.
 */
using UnityEngine;
using UnityShared.Input;
using Butcher.Game.Particles;
using Butcher.Game.Level;
using Butcher.Game.Actors;

namespace Butcher.Game.Weapons
{
	public class BloodPainter : Weapon
	{
		[SerializeField]
		private Spawn shotActor;
		[SerializeField]
		private Color startBloodColor = Color.white;
		[SerializeField]
		private Color endBloodColor = Color.white;

		void Awake()
		{

		}

		void Update()
		{

		}

		public override bool PullTrigger(float weaponAngle, out Vector2 kickback) {
			kickback = Vector2.zero;

			if(shotActor != null) {
				if (!CanShoot()) {
					// The trigger is marked as pulled even when the shot is refused.
					isTriggerPulled = true;
					return false;
				}
				isTriggerPulled = true;
				
				// With weaponAngle 0 this gives 90 degrees for either direction, so the velocity
				// below is (0, 3), straight up.
				float calculatedAngle = -( (int)owner.Direction * weaponAngle) + 90;
				float rads = calculatedAngle * Mathf.Deg2Rad;
				
				Spawn newSpawn = Spawner.SpawnCopy(shotActor, muzzle.position);
				PlatformerActor npc = newSpawn.GetComponent<PlatformerActor>();
				npc.transform.position = muzzle.position;
				npc.platformer.velocity = new Vector2(Mathf.Cos(rads), Mathf.Sin(rads))*3;
				npc.gameObject.layer = owner.gameObject.layer;
				npc.tag = owner.tag;
				npc.Hostility = HostilityClass.ARMED_ENEMY;
				npc.GiveWeapon(WeaponName.PISTOL);
				
				return true;
			}

			for(int i = 0; i < 5000; i++) {
				float angle = Random.Range(0, (Mathf.PI*2));
				// The direction is random, the speed is 0.5 to 1.7, and the colour is a random
				// blend of the two settings.
				PaintSystem.Current.Spawn(transform.position, new Vector2(Mathf.Cos(angle), Mathf.Sin(angle))*Random.Range(0.5f, 1.7f), Random.Range(50, 70),
				                          true, Color.Lerp(startBloodColor, endBloodColor, Random.value));
			}

			
			return true;
		}
	}
}
