// Stand-in for tk2d's (2D Toolkit, not here) tk2dRuntime.TileMap.Layer: one layer of a tile map, the object standing for it in the scene
// (its Unity layer tells what the layer's tiles collide as) and its tiles.
namespace tk2dRuntime.TileMap {
	public class Layer {
		public UnityEngine.GameObject gameObject;

		// width * height tile ids, row after row from the bottom; -1: no tile.
		internal int[] tiles;

		// The boxes Build made for the tiles.
		internal UnityEngine.GameObject colliders;
	}
}
