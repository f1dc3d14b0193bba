using Butcher.Core;
using Butcher.Game;
using Butcher.Game.Level;
using Butcher.Game.Objects;

/// <summary>
/// The story's last level. The player comes in at its "player" spawner (LevelAPI makes it: the level is not a gate); when he reaches the
/// level's end, the trigger "end" there turns ON and the outro credits run (GameManager.RunOutro), which end in the main menu.
/// </summary>
public static class gate2_script {
	public static void Run(ScriptEnvironment.LevelAPI level, ScriptEnvironment.ScriptCallbacks callbacks) {
		level.objects.Find<EventObject>("end").On("change_state", delegate(EventObject sender, object state) {
			if ((CircuitSignal)state == CircuitSignal.ON) {
				GameManager.Instance.RunOutro();
			}
		});
	}
}
