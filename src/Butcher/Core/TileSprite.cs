using UnityEngine;

namespace Butcher.Core {
    public struct TileSprite {
        /// <summary>
        /// The texture
        /// </summary>
        public Texture tex;

        /// <summary>
        /// Contains all the colors of extracted tile alpha containing pixels
        /// </summary>
        public Color[] tileColors;

        /// <summary>
        /// uv offset into the texture
        /// </summary>
        public float x;

        /// <summary>
        /// uv offset into the texture
        /// </summary>
        public float y;

        /// <summary>
        /// uv size in the texture
        /// </summary>
        public float w;

        /// <summary>
        /// uv size in the texture
        /// </summary>
        public float h;

        /// <summary>
        /// pixel-based source rect in the image
        /// </summary>
        public int srcX, srcY;

        /// <summary>
        /// pixel size of the source rect in the image
        /// </summary>
        public int srcW, srcH;

        /// <summary>
        /// Pixel position in the target image
        /// </summary>
        public int imageX, imageY;

        /// <summary>
        /// Width in the target image
        /// </summary>
        public int imageW, imageH;

        /// <summary>
        /// Source Id assigned by tk2dTileset
        /// </summary>
        public int tileID;

        /// <summary>
        /// Is this tile valid?
        /// </summary>
        public bool isValid;

        /// <summary>
        /// Extracts all sprites of a TileSet and stores the information in an array of <see cref="TileSprite"/> structs
        /// </summary>
        /// <param name="level">Level.</param>
        public static TileSprite[] ExtractFromTileMap(tk2dTileMap level) {
            // first, we need all sprite ids to extract
            tk2dSpriteCollectionData sprites = level.SpriteCollectionInst;

            // TkTileMap does not contain a list of all available tiles,
            // iterate through all possible sprites. Data of unused tiles will have isValid as false.
            tk2dSpriteDefinition[] all = sprites.spriteDefinitions;
            // One entry per sprite definition, indexed by sprite ID. Invalid sprites keep the
            // default entry, with isValid false and tileColors null.
            TileSprite[] result = new TileSprite[all.Length];

            for (int i = 0; i < all.Length; i++) {
                tk2dSpriteDefinition def = all[i];

                //get the texture for the sprite
                Texture2D texture = (Texture2D)def.material.mainTexture;

                // uvs[0] and uvs[3] are taken as opposite corners. Texture pixel values are the uv
                // values times the texture size, truncated. imageX/imageY offset the first vertex
                // by half the region size.
                TileSprite tile = new TileSprite {
                    tex = texture,
                    x = def.uvs[0].x,
                    y = def.uvs[0].y,
                    w = def.uvs[3].x - def.uvs[0].x,
                    h = def.uvs[3].y - def.uvs[0].y,
                    srcX = (int)(def.uvs[0].x * texture.width),
                    srcY = (int)(def.uvs[0].y * texture.height),
                    srcW = (int)((def.uvs[3].x - def.uvs[0].x) * texture.width),
                    srcH = (int)((def.uvs[3].y - def.uvs[0].y) * texture.height),
                    imageX = (int)(def.positions[0].x + def.regionW / 2),
                    imageY = (int)(def.positions[0].y + def.regionH / 2),
                    imageW = (int)(def.positions[3].x - def.positions[0].x),
                    imageH = (int)(def.positions[3].y - def.positions[0].y),
                    isValid = (def.uvs[3].x - def.uvs[0].x > 0f) && (def.uvs[3].y - def.uvs[0].y > 0f)
                };

                if (tile.isValid) {
                    // Reads an imageW×imageH block starting at srcX/srcY. GetPixels throws if the
                    // texture is not readable or the block leaves it.
                    Color[] origTile = ((Texture2D)tile.tex).GetPixels(tile.srcX, tile.srcY, tile.imageW, tile.imageH);

                    // One colour per tile pixel, row by row, with index x + y × tileWidth.
                    Color[] tileColors = new Color[(int)level.data.tileSize.x * (int)level.data.tileSize.y];
                    for (int x = 0; x < level.data.tileSize.x; x++) {
                        for (int y = 0; y < level.data.tileSize.y; y++) {
                            Color c;

                            // Tile pixels outside the sprite's rectangle stay transparent black.
                            if (x >= tile.imageX &&
                                y >= tile.imageY &&
                                x < tile.imageX + tile.imageW &&
                                y < tile.imageY + tile.imageH
                               ) {
                                // Example: imageX 2, imageY 1, imageW 4, tile pixel (3,2) →
                                // origTile[1 + 1×4] = origTile[5].
                                c = origTile[(x - tile.imageX) + ((y - tile.imageY) * tile.imageW)];
                            } else {
                                c = new Color(0, 0, 0, 0);
                            }

                            // Example: an 8-pixel-wide tile, pixel (3,2) → index 3 + 2×8 = 19.
                            tileColors[x + (y * (int)level.data.tileSize.x)] = c;
                        }
                    }

                    tile.tileColors = tileColors;
                    result[i] = tile;
                }
            }

            return result;
        }
    }
}
