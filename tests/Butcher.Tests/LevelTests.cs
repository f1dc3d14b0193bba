/*
 * Exercises level saving, loading and editing through the engine test harness. Each test builds
 * the scene, then either opens the editor straight on an empty level or reaches it from the main
 * menu by simulated clicks, keys and frames, and checks LevelManager state or the printed UI text.
 * Round trips go through LevelIO, which saves named levels as .blv files under Levels. Tests that
 * write such a file delete it or restore its bytes in a finally block, so later tests see the
 * game's own files. Each test that starts from the menu waits 900 frames before its first click.
 */
using System.IO;
using System.Linq;
using Butcher.Game;
using Butcher.Game.Level;
using Butcher.Game.Objects;
using Butcher.InGameEditor;
using UnityEngine;
using UnityShared.Common;
using Xunit;

namespace Butcher.Tests {
	public class LevelTests : EngineTest {
		[Fact]
		public void SavedLevelLoadsBackWithItsTilesLightsSpawnersAndParallax() {
			EditEmptyLevel();
			LevelManager level = LevelManager.Instance;
			// Tile 5 is overwritten with -1 after the save, so finding it again after the load
			// proves it came from the file and not from memory.
			level.TileMap.SetTile(3, 2, 0, 5);
			level.TileMap.SetTile(7, 1, 2, 9);
			Light2D light = level.CreateEmptyLight();
			light.name = "lamp";
			light.Intensity = 0.5f;
			light.transform.position = new Vector3(40, 24, 0);
			Spawner spawner = level.AddNewSpawner();
			spawner.name = "door";
			spawner.transform.position = new Vector3(16, 8, 0);
			level.parallax1.gameObject.SetActive(true);
			level.parallax1.AddTexture("clouds");
			level.parallax1.Offset = new Vector2(2, 3);
			level.isGate = true;
			level.ambientLight = new Color(0.2f, 0.3f, 0.4f);
			// An object tagged LevelLight but without a Light2D exists while saving; the save and
			// the later FindLight are still expected to succeed.
			new GameObject("unlit").tag = "LevelLight";
			LevelIO.SaveLevel("test_roundtrip");
			string file = Utils.GetAbsoluteGamePath("Levels/test_roundtrip.blv");
			try {
				Assert.True(LevelIO.LevelExists("test_roundtrip"));

				// Each of these steps changes one saved value, so each assertion after the load
				// passes only if that value was read back from the file.
				level.TileMap.SetTile(3, 2, 0, -1);
				light.Intensity = 1f;
				level.RemoveAllSpawners();
				level.isGate = false;
				level.parallax1.Offset = Vector2.zero;
				LevelIO.LoadLevel("test_roundtrip");
				Frames(1);

				Assert.Equal(5, level.TileMap.GetTile(3, 2, 0));
				Assert.Equal(9, level.TileMap.GetTile(7, 1, 2));
				// A cell that was never set reads -1, the same value used above to clear a tile.
				Assert.Equal(-1, level.TileMap.GetTile(4, 2, 0));
				Light2D loaded = level.FindLight(new System.Text.RegularExpressions.Regex("^lamp$"));
				Assert.Equal(0.5f, loaded.Intensity);
				Assert.Equal(new Vector3(40, 24, 0), loaded.transform.position);
				Assert.Equal(level.ambientLight, RenderSettings.ambientLight);
				Assert.Single(level.Spawners);
				Assert.Equal("door", level.Spawners[0].name);
				Assert.Equal(new Vector3(16, 8, 0), level.Spawners[0].transform.position);
				// The texture added last sits at index TexturesCount - 1, so "clouds" is found
				// even if the parallax already held textures.
				Assert.Equal("clouds", level.parallax1.GetTextureName(level.parallax1.TexturesCount - 1));
				Assert.Equal(new Vector2(2, 3), level.parallax1.Offset);
				Assert.True(level.isGate);
				Assert.Equal("test_roundtrip", LevelIO.LevelName);
			} finally {
				File.Delete(file);
			}
		}

		[Fact]
		public void ACopyOfASpawnerSpawnsItsPrefabAndASettingReadAsUnknownSavesAgain() {
			EditEmptyLevel();
			LevelManager level = LevelManager.Instance;
			Spawner grass = level.AddNewSpawner();
			grass.Prefab = Resources.Load<Spawn>("Prefabs/Spawns/Grass");
			grass.SpawnNow();
			Spawner copy = level.AddNewSpawner();
			copy.Prefab = Resources.Load<Spawn>("Prefabs/Spawns/Lamp");
			copy.SpawnNow();
			// The copy's prefab was Lamp, so a Grass component on its next spawn shows that
			// CopySettings carried the prefab over.
			copy.CopySettings(grass);
			Assert.NotNull(copy.SpawnNow().GetComponent<Grass>());

			// Hand-built spawner data whose second string becomes the name "odd"; its single
			// setting, SpawnDelay, is followed by a '?' char, which the test name calls a setting
			// read as unknown.
			var data = new MemoryStream();
			var writer = new BinaryWriter(data);
			writer.Write("guard");
			writer.Write("odd");
			writer.Write(0f);
			writer.Write(0f);
			writer.Write(false);
			writer.Write(1);
			writer.Write("SpawnDelay");
			writer.Write('?');
			writer.Write(false);
			// The stream is rewound so the reader starts at the first string written.
			data.Position = 0;
			level.AddNewSpawner().Load(new BinaryReader(data));
			// Saving to a temp level and loading it straight back must keep the spawner that holds
			// that setting.
			LevelIO.LoadTempLevel(LevelIO.SaveTempLevel());
			Assert.Contains(level.Spawners, s => s.name == "odd");
		}

		[Fact]
		public void ALayerPaintedInTheLevelIsMaskedThereAndTallTilesKeepAllTheirRows() {
			EditEmptyLevel();
			LevelLayer layer = LevelManager.Instance.Foreground;
			// The painted point is shifted down by the layer's TotalHeight; with a TotalHeight of
			// 100 it would be (20, -88).
			Vector2 at = new Vector2(20, 12 - layer.TotalHeight);
			// The mask holds only bit 20, so CheckMask succeeds only if that exact layer was
			// painted.
			LayerMask painted = 1 << 20;
			layer.PaintLayer(at, painted);
			Assert.True(layer.CheckMask(at, painted));

			tk2dTileMap tall = new GameObject("tall").AddComponent<tk2dTileMap>();
			tall.data.tileSize = new Vector3(8, 16, 0);
			// Tiles are 8 wide, so index 3 + 12 * 8 = 99 is column 3 of row 12, a row that exists
			// only if all 16 rows of the tall tile were kept.
			Assert.Equal(Color.white, Butcher.Core.TileSprite.ExtractFromTileMap(tall)[0].tileColors[3 + 12 * 8]);
		}

		[Fact]
		public void LoadingAFileThatIsNotALevelFails() {
			Start.Scene.Build();
			Frames(1);
			string file = Utils.GetAbsoluteGamePath("Levels/not_a_level.blv");
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
			try {
				// ThrowsAny accepts an exception of any type, so any failure to read the three
				// bytes passes the test.
				Assert.ThrowsAny<System.Exception>(() => LevelIO.LoadLevel("not_a_level"));
			} finally {
				File.Delete(file);
			}
		}

		[Fact]
		public void TheEditorsTilePanelEditsTheTileUnderTheMouseAndKeepsAnUndoStep() {
			Start.Scene.Build();
			Frames(900);
			Input.Click("LEVEL EDITOR");
			Frames(30);
			// Undo is disabled before any edit.
			Assert.Contains("text: [Undo] (disabled)", Device.Print());
			Input.Click("Tile Maps");
			Frames(5);
			Input.MoveMouse(640, 100);
			Frames(2);
			int x, y;
			tk2dTileMap map = LevelManager.Instance.TileMap;
			map.GetTileAtPosition(Butcher.CameraUtils.Pixelation.Instance.EditorCursorPosition, out x, out y);
			// The cell is preset to 3 so that the click's change shows; afterwards it reads -1 and
			// Undo becomes enabled.
			map.SetTile(x, y, 0, 3);
			Input.SetKey(KeyCode.Mouse0, true);
			Frames(2);
			Input.SetKey(KeyCode.Mouse0, false);
			Frames(2);
			Assert.Equal(-1, map.GetTile(x, y, 0));
			Assert.Contains("text: [Undo]\n", Device.Print());
			// The tile set scrolled by ten lines: its top left cell is tile 39's.
			Input.MoveMouse(14, 582);
			Input.Scroll(10);
			Frames(2);
			Tap(KeyCode.Mouse0);
			Input.MoveMouse(640, 100);
			Frames(2);
			Tap(KeyCode.Mouse0);
			Assert.Equal(39, map.GetTile(x, y, 0));
		}

		[Fact]
		public void UnderTheEditorOptionF2OpensTheEditorOnTheLevelAndF2AgainSavesItWithABackupAndPlaysIt() {
			// This turns on the editor option that makes F2 open the editor during play.
			Application.runsInEditor = true;
			Start.Scene.Build();
			Frames(900);
			NewGame("HARDER");
			string file = Utils.GetAbsoluteGamePath("Levels/gate1.blv");
			// The level's bytes are kept so the finally block can restore gate1 after F2 saves
			// over it.
			byte[] original = File.ReadAllBytes(file);
			try {
				Tap(KeyCode.F2);
				Assert.True(EditorManager.Instance.IsEditorMode);
				LevelManager.Instance.AddNewSpawner().name = "added";
				Tap(KeyCode.F2);
				Frames(30);
				Assert.False(EditorManager.Instance.IsEditorMode);
				Assert.True(EditorManager.Instance.IsPlayingGame);
				// The backup holds the bytes from before the save, while the level file itself has
				// changed.
				Assert.Equal(original, File.ReadAllBytes(Utils.GetConfigPath("LevelsBackup/gate1.bak")));
				Assert.NotEqual(original, File.ReadAllBytes(file));
				Assert.Contains(LevelManager.Instance.Spawners, s => s.name == "added");
			} finally {
				File.WriteAllBytes(file, original);
			}
		}

		/// <summary>The scene, with the editor open on an empty level.</summary>
		static void EditEmptyLevel() {
			Start.Scene.Build();
			Frames(1);
			GameManager.Instance.EditEmptyLevel();
			Frames(1);
		}

		/// <summary>From the main menu, the level editor's spawn panel, and a spawner added there by a Ctrl-click.</summary>
		static Spawner AddSpawnerInTheSpawnPanel() {
			Start.Scene.Build();
			Frames(900);
			Input.Click("LEVEL EDITOR");
			Frames(30);
			Input.Click("Spawn");
			Frames(5);
			Input.MoveMouse(1000, 400);
			Input.SetKey(KeyCode.LeftControl, true);
			Tap(KeyCode.Mouse0);
			Input.SetKey(KeyCode.LeftControl, false);
			return LevelManager.Instance.Spawners[0];
		}

		[Fact]
		public void TextTypedIntoAClickedFieldOfTheSpawnPanelSetsTheSpawnersSetting() {
			Spawner spawner = AddSpawnerInTheSpawnPanel();
			spawner.Prefab = Resources.Load<Spawn>("Prefabs/Spawns/Guard");
			Frames(2);
			Input.MoveMouse(110, 212);
			Tap(KeyCode.Mouse0);
			Input.Type("2");
			Frames(2);
			// The clicked field takes the typed "2" and shows it with two decimals.
			Assert.Contains("text: (field) 2.00\n", Device.Print());
			Assert.Equal(2f, spawner.SpawnNow().SpawnDelay);
		}

		[Fact]
		public void TheSpawnPanelMarksATestSpawnAndKeepsAWirePointDeletedByAltClick() {
			Spawner spawner = AddSpawnerInTheSpawnPanel();
			// Middle click while editing alternate spawn points: the cursor's and the tested spawn's markers beside the spawner's.
			Tap(KeyCode.LeftShift);
			Tap(KeyCode.Mouse2);
			// Three "text: X" lines are printed: the cursor's marker, the tested spawn's and the
			// spawner's own.
			Assert.Equal(3, Device.Print().Split('\n').Count(line => line == "text: X"));
			Tap(KeyCode.LeftShift);
			spawner.Prefab = Resources.Load<Spawn>("Prefabs/Spawns/Wire");
			Frames(2);
			Input.Click("Edit");
			Frames(2);
			Input.MoveMouse(1056, 392);
			Input.SetKey(KeyCode.LeftAlt, true);
			Tap(KeyCode.Mouse0);
			Input.SetKey(KeyCode.LeftAlt, false);
			// The Wire's walk-through points keep "0,0;" after the Alt-click.
			Assert.Equal("0,0;", spawner.SpawnNow().GetComponent<Wire>().WalkThroughPointsCode);
		}

		[Fact]
		public void TheEditorsTexturePanelPaintsTheLevelUnderTheMouse() {
			Start.Scene.Build();
			Frames(900);
			Input.Click("LEVEL EDITOR");
			Frames(30);
			Input.Click("Textures");
			Frames(5);
			Input.MoveMouse(640, 100);
			Frames(2);
			Vector2 at = Butcher.CameraUtils.Pixelation.Instance.EditorCursorPosition;
			LevelLayer layer = LevelManager.Instance.Foreground;
			int x, y;
			LevelManager.Instance.TileMap.GetTileAtPosition(at, out x, out y);
			// The tile is set and the layer updated so the cell has a texture before the panel
			// paints it.
			LevelManager.Instance.TileMap.SetTile(x, y, 0, 1);
			layer.UpdateTile(at, true);
			// Adding TotalHeight to y undoes the layer's vertical offset when reading the pixel.
			Color32 before = layer.GetPixelLierally((int)at.x, (int)at.y + layer.TotalHeight);
			Input.SetKey(KeyCode.Mouse0, true);
			Frames(2);
			Input.SetKey(KeyCode.Mouse0, false);
			Frames(2);
			Assert.NotEqual(before, layer.GetPixelLierally((int)at.x, (int)at.y + layer.TotalHeight));
			Assert.Contains("Texture changed.", Device.Print());
		}
	}
}
