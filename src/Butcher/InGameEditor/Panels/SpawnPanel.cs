/*
 * An in-game editor panel for placing, moving and deleting level spawners and the alternate spawn
 * points attached to each one. HandleMouseEvents turns clicks and drags into actions according to
 * the current mode. Update switches the mode to add while Ctrl is held, to remove while Alt is
 * held, and back to move once both are released. The static selected spawner and
 * alternatePointSelected index are shared by the workspace drawing, the side window and the mouse
 * handlers. The filter text decides which spawners are drawn and put into editor mode. Mouse edits
 * request an undo save directly, while changes from the spawner's own editor are merged into one
 * save two seconds after the last one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityShared.Common;

namespace Butcher.InGameEditor.Panels
{
	public class SpawnPanel : EditorPanel
	{
		/// <summary>
		/// Identifies the mode drop-down to CommonGUI.DropDown.
		/// </summary>
		static int editModeID = CommonGUI.GetNextContentID();
		static EditMode moveSpawnPoint = new EditMode("Move spawn point");
		static EditMode addSpawnPoint = new EditMode("Add spawn point (Ctrl)");
		static EditMode removeSpawnPoint = new EditMode("Remove spawn point (Alt)");

		/// <summary>
		/// Static, so the selection is shared by every instance of the panel and survives disabling
		/// and re-enabling it.
		/// </summary>
		static Game.Level.Spawner selected = null;
		/// <summary>
		/// -1 means the spawner itself is picked; any other value is an index into
		/// selected.alternateSpawnPoints.
		/// </summary>
		static int alternatePointSelected = -1;
		static string filter = string.Empty;

		/// <summary>
		/// The spawners drawn in the workspace, rebuilt by ApplyFilter from the level's spawner
		/// list.
		/// </summary>
		private List<Game.Level.Spawner> filteredSpawners = new List<Game.Level.Spawner>();

		public bool showLabels = true;
		public bool showMarkers = true;
		private bool alternateSpawnPointsEdit = false;
		public bool showAllGizmos = false;
		public int grid = 4;

		string lastName = "New spawner";
		EditMode mode = moveSpawnPoint;
		/// <summary>
		/// Whether Ctrl or Alt was held on the previous Update, so releasing them resets the mode
		/// to move once and does not override a mode picked in the drop-down.
		/// </summary>
		bool modifierMode;
		/// <summary>
		/// Loaded once in Awake and handed to each spawner's DrawEditor.
		/// </summary>
		Game.Level.Spawn[] prefabs = null;
		/// <summary>
		/// The pending delayed undo save; it is restarted on each editor change and stopped by
		/// SaveUndo.
		/// </summary>
		private Coroutine undoSaveCoroutine;
		/// <summary>
		/// The unsnapped world position built up during a drag, so small mouse moves add up until
		/// they cross a grid step.
		/// </summary>
		private Vector2 dragAmount;
		/// <summary>
		/// Stored in pairs: the cursor position at an even index, followed by the spawn result
		/// TestSpawn returned for it.
		/// </summary>
		private List<Vector2> testSpawnPoints = new List<Vector2>();

		static EditMode[] modes =
		{
			moveSpawnPoint,
			addSpawnPoint,
			removeSpawnPoint,
		};

		public override string ToString()
		{
			return "Spawn";
		}

		void OnEnable()
		{
			// Closes any open spawner editor so the panel starts with its own workspace and
			// window.
			Game.Level.Spawner.currentEditor = null;
			Game.Level.LevelManager.Instance.SetSpawnersEditMode(true);
			ApplyFilter();
		}

		void OnUndoLoad()
		{
			ApplyFilter();
		}

		void OnDestroy()
		{
			Game.Level.LevelManager.Instance.SetSpawnersEditMode(false);
		}

		void OnDisable()
		{
			Game.Level.LevelManager.Instance.SetSpawnersEditMode(false);
			testSpawnPoints.Clear();
		}

		protected override void DoEditorWorkspace()
		{	
			// While a spawner's own editor is open, it takes over the workspace drawing.
			if (Game.Level.Spawner.currentEditor != null)
			{
				Game.Level.Spawner.currentEditor.DrawGizmos();
			}
			else if (alternateSpawnPointsEdit)
			{
				AlternateSpawnPointsWorkspace();
			}
			else
			{
				SpawnEditWorkspace();
			}
		}

		private void AlternateSpawnPointsWorkspace()
		{
			if (selected != null)
			{
				DrawSpawner(selected);
				var color = GUI.color;
				GUI.color = new Color(0f, 1f, 0f, 0.25f);
				Vector2 target = CameraUtils.Pixelation.Instance.GameWorldToScreen(selected.transform.position);
				// The box side is twice maxAlternativeSpawnDistance in world units, scaled to
				// screen pixels; for a distance of 16 and a scale of 3 it is a 96-pixel square
				// centred on the spawner.
				var safeZone = Game.Level.Spawner.maxAlternativeSpawnDistance * Vector2.one * 2f * CameraUtils.Pixelation.Instance.Scale;
				GUI.Box(new Rect(target - safeZone*0.5f, safeZone), string.Empty);
				GUI.color = Color.green;
				for (int i = 0; i < selected.alternateSpawnPoints.Count; i++)
				{
					Vector2 position = CameraUtils.Pixelation.Instance.GameWorldToScreen(selected.alternateSpawnPoints[i]);
					DrawPoint(position);
				}
				GUI.color = color;
			}
			var testColor = GUI.color;
			// Steps by two because each test adds a pair: the red mark is the cursor and the
			// magenta mark is the spawn result.
			for (int i = 0; i < testSpawnPoints.Count; i += 2)
			{
				GUI.color = Color.red;
				DrawPoint(CameraUtils.Pixelation.Instance.GameWorldToScreen(testSpawnPoints[i]));
				GUI.color = Color.magenta;
				DrawPoint(CameraUtils.Pixelation.Instance.GameWorldToScreen(testSpawnPoints[i + 1]));
			}
			GUI.color = testColor;
		}

		private void SpawnEditWorkspace()
		{
			for (int i = 0; i < filteredSpawners.Count; i++)
			{
				var spawner = filteredSpawners[i];
				if (spawner == null) continue;
				DrawSpawner(spawner);
			}
		}

		private void DrawSpawner(Game.Level.Spawner spawner)
		{
			Vector2 position = CameraUtils.Pixelation.Instance.GameWorldToScreen(spawner.transform.position);

			if (showAllGizmos || selected == spawner) spawner.DrawGizmo();

			var color = GUI.color;
			Color c = color;
			if (spawner.alternateSpawnPoints.Count > 0)
			{
				c = Color.yellow;
			}
			if (selected == spawner)
			{
				c = CommonGUI.GenerateSelected(c);
			}
			GUI.color = c;
			// In alternate-point editing, the label and marker are drawn whatever the toggles say,
			// so the selected spawner stays visible.
			if (showLabels || alternateSpawnPointsEdit) GUI.Label(new Rect(position.x, position.y, 200f, 30f), spawner.name);
			if (showMarkers || alternateSpawnPointsEdit) DrawPoint(position);
			GUI.color = color;
		}

		private static void DrawPoint(Vector2 pos)
		{
			var style = new GUIStyle(GUI.skin.label);
			style.alignment = TextAnchor.MiddleCenter;
			GUI.Label(new Rect(pos.x - 15f, pos.y - 15f, 30f, 30f), "X", style);
		}

		protected override void DoEditorWindow()
		{
			// While a spawner's editor is open, the window shows only that editor.
			if (selected != null && Game.Level.Spawner.currentEditor != null)
			{
				DrawSpawner();
				return;
			}
			GUILayout.Label("CTRL - Create spawn point");
			GUILayout.Label("ALT - Delete spawn point");
			GUI.enabled = (selected != null);
			// The toggle is forced off when nothing is selected, even if it was set before.
			alternateSpawnPointsEdit = GUILayout.Toggle(alternateSpawnPointsEdit, "edit alternate spawn points (SHIFT)") && selected != null;
			GUI.enabled = true;
			GUILayout.Space(10f);
			GUILayout.Label("Mode");
			mode = CommonGUI.DropDown(editModeID, modes, mode);
			GUILayout.Space(10f);

			GUILayout.Label("Grid");
			// The cast truncates the slider value to a whole grid step.
			grid = (int)CommonGUI.NumberSliderField(grid, 1f, 8f);
			GUILayout.Space(10f);

			if (alternateSpawnPointsEdit)
			{
				GUILayout.Label("MMB - Test spawn point (mouse position is player position)");
			}
			else
			{
				// Leaving alternate-point editing drops the point selection, so the next drag
				// moves the spawner itself.
				alternatePointSelected = -1;
				SpawnerMenu();
			}
		}

		private void SpawnerMenu()
		{
			showLabels = GUILayout.Toggle(showLabels, "Show labels");
			showMarkers = GUILayout.Toggle(showMarkers, "Show markers");
			showAllGizmos = GUILayout.Toggle(showAllGizmos, "Show all gizmos");
			GUILayout.Space(10f);
			GUILayout.Label("Filter spawners:");
			var filt = GUILayout.TextField(filter);
			// Each edit cancels the pending filter and schedules it again, so it runs only once
			// typing has paused for one second.
			if (GUI.changed && filt != filter)
			{
				filter = filt;
				base.CancelInvoke("ApplyFilter");
				Invoke("ApplyFilter", 1f);
			}
			GUILayout.Space(20f);
			DrawSpawner();
		}

		private void DrawSpawner()
		{
			if (selected != null)
			{
				bool changed;
				selected.DrawEditor(prefabs, out changed);
				if (changed)
				{
					if (undoSaveCoroutine != null)
					{
						StopCoroutine(undoSaveCoroutine);
					}
					// Restarting the two-second timer on every change turns a burst of edits into
					// a single undo entry.
					undoSaveCoroutine = StartCoroutine(UndoSaveDelay());
				}
			}
		}

		private void ApplyFilter()
		{
			// Editor mode is switched off for every spawner first, and then on again only for the
			// ones that match.
			SetSpawnersEnabled(Game.Level.LevelManager.Instance.SpawnerList, false);
			Regex filt;
			if (filter.Length == 0)
			{
				filteredSpawners.Clear();
				filteredSpawners.AddRange(Game.Level.LevelManager.Instance.SpawnerList);
				SetSpawnersEnabled(filteredSpawners, true);
			}
			else
			{
				try
				{
					filt = new Regex(filter, RegexOptions.IgnoreCase);
				}
				catch (ArgumentException)
				{
					// An incomplete or invalid pattern: its text is matched as it is.
					filt = new Regex(Regex.Escape(filter), RegexOptions.IgnoreCase);
				}
				filteredSpawners.Clear();
				filteredSpawners.AddRange(Game.Level.LevelManager.Instance.FindAllSpawners(filt));
				SetSpawnersEnabled(filteredSpawners, true);
			}
		}

		private void SetSpawnersEnabled(ICollection<Game.Level.Spawner> spawners, bool val)
		{
			foreach (var s in spawners)
			{
				s.SetEditorMode(val);
			}
		}

		/// <summary>
		/// Runs only if it is not restarted or stopped within two seconds.
		/// </summary>
		private IEnumerator UndoSaveDelay()
		{
			yield return new WaitForSeconds(2f);
			SaveUndoOnGUIEnd("Spawner changed.");
			yield break;
		}

		protected override void HandleMouseEvents(Rect area)
		{
			if (selected != null && Game.Level.Spawner.currentEditor != null)
			{
				return;
			}
			// Clicks inside the panel area or on the editor menu are ignored, so only clicks on
			// the level act on spawners.
			if (!area.Contains(Event.current.mousePosition) && !EditorManager.Instance.IsPositionOnMenu(Event.current.mousePosition))
			{
				if (Event.current.button == 0)
				{
					if (mode == addSpawnPoint && Event.current.type == EventType.MouseDown)
					{
						if (alternateSpawnPointsEdit)
						{
							AddAlternateSpawnPoint();
						}
						else
						{
							AddSpawner();
						}
					}
					else if (mode == moveSpawnPoint)
					{
						if (Event.current.type == EventType.MouseDown)
						{
							// Selects whatever is under the cursor and records its start position
							// as the base for the drag.
							ProbeSpawnPoint(CameraUtils.Pixelation.Instance.EditorCursorPosition);
							if (selected != null)
							{
								if (alternatePointSelected == -1)
								{
									dragAmount = selected.transform.position;
								}
								else
								{
									dragAmount = selected.alternateSpawnPoints[alternatePointSelected];
								}
							}
						}
						else if (Event.current.type == EventType.MouseDrag)
						{
							MoveSpawnPoint();
						}
					}
					else if (mode == removeSpawnPoint && Event.current.type == EventType.MouseDown)
					{
						RemoveSpawnPoint();
					}
				}
				// A middle click runs a test spawn with the cursor standing in for the player
				// position.
				if (Event.current.button == 2 && alternateSpawnPointsEdit && Event.current.type == EventType.MouseDown)
				{
					StartCoroutine(TestSpawn());
				}
			}
		}

		private IEnumerator TestSpawn()
		{
			Vector2 cursor = CameraUtils.Pixelation.Instance.EditorCursorPosition;
			Vector2 test = selected.TestSpawn(cursor);
			// Drawn by AlternateSpawnPointsWorkspace, in the GUI pass, for 60 frames.
			testSpawnPoints.Add(cursor);
			testSpawnPoints.Add(test);
			int i = 60;
			while (i > 0)
			{
				i--;
				yield return new WaitForEndOfFrame();
			}
			// Every test waits the same 60 frames, so pairs expire in the order they were added
			// and the first two entries always belong to this one.
			testSpawnPoints.RemoveRange(0, 2);
			yield break;
		}

		private void AddSpawner()
		{
			if (Event.current.type == EventType.MouseDown)
			{
				// The old selection is kept so the new spawner can copy its settings.
				Game.Level.Spawner spawner = selected;
				Game.Level.Spawner.currentEditor = null;
				selected = Game.Level.LevelManager.Instance.AddNewSpawner();
				alternatePointSelected = -1;
				SaveUndo("Add spawn point.");
				if (selected != null)
				{
					selected.gameObject.name = lastName;
					selected.transform.position = ((Vector3)CameraUtils.Pixelation.Instance.EditorCursorPosition).SnapToGrid(grid);
					dragAmount = selected.transform.position;
				}
				if (spawner != null)
				{
					selected.CopySettings(spawner);
				}
				// The filter is run again so the new spawner enters filteredSpawners and editor
				// mode if it matches.
				ApplyFilter();
			}
		}

		private void AddAlternateSpawnPoint()
		{
			if (selected == null)
			{
				return;
			}
			// The new point is snapped to the grid but is not selected.
			Vector2 newPos = ((Vector3)CameraUtils.Pixelation.Instance.EditorCursorPosition).SnapToGrid(grid);
			selected.alternateSpawnPoints.Add(newPos);
			SaveUndo("Add spawn point.");
		}

		private void RemoveSpawnPoint()
		{
			ProbeSpawnPoint(CameraUtils.Pixelation.Instance.EditorCursorPosition);
			if (selected != null)
			{
				if (!alternateSpawnPointsEdit)
				{
					// The filter is run again before the selection is cleared, so the removed
					// spawner drops out of filteredSpawners.
					Game.Level.LevelManager.Instance.RemoveSpawner(selected);
					ApplyFilter();
					selected = null;
					SaveUndoOnMouseUp("Remove spawn point.");
				}
				else if (alternatePointSelected != -1)
				{
					selected.alternateSpawnPoints.RemoveAt(alternatePointSelected);
					alternatePointSelected = -1;
					SaveUndoOnMouseUp("Remove spawn point.");
				}
			}
		}

		private void Awake()
		{
			UpdateSpawnList();
		}

		protected override void Update()
		{
			base.Update();
			if (selected != null)
			{
				// The name is remembered so the next spawner added takes the name of the one last
				// selected.
				lastName = selected.gameObject.name;
			}
			if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift))
			{
				// Shift switches the mode off, or switches it on only when a spawner is selected.
				alternateSpawnPointsEdit = (!alternateSpawnPointsEdit && selected != null);
			}
			if (EditorManager.Instance.IsCtrl)
			{
				mode = addSpawnPoint;
			}
			if (EditorManager.Instance.IsAlt)
			{
				mode = removeSpawnPoint;
			}
			if (modifierMode && !EditorManager.Instance.IsCtrl && !EditorManager.Instance.IsAlt)
			{
				mode = moveSpawnPoint;
			}
			modifierMode = EditorManager.Instance.IsCtrl || EditorManager.Instance.IsAlt;
		}

		private void MoveSpawnPoint()
		{
			if (Event.current.type == EventType.MouseDrag && selected != null)
			{
				// GUI y grows downward while world y grows upward, so the vertical delta is
				// negated before it is turned into world units.
				dragAmount += CameraUtils.Pixelation.Instance.GetDeltaTransformed(new Vector2(Event.current.delta.x, -Event.current.delta.y));
				// The floor is applied before snapping; for example, a dragAmount of (13.7, 5.2)
				// becomes (13, 5) and is then passed to SnapToGrid.
				Vector2 snap = ((Vector3)new Vector2(Mathf.Floor(dragAmount.x), Mathf.Floor(dragAmount.y))).SnapToGrid(grid);
				if (alternatePointSelected == -1)
				{
					selected.transform.position = snap;
					selected.MoveStaticSpawner();
				}
				else
				{
					selected.alternateSpawnPoints[alternatePointSelected] = snap;
				}
				SaveUndo("Move spawn point.");
			}
		}

		/// <summary>
		/// A direct save stops any pending delayed save, because this save covers those changes
		/// too.
		/// </summary>
		private void SaveUndo(string changeName)
		{
			if (undoSaveCoroutine != null)
			{
				StopCoroutine(undoSaveCoroutine);
			}
			SaveUndoOnMouseUp(changeName);
		}

		private void UpdateSpawnList()
		{
			prefabs = Resources.LoadAll<Game.Level.Spawn>("Prefabs/Spawns/");
		}

		private void ProbeSpawnPoint(Vector2 position)
		{
			float closestSqrDistance = float.PositiveInfinity;
			// In alternate-point editing, the spawner stays selected and only the closest of its
			// points within the limit of 8 is chosen.
			if (alternateSpawnPointsEdit && selected != null)
			{
				alternatePointSelected = selected.alternateSpawnPoints.ChooseClosest(position, 8f);
			}
			else
			{
				// The selection is cleared first, so a click that hits no spawner leaves nothing
				// selected.
				selected = null;
				// The ray starts 256 units behind the point and runs forward along z, hitting
				// every collider under the cursor; a spawner is found through the parent of the
				// collider it hit.
				RaycastHit[] hits = Physics.RaycastAll(new Ray((Vector3)position + Vector3.back * 256f, Vector3.forward), 2048f);
				for (int i = 0; i < hits.Length; i++)
				{
					Transform parent = hits[i].collider.transform.parent;
					if (parent == null) continue;
					Game.Level.Spawner spawner = parent.GetComponent<Game.Level.Spawner>();
					if (spawner != null)
					{
						float sqrDistance = ((Vector2)spawner.transform.position - position).sqrMagnitude;
						// The limit of 8 is a squared distance, so the spawner's origin must lie
						// within about 2.83 units of the cursor; the first hit that meets it is
						// selected and the search stops.
						if (closestSqrDistance > sqrDistance && sqrDistance < 8f)
						{
							closestSqrDistance = sqrDistance;
							Game.Level.Spawner.currentEditor = null;
							selected = spawner;
							return;
						}
					}
				}
			}
		}
	}
}
