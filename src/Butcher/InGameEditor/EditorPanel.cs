using Butcher.Game.Level;
using UnityEngine;

namespace Butcher.InGameEditor {
	/// <summary>
	/// A panel of the in-game editor (tile maps, textures, spawns, waypoints). EditorManager activates the chosen one; while it is
	/// active its OnGUI draws the workspace overlays (DoEditorWorkspace), its window below the editor's menu bar (DoEditorWindow)
	/// and hands the events to HandleMouseEvents with the window's rectangle, so the panel acts only on clicks outside it.
	/// Changes are saved to UndoManager through SaveUndoOnMouseUp (when the mouse buttons are let go: one entry a stroke)
	/// and SaveUndoOnGUIEnd (at the end of the next GUI pass).
	/// </summary>
	public abstract class EditorPanel : MonoBehaviour {
		private const float windowWidth = 240f;
		private const float windowPadding = 6f;

		/// <summary>
		/// The level's tile map.
		/// </summary>
		protected tk2dTileMap level;

		private string undoOnMouseUp;
		private string undoOnGUIEnd;

		protected virtual void Start() {
			level = LevelManager.Instance.TileMap;
		}

		protected virtual void Update() {
			if (undoOnMouseUp != null && !Input.GetMouseButton(0) && !Input.GetMouseButton(1) && !Input.GetMouseButton(2)) {
				SaveUndo(ref undoOnMouseUp);
			}
		}

		private void OnGUI() {
			if (EditorManager.Instance == null || !EditorManager.Instance.IsEditorMode) {
				return;
			}
			GUI.skin = EditorManager.skin;

			float top = EditorManager.menuBarHeight;
			Rect window = new Rect(0f, top, windowWidth, Screen.height - top);

			DoEditorWorkspace();

			GUI.Box(window, ToString());
			GUILayout.BeginArea(new Rect(window.x + windowPadding, window.y + windowPadding,
				window.width - 2f * windowPadding, window.height - 2f * windowPadding));
			DoEditorWindow();
			GUILayout.EndArea();

			HandleMouseEvents(window);

			if (undoOnGUIEnd != null) {
				SaveUndo(ref undoOnGUIEnd);
			}
		}

		/// <summary>
		/// The panel's controls, laid out with GUILayout inside its window.
		/// </summary>
		protected abstract void DoEditorWindow();

		/// <summary>
		/// Drawing over the level (labels, markers), under the window.
		/// </summary>
		protected virtual void DoEditorWorkspace() {
		}

		/// <summary>
		/// The current GUI event; area is the panel's window on the screen.
		/// </summary>
		protected virtual void HandleMouseEvents(Rect area) {
		}

		protected void ShowModalMessage(string message) {
			EditorManager.Instance.ShowModalMessage(message);
		}

		/// <summary>
		/// Saves an undo entry of that name once no mouse button is held.
		/// </summary>
		protected void SaveUndoOnMouseUp(string changeName) {
			undoOnMouseUp = changeName;
		}

		/// <summary>
		/// Saves an undo entry of that name at the end of the next GUI pass.
		/// </summary>
		protected void SaveUndoOnGUIEnd(string changeName) {
			undoOnGUIEnd = changeName;
		}

		private static void SaveUndo(ref string changeName) {
			string name = changeName;
			changeName = null;
			UndoManager.SaveUndo(name);
		}
	}
}
