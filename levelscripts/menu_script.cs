using System;
using Butcher.Game;
using Butcher.Game.UI.Menu;
using Butcher.UI.Menu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityShared.Menu;

/// <summary>
/// The game menu, built on its SubMenu. ButcherMenuRunner runs this script when the menu wakes (onGenerateMenu: make the items once)
/// and each time the menu is shown (onShowMenu: the main menu, or the pause menu in a game, or the level browser after one of its levels).
/// </summary>
public static class menu_script {
	// The first page's items of the main menu and of the pause menu, one group shown at a time.
	private static GameObject[] mainItems;
	private static GameObject[] pauseItems;

	public static void Run(SubMenu menu, ButcherMenuRunner.ScriptCallbacks callbacks) {
		callbacks.onGenerateMenu = delegate {
			Generate(menu);
		};
		callbacks.onShowMenu = delegate(object data) {
			Show(menu, data as MenuData);
		};
	}

	private static void Generate(SubMenu menu) {
		GameManager game = GameManager.Instance;
		LevelBrowser browser = menu.GetComponentInChildren<LevelBrowser>(true);

		NewGame(menu, menu.AddSubMenu(null, "New game"));
		if (browser != null) {
			SetUpBrowser(menu, browser);
			menu.AddButton(null, "Level browser", new MenuCallback(delegate {
				OpenBrowser(menu, browser);
			}));
		}
		Settings(menu, menu.AddSubMenu(null, "Settings"));
		Controls(menu, menu.AddSubMenu(null, "Controls"));
		menu.AddButton(null, "Level editor", new MenuCallback(game.EditEmptyLevel));
		menu.AddButton(null, "Quit", new MenuCallback(Application.Quit));

		Transform root = menu.Root.transform;
		mainItems = new GameObject[root.childCount];
		for (int i = 0; i < mainItems.Length; i++) {
			mainItems[i] = root.GetChild(i).gameObject;
		}

		UIBehaviour resume = menu.AddButton(null, "Resume", new MenuCallback(Resume));
		UIBehaviour quitGame = menu.AddButton(null, "Main menu", new MenuCallback(delegate {
			game.State = GameState.MAIN_MENU;
		}));
		resume.transform.localPosition = mainItems[0].transform.localPosition;
		quitGame.transform.localPosition = mainItems[1].transform.localPosition;
		pauseItems = new GameObject[] { resume.gameObject, quitGame.gameObject };
	}

	private static void Show(SubMenu menu, MenuData data) {
		bool inGame = data != null && data.isInGame;
		for (int i = 0; i < mainItems.Length; i++) {
			mainItems[i].SetActive(!inGame);
		}
		for (int i = 0; i < pauseItems.Length; i++) {
			pauseItems[i].SetActive(inGame);
		}
		// Back on the first page resumes the game; in the main menu it does nothing.
		menu.SetAction("close", inGame ? new Action(Resume) : null);
		menu.Open(menu.Root);

		LevelBrowser browser = menu.GetComponentInChildren<LevelBrowser>(true);
		if (data != null && data.showLevelBrowser && browser != null) {
			OpenBrowser(menu, browser);
		}
	}

	// NEW GAME first asks for the story's difficulty: the button chosen sets it, then the game starts anew at it.
	private static void NewGame(SubMenu menu, UIBehaviour page) {
		Difficulty[] difficulties = { Difficulty.HARD, Difficulty.HARDER, Difficulty.THE_HARDEST, Difficulty.IMPOSSIBLE };
		string[] captions = { "Hard", "Harder", "The hardest", "Impossible" };
		for (int i = 0; i < difficulties.Length; i++) {
			Difficulty difficulty = difficulties[i];
			menu.AddButton(page, captions[i], new MenuCallback(delegate {
				SaveGame.saveData.storyDifficulty = difficulty;
				GameManager.Instance.ResetGame();
				GameManager.Instance.RunGameIntro();
			}));
		}
		menu.AddButton(page, "Back", new MenuCallback(menu.GetAction("back")));
	}

	private static void Resume() {
		GameManager.Instance.SetPaused(false);
	}

	// The scene's level browser becomes a page of the menu, with the hideouts and their levels; a level chosen starts at the story difficulty.
	private static void SetUpBrowser(SubMenu menu, LevelBrowser browser) {
		menu.AddPage(browser);
		browser.Initialize();
		browser.AddHideout(new LevelBrowser.HideoutConfig {
			key = "gate",
			name = "The Gate",
			levelNames = new string[] { "gate1", "gate2" },
			captions = new string[] { "Gate 1", "Gate 2" }
		});
		browser.onLevelChoose = delegate(string hideout, string level) {
			browser.StartLevel(SaveGame.saveData.storyDifficulty, hideout, level);
		};
	}

	private static void OpenBrowser(SubMenu menu, LevelBrowser browser) {
		browser.SetMode(LevelBrowser.Mode.MENU);
		menu.Open(browser);
		browser.PrepareSlide();
	}

	private static void Settings(SubMenu menu, UIBehaviour page) {
		menu.AddValue(page, "Sound volume", new NormalizedSetting(Config.audioVolume, 0.01f));
		menu.AddValue(page, "Music volume", new NormalizedSetting(Config.musicVolume, 0.01f));
		menu.AddValue(page, "Contrast", new NormalizedSetting(Config.contrast, 0.01f));
		menu.AddValue(page, "Resolution", new ResolutionSetting(Config.ApplyVideoSettings));
		menu.AddToggle(page, "Windowed", new BoolSetting(Config.windowed));
		menu.AddToggle(page, "CRT effect", new BoolSetting(Config.crtEffect));
		menu.AddToggle(page, "Blood decals", new BoolSetting(Config.visualDecals));
		menu.AddToggle(page, "Switch to new weapon", new BoolSetting(Config.switchToNewWeapon));
		menu.AddToggle(page, "Switch weapon on no ammo", new BoolSetting(Config.autoSwitchWeaponsOnNoAmmo));
		menu.AddToggle(page, "Mouse wheel changes weapon", new BoolSetting(Config.wheelForWeaponChange));
		menu.AddToggle(page, "Gamepad mode", new BoolSetting(Config.gamepadMode));
		menu.AddToggle(page, "Debug info", new BoolSetting(Config.debugInfo));
		menu.AddButton(page, "Back", new MenuCallback(menu.GetAction("back")));
	}

	private static void Controls(SubMenu menu, UIBehaviour page) {
		menu.AddValue(page, "Walk left", new KeySetting(Config.playerWalkLeft, "Walk left"));
		menu.AddValue(page, "Walk right", new KeySetting(Config.playerWalkRight, "Walk right"));
		menu.AddValue(page, "Jump", new KeySetting(Config.playerJump, "Jump"));
		menu.AddValue(page, "Jump off", new KeySetting(Config.playerJumpOff, "Jump off"));
		menu.AddValue(page, "Next weapon", new KeySetting(Config.playerNextWeapon, "Next weapon"));
		menu.AddValue(page, "Previous weapon", new KeySetting(Config.playerPrevWeapon, "Previous weapon"));
		menu.AddValue(page, "Fire", new KeySetting(Config.playerFire, "Fire"));
		menu.AddValue(page, "Melee", new KeySetting(Config.playerMelee, "Melee"));
		menu.AddValue(page, "Interact", new KeySetting(Config.playerInteract, "Interact"));
		menu.AddValue(page, "Suicide", new KeySetting(Config.playerSuicide, "Suicide"));
		menu.AddButton(page, "Back", new MenuCallback(menu.GetAction("back")));
	}
}
