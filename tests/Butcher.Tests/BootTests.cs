/*
 * Builds the start scene and runs the game frame by frame, checking it through the screen print,
 * the GameManager's state and the save file. The tests cover three things: booting through the
 * intro to the main menu, pausing when focus is lost, and skipping the intro with a key. The pause
 * is static state, so a test that pauses the game resumes it before it ends.
 */
using System.IO;
using System.Reflection;
using Butcher.Game;
using FMOD.Studio;
using UnityEngine;
using Xunit;

namespace Butcher.Tests {
	public class BootTests : EngineTest {
		[Fact]
		public void GameBootsThroughTheIntroToTheMainMenuAndSavesOnQuit() {
			Start.Scene.Build();
			Frames(120);
			Assert.NotNull(GameManager.Instance.currentCutscene);
			Assert.DoesNotContain("text: ", Device.Print());

			Frames(800);
			string menu = Device.Print();
			Assert.Equal(GameState.MAIN_MENU, GameManager.Instance.State);
			// The "> " mark is the screen print's sign of the EventSystem's selected object, so
			// NEW GAME starts selected.
			Assert.Contains("text: > NEW GAME", menu);
			Assert.Contains("text: SETTINGS", menu);
			Assert.Contains("text: QUIT", menu);

			// The arrow is held for one frame and released for the next, so the selection moves
			// down exactly once.
			Input.SetKey(KeyCode.DownArrow, true);
			Frames(1);
			Input.SetKey(KeyCode.DownArrow, false);
			Frames(1);
			Assert.Contains("text: > LEVEL BROWSER", Device.Print());

			Host.Quit();
			Assert.True(File.Exists(Path.Combine(dataPath, "default-save.bin")));
		}

		[Fact]
		public void LosingFocusPausesTheGameAndRegainingItKeepsItsMusicPaused() {
			Start.Scene.Build();
			Frames(900);
			NewGame("HARDER");
			GameManager.Instance.SendMessage("OnApplicationFocus", false);
			Assert.True(GameManager.IsPaused);
			GameManager.Instance.SendMessage("OnApplicationFocus", true);
			Assert.True(GameManager.IsPaused);
			// The music's event instance sits in a private field, so reflection reads it to check
			// that the music follows the pause.
			var music = (EventInstance)typeof(MusicSystem).GetField("eventInstance", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MusicSystem.Instance);
			bool paused;
			music.getPaused(out paused);
			Assert.True(paused);

			// (GameManager's pause is static: resumed, as the next test needs it)
			Input.Click("RESUME");
			Frames(2);
			Assert.False(GameManager.IsPaused);
			music.getPaused(out paused);
			Assert.False(paused);
		}

		[Fact]
		public void TheIntroGivesWayToTheMenuWhenAKeyIsPressed() {
			Start.Scene.Build();
			Frames(60);
			// Sixty frames in, the intro is still running (it still is at 120 in the first test);
			// Escape ends it early.
			Input.SetKey(KeyCode.Escape, true);
			Frames(2);
			Input.SetKey(KeyCode.Escape, false);
			Frames(2);
			Assert.Equal(GameState.MAIN_MENU, GameManager.Instance.State);
		}
	}
}
