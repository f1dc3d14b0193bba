using Butcher.Game.Level;

/// <summary>
/// The first level, which the game intro starts (GameManager.StartGame("gate1")). The player comes in at the level's "player" spawner:
/// LevelAPI makes it itself in a level that is not a gate, and a gate's script asks for it. The level's exit door leads on (ExitDoor.nextLevel).
/// </summary>
public static class gate1_script {
	public static void Run(ScriptEnvironment.LevelAPI level, ScriptEnvironment.ScriptCallbacks callbacks) {
		level.PreparePlayerAtSpawner(level.spawners.Find("player"));
	}
}
