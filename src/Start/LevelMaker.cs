using System.IO;
using Butcher.Game;
using Butcher.Game.Level;
using UnityEngine;
using UnityShared.Common;

namespace Start {
	// Writes the game's level files through the game's own LevelIO.SaveLevel, as the in-game editor saves them:
	// Game/empty_level.blv (LoadDefaultLevel), Game/Levels/menu_demo.blv (behind the main menu) and Game/Levels/gate1.blv (the first level).
	public static class LevelMaker {
		public static void Make() {
			Directory.CreateDirectory(Utils.GetAbsoluteGamePath("Levels"));
			LevelManager level = LevelManager.Instance;
			level.EnableGame();
			level.RemoveAllSpawners();
			for (int i = 0; i < level.TileMap.Layers.Length; i++) {
				for (int x = 0; x < level.TileMap.width; x++) {
					for (int y = 0; y < level.TileMap.height; y++) level.TileMap.SetTile(x, y, i, -1);
				}
			}
			level.Foreground.Clear();
			level.Background.Clear();
			LevelIO.SaveLevel("../empty_level");

			Floor(level.TileMap, 0, Scene.LevelWidth, 4);
			Player(level, new Vector2(64, 40 - Scene.LevelHeight * 8));
			LevelIO.SaveLevel("menu_demo");

			Floor(level.TileMap, 20, 24, 8);
			Floor(level.TileMap, 40, 48, 12);
			level.isFirst = true;
			LevelIO.SaveLevel("gate1");
		}

		static void Floor(tk2dTileMap map, int fromX, int toX, int height) {
			for (int x = fromX; x < toX; x++) {
				for (int y = 0; y < height; y++) {
					map.SetTile(x, y, 0, 1);
					LevelManager.Instance.Foreground.UpdateTile(x, y, true);
				}
			}
			map.Build();
		}

		static void Player(LevelManager level, Vector2 position) {
			Spawner spawner = level.AddNewSpawner();
			spawner.name = "player";
			spawner.Prefab = GameManager.GUIDToSpawn["player"];
			spawner.transform.position = position;
		}
	}
}
