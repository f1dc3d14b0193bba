// Stand-in for tk2d's (2D Toolkit, not here) tk2dTileMap: a grid of width x height tiles in several layers, with real storage of the tile
// ids, tile positions from the tile size and the map's position (tile 0, 0 has its lower left corner there), and a sprite collection of
// blank placeholders. Nothing is drawn: the game paints the tiles itself (LevelLayer); Build makes each layer's colliders, a box for each
// row of neighbouring tiles whose sprite has a collider, on the layer's object and its Unity layer.
using tk2dRuntime.TileMap;
using UnityEngine;

public class tk2dTileMap : MonoBehaviour {
	// Level files keep a tile id in one signed byte: ids 0 to 127.
	const int tileIdCount = 128;

	public int width;
	public int height;
	public Layer[] Layers = new Layer[0];
	public tk2dTileMapData data = new tk2dTileMapData();
	tk2dSpriteCollectionData spriteCollection;

	public tk2dSpriteCollectionData SpriteCollectionInst {
		get {
			if (spriteCollection == null) {
				spriteCollection = tk2dSpriteCollectionData.Placeholders(tileIdCount, (int)data.tileSize.x, (int)data.tileSize.y);
			}
			return spriteCollection;
		}
	}

	// -1: no tile there, or x, y outside the map.
	public int GetTile(int x, int y, int layer) {
		if (x < 0 || y < 0 || x >= width || y >= height) {
			return -1;
		}
		return Tiles(layer)[x + y * width];
	}

	// tile -1 clears the place; outside the map nothing happens.
	public void SetTile(int x, int y, int layer, int tile) {
		if (x < 0 || y < 0 || x >= width || y >= height) {
			return;
		}
		Tiles(layer)[x + y * width] = tile;
	}

	// Sizes every layer's storage to the map (a layer whose size changed starts empty).
	public void Build() {
		for (int i = 0; i < Layers.Length; i++) {
			BuildColliders(Layers[i], Tiles(i));
		}
	}

	void BuildColliders(Layer layer, int[] tiles) {
		if (layer.colliders != null) {
			DestroyImmediate(layer.colliders);
		}
		layer.colliders = new GameObject("Colliders");
		layer.colliders.layer = layer.gameObject.layer;
		layer.colliders.transform.SetParent(layer.gameObject.transform, false);
		tk2dSpriteDefinition[] definitions = SpriteCollectionInst.spriteDefinitions;
		for (int y = 0; y < height; y++) {
			int start = -1;
			for (int x = 0; x <= width; x++) {
				int tile = x < width ? tiles[x + y * width] : -1;
				bool solid = tile >= 0 && tile < definitions.Length && definitions[tile].edgeCollider2D.Length > 0;
				if (solid && start < 0) {
					start = x;
				} else if (!solid && start >= 0) {
					BoxCollider box = layer.colliders.AddComponent<BoxCollider>();
					box.size = new Vector3((x - start) * data.tileSize.x, data.tileSize.y, 16);
					box.center = GetTilePosition(start, y) - transform.position + new Vector3(box.size.x, box.size.y, 0) * 0.5f;
					start = -1;
				}
			}
		}
	}

	// null for an id the sprite collection does not have.
	public TileInfo GetTileInfoForTileId(int tileId) {
		int count = SpriteCollectionInst.spriteDefinitions.Length;
		if (data.tileInfo.Length < count) {
			var infos = new TileInfo[count];
			data.tileInfo.CopyTo(infos, 0);
			for (int i = data.tileInfo.Length; i < count; i++) {
				infos[i] = new TileInfo();
			}
			data.tileInfo = infos;
		}
		if (tileId < 0 || tileId >= data.tileInfo.Length) {
			return null;
		}
		return data.tileInfo[tileId];
	}

	// The tile under that point; false when it is outside the map (x, y are set all the same).
	public bool GetTileAtPosition(Vector3 position, out int x, out int y) {
		Vector3 origin = transform.position;
		x = Mathf.FloorToInt((position.x - origin.x) / data.tileSize.x);
		y = Mathf.FloorToInt((position.y - origin.y) / data.tileSize.y);
		return x >= 0 && y >= 0 && x < width && y < height;
	}

	// The lower left corner of tile x, y.
	public Vector3 GetTilePosition(int x, int y) {
		Vector3 origin = transform.position;
		return new Vector3(origin.x + x * data.tileSize.x, origin.y + y * data.tileSize.y, origin.z);
	}

	int[] Tiles(int layer) {
		Layer l = Layers[layer];
		if (l.tiles == null || l.tiles.Length != width * height) {
			l.tiles = new int[width * height];
			for (int i = 0; i < l.tiles.Length; i++) {
				l.tiles[i] = -1;
			}
		}
		return l.tiles;
	}
}
