/*
 * Handles a key or other item pick-up: setting Item finds the item's position in values and uses
 * that index for both its sprite frames and its HUD message. Picking up gives the item to any
 * non-null actor, refreshes upgrades, shows the message and destroys the object.
 */
using System;
using UnityEngine;

using Butcher.Game.Actors;
using Butcher.Game.Components;
using Butcher.Game.Level;
using Assets.Scripts.Game.PickUps;
using UnityShared.Sound;

namespace Butcher.Game.PickUps
{
	[RequireComponent(typeof(SpriteAnimation))]
	[RequireComponent(typeof(Collider))]
	public class ItemPickUp : GenericPickUp
	{
		[SerializeField] private FMODAudioSource pickUpSound;
		[SerializeField] private ValueType type;
		[SerializeField] private InventoryItem[] values;
		[SerializeField] private string[] messages;

		private InventoryItem item;
		public ValueAnimation[] animations;
		private string message = string.Empty;

		[Spawner(InventoryItem.BLUE_KEY)]
		public InventoryItem Item
		{
			get
			{
				return item;
			}
			set
			{
                item = value;
                // An item absent from values gives index -1, so the frames stay as they are and
                // the message stays empty; messages needs an entry for each index that animations
                // covers.
                int i = Array.IndexOf(values, item);
				if (i >= 0 && i < animations.Length)
				{
					SpriteAnimation anim = GetComponent<SpriteAnimation>();
					anim.SetFrames(animations[i].frames);
					message = messages[i];
				}
			}
		}

		protected override bool PickUp(PlatformerActor actor)
		{
			if (actor != null)
			{
				actor.SetInventoryItem(item, true);
				actor.UpdateUpgrades();
				if (pickUpSound != null)
					pickUpSound.PlayOneShot(transform.position);
				
				if (actor.connectedHud != null)
				    actor.connectedHud.SetMessage(message);

				Destroy(gameObject);

				return true;
			}

			return false;
		}
	}
}
