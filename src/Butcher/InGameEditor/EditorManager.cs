/*
 * Runs the in-game level editor. It switches between editing and playing the level, draws the top
 * menu bar (panel buttons, undo controls and exit), and shows modal message, error and yes/no
 * dialogs. Entering edit mode enables the component, clears running game systems and makes the
 * camera follow an invisible cursor, which arrow/WASD keys or a right-button drag move. Leaving
 * edit mode restores the camera target and, for a named level, saves the level and starts it.
 * Modifier keys are tracked in Update and read through IsCtrl, IsAlt and IsShift and by the
 * Ctrl+Z/Ctrl+Y shortcuts. A dialog stays pending while its message string is non-empty and closes
 * when the string is cleared.
 */
using Butcher.Game.Level;
using Butcher.Game.Particles;
using Butcher.Game;
using UnityEngine;
using Butcher.CameraUtils;
using System;
using Butcher.InGameEditor.Panels;
using UnityShared.Input;
using Butcher.Core;

namespace Butcher.InGameEditor
{
    public class EditorManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; if several instances awaken, the last one is kept.
        /// </summary>
        private static EditorManager instance;
        /// <summary>
        /// Height of the menu bar; menuRect is built from it.
        /// </summary>
        public static int menuBarHeight = 52;

        /// <summary>
        /// When true, the next return to edit mode with an unnamed level records a new undo
        /// baseline instead of calling HardUndo.
        /// </summary>
        private bool firstTime = true;
        [SerializeField]
        private EditorPanel[] panels;
        /// <summary>
        /// Index of the shown panel, or -1 when none is shown.
        /// </summary>
        private int selectedPanel = -1;
        private bool editMode;
        private bool lCtrlDown;
        private bool rCtrlDown;
        private bool lAltDown;
        private bool rAltDown;
        private bool isShift;
        /// <summary>
        /// Empty object the camera follows while editing.
        /// </summary>
        private Transform cameraCursor;
        /// <summary>
        /// Camera target saved on entering edit mode and handed back on leaving it.
        /// </summary>
        private Transform lastFollowing;

        public static GUISkin skin;
        private static int modalWidth = 420;
        private static int modalHeight = 120;
        /// <summary>
        /// Each modal text field shows its dialog while it is non-empty.
        /// </summary>
        private string modalErrorMessage = string.Empty;
        private Action modalOption1;
        private Action modalOption2;
        private string modalMessage = string.Empty;
        private string modalQuestionMessage = string.Empty;
        private string modalQuestionOption1 = string.Empty;
        private string modalQuestionOption2 = string.Empty;
        /// <summary>
        /// Window IDs. The error and question IDs come from CommonGUI's counter, so they do not
        /// clash with drop-down IDs.
        /// </summary>
        private int modalMessageID;
        private int modalErrorID;
        private int modalQuestionID;
        private Rect modalRect;

        private Rect menuRect;
        private bool isCameraMoved;
        private bool isPlayingGame;
        private Vector2 dragMousePos;
        /// <summary>
        /// Cursor position and mouse position at the moment a right-button drag began.
        /// </summary>
        private Vector3 dragTransformPos;

        private EditorManager() 
        {
        }

        public static EditorManager Instance 
        {
            get { return instance; }
        }
        public bool IsPlayingGame
        {
            get { return isPlayingGame; }
        }
        public bool IsCtrl
        {
            get { return lCtrlDown || rCtrlDown; }
        }
        public bool IsAlt
        {
            get { return lAltDown || rAltDown; }
        }
        public bool IsShift
        {
            get { return isShift; }
        }
        public bool IsEditorMode
        {
            get { return editMode; }
        }
        public bool IsCameraMoved
        {
            get { return isCameraMoved; }
        }

        public void OnUndoLoad()
        {
            if (selectedPanel >= 0 && selectedPanel < panels.Length)
            {
                // Forwards only to the open panel. DontRequireReceiver means a panel without this
                // method raises no error.
                panels[selectedPanel].SendMessage("OnUndoLoad", SendMessageOptions.DontRequireReceiver);
            }
        }

        public void ShowModalMessage(string msg)
        {
            modalMessage = msg;
        }

        public void ShowModalError(string msg)
        {
            modalErrorMessage = msg;
        }

        public void ShowModalQuestion(string question, string option1, string option2, Action option1Callback)
        {
            // The second option gets no callback; choosing it only closes the dialog.
            ShowModalQuestion(question, option1, option2, option1Callback, null);
        }

        public void ShowModalQuestion(string question, string option1, string option2, Action option1Callback, Action option2Callback)
        {
            modalQuestionMessage = question;
            modalQuestionOption1 = option1;
            modalQuestionOption2 = option2;
            modalOption1 = option1Callback;
            modalOption2 = option2Callback;
        }

        public void Reset()
        {
            // After this, the next in-game switch into edit mode with an unnamed level records a
            // fresh baseline.
            firstTime = true;
        }

        public void ToggleEditMode()
        {
            // Playing requires a level name, because leaving edit mode saves the level and starts
            // it by that name.
            if (editMode && LevelIO.LevelName.Length == 0)
            {
                ShowModalError("Please save the level before playing it.");
                return;
            }

            SetEditMode(!editMode, true);
        }


        public void SetEditMode(bool value, bool inGameSwitch)
        {
            editMode = value;
            if (editMode)
            {
                // Enabling the component turns on Update and OnGUI, which Awake turned off.
                enabled = true;
                isPlayingGame = false;

                // Music, scripts, pooled objects, paint, particles, spawns and the cursor are
                // cleared so the editor shows the level without any running game state.
                MusicSystem.Instance.Stop();
                ScriptEnvironment.Instance.StopAllScripts();
                ObjectPool.DeactivateAll();
                PaintSystem.Current.RemoveAllPaint();
                SharedParticleSystem.ClearAll();
                Spawner.RemoveAllSpawns();
                CursorManager.ClearCursor();

                if (inGameSwitch)
                {
                    // A named level is reloaded by name, and the undo step marks the reloaded
                    // state.
                    if (LevelIO.LevelName.Length > 0)
                    {
                        LevelIO.LoadLevel(LevelIO.LevelName);
                        GameManager.EndBeforeGameFix();
                        UndoManager.SaveUndo("Return from play.");
                        firstTime = false;
                    }
                    else if (firstTime)
                    {
                        UndoManager.SaveUndo("Init stage.");
                        firstTime = false;
                    }
                    else
                    {
                        // Otherwise, for an unnamed level, UndoManager.HardUndo is used instead of
                        // a reload.
                        UndoManager.HardUndo();
                    }
                }

                // The cursor starts at the previous camera target so the view does not jump.
                lastFollowing = GameManager.Instance.Camera.Following;
                if (lastFollowing != null)
                {
                    cameraCursor.position = lastFollowing.position;
                }
                GameManager.Instance.Camera.Following = cameraCursor;

                // Game input stays off while editing.
                GameInput.isEnabled = false;
            }
            else
            {
                // Disabling the component stops Update and OnGUI, so no editor GUI or camera keys
                // run during play.
                enabled = false;
                GameManager.Instance.Camera.Following = lastFollowing;
                // Only a switch from inside the editor counts as playing; any other exit leaves
                // isPlayingGame false.
                if (inGameSwitch)
                {
                    UndoManager.SaveUndo("Entered play mode");
                    isPlayingGame = true;
                }
                else
                {
                    isPlayingGame = false;
                }

                GameInput.isEnabled = true;

                // The open panel is hidden, so it does not show during play and no panel is
                // selected on return.
                if (selectedPanel >= 0)
                {
                    panels[selectedPanel].gameObject.SetActive(false);
                    selectedPanel = -1;
                }
                // A named level is saved first, then started under the editor save context with
                // skulls reset.
                if (inGameSwitch && LevelIO.LevelName.Length > 0)
                {
                    LevelIO.SaveLevel(LevelIO.LevelName);
                    ScriptEnvironment.Instance.FirstLevelCleanUp();
                    SaveGame.SetSaveContext(SaveContextMode.EDITOR);
                    SaveGame.saveData.ResetSkulls();
                    GameManager.Instance.StartLevelNow(LevelIO.LevelName);
                }
            }
        }

        public void LoadDefaultLevelToEditor()
        {
            // Passing false skips the reload and undo branch. The default level is loaded and its
            // baseline undo step is recorded here instead.
            SetEditMode(true, false);
            LevelIO.LoadDefaultLevel();
            GameManager.EndBeforeGameFix();
            UndoManager.SaveUndo("Init stage.");
            firstTime = false;
            JumpToRandomSpawner();
        }

        void Awake()
        {
            instance = this;
            // Each original is deactivated, then copied as a hidden child at the origin, and the
            // copy is stored in its slot. Afterwards panels[] holds only these copies.
            for (int i = 0; i < panels.Length; i++)
            {
                panels[i].gameObject.SetActive(false);
                EditorPanel panel = Instantiate(panels[i]);
                panel.transform.parent = transform;
                panel.transform.position = Vector3.zero;
                panel.gameObject.SetActive(false);
                panels[i] = panel;
            }
            GameObject camCursor = new GameObject("CameraCursor");
            camCursor.transform.parent = transform;
            cameraCursor = camCursor.transform;

            skin = Resources.Load<GUISkin>("GUI/Minimal");
            // The component stays off until edit mode is entered.
            enabled = false;
        }

        void Start()
        {
            // Centered on screen. On a 1280x720 screen, x = (1280 - 420) / 2 = 430 and y = (720 -
            // 120) / 2 = 300.
            modalRect = new Rect(
                0.5f * (Screen.width - modalWidth),
                0.5f * (Screen.height - modalHeight), modalWidth, modalHeight);
            // Built from the screen width at Start; a later resize does not update it.
            menuRect = new Rect(0, 0, Screen.width, menuBarHeight);
            modalErrorID = CommonGUI.GetNextContentID();
            modalQuestionID = CommonGUI.GetNextContentID();

            isCameraMoved = false;
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Mouse0))
            {
                // Each left click spawns one ripple at the editor cursor position.
                SharedParticleSystem.Emit("Ripples", 1, Pixelation.Instance.EditorCursorPosition);
            }
            if (!editMode)
            {
                // Outside edit mode all modifier flags are cleared, so none stays set.
                lCtrlDown = false;
                rCtrlDown = false;
                lAltDown = false;
                rAltDown = false;
                isShift = false;
            }
            else
            {
                // Reset every frame and set only when a key moves the camera; a right-button drag
                // does not set it.
                isCameraMoved = false;
                // Both Shift keys share one flag, while Ctrl and Alt keep separate left and right
                // flags that IsCtrl and IsAlt combine.
                if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift))
                {
                    isShift = true;
                }
                if (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift))
                {
                    isShift = false;
                }
                if (Input.GetKeyDown(KeyCode.LeftControl))
                {
                    lCtrlDown = true;
                }
                if (Input.GetKeyUp(KeyCode.LeftControl))
                {
                    lCtrlDown = false;
                }
                if (Input.GetKeyDown(KeyCode.LeftAlt))
                {
                    lAltDown = true;
                }
                if (Input.GetKeyUp(KeyCode.LeftAlt))
                {
                    lAltDown = false;
                }

                if (Input.GetKeyDown(KeyCode.RightControl))
                {
                    rCtrlDown = true;
                }
                if (Input.GetKeyUp(KeyCode.RightControl))
                {
                    rCtrlDown = false;
                }
                if (Input.GetKeyDown(KeyCode.RightAlt))
                {
                    rAltDown = true;
                }
                if (Input.GetKeyUp(KeyCode.RightAlt))
                {
                    rAltDown = false;
                }
                // Each held key moves the cursor 3 units per frame, not scaled by frame time, so
                // opposite keys cancel out.
                if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W))
                {
                    cameraCursor.position += Vector3.up * 3f;
                    isCameraMoved = true;
                }
                if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S))
                {
                    cameraCursor.position += Vector3.down * 3f;
                    isCameraMoved = true;
                }
                if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
                {
                    cameraCursor.position += Vector3.left * 3f;
                    isCameraMoved = true;
                }
                if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
                {
                    cameraCursor.position += Vector3.right * 3f;
                    isCameraMoved = true;
                }
            }
        }

        void OnGUI()
        {
            if (editMode)
            {
                // The editor skin applies to all later GUI calls this frame.
                GUI.skin = skin;
                Rect boundingBox = new Rect(0, 0, Screen.width, Screen.height);

                GUILayout.BeginArea(boundingBox);
                GUILayout.EndArea();

                GUI.Box(menuRect, string.Empty);
                GUILayout.BeginArea(menuRect);
                DoEditorWindow();
                GUILayout.EndArea();                

                HandleEvents();
                // Drop-down lists are drawn after the menu so they appear on top of it.
                CommonGUI.DrawVisibleContent();

                // Each dialog has its own window, so several can show at once.
                if (modalMessage.Length > 0)
                {
                    GUI.ModalWindow(modalMessageID, modalRect, DrawModalMessageWindow, "Editor");
                }
                if (modalErrorMessage.Length > 0)
                {
                    GUI.ModalWindow(modalErrorID, modalRect, DrawModalErrorWindow, "Editor");
                }
                if (modalQuestionMessage.Length > 0)
                {
                    GUI.ModalWindow(modalQuestionID, modalRect, DrawModalQuestionWindow, "Editor");
                }
                DetectShortcuts();
            }
        }

        private void DetectShortcuts()
        {
            Event ev = Event.current;
            if (ev.type == EventType.keyDown)
            {
                // Shortcuts check the Ctrl flags tracked in Update rather than the event's
                // modifier flags.
                if (lCtrlDown || rCtrlDown)
                {
                    if (ev.keyCode == KeyCode.Z)
                    {
                        UndoManager.Undo();
                    }
                    if (ev.keyCode == KeyCode.Y)
                    {
                        UndoManager.Redo();
                    }
                }
            }
        }

        private void DrawModalMessageWindow(int id)
        {
            GUILayout.Space(16);
            Color oldColor = GUI.color;
            GUI.color = new Color(1, 1, 1);
            GUILayout.Label(modalMessage);
            GUI.color = oldColor;
            GUILayout.Space(16);
            if (GUILayout.Button("OK"))
            {
                modalMessage = string.Empty;
            }
        }

        private void DrawModalErrorWindow(int id)
        {
            GUILayout.Space(16);
            Color oldColor = GUI.color;
            GUI.color = new Color(1, 0.4f, 0.4f);
            GUILayout.Label("Error: " + modalErrorMessage);
            GUI.color = oldColor;
            GUILayout.Space(16);
            if (GUILayout.Button("OK"))
            {
                modalErrorMessage = string.Empty;
            }
        }

        private void DrawModalQuestionWindow(int id)
        {
            GUILayout.Space(16);
            GUILayout.Label(modalQuestionMessage);
            GUILayout.Space(16);
            GUILayout.BeginHorizontal();
            if (GUILayout.Button(modalQuestionOption1))
            {
                // modalOption1 is called without a null check, so option1Callback must be set.
                modalOption1();
                modalQuestionMessage = string.Empty;
            }
            if (GUILayout.Button(modalQuestionOption2))
            {
                if (modalOption2 != null)
                {
                    modalOption2();
                }
                modalQuestionMessage = string.Empty;
            }
            GUILayout.EndHorizontal();
        }

        private void DoEditorWindow()
        {
            Color oldColor = GUI.color;
            GUILayout.BeginHorizontal();
            for (int i = 0; i < panels.Length; i++)
            {
                // The selected panel's button is tinted green, and the color is restored after
                // each button.
                if (selectedPanel == i)
                {
                    GUI.color = Color.green;
                }
                if (GUILayout.Button(panels[i].ToString()))
                {
                    // Clicking the selected panel closes it, while clicking another panel replaces
                    // it, so at most one panel is active.
                    if (selectedPanel == i)
                    {
                        selectedPanel = -1;
                        panels[i].gameObject.SetActive(false);
                    }
                    else
                    {
                        if (selectedPanel >= 0)
                        {
                            panels[selectedPanel].gameObject.SetActive(false);
                        }
                        selectedPanel = i;
                        panels[i].gameObject.SetActive(true);
                    }
                }
                GUI.color = oldColor;
            }
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            UndoManager.DrawUndoGUI();
            if (GUILayout.Button("Exit", GUILayout.Width(40)))
            {
                // Exit asks for confirmation first; only "Yes" runs ExitCallback.
                ShowModalQuestion("Any unsaved changed will be lost. Are you sure you want to exit?",
                    "Yes", "No", ExitCallback);
            }
            GUILayout.EndHorizontal();
        }

        private void ExitCallback()
        {
            // Passing false means no save and no play; the editor just turns off before the game
            // switches to the main menu.
            SetEditMode(false, false);
            SaveGame.SetSaveContext(SaveContextMode.LIVE);
            GameManager.Instance.State = GameState.MAIN_MENU;
        }

        public void JumpToRandomSpawner()
        {
            var list = LevelManager.Instance.SpawnerList;
            if (list.Count > 0)
            {
                // Random.Range with ints excludes the maximum, so the index is 0..Count-1. The
                // cursor's z is kept so the camera depth does not change.
                var pos = (Vector2)(list[UnityEngine.Random.Range(0, list.Count)].transform.position);
                cameraCursor.position = new Vector3(pos.x, pos.y, cameraCursor.position.z);
            }
        }

        public bool IsPositionOnMenu(Vector2 pos)
        {
            // pos must be in the same top-left GUI coordinates as menuRect.
            return menuRect.Contains(pos);
        }

        private void HandleEvents()
        {
            if (Event.current.type == EventType.MouseDown && Event.current.button == 1)
            {
                // A right-button press records both start positions.
                dragMousePos = Event.current.mousePosition;
                dragTransformPos = cameraCursor.position;
            }
            if (Event.current.type == EventType.MouseDrag && Event.current.button == 1)
            {
                // The offset from the drag start is transformed by Pixelation, truncated to whole
                // units and x is negated. It is then added to the start position, so the offsets
                // from separate events do not add up. Example: start (100, 50) with a transformed
                // delta of (12.7, -5.2) gives (-12, -5), and the cursor moves to (88, 45).
                Vector2 delta = Pixelation.Instance.GetDeltaTransformed(Event.current.mousePosition - dragMousePos);
                delta.x = -(int)delta.x;
                delta.y = (int)delta.y;
                cameraCursor.position = dragTransformPos + (Vector3)delta;
            }
        }
    }
}
