// Stand-in for tk2d's (2D Toolkit, not here) tk2dSpriteDefinition: one sprite of a sprite collection: its material (and texture), the
// corners of its quad (uvs and positions: 0 lower left, 1 lower right, 2 upper left, 3 upper right), its region size in pixels and the
// points of its edge collider (empty: none).
using UnityEngine;

public class tk2dSpriteDefinition {
	public Material material;
	public Vector2[] uvs = new Vector2[4];
	public Vector3[] positions = new Vector3[4];
	public int regionW;
	public int regionH;
	public Vector2[] edgeCollider2D = new Vector2[0];
}
