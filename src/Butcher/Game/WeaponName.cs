namespace Butcher.Game
{
	/// <summary>
	/// The weapons. WeaponManager loads Resources "Prefabs/Weapons/&lt;CamelCase name&gt;" for every value but 0, in this order.
	/// </summary>
	public enum WeaponName
	{
		NONE = 0,
		PISTOL = 1,
		CHAINSAW = 2,
		SHOTGUN = 3,
		ASSAULT_RIFLE = 4,
		FLAMETHROWER = 5,
		GND_LAUNCHER = 6,
		RAILGUN = 7,
		BLOOD_PAINTER = 8,
		SPECIAL_MECH_FLAMER = 9,
		SPECIAL_MECH_MISSILE = 10
	}
}
