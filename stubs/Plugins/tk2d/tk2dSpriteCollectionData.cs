// Stand-in for tk2d's (2D Toolkit, not here) tk2dSpriteCollectionData: the sprites a tile map draws its tiles with. The game's tile art is
// not here, so the tile map makes blank ones (Placeholders): opaque white squares of a tile's size, side by side on one texture, so every tile is solid.
using UnityEngine;

public class tk2dSpriteCollectionData {
	public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];

	// count sprites of tileWidth x tileHeight pixels, on a texture 16 sprites wide.
	internal static tk2dSpriteCollectionData Placeholders(int count, int tileWidth, int tileHeight) {
		const int columns = 16;
		int rows = (count + columns - 1) / columns;
		int textureWidth = columns * tileWidth, textureHeight = Mathf.Max(1, rows) * tileHeight;

		var texture = new Texture2D(textureWidth, textureHeight, TextureFormat.RGBA32, false);
		var pixels = new Color32[textureWidth * textureHeight];
		for (int i = 0; i < pixels.Length; i++) {
			pixels[i] = new Color32(255, 255, 255, 255);
		}
		texture.SetPixels32(pixels);
		texture.Apply();
		var material = new Material(Shader.Find("Sprites/Default"));
		material.mainTexture = texture;

		var collection = new tk2dSpriteCollectionData();
		collection.spriteDefinitions = new tk2dSpriteDefinition[count];
		for (int i = 0; i < count; i++) {
			float u0 = (float)(i % columns * tileWidth) / textureWidth, v0 = (float)(i / columns * tileHeight) / textureHeight;
			float u1 = u0 + (float)tileWidth / textureWidth, v1 = v0 + (float)tileHeight / textureHeight;
			float halfW = tileWidth / 2f, halfH = tileHeight / 2f;
			collection.spriteDefinitions[i] = new tk2dSpriteDefinition {
				material = material,
				uvs = new[] { new Vector2(u0, v0), new Vector2(u1, v0), new Vector2(u0, v1), new Vector2(u1, v1) },
				positions = new[] { new Vector3(-halfW, -halfH, 0f), new Vector3(halfW, -halfH, 0f), new Vector3(-halfW, halfH, 0f), new Vector3(halfW, halfH, 0f) },
				edgeCollider2D = new[] { new Vector2(-halfW, -halfH), new Vector2(halfW, -halfH), new Vector2(halfW, halfH), new Vector2(-halfW, halfH), new Vector2(-halfW, -halfH) },
				regionW = tileWidth,
				regionH = tileHeight
			};
		}
		return collection;
	}
}
