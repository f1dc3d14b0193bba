/*
 * Runs the waypoint editing panel for one waypoint group at a time. Only the chosen group is shown
 * in the editor. Update picks the edit mode from the held modifier keys and falls back to moving
 * nodes once they are released. HandleMouseEvents then sends left-button events outside the panel
 * to the handler for that mode. Each handler changes the waypoint manager and the shared selection
 * in Game.AI.Waypoint.Selected, then queues an undo point.
 */
using System;
using System.Linq;
using UnityEngine;
using Butcher.CameraUtils;

namespace Butcher.InGameEditor.Panels {
	public class WaypointPanel : EditorPanel {
		/// <summary>
		/// Pairs a group enum value with its display name so the dropdown can list groups.
		/// </summary>
		private class WaypointGroupWrapper {
			public Game.AI.WaypointManager.GroupType groupType;
			public string name;
			public WaypointGroupWrapper(Game.AI.WaypointManager.GroupType type) {
				this.groupType = type;
				this.name = type.ToString();
			}

			public override string ToString() {
				return this.name;
			}
		}

		/// <summary>
		/// The mode objects are static and compared by reference, so the Update key handling and
		/// the dropdown both use these same instances.
		/// </summary>
		private static EditMode moveNodesMode = new EditMode("Move nodes");

		private static EditMode addNodesMode = new EditMode("Add nodes (Ctrl)");

		private static EditMode connectDisconnectMode = new EditMode("Connect/Disconnect nodes (Shift)");

		private static EditMode deleteMode = new EditMode("Delete node (Alt)");

		private static EditMode[] modes = new EditMode[] { moveNodesMode, addNodesMode, connectDisconnectMode, deleteMode };

		/// <summary>
		/// Static, so the toggle is shared by every instance of the panel.
		/// </summary>
		private static bool oneWayConnect = false;

		/// <summary>
		/// Running drag target in level space, seeded from the waypoint's position on mouse down.
		/// </summary>
		private Vector2 dragAmount;

		private EditMode mode = modes[0];

		/// <summary>
		/// Whether a modifier key was held in the last Update, used to detect its release.
		/// </summary>
		private bool modifierMode;

		/// <summary>
		/// The waypoint selected before the latest connect-mode click, forming the first end of a
		/// connection.
		/// </summary>
		private Game.AI.Waypoint previousSelected;

		private WaypointGroupWrapper currentGroup;

		private WaypointGroupWrapper[] groups;

		private int waypointGroupID;

		private int editModeID;

		public override string ToString() {
			return "Waypoints";
		}

		private void Awake() {
			waypointGroupID = CommonGUI.GetNextContentID();
			editModeID = CommonGUI.GetNextContentID();
			
			// Builds one wrapper for each GroupType value, and the first becomes the group shown
			// at start.
			Array enumValues = Enum.GetValues(typeof(Game.AI.WaypointManager.GroupType));
			groups = new WaypointGroupWrapper[enumValues.Length];
			for (int i = 0; i < enumValues.Length; i++) {
				groups[i] = new WaypointGroupWrapper((Game.AI.WaypointManager.GroupType)enumValues.GetValue(i));
			}
			currentGroup = groups[0];
		}

		/// <summary>
		/// Shows the current group while the panel is active, and the disable and destroy handlers
		/// hide it again.
		/// </summary>
		private void OnEnable() {
			SelectGroup(currentGroup);
		}

		private void OnDestroy() {
			HideGroup(currentGroup);
		}

		private void OnDisable() {
			HideGroup(currentGroup);
		}

		private void SelectGroup(WaypointGroupWrapper groupWrapper) {
			HideGroup(groupWrapper);
			currentGroup = groupWrapper;
			Game.AI.WaypointManager.Current.GetGroup(groupWrapper.groupType).SetEditorVisible(true);
		}

		private void HideGroup(WaypointGroupWrapper groupWrapper) {
			Game.AI.WaypointManager.Current.GetGroup(groupWrapper.groupType).SetEditorVisible(false);
		}

		#region GUI Related
		protected override void DoEditorWindow() {
			GUILayout.Label("CTRL - Create waypoint");
			GUILayout.Label("ALT - Delete waypoint");
			GUILayout.Space(10);

			DrawOptions();
		}

		private void DrawOptions() {
			GUILayout.Label("Waypoint group");
			WaypointGroupWrapper newGroup = CommonGUI.DropDown(
				waypointGroupID,
				groups,
				currentGroup
			);

			oneWayConnect = GUILayout.Toggle(oneWayConnect, "One-way connect");

			if (newGroup != currentGroup) {
				HideGroup(currentGroup);
				currentGroup = newGroup;
				SelectGroup(currentGroup);
			}

			GUILayout.Label("Mode");
			mode = CommonGUI.DropDown(
				editModeID,
				modes,
				mode
			);
		}
		#endregion

		/// <summary>
		/// Alt wins over Shift, which wins over Ctrl, because each later check overwrites the mode.
		/// The mode resets to moving only on the frame the keys are released, so a mode picked from
		/// the dropdown persists while no key is held.
		/// </summary>
		protected override void Update() {
			base.Update();
			if (EditorManager.Instance.IsCtrl) {
				mode = addNodesMode;
			}
			if (EditorManager.Instance.IsShift) {
				mode = connectDisconnectMode;
			}
			if (EditorManager.Instance.IsAlt) {
				mode = deleteMode;
			}
			if (modifierMode && !EditorManager.Instance.IsCtrl && !EditorManager.Instance.IsShift && !EditorManager.Instance.IsAlt) {
				mode = moveNodesMode;
			}
			modifierMode = EditorManager.Instance.IsCtrl || EditorManager.Instance.IsShift || EditorManager.Instance.IsAlt;
		}

		/// <summary>
		/// Leaving any mode but connect clears previousSelected, so a pending connection does not
		/// survive a mode change.
		/// </summary>
		protected override void HandleMouseEvents(Rect area) {
			if (!area.Contains(Event.current.mousePosition)) {
				if (!EditorManager.Instance.IsPositionOnMenu(Event.current.mousePosition)) {
					if (Event.current.button == 0) {
						if (mode == connectDisconnectMode) {
							ConnectDisconnect();
						} else {
							if (mode == deleteMode) {
								DeleteWaypoint();
							} else if (mode == moveNodesMode) {
								SelectWaypoint();
							} else if (mode == addNodesMode) {
								Game.AI.Waypoint.Selected = null;
								AddWaypoint();
							}
							previousSelected = null;
						}

						// Runs after SelectWaypoint, so a mouse down selects a waypoint and the
						// following drag events move it.
						if (mode == moveNodesMode) {
							MoveWaypoint();
						}
					}
				}
			}
		}

		/// <summary>
		/// The clicked waypoint stays selected after a link, so the next click pairs it with
		/// another waypoint. Already related waypoints are disconnected; otherwise they are linked
		/// one way from the earlier waypoint or both ways.
		/// </summary>
		private void ConnectDisconnect() {
			if (Event.current.type == EventType.MouseDown) {
				previousSelected = Game.AI.Waypoint.Selected;
				Game.AI.Waypoint.Selected = Game.AI.WaypointManager.Current.ProbeWaypoint(currentGroup.groupType, Pixelation.Instance.EditorCursorPosition);
				if (previousSelected != null && Game.AI.Waypoint.Selected != null) {
					if (previousSelected.isRelatedTo(Game.AI.Waypoint.Selected)) {
						Game.AI.Waypoint.Selected.DisconnectFrom(previousSelected);
					} else {
						if (oneWayConnect) {
							previousSelected.ConnectOneWayTo(Game.AI.Waypoint.Selected);
						} else {
							Game.AI.Waypoint.Selected.ConnectTo(previousSelected);
						}
					}
					SaveUndoOnMouseUp("Connect/Disconnect waypoints.");
					previousSelected = null;
				}
			}
		}

		private void SelectWaypoint() {
			if (Event.current.type == EventType.MouseDown) {
				Game.AI.Waypoint.Selected = Game.AI.WaypointManager.Current.ProbeWaypoint(currentGroup.groupType, Pixelation.Instance.EditorCursorPosition);
				if (Game.AI.Waypoint.Selected != null) {
					dragAmount = Game.AI.Waypoint.Selected.Position;
				}
			}
		}
	
		private void AddWaypoint() {
			if (Event.current.type == EventType.MouseDown) {
				Game.AI.WaypointManager.Current.AddWaypoint(currentGroup.groupType, Pixelation.Instance.EditorCursorPosition);
				SaveUndoOnMouseUp("Add waypoint.");
			}
		}

		private void MoveWaypoint() {
			if (Event.current.type == EventType.MouseDrag && Game.AI.Waypoint.Selected != null) {
				// Mouse delta y is negated because GUI y grows downward; the delta is then
				// converted to level units and added to the running position.
				dragAmount += Pixelation.Instance.GetDeltaTransformed(new Vector2(Event.current.delta.x, -Event.current.delta.y));
				Game.AI.Waypoint.Selected.Position = dragAmount;
				SaveUndoOnMouseUp("Move waypoint.");
			}
		}

		private void DeleteWaypoint() {
			if (Event.current.type == EventType.MouseDown) {
				// Removes whatever the probe finds at the cursor in the current group and clears
				// the selection.
				Game.AI.Waypoint w = Game.AI.WaypointManager.Current.ProbeWaypoint(currentGroup.groupType, Pixelation.Instance.EditorCursorPosition);
				Game.AI.WaypointManager.Current.RemoveWaypoint(currentGroup.groupType, w);
				Game.AI.Waypoint.Selected = null;
				SaveUndoOnMouseUp("Delete waypoint.");
			}
		}
	}	
}
