namespace Butcher.Game.Components
{
	/// <summary>
	/// What an Inventory counts: its value indexes the inventory (fewer than 32 values) and the HUD lists "ammo_list" and "item".
	/// Ammo kinds run from RIFLE_ROUND (Inventory.minAmmoType) to NAPALM (Inventory.maxAmmoType); AmmoPickUp uses
	/// its ammo settings [value - 1], so CHAINSAW (0) has none. The HUD shows BLUE_KEY as item 7 and YELLOW_KEY as item 9.
	/// </summary>
	public enum InventoryItem
	{
		CHAINSAW = 0,

		RIFLE_ROUND = 1,
		SHOTGUN_SHELL = 2,
		GRENADE = 3,
		RAILGUN_CELL = 4,
		NAPALM = 5,

		CHAINSAW_BLOOD = 6,

		BLUE_KEY = 7,
		RED_KEY = 8,
		YELLOW_KEY = 9,
		GREEN_KEY = 10,
		VIOLET_KEY = 11,

		DOUBLE_JUMP_UPGRADE = 12
	}
}

// Named by `using` in GameManager; no type of the game lives there.
namespace Butcher.Game.Items { }
