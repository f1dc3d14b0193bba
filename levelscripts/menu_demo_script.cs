using Butcher.Game.Level;

/// <summary>
/// The level behind the main menu (menu_demo), run by LevelManager.RunDemo as a gate: no player is made. Its plainest form:
/// the level as loaded plays on by itself, nothing scripted.
/// </summary>
public static class menu_demo_script {
	public static void Run(ScriptEnvironment.LevelAPI level, ScriptEnvironment.ScriptCallbacks callbacks) {
	}
}
