// Stand-in for tk2d's (2D Toolkit, not here) tk2dTileMapData: the shared data of a tile map: the size of a tile and the info of each tile id.
using tk2dRuntime.TileMap;
using UnityEngine;

public class tk2dTileMapData {
	// World units; the game's level layers paint tiles of 8 x 8 pixels.
	public Vector3 tileSize = new Vector3(8f, 8f, 0f);

	// Indexed by tile id.
	public TileInfo[] tileInfo = new TileInfo[0];
}
