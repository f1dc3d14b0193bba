/*
 * Handles a health or armor pick-up: Bonus chooses the sprite frames, and on pick-up the same
 * index selects the amount from values and whether it may exceed 100. These go to the actor's
 * HealMessage or ArmorMesssage according to type. If the actor refuses, the pick-up stays;
 * otherwise it plays its sound and destroys itself. When destroyOnHardcore is set, PreRespawn
 * blocks spawning at HARDEST difficulty or above.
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
	[RequireComponent(typeof(Collider))]
	[RequireComponent(typeof(SpriteAnimation))]
	public class ValuePickUp : GenericPickUp
	{
		public enum ValueAmount
		{
			LOW, MEDIUM, LARGE, EXTRA_LARGE
		}

        public enum ValueType
		{
			HEALTH,
			ARMOR
		}

        [SerializeField] FMODAudioSource pickUpSound;
        [SerializeField] ValueType type;
        [SerializeField] int[] values;
        [SerializeField] bool[] canValueExceed100;
        [SerializeField] bool destroyOnHardcore;
		ValueAmount amount;

		public ValueAnimation[] animations;

		[Spawner(ValueAmount.LOW)]
		public ValueAmount Bonus
		{
			get
			{
				return amount;
			}
			set
			{
				amount = value;
				// The enum's value is the index: LOW is 0, so MEDIUM uses animations[1]; beyond
				// the array, the frames are left unchanged.
				int i = (int) amount;
				if (i < animations.Length)
				{
					SpriteAnimation anim = GetComponent<SpriteAnimation>();
					anim.SetFrames(animations[i].frames);
				}
			}
		}
		
		void PreRespawn(Spawn spawn)
		{
			spawn.canSpawn = CanPreRespawn();
		}
		
		public bool CanPreRespawn()
		{
			bool destroy = destroyOnHardcore && (SaveGame.saveData.storyDifficulty >= Difficulty.HARDEST);
			return !destroy;
        }

		protected override bool PickUp(PlatformerActor actor)
		{
			if (actor != null)
			{
				int amountInt = (int) Bonus;
				int val = 0;
				bool canValueExceed100Local = false;

				// Outside values, val stays 0 and the exceed flag stays false; canValueExceed100
				// needs an entry for each index that values has.
				if (amountInt < values.Length)
                {
					val = values[amountInt];
					canValueExceed100Local = canValueExceed100[amountInt];
                }

				if (type == ValueType.HEALTH)
                {
					if (!actor.HealMessage(val, canValueExceed100Local))
						return false;
                }
				else if (type == ValueType.ARMOR)
                {
                    if (!actor.ArmorMesssage(val, canValueExceed100Local))
						return false;
                }

                // notify player
                if (pickUpSound != null)
					pickUpSound.PlayOneShot(transform.position);

				Destroy(gameObject);
				return true;
			}

			return false;
		}
	}
}
