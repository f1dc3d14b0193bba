/*
 * Runs the in-game tile map editing panel: a clickable tile palette, a brush size, and a dropdown
 * for the visual layer. Mouse events outside the panel paint or erase square blocks of tiles. Tile
 * layers 0 and 1 belong to the foreground and layer 2 to the background. The intVal of each tile's
 * TileInfo picks 0 or 1 for a foreground tile. After each edit the level is rebuilt, an undo point
 * is queued, and a shadow refresh is scheduled.
 */
using System;
using UnityEngine;
using Butcher.CameraUtils;

namespace Butcher.InGameEditor.Panels {
	public class TileMapPanel : EditorPanel {

		[SerializeField]
		private Transform tileBox;

		[SerializeField]
		private Transform editedTilesBox;

		/// <summary>
		/// Selected palette tile; -1 is the erase cell at the start of the palette.
		/// </summary>
		private int currentTile = -1;

		/// <summary>
		/// Tile under the cursor, updated by UpdateTileCursor and taken by Ctrl+click.
		/// </summary>
		private int hoverTile = -1;

		private int layerMenuID;

		private int tileX;

		private int tileY;

		/// <summary>
		/// Slider value from 1 to 5, which maps to the odd brush width kept in realRangeWidth.
		/// </summary>
		private int rangeWidth = 1;

		/// <summary>
		/// Brush side in tiles, always 2 * rangeWidth - 1: for example 3 gives 5, so the brush
		/// covers 2 tiles on each side of the cursor.
		/// </summary>
		private int realRangeWidth = 1;

		private Game.Level.LevelLayer visualLevelLayer;

		[SerializeField]
		private Texture selectedTexture;

		[SerializeField]
		private Texture oneWayTexture;

		private Core.TileSprite[] displayedTiles;

		private Game.Level.LevelLayer[] availableLayers;

		private Vector2 tileSetScrollPosition;

		public override string ToString() {
			return "Tile Maps";
		}
		
		private void Awake() {
			layerMenuID = CommonGUI.GetNextContentID();
			// The order here is the order shown in the layer dropdown.
			availableLayers = new Game.Level.LevelLayer[] {
				Game.Level.LevelManager.Instance.Foreground,
				Game.Level.LevelManager.Instance.Background
			};
		}

		protected override void Start() {
			base.Start();
			GetAllTiles();
			visualLevelLayer = Game.Level.LevelManager.Instance.Foreground;
		}

		private void GetAllTiles() {
			displayedTiles = Game.Level.LevelManager.Instance.TileSprites;
		}

		private int DetermineTileLayer(tk2dSpriteDefinition def) {
			return (def.edgeCollider2D.Length > 0) ? 1 : 0;
		}

		/// <summary>
		/// Palette cells are 16 px squares in 4 columns. Index i = 0 is the erase cell (tileId -1)
		/// and cell i shows tile i - 1, so tile 4 sits at column 1, row 1.
		/// </summary>
		private void DrawTileSet() {
			tileSetScrollPosition = GUILayout.BeginScrollView(tileSetScrollPosition, GUILayout.Height(200));
			// The loop runs to Length inclusive because of the extra erase cell at index 0.
			for (int i = 0; i <= displayedTiles.Length; i++) {
				int tileId = i - 1;
				int tx = i % 4;
				int ty = i / 4;
				int layer = 0;
				Rect drawPosition = new Rect(tx * 16, ty * 16, 16, 16);
				if (tileId >= 0) {
					Core.TileSprite ts = displayedTiles[tileId];
					// Sprite offsets and sizes are doubled to fit the 16 px cell.
					Rect texturePos = new Rect(
						drawPosition.x + ts.imageX * 2, 
						drawPosition.y + ts.imageY * 2,
						ts.imageW * 2,
						ts.imageH * 2
					);
					if (ts.isValid == false) {
						// Invalid tiles draw nothing and cannot be clicked, because the selection
						// test below is skipped.
						continue;
					}
					layer = level.GetTileInfoForTileId(tileId).intVal;
					// Tiles whose TileInfo says layer 1 get the one-way backdrop under their
					// sprite.
					if (layer == 1) {
						GUI.DrawTexture(drawPosition, oneWayTexture);
					}
					GUI.DrawTextureWithTexCoords(texturePos, ts.tex, new Rect(ts.x, ts.y, ts.w, ts.h));
				}
				if (Event.current.type == EventType.MouseDown) {
					if (drawPosition.Contains(Event.current.mousePosition)) {
						currentTile = tileId;
					}
				}
				if (currentTile == tileId) {
					GUI.DrawTexture(drawPosition, selectedTexture);
				}
			}
			GUILayout.EndScrollView();
		}
		
		private void DrawLayerMenu() {
			Game.Level.LevelLayer newLevelLayer = CommonGUI.DropDown(
				layerMenuID,
				availableLayers,
				visualLevelLayer
			);
			if (newLevelLayer != visualLevelLayer) {
				visualLevelLayer = newLevelLayer;
				// Switching layers resets the selection to the erase cell.
				currentTile = -1;
			}
		}

		/// <summary>
		/// Each cell may hold a foreground tile in only one of layers 0 and 1, and that layer must
		/// match the tile's intVal. If both layers hold a tile, the layer 0 tile wins. For example,
		/// a tile in layer 0 whose intVal is 1 is moved to layer 1, and layer 0 is cleared.
		/// </summary>
		private void DebugTileMap() {
			int errCount = 0;
			for (int y = 0; y < level.height; y++) {
				for (int x = 0; x < level.width; x++) {
					int tileForeground = level.GetTile(x, y, 0);
					int tileBackground = level.GetTile(x, y, 1);
					if (tileForeground == -1 && tileBackground == -1) {
						continue;
					}

					int tileId = tileForeground != -1 ? tileForeground : tileBackground;
					int shouldExist = tileForeground != -1 ? 0 : 1;
					int expectedTileLayer = level.GetTileInfoForTileId(tileId).intVal;
					if ((tileForeground != -1 && tileBackground != -1) || expectedTileLayer != shouldExist) {
						errCount++;
						level.SetTile(x, y, expectedTileLayer, tileId);
						level.SetTile(x, y, 1 - expectedTileLayer, -1);
					} 
				}
			}
			if (errCount > 0) {
				ShowModalMessage("Corrected " + errCount + " errors.");
				level.Build();
				SaveUndoOnMouseUp("Removed errors.");
			} else {
				ShowModalMessage("No errors found.");
			}
		}
		
		protected override void DoEditorWindow() {
			if (GUILayout.Button("Debug tilemap")) {
				DebugTileMap();
			}
			
			GUILayout.BeginHorizontal();
			CommonGUI.ValueLabel("Tile Range", realRangeWidth);
			// The cast truncates the float slider value, so the brush width only changes once a
			// whole step is passed.
			rangeWidth = (int)GUILayout.HorizontalSlider(rangeWidth, 1, 5, GUILayout.Width(70));
			realRangeWidth = 2 * rangeWidth - 1;
			GUILayout.EndHorizontal();
			
			GUILayout.Label("Current tile");
			DrawTileSet();
			GUILayout.Label("Selected layer");
			DrawLayerMenu();
		}

		/// <summary>
		/// Editing only happens outside the panel rectangle and off the editor menus. The scroll
		/// wheel resizes the brush wherever the cursor is.
		/// </summary>
		protected override void HandleMouseEvents(Rect area) {
			if (!area.Contains(Event.current.mousePosition)) {
				if (!EditorManager.Instance.IsPositionOnMenu(Event.current.mousePosition)) {
				UpdateTileCursor();
				if (Event.current.type == EventType.MouseDown || Event.current.type == EventType.MouseDrag) {
						if (Event.current.button == 0) {
						if (EditorManager.Instance.IsCtrl) {
							// Pick tile.
							currentTile = hoverTile;
						} else {
							int tileRangeHalf = realRangeWidth / 2;
							bool delayUndo = false;
							// Visits the square of cells centred on the hovered tile and skips
							// cells outside the level bounds.
							for (int y = tileY - tileRangeHalf; y <= tileY + tileRangeHalf; y++) {
								for (int x = tileX - tileRangeHalf; x <= tileX + tileRangeHalf; x++) {
									if (x >= 0 && y >= 0 && x < level.width && y < level.height) {
										if (currentTile == -1) {
											if (visualLevelLayer == Game.Level.LevelManager.Instance.Foreground) {
												// Erasing the foreground clears both foreground
												// layers. The cell is marked changed even if it was
												// already empty.
												if (level.GetTile(x, y, 1) != -1 || level.GetTile(x, y, 0) != -1) {
													level.SetTile(x, y, 0, -1);
													level.SetTile(x, y, 1, -1);
												}
												Game.Level.LevelManager.Instance.Foreground.UpdateTile(x, y, true);
											} else {
												if (level.GetTile(x, y, 2) != -1) {
													level.SetTile(x, y, 2, -1);
												}
												Game.Level.LevelManager.Instance.Background.UpdateTile(x, y, true);
											}
											delayUndo = true;
										} else if (currentTile != -1) {
											//Put tile.
											int tileLayer = 0;
											if (visualLevelLayer == Game.Level.LevelManager.Instance.Foreground) {
												// The tile's intVal decides whether a foreground
												// tile goes to layer 0 or layer 1.
												tk2dRuntime.TileMap.TileInfo ti = level.GetTileInfoForTileId(currentTile);
												tileLayer = ti.intVal;
											} else {
												tileLayer = 2;
											}
											// A tile is only written when the target layer holds
											// something else. The other layers of the same visual
											// layer are cleared first, so a cell never keeps two
											// foreground tiles.
											if (level.GetTile(x, y, tileLayer) != currentTile) {
												if (visualLevelLayer == Game.Level.LevelManager.Instance.Foreground) {
													level.SetTile(x, y, 0, -1);
													level.SetTile(x, y, 1, -1);
												} else {
													level.SetTile(x, y, 2, -1);
												}
												PutTile(x, y, tileLayer, currentTile);
												visualLevelLayer.UpdateTile(x, y, true);
												delayUndo = true;
											}
										}
									}
								}
							}
							if (delayUndo) {
								level.Build();
								SaveUndoOnMouseUp("Tile map changed.");
								// Cancelling and re-invoking on each change delays the shadow
								// refresh until 0.2 s after the last edit of a drag.
								CancelInvoke("DelayUpdateLights");
								Invoke("DelayUpdateLights", 0.2f);
							}
						}
						}
					}
				}
			}
			if (Event.current.type == EventType.ScrollWheel) {
				// Scrolling one way grows the brush and the other shrinks it, within the slider's
				// range of 1 to 5.
				rangeWidth = (int)Mathf.Clamp(rangeWidth - Mathf.Sign(Event.current.delta.y), 1f, 5f);
			}
		}

		private void DelayUpdateLights() {
			UnityShared.Common.Utils.SendMessageToAll("OnForceShadowUpdate", null);
		}

		private void PutTile(int x, int y, int layer, int tile) {
			level.SetTile(x, y, layer, tile);
		}

		private void UpdateTileCursor() {

			level.GetTileAtPosition(Pixelation.Instance.EditorCursorPosition, out tileX, out tileY);
			if (tileX >= 0 && tileY >= 0 && tileX < level.width && tileY < level.height) {
				hoverTile = -1;
				if (visualLevelLayer == Game.Level.LevelManager.Instance.Foreground) {
					// For the foreground, layer 0 is checked first and layer 1 only if layer 0 is
					// empty.
					for (int l = 0; l < 2 && hoverTile == -1; l++) {
						hoverTile = level.GetTile(tileX, tileY, l);
					}
				} else {
					hoverTile = level.GetTile(tileX, tileY, 2);
				}

				tileBox.position = level.GetTilePosition(tileX, tileY) + Vector3.up * Game.Level.LevelLayer.tileSize;
			} else {
				tileBox.position = Pixelation.Instance.EditorCursorPosition;
			}

			// Shifts the brush box left and up by half the brush width. For example, width 5 moves
			// it 2 tiles each way and scales it to 5x5.
			editedTilesBox.position = tileBox.position - new Vector3(Game.Level.LevelLayer.tileSize * (realRangeWidth / 2), -Game.Level.LevelLayer.tileSize * (realRangeWidth / 2), 0f);
			editedTilesBox.localScale = new Vector3(realRangeWidth, realRangeWidth, 1f);
		}
	}
}
