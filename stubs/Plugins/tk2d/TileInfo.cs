// Stand-in for tk2d's (2D Toolkit, not here) tk2dRuntime.TileMap.TileInfo: what the map data says of one tile id; the game keeps the
// tile's map layer in intVal (0: solid, 1: one-way).
namespace tk2dRuntime.TileMap {
	public class TileInfo {
		public int intVal;
	}
}
