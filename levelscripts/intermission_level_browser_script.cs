using System;
using Butcher.Game.UI.Menu;
using UnityShared.Menu;

/// <summary>
/// Between two levels of the story GameManager shows the level browser with the next level blinking: this hands it the menu's
/// level browser (made a page of the menu by menu_script), opened as the menu's page on screen.
/// </summary>
public static class intermission_level_browser_script {
	public static void Run(Action<LevelBrowser> showBrowser) {
		SubMenu menu = GameMenu.MainMenu;
		LevelBrowser browser = menu.GetComponentInChildren<LevelBrowser>(true);
		menu.Open(menu.AddPage(browser));
		showBrowser(browser);
	}
}
