/*
 * Handles a weapon pick-up whose Weapon setter fetches sprite frames from WeaponManager. Picking
 * up is refused when the actor's weapon is maxed; otherwise it gives the weapon with
 * OverrideAmmoBonus, fires the picked_up event, plays the sound and destroys the object.
 */
using UnityEngine;

using Butcher.Game.Actors;
using Butcher.Game.Components;
using Butcher.Game.Level;
using Assets.Scripts;
using Butcher.Core;
using UnityShared.Sound;

namespace Butcher.Game.PickUps
{
	[RequireComponent(typeof(SpriteAnimation))]
	[RequireComponent(typeof(Collider))]
	public class WeaponPickUp : GenericPickUp
	{
		[SerializeField] private FMODAudioSource pickUpSound;
		private WeaponName weapon;

		[Spawner(-1), HideInInspector]
		public int OverrideAmmoBonus;
        private EventObject eo = null;

		[Spawner(WeaponName.ASSAULT_RIFLE)]
		public WeaponName Weapon
		{
			get
			{
				return weapon;
			}
			set
			{
				weapon = value;
				GetComponent<SpriteAnimation>().SetFrames(WeaponManager.GetWeaponPickUpFrames(value));
			}
		}

		void Awake()
		{
			eo = GetComponent<EventObject>();
		}
		
		protected override bool PickUp(PlatformerActor actor)
		{
			if (actor != null)
			{
				if (actor.IsWeaponMaxed(weapon))
					return false;
				
				actor.GiveWeapon(Weapon, OverrideAmmoBonus);
                // eo comes from GetComponent in Awake and is null without an EventObject on this
                // object.
                eo.Trigger("picked_up");
                if (pickUpSound != null)
					pickUpSound.PlayOneShot(transform.position);

				Destroy(gameObject);
				return true;
			}

			return false;
		}
	}
}
