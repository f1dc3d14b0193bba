namespace Butcher.Game.Weapons
{
	/// <summary>
	/// How a weapon fires. The AI fires a BURST weapon (the assault rifle) every other frame.
	/// NORMAL is every other weapon, the default.
	/// </summary>
	public enum FireMode
	{
		NORMAL = 0,
		BURST = 1
	}
}

// Named by `using` in Emboweled, ItemDrop and ActorItemsDataSet; no type of the game lives there.
namespace Butcher.Game.Weapons.Abstract { }
namespace Butcher.Game.Weapons.Loader { }
