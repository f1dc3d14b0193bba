using System;
using System.IO;
using Butcher.Game;
using Butcher.Game.Actors;
using Butcher.Game.Level;
using UnityEngine;
using Xunit;

namespace Butcher.Tests {
	public class SaveGameTests : EngineTest {
		static readonly Guid skull = new Guid("0b7c1b5e-5a55-4f0e-9d7e-1f6a8f0c2a11");
		/// <summary>
		/// A second skull lets the count after Reset show that all skulls are kept, not just one.
		/// </summary>
		static readonly Guid otherSkull = new Guid("6d1e2f3a-8b9c-4d0e-a1b2-c3d4e5f60718");

		readonly string savePath;

		public SaveGameTests() {
			savePath = Path.Combine(Application.persistentDataPath, "default-save.bin");
			// SaveGame is static: start each test in the game's own context, loaded from the (empty) new data folder.
			SaveGame.SetSaveContext(SaveContextMode.DEFAULT);
			SaveGame.Load();
		}

		// A fresh start of the game: what is in memory is gone, the file is read again.
		static XMLSaveData Restart() {
			// Memory is replaced before Load, so every later assert can only pass on what was read
			// from the file.
			SaveGame.saveData = new XMLSaveData();
			SaveGame.Load();
			return SaveGame.saveData;
		}

		[Fact]
		public void ProgressIsWrittenAndReadBackAfterARestart() {
			XMLSaveData data = SaveGame.saveData;
			data.currentLevel = "gate2";
			data.currentHideout = "hideout1";
			data.storyDifficulty = Difficulty.THE_HARDEST;
			data.totalGameTime = 123456;
			data.CompleteHideout("hideout1");
			data.EnableHideout("hideout2");
			data.TakeSkull(skull);
			LevelStats stats = data.GetLevelStats("gate1");
			stats.completed = true;
			stats.kills = 42;
			stats.secrets = 2;
			stats.maxSecrets = 3;
			stats.playerItems = new ActorItemsDataSet {
				inventoryItems = new[] { 5, 0, 7 },
				weapons = new[] { WeaponName.CHAINSAW, WeaponName.SHOTGUN },
				usedWeapon = WeaponName.SHOTGUN
			};
			SaveGame.Save();

			Assert.True(File.Exists(savePath));
			// The level name must not appear as readable text anywhere in the save file.
			Assert.DoesNotContain("gate2", File.ReadAllText(savePath));

			data = Restart();
			Assert.Equal("gate2", data.currentLevel);
			Assert.Equal("hideout1", data.currentHideout);
			Assert.Equal(Difficulty.THE_HARDEST, data.storyDifficulty);
			Assert.Equal(123456, data.totalGameTime);
			Assert.True(data.IsHideoutCompleted("hideout1"));
			Assert.False(data.IsHideoutCompleted("hideout2"));
			Assert.True(data.IsHideoutEnabled("hideout2"));
			Assert.True(data.IsSkullTaken(skull));
			Assert.Equal(1, data.GetSkullsAmount());
			stats = data.GetLevelStats("gate1");
			Assert.True(stats.completed);
			Assert.Equal(42, stats.kills);
			Assert.Equal(2, stats.secrets);
			Assert.Equal(3, stats.maxSecrets);
			Assert.Equal(new[] { 5, 0, 7 }, stats.playerItems.inventoryItems);
			Assert.Equal(new[] { WeaponName.CHAINSAW, WeaponName.SHOTGUN }, stats.playerItems.weapons);
			Assert.Equal(WeaponName.SHOTGUN, stats.playerItems.usedWeapon);

		}

		[Fact]
		public void TheQuitSaveWritesFromEveryContextButTheEditorAndBrowserCopiesAreNotSaved() {
			// the main menu and the quit set LIVE: Save writes in it
			SaveGame.SetSaveContext(SaveContextMode.LIVE);
			SaveGame.saveData.EnableHideout("hideout1");
			SaveGame.saveData.GetLevelStats("gate1").maxSecrets = 3;
			SaveGame.Save();
			Assert.True(Restart().IsHideoutEnabled("hideout1"));
			byte[] saved = File.ReadAllBytes(savePath);

			// the editor plays on a copy read from the file: Save does not write it
			SaveGame.SetSaveContext(SaveContextMode.EDITOR);
			Assert.True(SaveGame.saveData.IsHideoutEnabled("hideout1"));
			SaveGame.saveData.CompleteHideout("hideout1");
			SaveGame.Save();
			// A byte-for-byte match shows that Save in the editor context did not touch the file
			// at all.
			Assert.Equal(saved, File.ReadAllBytes(savePath));
			// quitting from the editor (GameManager.OnApplicationQuit): the copy is dropped, the quit save writes
			SaveGame.SetSaveContext(SaveContextMode.LIVE);
			// Leaving the editor with LIVE reports DEFAULT afterwards, and the data comes from the
			// file again, so the completed hideout is gone.
			Assert.Equal(SaveContextMode.DEFAULT, SaveGame.GetContextMode());
			Assert.False(SaveGame.saveData.IsHideoutCompleted("hideout1"));
			SaveGame.saveData.currentLevel = "gate2";
			SaveGame.Save();
			Assert.Equal("gate2", Restart().currentLevel);

			// the level browser (LevelBrowser.StartLevel): its copy is not saved either; on the way back
			// the skulls found there and their level's secrets are kept and written, its difficulty and hideout are not
			SaveGame.SetSaveContext(SaveContextMode.LEVEL_BROWSER);
			SaveGame.saveData.storyDifficulty = Difficulty.IMPOSSIBLE;
			SaveGame.saveData.currentHideout = "hideout3";
			SaveGame.saveData.TakeSkull(skull);
			SaveGame.saveData.GetLevelStats("gate1").secrets = 1;
			// Taken again because the quit save above changed the file.
			saved = File.ReadAllBytes(savePath);
			SaveGame.Save();
			Assert.Equal(saved, File.ReadAllBytes(savePath));
			SaveGame.SetSaveContext(SaveContextMode.LIVE);
			XMLSaveData data = Restart();
			Assert.True(data.IsSkullTaken(skull));
			Assert.Equal(1, data.GetLevelStats("gate1").secrets);
			// HARDER is the story difficulty of a fresh save, so the browser's IMPOSSIBLE was not
			// carried back.
			Assert.Equal(Difficulty.HARDER, data.storyDifficulty);
			// No hideout was ever saved in this test, so the empty value shows that the browser's
			// hideout3 was dropped.
			Assert.Equal(string.Empty, data.currentHideout);
			Assert.Equal("gate2", data.currentLevel);
		}

		[Fact]
		public void ANewGameClearsTheStoryButKeepsSkullsAndOtherLevels() {
			XMLSaveData data = SaveGame.saveData;
			data.currentLevel = "gate3";
			data.currentHideout = "hideout2";
			data.gameTime = 5000;
			data.CompleteHideout("hideout1");
			data.EnableHideout("hideout2");
			data.TakeSkull(skull);
			data.TakeSkull(otherSkull);
			data.GetLevelStats("gate1").kills = 10;
			data.GetLevelStats("gate2").kills = 20;
			SaveGame.Save();

			// Reset writes the file itself: no Save follows before the file is read again.
			SaveGame.Reset();
			data = Restart();
			Assert.Equal(string.Empty, data.currentLevel);
			Assert.Equal(string.Empty, data.currentHideout);
			Assert.Equal(0, data.gameTime);
			Assert.False(data.IsHideoutCompleted("hideout1"));
			Assert.False(data.IsHideoutEnabled("hideout2"));
			Assert.Equal(2, data.GetSkullsAmount());
			Assert.Equal(0, data.GetLevelStats("gate1").kills);
			Assert.Equal(20, data.GetLevelStats("gate2").kills);
		}

		[Fact]
		public void ABrokenSaveFileStartsAFreshGameAndIsKeptAsABackup() {
			// These bytes are not a readable save.
			File.WriteAllBytes(savePath, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 });
			XMLSaveData data = Restart();
			Assert.NotNull(data);
			Assert.Equal(0, data.GetSkullsAmount());
			Assert.Equal(Difficulty.HARDER, data.storyDifficulty);
			// The backup keeps the save file name with a suffix and ".bak". Exactly one is
			// expected because each test starts from an empty data folder.
			string[] backups = Directory.GetFiles(Application.persistentDataPath, "default-save.bin_*.bak");
			Assert.Single(backups);
			Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 }, File.ReadAllBytes(backups[0]));

			// the fresh game saves over the broken file
			data.EnableHideout("hideout1");
			SaveGame.Save();
			Assert.True(Restart().IsHideoutEnabled("hideout1"));
		}
	}
}
