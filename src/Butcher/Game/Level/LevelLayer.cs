/*
 * Keeps a destructible pixel layer for a level. The map is split into square chunks, each with a
 * point-filtered texture whose pixels hold encoded coordinates into a shared palette texture, plus
 * one collision LayerMask per pixel for the whole map. PrepareForMap sizes everything from a
 * tk2dTileMap and builds the renderers, then RefreshTiles fills masks and pixels from the tiles.
 * After that, PutPixel, DrawSprite, UpdateTile and LoadAllChunks edit the CPU-side colors and
 * queue chunks through Invalidate, and Update uploads queued chunks every other level frame.
 * Vector2 overloads take positions whose y runs from -TotalHeight up to 0 and shift it into row
 * indices that start at the bottom.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Butcher.Core;
using Butcher.Game.Actors;
using Butcher.InGameEditor;
using UnityEngine;
using UnityShared.Common;

namespace Butcher.Game.Level
{
	public class LevelLayer : MonoBehaviour
	{
		/// <summary>
		/// Pixel side of one tile; the tile loops and the 64-entry clearColors assume 8 by 8.
		/// </summary>
		public const int tileSize = 8;
		[SerializeField]
		public int tileMapMainLayer;
		[SerializeField]
		private Material chunkMaterial;
		[SerializeField]
		private int sortingOrder;
		public LayerMask levelCullingMask;
		[SerializeField]
		private Texture2D levelMaterialTexture;
		[SerializeField]
		private bool hasMaterials;
		/// <summary>
		/// Material per texel of levelMaterialTexture, filled in Awake from the texel's r, g and b
		/// packed into one 24-bit value.
		/// </summary>
		private LayerMaterialType[] textureToMaterial;
		[SerializeField]
		private LevelLayer.LayerMaterial[] materials;
		/// <summary>
		/// Lookup from type to its LayerMaterial; if two entries share a type, the later one in
		/// materials wins.
		/// </summary>
		private Dictionary<LayerMaterialType, LevelLayer.LayerMaterial> materialMap;
		[SerializeField]
		private Color tint = Color.white;
		[SerializeField]
		private int chunkSize = 128;
		[SerializeField]
		private string sortingLayer = string.Empty;
		[SerializeField]
		private Vector2 defaultUV = Vector2.zero;
		public int TotalHeight
		{
			get
			{
				return this.totalHeight;
			}
		}
		public int TotalWidth
		{
			get
			{
				return this.totalWidth;
			}
		}
		public Color32 DefaultColor
		{
			get
			{
				return this.defaultColor;
			}
		}
		private void Awake()
		{
			// The unit quad and the palette texture are static, so every LevelLayer shares them.
			if (LevelLayer.chunkMesh == null)
			{
				LevelLayer.chunkMesh = LevelLayer.GenerateGrid(1);
			}
			if (this.hasMaterials)
			{
				Color32[] pixels = this.levelMaterialTexture.GetPixels32();
				this.textureToMaterial = new LayerMaterialType[pixels.Length];
				for (int i = 0; i < pixels.Length; i++)
				{
					Color32 color = pixels[i];
					this.textureToMaterial[i] = (LayerMaterialType)((color.r << 16) + (color.g << 8) + color.b);
				}
				this.materialMap = new Dictionary<LayerMaterialType, LevelLayer.LayerMaterial>();
				for (int j = 0; j < this.materials.Length; j++)
				{
					this.materialMap[this.materials[j].type] = this.materials[j];
				}
			}
			// Log2 of chunkSize, e.g. 128 gives 7, so a pixel index inside a chunk is x + (y <<
			// 7).
			this.chunkBitShift = Mathf.RoundToInt(Mathf.Log((float)this.chunkSize, 2f));
			Utils.LoadLevelTextures(ref LevelLayer.mainTex);
			// One transparent 8 by 8 tile, used by UpdateTile when no layer has a valid tile
			// sprite.
			this.clearColors = new Color[64];
			for (int k = 0; k < this.clearColors.Length; k++)
			{
				this.clearColors[k] = new Color(0f, 0f, 0f, 0f);
			}
			// The y coordinate is flipped against the palette height before encoding; alpha is
			// cleared so default pixels count as empty in PaintPixelCollision and SaveAllChunks.
			this.defaultColor = Utils.EncodePosition((int)this.defaultUV.x, LevelLayer.mainTex.height - (int)this.defaultUV.y);
			this.defaultColor.a = 0;
			// A full chunk of default pixels, copied by LoadAllChunks into editor chunks that are
			// absent from the stream.
			this.clearTexture = new Color32[this.chunkSize * this.chunkSize];
			for (int l = 0; l < this.clearTexture.Length; l++)
			{
				this.clearTexture[l] = this.defaultColor;
			}
		}
		/// <summary>
		/// Builds a square centered on the origin, one unit wide, split into sub by sub quads with
		/// uv 0..1 and normals facing -z; with sub 1 it gives 4 vertices and the indices 0,2,3 and
		/// 0,3,1. Chunk renderers scale it by chunkSize.
		/// </summary>
		private static Mesh GenerateGrid(int sub)
		{
			int quadCount = sub * sub;
			int vertexCount = (sub + 1) * (sub + 1);
			int vertexIndex = 0;
			int rowLength = sub + 1;
			Vector3[] vertices = new Vector3[vertexCount];
			Vector2[] uv = new Vector2[vertexCount];
			Vector3[] normals = new Vector3[vertexCount];
			Vector4[] tangents = new Vector4[vertexCount];
			Color32[] colors = new Color32[vertexCount];
			int[] indices = new int[6 * quadCount];
			for (int i = 0; i <= sub; i++)
			{
				for (int j = 0; j <= sub; j++)
				{
					float u = (float)j / (float)sub;
					float v = (float)i / (float)sub;
					vertexIndex = j + i * rowLength;
					vertices[vertexIndex] = new Vector3(u - 0.5f, v - 0.5f, 0f);
					uv[vertexIndex] = new Vector2(u, v);
				}
			}
			for (int k = 0; k < vertexCount; k++)
			{
				normals[k] = Vector3.back;
				tangents[k] = new Vector4(1f, 0f, 0f, 1f);
				colors[k] = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
			}
			int l = 0;
			int column = 0;
			int row = 0;
			// Walks quads up a column (row first), then moves to the next column; each quad is two
			// triangles sharing the diagonal from its lower-left to its upper-right vertex.
			while (l < indices.Length)
			{
				indices[l] = row * rowLength + column;
				indices[l + 1] = (row + 1) * rowLength + column;
				indices[l + 2] = (row + 1) * rowLength + column + 1;
				indices[l + 3] = row * rowLength + column;
				indices[l + 4] = (row + 1) * rowLength + column + 1;
				indices[l + 5] = row * rowLength + column + 1;
				row++;
				if (row == sub)
				{
					row = 0;
					column++;
				}
				l += 6;
			}
			Mesh mesh = new Mesh
			{
				vertices = vertices,
				colors32 = colors,
				uv = uv,
				normals = normals,
				tangents = tangents
			};
			mesh.SetIndices(indices, MeshTopology.Triangles, 0);
			mesh.RecalculateBounds();
			return mesh;
		}
		/// <summary>
		/// Must run before any other call, since it allocates the masks, chunk arrays and dirty
		/// queue the rest use. Example: a 100 by 50 tile map gives 800 by 400 pixels, 7 by 4 chunks
		/// of 128, and a layer of 896 by 512 pixels.
		/// </summary>
		public void PrepareForMap(tk2dTileMap tileMap, int[] layers)
		{
			this.tilesX = tileMap.width;
			this.tilesY = tileMap.height;
			int pixelWidth = this.tilesX * LevelLayer.tileSize;
			int pixelHeight = this.tilesY * LevelLayer.tileSize;
			this.chunksX = Mathf.CeilToInt((float)pixelWidth / (float)this.chunkSize);
			this.chunksY = Mathf.CeilToInt((float)pixelHeight / (float)this.chunkSize);
			this.totalChunks = this.chunksX * this.chunksY;
			this.totalWidth = this.chunksX * this.chunkSize;
			this.totalHeight = this.chunksY * this.chunkSize;
			Utils.InitializeAutoResize<LayerMask>(ref this.layerMask, this.totalWidth * this.totalHeight);
			Utils.InitializeAutoResize<Color32[]>(ref this.textureColors, this.totalChunks);
			this.chunkEnabled = new bool[this.totalChunks];
			this.isTextureDirty = new bool[this.totalChunks];
			this.dirtyTextures = new Stack<int>();
			this.tileMap = tileMap;
			this.layers = layers;
			this.tileSprites = LevelManager.Instance.TileSprites;
			if (this.chunkSize % LevelLayer.tileSize != 0)
			{
				throw new UnityException("Chunk size is not divisible by tile size!");
			}
			this.tilesInChunk = this.chunkSize / LevelLayer.tileSize;
			// The value returned by InitializeAutoResize is passed on as the first chunk index
			// still to set up, so renderers below it are not created again.
			this.PrepareRenderers(Utils.InitializeAutoResize<Renderer>(ref this.chunkRenderers, this.totalChunks));
			this.PrepareTextures(Utils.InitializeAutoResize<Texture2D>(ref this.chunkAppearances, this.totalChunks));
			this.RefreshTiles();
		}
		/// <summary>
		/// Writes palette coordinate (0,0) into the 8 by 8 pixels of tile (x, y), keeping their
		/// alpha.
		/// </summary>
		public void ResetTileColor(int x, int y)
		{
			for (int i = 0; i < LevelLayer.tileSize; i++)
			{
				for (int j = 0; j < LevelLayer.tileSize; j++)
				{
					this.PutPixel(j + x * LevelLayer.tileSize, i + y * LevelLayer.tileSize, 0, 0);
				}
			}
		}
		/// <summary>
		/// Pixel coordinates with row 0 at the bottom; bits are ORed in, and points outside the
		/// layer are ignored.
		/// </summary>
		public void PaintLayer(int x, int y, LayerMask layer)
		{
			if (x >= 0 && y >= 0 && x < this.totalWidth && y < this.totalHeight)
			{
				this.layerMask[x + y * this.totalWidth] |= layer;
			}
		}
		/// <summary>
		/// A y of -1 becomes row TotalHeight - 1, the top row.
		/// </summary>
		public void PaintLayer(Vector2 pos, LayerMask layer)
		{
			pos.y += (float)this.totalHeight;
			if (pos.x >= 0f && pos.y >= 0f && pos.x < (float)this.totalWidth && pos.y < (float)this.totalHeight)
			{
				this.layerMask[(int)pos.x + (int)pos.y * this.totalWidth] |= layer;
			}
		}
		/// <summary>
		/// True only when the point is inside the layer and its mask shares at least one bit with
		/// layer.
		/// </summary>
		public bool CheckMask(Vector2 point, LayerMask layer)
		{
			point.y += (float)this.totalHeight;
			return point.x >= 0f && point.y >= 0f && point.x < (float)this.totalWidth && point.y < (float)this.totalHeight && (this.layerMask[(int)point.x + (int)point.y * this.totalWidth].value & layer.value) > 0;
		}
		/// <summary>
		/// Replaces r, g and b with the encoded palette coordinate but keeps the stored alpha, so
		/// solidity does not change; pixels in disabled chunks are dropped.
		/// </summary>
		public void PutPixel(int x, int y, int tx, int ty)
		{
			int chunkX = x / this.chunkSize;
			int chunkY = y / this.chunkSize;
			int chunkIndex = chunkX + this.chunksX * chunkY;
			if (chunkIndex < 0 || chunkIndex >= this.totalChunks || !this.chunkEnabled[chunkIndex])
			{
				return;
			}
			Color32 encoded = Utils.EncodePosition(tx, ty);
			// Needed besides the chunk check because integer division truncates toward zero: x =
			// -5 gives chunk column 0 and would pass.
			if (x < 0 || y < 0)
			{
				return;
			}
			Color32[] chunkColors = this.textureColors[chunkIndex];
			// Position inside the chunk, row-major with chunkSize pixels per row.
			int pixelIndex = x % this.chunkSize + y % this.chunkSize * this.chunkSize;
			Color32 pixel = chunkColors[pixelIndex];
			pixel.r = encoded.r;
			pixel.g = encoded.g;
			pixel.b = encoded.b;
			chunkColors[pixelIndex] = pixel;
			this.Invalidate(chunkIndex);
		}
		public void PutPixel(Vector2 pos, int tx, int ty)
		{
			this.PutPixel((int)pos.x, (int)(pos.y + (float)this.totalHeight), tx, ty);
		}
		/// <summary>
		/// Same as PutPixel, but stores the whole encoded color, alpha included.
		/// </summary>
		public void PutPixelOnAlpha(int x, int y, int tx, int ty)
		{
			int chunkX = x / this.chunkSize;
			int chunkY = y / this.chunkSize;
			int chunkIndex = chunkX + this.chunksX * chunkY;
			if (chunkIndex < 0 || chunkIndex >= this.totalChunks || !this.chunkEnabled[chunkIndex])
			{
				return;
			}
			Color32 value = Utils.EncodePosition(tx, ty);
			if (x < 0 || y < 0)
			{
				return;
			}
			Color32[] chunkColors = this.textureColors[chunkIndex];
			int pixelIndex = x % this.chunkSize + y % this.chunkSize * this.chunkSize;
			chunkColors[pixelIndex] = value;
			this.Invalidate(chunkIndex);
		}
		/// <summary>
		/// Writes the pixel as PutPixelOnAlpha does, then ORs layerMask[0] into its mask entry.
		/// </summary>
		public void PutPaintablePixel(int x, int y, int tx, int ty)
		{
			this.PutPixelOnAlpha(x, y, tx, ty);
			this.PaintLayer(x, y, this.layerMask[0]);
		}
		/// <summary>
		/// Reads back the palette coordinate stored at a pixel; gives (0,0) for negative
		/// coordinates, points outside the layer and disabled chunks.
		/// </summary>
		public void GetPixelCoords(int x, int y, out int tx, out int ty)
		{
			int chunkX = x / this.chunkSize;
			int chunkY = y / this.chunkSize;
			int chunkIndex = chunkX + this.chunksX * chunkY;
			tx = 0;
			ty = 0;
			if (chunkIndex < 0 || chunkIndex >= this.totalChunks || !this.chunkEnabled[chunkIndex])
			{
				return;
			}
			if (x < 0 || y < 0)
			{
				return;
			}
			Color32[] chunkColors = this.textureColors[chunkIndex];
			int pixelIndex = x % this.chunkSize + y % this.chunkSize * this.chunkSize;
			Utils.DecodePosition(chunkColors[pixelIndex], out tx, out ty);
		}
		/// <summary>
		/// Returns STONE when materials are off, when the point is not set in the default mask, or
		/// when the lookup falls outside the material texture.
		/// </summary>
		public LayerMaterialType GetMaterialType(Vector2 point)
		{
			if (!this.hasMaterials)
			{
				return LayerMaterialType.STONE;
			}
			if (!this.CheckMask(point, GameManager.defaultMask))
			{
				return LayerMaterialType.STONE;
			}
			int tx;
			int ty;
			this.GetPixelCoords((int)point.x, (int)point.y + this.totalHeight, out tx, out ty);
			// Shifting by 3 divides by 8, so each material texel covers an 8 by 8 block of the
			// palette; palette coordinate (20, 9) reads material texel (2, 1).
			tx >>= 3;
			ty >>= 3;
			int index = tx + ty * this.levelMaterialTexture.width;
			if (index < 0 || index >= this.textureToMaterial.Length)
			{
				return LayerMaterialType.STONE;
			}
			return this.textureToMaterial[index];
		}
		/// <summary>
		/// Null when materials are off or the type has no entry in materials.
		/// </summary>
		public LevelLayer.LayerMaterial GetMaterial(Vector2 point)
		{
			if (!this.hasMaterials)
			{
				return null;
			}
			LayerMaterialType materialType = this.GetMaterialType(point);
			LevelLayer.LayerMaterial result = null;
			this.materialMap.TryGetValue(materialType, out result);
			return result;
		}
		/// <summary>
		/// Stores color exactly as given, alpha included, with the same bounds rules as PutPixel.
		/// </summary>
		public void PutPixelLiterally(int x, int y, Color32 color)
		{
			int chunkX = x / this.chunkSize;
			int chunkY = y / this.chunkSize;
			int chunkIndex = chunkX + this.chunksX * chunkY;
			if (chunkIndex < 0 || chunkIndex >= this.totalChunks || !this.chunkEnabled[chunkIndex])
			{
				return;
			}
			if (x < 0 || y < 0)
			{
				return;
			}
			Color32[] chunkColors = this.textureColors[chunkIndex];
			int pixelIndex = x % this.chunkSize + y % this.chunkSize * this.chunkSize;
			chunkColors[pixelIndex] = color;
			this.Invalidate(chunkIndex);
		}
		/// <summary>
		/// Returns defaultColor for pixels outside the layer or in disabled chunks.
		/// </summary>
		public Color32 GetPixelLierally(int x, int y)
		{
			int chunkX = x / this.chunkSize;
			int chunkY = y / this.chunkSize;
			int chunkIndex = chunkX + this.chunksX * chunkY;
			if (chunkIndex < 0 || chunkIndex >= this.totalChunks || !this.chunkEnabled[chunkIndex])
			{
				return this.defaultColor;
			}
			if (x < 0 || y < 0)
			{
				return this.defaultColor;
			}
			Color32[] chunkColors = this.textureColors[chunkIndex];
			int pixelIndex = x % this.chunkSize + y % this.chunkSize * this.chunkSize;
			return chunkColors[pixelIndex];
		}
		/// <summary>
		/// Stream format: for each chunk with content, true, then the chunk column and row as
		/// bytes, then chunkSize * chunkSize RGBA bytes row by row; a final false ends the list. A
		/// chunk has content when any pixel differs from defaultColor in r, g or b, or has nonzero
		/// alpha.
		/// </summary>
		public void SaveAllChunks(BinaryWriter writer)
		{
			// The buffer is reused for every chunk; skipped chunks are filled but not written.
			byte[] buffer = new byte[this.chunkSize * this.chunkSize * 4];
			int offset = 0;
			int chunkMask = this.chunkSize - 1;
			for (int i = 0; i < this.chunksY; i++)
			{
				for (int j = 0; j < this.chunksX; j++)
				{
					bool hasContent = false;
					offset = 0;
					int chunkIndex = j + this.chunksX * i;
					Color32[] chunkColors = this.textureColors[chunkIndex];
					for (int k = 0; k < this.chunkSize; k++)
					{
						for (int l = 0; l < this.chunkSize; l++)
						{
							// Mask-and-shift equals l + k * chunkSize only while chunkSize is a
							// power of two.
							Color32 color = chunkColors[(l & chunkMask) + ((k & chunkMask) << this.chunkBitShift)];
							bool isDefault = color.r == this.defaultColor.r && color.g == this.defaultColor.g && color.b == this.defaultColor.b;
							hasContent = ((!isDefault || color.a > 0) || hasContent);
							buffer[offset++] = color.r;
							buffer[offset++] = color.g;
							buffer[offset++] = color.b;
							buffer[offset++] = color.a;
						}
					}
					if (hasContent)
					{
						writer.Write(true);
						writer.Write((byte)j);
						writer.Write((byte)i);
						writer.Write(buffer);
					}
				}
			}
			writer.Write(false);
		}
		/// <summary>
		/// Enables every chunk and fills it with defaultColor; masks are not touched and nothing is
		/// queued for upload.
		/// </summary>
		public void Clear()
		{
			int chunkMask = this.chunkSize - 1;
			for (int i = 0; i < this.totalChunks; i++)
			{
				this.EnableChunk(i);
				Color32[] chunkColors = this.textureColors[i];
				for (int j = 0; j < this.chunkSize; j++)
				{
					for (int k = 0; k < this.chunkSize; k++)
					{
						int pixelIndex = (k & chunkMask) + ((j & chunkMask) << this.chunkBitShift);
						chunkColors[pixelIndex] = this.defaultColor;
					}
				}
			}
		}
		/// <summary>
		/// Reads the format SaveAllChunks writes. PrepareTextures(0) first disables every chunk, so
		/// outside the editor, chunks missing from the stream stay hidden.
		/// </summary>
		public void LoadAllChunks(BinaryReader reader)
		{
			this.PrepareTextures(0);
			bool[] loaded = new bool[this.totalChunks];
			byte[] buffer = null;
			int offset = 0;
			int chunkMask = this.chunkSize - 1;
			while (reader.ReadBoolean())
			{
				int chunkX = reader.ReadByte();
				int chunkY = reader.ReadByte();
				int chunkIndex = chunkX + this.chunksX * chunkY;
				// EnableChunk allocates a fresh default-filled color array, which the loop below
				// then overwrites.
				this.EnableChunk(chunkIndex);
				Color32[] chunkColors = this.textureColors[chunkIndex];
				loaded[chunkIndex] = true;
				// + binds tighter than <<, so with chunkSize 128 this reads 1 << 16 = 65536 bytes,
				// which is 128 * 128 * 4.
				buffer = reader.ReadBytes(1 << this.chunkBitShift + this.chunkBitShift + 2);
				offset = 0;
				for (int i = 0; i < this.chunkSize; i++)
				{
					for (int j = 0; j < this.chunkSize; j++)
					{
						int pixelIndex = (j & chunkMask) + ((i & chunkMask) << this.chunkBitShift);
						Color32 color = chunkColors[pixelIndex];
						color.r = buffer[offset++];
						color.g = buffer[offset++];
						color.b = buffer[offset++];
						color.a = buffer[offset++];
						chunkColors[pixelIndex] = color;
					}
				}
			}
			// In editor mode, chunks missing from the stream are enabled and filled with the
			// default color so they can be painted.
			if (EditorManager.Instance.IsEditorMode)
			{
				for (int k = 0; k < this.totalChunks; k++)
				{
					if (!loaded[k])
					{
						this.EnableChunk(k);
						for (int l = 0; l < this.textureColors[k].Length; l++)
						{
							this.textureColors[k][l] = this.clearTexture[l];
						}
					}
				}
			}
			// Uploads every enabled chunk at once instead of waiting for the dirty queue.
			this.ForceUpdateTextures();
		}
		private void Update()
		{
			// Uploads happen on even level frames only, so an edit can take one extra frame to
			// show.
			if (GameManager.LevelFrames % 2 == 0)
			{
				this.UpdateTexture();
			}
		}
		private void UpdateTexture()
		{
			while (this.dirtyTextures.Count > 0)
			{
				int index = this.dirtyTextures.Pop();
				if (this.chunkEnabled[index])
				{
					Texture2D texture = this.chunkAppearances[index];
					texture.SetPixels32(this.textureColors[index], 0);
					texture.Apply(false);
					this.isTextureDirty[index] = false;
				}
			}
		}
		/// <summary>
		/// Creates a chunk GameObject for each index from `from` up to totalChunks, then shows only
		/// indices below totalChunks, which hides renderers left over from a larger earlier map.
		/// </summary>
		private void PrepareRenderers(int from)
		{
			for (int i = from; i < this.totalChunks; i++)
			{
				GameObject chunk = new GameObject("RendererChunk_" + i);
				chunk.isStatic = true;
				chunk.transform.parent = base.transform;
				// Chunk centers use column i % chunksX and row i / chunksX, shifted down by
				// chunksY chunks so the layer's top edge sits at the transform's y; with chunksY 4
				// and chunkSize 128, chunk row 0 centers at (0.5 - 4) * 128 = -448.
				chunk.transform.position = new Vector3((float)(i % this.chunksX) + 0.5f, (float)(i / this.chunksX) + 0.5f - (float)this.chunksY) * (float)this.chunkSize + base.transform.position;
				// Scaling the unit quad by chunkSize gives one texel per world unit.
				chunk.transform.localScale = new Vector3((float)this.chunkSize, (float)this.chunkSize, 1f);
				MeshFilter meshFilter = chunk.AddComponent<MeshFilter>();
				meshFilter.mesh = LevelLayer.chunkMesh;
				MeshRenderer meshRenderer = chunk.AddComponent<MeshRenderer>();
				meshRenderer.sharedMaterial = this.chunkMaterial;
				meshRenderer.sortingLayerName = this.sortingLayer;
				meshRenderer.sortingOrder = this.sortingOrder;
				this.chunkRenderers[i] = meshRenderer;
			}
			for (int j = 0; j < this.chunkRenderers.Length; j++)
			{
				this.chunkRenderers[j].gameObject.SetActive(j < this.totalChunks);
			}
		}
		/// <summary>
		/// Setting the flag first stops DisableChunk from returning early, so every chunk from
		/// `from` onward is reset to hidden, with no colors and no texture.
		/// </summary>
		private void PrepareTextures(int from)
		{
			for (int i = from; i < this.totalChunks; i++)
			{
				this.chunkEnabled[i] = true;
				this.DisableChunk(i);
			}
		}
		/// <summary>
		/// Turns a hidden chunk into a drawable one; a chunk that is already enabled keeps its
		/// pixels.
		/// </summary>
		private void EnableChunk(int i)
		{
			Renderer renderer = this.chunkRenderers[i];
			if (this.chunkEnabled[i])
			{
				return;
			}
			renderer.gameObject.SetActive(true);
			this.chunkEnabled[i] = true;
			Texture2D texture = new Texture2D(this.chunkSize, this.chunkSize, TextureFormat.RGBA32, false);
			texture.filterMode = FilterMode.Point;
			MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
			// The block binds the shared palette, this chunk's texture and the tint to this
			// chunk's renderer only.
			materialPropertyBlock.SetTexture("_MainTex", LevelLayer.mainTex);
			materialPropertyBlock.SetTexture("_AppearanceTex", texture);
			materialPropertyBlock.SetColor("_Tint", this.tint);
			renderer.SetPropertyBlock(materialPropertyBlock);
			Color32[] colors = new Color32[this.chunkSize * this.chunkSize];
			for (int j = 0; j < colors.Length; j++)
			{
				colors[j] = this.defaultColor;
			}
			texture.SetPixels32(colors);
			this.textureColors[i] = colors;
			if (this.chunkAppearances[i] != null)
			{
				UnityEngine.Object.Destroy(this.chunkAppearances[i]);
			}
			this.chunkAppearances[i] = texture;
		}
		/// <summary>
		/// After this the chunk's color array is null, so callers check chunkEnabled before they
		/// touch textureColors.
		/// </summary>
		private void DisableChunk(int i)
		{
			Renderer renderer = this.chunkRenderers[i];
			if (!this.chunkEnabled[i])
			{
				return;
			}
			renderer.gameObject.SetActive(false);
			this.chunkEnabled[i] = false;
			this.textureColors[i] = null;
			MaterialPropertyBlock properties = new MaterialPropertyBlock();
			renderer.SetPropertyBlock(properties);
			if (this.chunkAppearances[i] != null)
			{
				UnityEngine.Object.Destroy(this.chunkAppearances[i]);
				this.chunkAppearances[i] = null;
			}
		}
		public void DrawSprite(Sprite sprite, Vector2 position, float rotation)
		{
			this.DrawSprite(sprite, sprite.GetColors32(), position, rotation);
		}
		/// <summary>
		/// Pixels store coordinates into mainTex, so sprites from any other texture are rejected;
		/// each drawn pixel is handed to PutPixelOnAlpha.
		/// </summary>
		public void DrawSprite(Sprite sprite, Color32[] colors, Vector2 position, float rotation)
		{
			if (sprite.texture != LevelLayer.mainTex)
			{
				throw new UnityException("Sprite " + sprite + " must be on level palette texture!");
			}
			Utils.DrawSpriteAlgorithm(this.totalHeight, sprite, colors, position, rotation, new Action<int, int, int, int>(this.PutPixelOnAlpha));
		}
		/// <summary>
		/// Same as DrawSprite, but each pixel goes to PutPaintablePixel, which also adds mask bits.
		/// </summary>
		public void DrawPaintableSprite(Sprite sprite, Color32[] colors, Vector2 position, float rotation)
		{
			if (sprite.texture != LevelLayer.mainTex)
			{
				throw new UnityException("Sprite " + sprite + " must be on level palette texture!");
			}
			Utils.DrawSpriteAlgorithm(this.totalHeight, sprite, colors, position, rotation, new Action<int, int, int, int>(this.PutPaintablePixel));
		}
		/// <summary>
		/// Zeroes every mask, then runs UpdateTile without resetMask, so only tiles in enabled
		/// chunks are repainted and their existing pixel alpha decides solidity. The dirty queue is
		/// then emptied and every enabled chunk is uploaded directly.
		/// </summary>
		public void RefreshTiles()
		{
			for (int i = 0; i < this.layerMask.Length; i++)
			{
				this.layerMask[i] = 0;
			}
			for (int j = 0; j < this.tilesY; j++)
			{
				for (int k = 0; k < this.tilesX; k++)
				{
					this.UpdateTile(k, j, false);
				}
			}
			this.dirtyTextures.Clear();
			for (int l = 0; l < this.totalChunks; l++)
			{
				this.isTextureDirty[l] = false;
			}
			this.ForceUpdateTextures();
		}
		private void ForceUpdateTextures()
		{
			for (int i = 0; i < this.totalChunks; i++)
			{
				if (this.chunkEnabled[i])
				{
					Texture2D texture = this.chunkAppearances[i];
					texture.SetPixels32(this.textureColors[i], 0);
					texture.Apply(false);
				}
			}
		}
		/// <summary>
		/// Converts to tile coordinates using the same y shift as the other Vector2 overloads.
		/// </summary>
		public void UpdateTile(Vector2 pos, bool resetMask)
		{
			this.UpdateTile((int)pos.x / LevelLayer.tileSize, (int)(pos.y + (float)this.totalHeight) / LevelLayer.tileSize, resetMask);
		}
		/// <summary>
		/// With resetMask false, tiles in disabled chunks are skipped and texture alpha is kept;
		/// with resetMask true, the chunk is enabled, alpha is rewritten from the tile and the
		/// chunk is queued.
		/// </summary>
		public void UpdateTile(int x, int y, bool resetMask)
		{
			if (x < 0 || y < 0 || x >= this.tilesX || y >= this.tilesY)
			{
				return;
			}
			int chunkX = x / this.tilesInChunk;
			int chunkY = y / this.tilesInChunk;
			int chunkIndex = chunkX + chunkY * this.chunksX;
			if (!this.chunkEnabled[chunkIndex])
			{
				if (!resetMask)
				{
					return;
				}
				this.EnableChunk(chunkIndex);
			}
			Color32[] chunkColors = this.textureColors[chunkIndex];
			int texX = x % this.tilesInChunk * LevelLayer.tileSize;
			int texY = y % this.tilesInChunk * LevelLayer.tileSize;
			Color[] colors = this.clearColors;
			LayerMask mask = 0;
			// Each layer holding a tile adds its GameObject layer's bit to mask, and a later
			// layer's valid sprite replaces the colors of an earlier one; a tile index below zero
			// counts as empty.
			for (int i = 0; i < this.layers.Length; i++)
			{
				int tile = this.tileMap.GetTile(x, y, this.layers[i]);
				if (tile >= 0)
				{
					TileSprite tileSprite = this.tileSprites[tile];
					// & 31 keeps the shift within 0..31; a GameObject on layer 9 adds bit 512.
					mask |= 1 << (this.tileMap.Layers[i].gameObject.layer & 31);
					if (tileSprite.isValid)
					{
						colors = tileSprite.tileColors;
					}
				}
			}
			this.PaintPixelCollision(x, y, colors, texX, texY, chunkColors, mask, resetMask);
			if (resetMask)
			{
				this.Invalidate(chunkIndex);
			}
		}
		public override string ToString()
		{
			return base.gameObject.name;
		}
		/// <summary>
		/// Writes the 8 by 8 mask entries of tile (x, y); each entry is replaced, not ORed, so
		/// earlier PaintLayer bits there are lost. A color alpha of 1 counts as solid; the byte
		/// cast truncates, so anything below 1 counts as empty.
		/// </summary>
		private void PaintPixelCollision(int x, int y, Color[] c, int texX, int texY, Color32[] texColors, LayerMask mask, bool resetMask)
		{
			int pixelX = x * LevelLayer.tileSize;
			int pixelY = y * LevelLayer.tileSize;
			LayerMask pixelMask = 0;
			for (int i = 0; i < LevelLayer.tileSize; i++)
			{
				for (int j = 0; j < LevelLayer.tileSize; j++)
				{
					byte alpha = (byte)c[j + i * LevelLayer.tileSize].a;
					int texIndex = j + texX + (i + texY) * this.chunkSize;
					byte solid = 0;
					if (resetMask)
					{
						// On reset, texture alpha becomes 255 or 0, and a solid pixel gets the
						// tile bits plus defaultMask.
						texColors[texIndex].a = (byte)(alpha * 255);
						pixelMask = ((int)mask | (int)GameManager.defaultMask) * alpha;
					}
					else
					{
						// Otherwise the tile bits follow the sprite, but defaultMask follows the
						// alpha already in the texture, so pixels already cleared in the texture
						// get no defaultMask.
						solid = (byte)((texColors[texIndex].a > 0) ? 1 : 0);
						pixelMask = (int)mask * alpha | (int)GameManager.defaultMask * solid;
					}
					this.layerMask[j + pixelX + (i + pixelY) * this.totalWidth] = pixelMask;
				}
			}
		}
		/// <summary>
		/// The flag keeps each chunk in the stack at most once until UpdateTexture uploads it.
		/// </summary>
		private void Invalidate(int index)
		{
			if (!this.isTextureDirty[index])
			{
				this.dirtyTextures.Push(index);
				this.isTextureDirty[index] = true;
			}
		}
		private int chunksX;
		private int chunksY;
		private int totalChunks;
		private int totalWidth;
		private int totalHeight;
		private int tilesInChunk;
		private Renderer[] chunkRenderers;
		private Texture2D[] chunkAppearances;
		private Color32[][] textureColors;
		private Stack<int> dirtyTextures;
		private bool[] isTextureDirty;
		private bool[] chunkEnabled;
		private int tilesX;
		private int tilesY;
		[HideInInspector]
		public LayerMask[] layerMask;
		private tk2dTileMap tileMap;
		private TileSprite[] tileSprites;
		/// <summary>
		/// Shared palette loaded by Utils.LoadLevelTextures; chunk pixels hold coordinates into it.
		/// </summary>
		private static Texture mainTex;
		private Color[] clearColors;
		private Color32[] clearTexture;
		private Color32 defaultColor;
		[HideInInspector]
		public int[] layers;
		private int chunkBitShift;
		private static Mesh chunkMesh = null;

		/// <summary>
		/// Sounds for one surface type; GetMaterial picks it by the type found under a point.
		/// </summary>
		[Serializable]
		public class LayerMaterial
		{
			public LayerMaterialType type;
			public FMODAsset bounceSound;
			public FMODAsset ceilingSound;
			public FMODAsset stepSound;
		}

		public enum PixelMask
		{
			DRAW_ON_ALPHA,
			IGNORE_ALPHA
		}
	}
}
