using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Butcher.Game;
using Butcher.Game.Level;
using UnityEngine;
using UnityShared.Common;

namespace Start {
	// Writes the game's level files through the game's own LevelIO.SaveLevel, as the in-game editor saves them:
	// Game/empty_level.blv (LoadDefaultLevel), Game/Levels/menu_demo.blv (behind the main menu), and the story's levels Game/Levels/gate1.blv
	// (the first: a secret skull on the way, an exit door at its far end to gate2) and Game/Levels/gate2.blv (the last: a trigger "end" at its
	// far end, where gate2_script starts the outro).
	public static class LevelMaker {
		public static void Make() {
			Directory.CreateDirectory(Utils.GetAbsoluteGamePath("Levels"));
			LevelManager level = LevelManager.Instance;
			level.EnableGame();
			Clear(level);
			LevelIO.SaveLevel("../empty_level");

			Floor(level.TileMap, 0, Scene.LevelWidth, 4);
			Player(level, new Vector2(64, 40 - Scene.LevelHeight * LevelLayer.tileSize));
			LevelIO.SaveLevel("menu_demo");

			level.isGate = false;
			Floor(level.TileMap, 20, 24, 8);
			Floor(level.TileMap, 36, 40, 8);
			Floor(level.TileMap, 40, 48, 12);
			Setting(Static(level, "SkullPickUp", "skull", 120), "skullGUID", new Guid("6a1f3c2e-0b7d-4e59-9c41-2d8f5e7a1b30"));
			Setting(Static(level, "ExitDoor", "exit", Scene.LevelWidth * LevelLayer.tileSize - 24), "nextLevel", "gate2");
			level.isFirst = true;
			LevelIO.SaveLevel("gate1");

			Clear(level);
			Floor(level.TileMap, 0, Scene.LevelWidth, 4);
			Player(level, new Vector2(64, 40 - Scene.LevelHeight * LevelLayer.tileSize));
			Static(level, "Trigger", "end", Scene.LevelWidth * LevelLayer.tileSize - 64);
			level.isFirst = false;
			LevelIO.SaveLevel("gate2");
		}

		// No spawners and no tiles.
		static void Clear(LevelManager level) {
			level.RemoveAllSpawners();
			for (int i = 0; i < level.TileMap.Layers.Length; i++) {
				for (int x = 0; x < level.TileMap.width; x++) {
					for (int y = 0; y < level.TileMap.height; y++) level.TileMap.SetTile(x, y, i, -1);
				}
			}
			level.Foreground.Clear();
			level.Background.Clear();
		}

		/// <summary>A static spawner (its spawn is made when the level loads) standing on the floor at x.</summary>
		static Spawner Static(LevelManager level, string spawn, string name, float x) {
			Spawner spawner = level.AddNewSpawner();
			spawner.name = name;
			spawner.Prefab = GameManager.GUIDToSpawn[spawn.ToLowerInvariant()];
			spawner.transform.position = new Vector2(x, 32 - Scene.LevelHeight * LevelLayer.tileSize);
			spawner.Static = true;
			return spawner;
		}

		/// <summary>Sets a spawner's setting, as the editor's spawner fields do.</summary>
		static void Setting(Spawner spawner, string setting, object value) {
			var settings = (Dictionary<string, object>)typeof(Spawner).GetField("settings", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(spawner);
			settings[setting] = value;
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
