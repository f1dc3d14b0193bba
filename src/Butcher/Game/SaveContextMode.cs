namespace Butcher.Game {
	/// <summary>
	/// Where SaveGame.saveData comes from and whether SaveGame.Save may write it.
	/// LIVE, the context of the running game (set on entering the main menu, on leaving the editor and on quitting),
	/// is the same value as DEFAULT, the one Save writes in: progress and the quit save reach the file.
	/// EDITOR and LEVEL_BROWSER work on a copy that is not saved.
	/// </summary>
	public enum SaveContextMode {
		DEFAULT = 0,
		LIVE = DEFAULT,
		EDITOR = 1,
		LEVEL_BROWSER = 2
	}
}
