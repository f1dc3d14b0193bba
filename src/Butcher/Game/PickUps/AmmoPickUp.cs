/*
 * Handles an ammo pick-up: setting Ammo selects a configured setting and its sprite frames, and
 * picking up adds that setting's bonus to the actor's stock of that ammo. Respawning is vetoed
 * through PreRespawn when the player lacks the matching weapon or is already full.
 */
using System;
using UnityEngine;

using Butcher.Game.Level;
using Butcher.Game.Components;
using Butcher.Game.Actors;
using UnityShared.Sound;

namespace Butcher.Game.PickUps
{
	[RequireComponent(typeof(SpriteAnimation))]
	[RequireComponent(typeof(Collider))]
	public class AmmoPickUp : GenericPickUp
	{
		[Serializable]
		public class AmmoSetting
		{
			public Sprite[] animation;
			public int bonus;
		}
		
		[SerializeField] private FMODAudioSource pickUpSound;
		[SerializeField] private AmmoSetting[] ammoSettings;
		
		private InventoryItem ammo;
		private AmmoSetting ownAmmoSetting;
		
		[Spawner(InventoryItem.RIFLE_ROUND)]
		public InventoryItem Ammo
		{
		    get { return ammo; }
		    set
		    {
		        ammo = value;
		        // Settings are indexed by the item's value minus 1, so value 3 uses
		        // ammoSettings[2]; an out-of-range item leaves the setting unset, and PickUp then
		        // just destroys the object.
		        int i = (int) ammo - 1;
		        if (i >= 0 && i < ammoSettings.Length)
		        {
		            ownAmmoSetting = ammoSettings[i];
		            GetComponent<SpriteAnimation>().SetFrames(ownAmmoSetting.animation);
		        }
		    }
		}
		
		void PreRespawn(Spawn spawn)
		{
			spawn.canSpawn = CanPreRespawn(ammo);
		}
		
		public static bool CanPreRespawn(InventoryItem ammo)
		{
			if (ScriptEnvironment.CurrentLevel == null)
				return true; // NOTE: that's bad...
			
			PlatformerActor player = ScriptEnvironment.CurrentLevel.player;
			if ((player != null) && (player.inventory != null))
			{
				if (!player.IsWeaponPickedUp(ammo))
					return false;
				if (player.inventory.IsMax(ammo))
					return false;
			}
			return true;
		}

		protected override bool PickUp(PlatformerActor actor)
		{
			if (actor == null)
				return false;

			if (ownAmmoSetting != null)
			{
				// A full stock refuses the pick-up, leaving it in place for later.
				if (actor.inventory.IsMax(ammo))
					return false;
				
				actor.inventory[ammo] += ownAmmoSetting.bonus;
				actor.NotifyAmmoChange(ammo);
				
				if (pickUpSound != null)
					pickUpSound.PlayOneShot(transform.position);
			}

			Destroy(gameObject);
			return true;
		}
	}
}
