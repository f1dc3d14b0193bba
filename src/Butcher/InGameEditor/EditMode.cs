namespace Butcher.InGameEditor {
	/// <summary>
	/// A mode of an editor panel: compared by reference, shown in the mode drop-down by its name.
	/// </summary>
	public class EditMode {
		private string name;

		public EditMode(string name) {
			this.name = name;
		}

		public override string ToString() {
			return name;
		}
	}
}

// Named by `using` in GameManager; no type of the game lives there.
namespace Butcher.Game.Editor { }
