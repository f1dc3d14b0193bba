/*
 * Serializable record of an actor's inventory item ids, owned weapons and selected weapon, which
 * defaults to the chainsaw, plus a nested health and armor pair.
 */
using System;
using Butcher.Game.Weapons.Loader;

namespace Butcher.Game.Actors
{
	[Serializable()]
    public class ActorItemsDataSet
    {
        public int[] inventoryItems;
        public WeaponName[] weapons;
        public WeaponName usedWeapon = WeaponName.CHAINSAW;
		
		[System.Obsolete]
		public SavedHealthArmor healthArmor;
    }
	
	[Serializable()]
	public class SavedHealthArmor
	{
		public float health;
		public float armor;
	}
}
