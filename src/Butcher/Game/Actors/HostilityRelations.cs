/*
 * Static tables of which hostility classes each class is hostile to, and which Unity physics layer
 * each class uses. GetRelation ORs the enum values of the hostile classes into an int, treating
 * HostilityClass values as bit flags. GetHostileLayer instead converts each hostile class to its
 * layer index and sets that bit in a LayerMask. For a class with no entry, GetRelation returns
 * zero and GetHostileLayer returns every class's layer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Butcher.Game.Actors
{
    public static class HostilityRelations
    {
        /// <summary>
        /// NONE and ANIMAL_ENEMY are hostile to nothing. WORLD is hostile to every class except
        /// NONE and itself.
        /// </summary>
        private static Dictionary<HostilityClass, HostilityClass[]> relations = new Dictionary<HostilityClass, HostilityClass[]>()
        {
            {HostilityClass.NONE, new HostilityClass[0]},
            {HostilityClass.PLAYER, new HostilityClass[]{HostilityClass.ANIMAL_ENEMY, HostilityClass.ARMED_ENEMY , HostilityClass.UNARMED_ENEMY,  HostilityClass.HOSTILE_ANIMAL_ENEMY}},
            {HostilityClass.ARMED_ENEMY, new HostilityClass[]{HostilityClass.ANIMAL_ENEMY, HostilityClass.PLAYER,  HostilityClass.HOSTILE_ANIMAL_ENEMY}},
            {HostilityClass.UNARMED_ENEMY, new HostilityClass[]{HostilityClass.ANIMAL_ENEMY, HostilityClass.PLAYER, HostilityClass.HOSTILE_ANIMAL_ENEMY}},
            {HostilityClass.ANIMAL_ENEMY, new HostilityClass[0]},
			{HostilityClass.HOSTILE_ANIMAL_ENEMY, new HostilityClass[]{HostilityClass.ANIMAL_ENEMY, HostilityClass.PLAYER, HostilityClass.ARMED_ENEMY, HostilityClass.UNARMED_ENEMY}},
            {HostilityClass.WORLD, new HostilityClass[]{HostilityClass.HOSTILE_ANIMAL_ENEMY,HostilityClass.ANIMAL_ENEMY, HostilityClass.PLAYER, HostilityClass.ARMED_ENEMY, HostilityClass.UNARMED_ENEMY}},
        };

        /// <summary>
        /// Values are layer indices from NameToLayer held in LayerMask, not bit masks. Both enemy
        /// kinds share the Enemy layer, and both animal kinds share Animal.
        /// </summary>
        private static Dictionary<HostilityClass, LayerMask> layerMasks = new Dictionary<HostilityClass, LayerMask>()
        {
            {HostilityClass.NONE, 0},
            {HostilityClass.WORLD, LayerMask.NameToLayer("Default")},
            {HostilityClass.PLAYER, LayerMask.NameToLayer("Player")},
            {HostilityClass.ARMED_ENEMY, LayerMask.NameToLayer("Enemy")},
            {HostilityClass.UNARMED_ENEMY, LayerMask.NameToLayer("Enemy")},
            {HostilityClass.ANIMAL_ENEMY, LayerMask.NameToLayer("Animal")},
            {HostilityClass.HOSTILE_ANIMAL_ENEMY, LayerMask.NameToLayer("Animal")},
        };
        /// <summary>
        /// For example, ANIMAL_ENEMY has an empty list, so the loop never runs and the result is 0.
        /// </summary>
        public static int GetRelation(HostilityClass hostility)
        {
            if (relations.ContainsKey(hostility))
            {
                int mask = 0;
                foreach(HostilityClass _hostility in relations[hostility])
                {
                    mask |= (int)_hostility;
                }
                
                return mask;
            }
            
            return 0;
        }
		
		public static LayerMask GetHostileLayer(HostilityClass hostility)
		{
            if (relations.ContainsKey(hostility))
            {
                LayerMask mask = 0;
                foreach(HostilityClass _hostility in relations[hostility])
                {
					int id = (int)GetLayer(_hostility);
                    // For PLAYER, the two enemy classes set the same Enemy bit and the two animal
                    // classes set the same Animal bit, so the duplicates are harmless under OR.
                    mask |= (1 << id);
                }
                
                return mask;
            }
            
			// For a class with no entry, the mask covers the layers of all enum values; NONE
			// contributes bit 0 through its index 0.
			LayerMask all = 0;
			foreach(HostilityClass hstylty in Enum.GetValues(typeof(HostilityClass)))
			{
				int id = (int)GetLayer(hstylty);
				all |= (1 << id);
			}
			
            return all;
		}
		
		public static LayerMask GetLayer(HostilityClass hostility)
		{
			if (layerMasks.ContainsKey(hostility))
			{
				return layerMasks[hostility];
			}
			
			// An unknown class yields layer index 0.
			return 0;
		}
    }
}
