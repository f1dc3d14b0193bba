/*
 * Keeps a linear undo history of up to ten whole-level snapshots in a linked list.
 * currentUndoState points at the snapshot now loaded. Saving drops every entry after that pointer,
 * then appends a new one. Undo, redo and the history dropdown move the pointer and reload the
 * snapshot it points to.
 */
using UnityEngine;
using Butcher.Game;
using Butcher.Game.Level;
using System.Collections.Generic;
using System.IO;

namespace Butcher.InGameEditor {
	public static class UndoManager {

		/// <summary>
		/// One snapshot: the level is serialized into memory when the entry is built, and Activate
		/// loads it back and notifies the editor.
		/// </summary>
		public class UndoEntry {
			private string tempPath;

			private string name;

			private MemoryStream stream;

			public UndoEntry(string name) {
				this.name = name;
				stream = LevelIO.SaveTempLevel();
			}

			public void Dispose() {
				stream.Dispose();
			}

			public void Activate() {
				LevelIO.LoadTempLevel(stream);
				EditorManager.Instance.OnUndoLoad();
			}

			public override string ToString() {
				return this.name;
			}
		}

		private static int undoDropDownID = CommonGUI.GetNextContentID();

		private static LinkedList<UndoEntry> undoEntries = new LinkedList<UndoEntry>();

		private static LinkedListNode<UndoEntry> currentUndoState = null;

		private static int maxUndoEntries = 10;

		public static bool IsUndoAvailable() {
			return currentUndoState != null && currentUndoState.Previous != null;
		}

		public static bool IsRedoAvailable() {
			return currentUndoState != null && currentUndoState.Next != null;
		}

		public static void SaveUndo(string changeName) {
			if (currentUndoState != null) {
				// Drops the redo branch first. For example, with A, B, C and the pointer at B,
				// saving D disposes C and leaves A, B, D.
				while (undoEntries.Last != currentUndoState && undoEntries.Count > 0) {
					UndoEntry lastEntry = undoEntries.Last.Value;
					lastEntry.Dispose();
					undoEntries.RemoveLast();
				}
			}

			undoEntries.AddLast(new UndoEntry(changeName));
			currentUndoState = undoEntries.Last;

			// Past the limit the oldest entries are disposed, so an eleventh save discards the
			// first.
			while (undoEntries.Count > maxUndoEntries) {
				UndoEntry lastEntry = undoEntries.First.Value;
				lastEntry.Dispose();
				undoEntries.RemoveFirst();
			}
		}

		/// <summary>
		/// A hard undo. The last save is not recoverable.
		/// </summary>
		public static void HardUndo() {
			// Steps back, then removes the list's last entry so redo cannot return to it.
			if (Undo()) {
				undoEntries.RemoveLast();
			}
		}

		public static bool Undo() {
			if (currentUndoState == null) {
				return false;
			}
			if (currentUndoState.Previous != null) {
				currentUndoState = currentUndoState.Previous;
				currentUndoState.Value.Activate();
				return true;
			}
			return false;
		}

		public static void Redo() {
			if (currentUndoState == null) {
				return;
			}
			if (currentUndoState.Next != null) {
				currentUndoState = currentUndoState.Next;
				currentUndoState.Value.Activate();
			}
		}

		public static void DrawUndoGUI() {
			GUILayout.BeginHorizontal();
			if (CommonGUI.EnabledButton("Undo", IsUndoAvailable(), GUILayout.Width(60))) {
				Undo();
			}
			if (CommonGUI.EnabledButton("Redo", IsRedoAvailable(), GUILayout.Width(60))) {
				Redo();
			}

			UndoEntry currentKey = currentUndoState != null ? currentUndoState.Value : null;
			UndoEntry newKey = CommonGUI.DropDown(
				undoDropDownID, 
				undoEntries, 
				currentKey, 
				GUILayout.Width(80)
			);
			// Choosing an entry in the dropdown jumps straight to it and loads its snapshot,
			// skipping the steps between.
			if (currentKey != newKey && newKey != null) {
				currentUndoState = undoEntries.Find(newKey);
				if (currentUndoState != null) {
					currentUndoState.Value.Activate();
				}
			}

			GUILayout.EndHorizontal();
		}
	}
}
