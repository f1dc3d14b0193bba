namespace Butcher.Game.Level
{
	/// <summary>
	/// The material of a spot of a level layer, read from its material texture as the colour (r &lt;&lt; 16) + (g &lt;&lt; 8) + b.
	/// STONE, black, is also what LevelLayer answers where it has no material.
	/// </summary>
	public enum LayerMaterialType
	{
		STONE = 0x000000
	}
}

// Named by `using` in ItemDrop and Emboweled; no type of the game lives there.
namespace Butcher.Game.Level.Data { }
namespace Butcher.Game.Level.Stack { }
