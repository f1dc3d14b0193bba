/*
 * Runs a menu canvas, and Show makes it the static current menu that the static locking and
 * key-probing helpers act on. Locking turns off the raycaster, navigation events and the back key,
 * and unlocking restores them. Each probe coroutine locks the menu and shows a panel. It then
 * waits through cycles of input release and press, hides the panel, unlocks and stores the result.
 * While the menu is unlocked, Update switches the raycaster between mouse mode and directional
 * mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using UnityShared.IO;
using UnityShared.Input;

namespace UnityShared.Menu
{
  public class GameMenu : MonoBehaviour
  {
    /// <summary>
    /// Toggled per frame by Update: on when the mouse moves, off on directional menu input.
    /// </summary>
    private GraphicRaycaster raycaster;
    private Vector3 oldMousePos;
    private SubMenu subMenu;

    [SerializeField] private MenuRunner menuRunner;
    [SerializeField] private ProbeKeyPanel probeKey;
    [SerializeField] private JoystickDetectPanel ignoreInputWindow;
    [SerializeField] private bool setPositionToCamera = true;

    private bool lockMenu;
    /// <summary>
    /// Set by ShowNoEvents; every static member dereferences it, so a menu must have been shown
    /// before any of them is called.
    /// </summary>
    private static GameMenu current;
    /// <summary>
    /// Holds a single saved value, so each LockMenu is expected to be followed by UnlockMenu before
    /// the next LockMenu.
    /// </summary>
    private static bool oldRaycasterState;

    public static SubMenu MainMenu { get { return current.subMenu; } }

    void Awake()
    {
      raycaster = GetComponent<GraphicRaycaster>();
      // Static, so it keeps the EventSystem from the most recently awakened GameMenu; LockMenu and
      // UnlockMenu toggle its navigation events.
      eventSystem = GetComponentInChildren<EventSystem>();
    }

    public static EventSystem eventSystem = null;

    public void Show()
    {
      Show(null);
    }

    public void Show(object data)
    {
      ShowNoEvents();
      menuRunner.OnShow(subMenu, data);
    }

    public void ShowNoEvents()
    {
      current = this;
      gameObject.SetActive(true);
      // MainMenu returns this, and menuRunner receives it as the top level.
      subMenu = GetComponent<SubMenu>();
      oldMousePos = UnityEngine.Input.mousePosition;
      // Starts in directional mode, and Update re-enables the raycaster only after the mouse moves
      // from the position recorded above.
      raycaster.enabled = false;
    }

    public Coroutine ShowPopup(GameObject popup, IEnumerator subCoroutine)
    {
      return StartCoroutine(ShowPopupCoroutine(popup, subCoroutine));
    }

    /// <summary>
    /// The popup stays visible and the menu stays locked until subCoroutine has fully finished.
    /// </summary>
    private IEnumerator ShowPopupCoroutine(GameObject popup, IEnumerator subCoroutine)
    {
      LockMenu();
      popup.SetActive(true);
      yield return StartCoroutine(subCoroutine);
      popup.SetActive(false);
      UnlockMenu();
    }

    public static Coroutine ProbeKey(string actionName, ISetting setting)
    {
      return current.StartCoroutine(current.ProbeKeyCoroutine(actionName, setting));
    }

    /// <summary>
    /// The first wait lets go of any key still held, such as the one that opened this prompt, so it
    /// is not recorded as the new binding.
    /// </summary>
    private IEnumerator ProbeKeyCoroutine(string actionName, ISetting setting)
    {
      LockMenu();
      probeKey.Show(actionName);

      //wait for no key to be pressed
      while (GameInput.GetActiveKey() != GameKeyCode.NONE) { yield return null; }

      //wait for key
      while (GameKeyCode.NONE == GameInput.GetActiveKey()) { yield return null; }
      GameKeyCode probedKey = GameInput.GetActiveKey();

      //wait for key to be let go
      while (GameInput.GetActiveKey() != GameKeyCode.NONE) { yield return null; }

      probeKey.Hide();
      UnlockMenu();

      //set key
      setting.BoxedValue = probedKey;
    }

    public static Coroutine ProbeJoystickConfigKey(string actionName, UnityShared.Input.JoystickConfig.JoyMapping setting)
    {
      // The mapping supplies both the joystick index and the ISetting that receives the probed
      // key.
      return current.StartCoroutine(current.ProbeJoystickConfigKeyCoroutine(actionName, setting.Number, setting));
    }

    private IEnumerator ProbeJoystickConfigKeyCoroutine(string actionName, int joystickNum, ISetting setting)
    {
      LockMenu();
      probeKey.Show(actionName);
      // This joystick's ignored-input map, filled by the calibration coroutine below, is passed to
      // every key query here.
      var ignoredKeys = GameInput.joysticks[joystickNum].ignoredInput.map;

      //wait for key

      bool esc = false;
      while (GameInput.GetActiveGamepadKey(joystickNum, ignoredKeys) != GameKeyCode.NONE)
      {
        // Pressing the cancel group during any wait sets esc and breaks out. Later loops OR into
        // esc, so a cancel in one loop also ends the loops after it and skips the assignment.
        esc = GameInput.IsGroupPressed(GameInput.menuCancel);
        if (esc)
          break;
        yield return null;
      }
      while (GameInput.GetActiveGamepadKey(joystickNum, ignoredKeys) == GameKeyCode.NONE)
      {
        esc = esc || GameInput.IsGroupPressed(GameInput.menuCancel);
        if (esc)
          break;
        yield return null;
      }
      // After a cancel this may be NONE, but it is only used when esc is false.
      GameKeyCode probedKey = GameInput.GetActiveGamepadKey(joystickNum, ignoredKeys);
      //wait for key to be let go
      while (GameInput.GetActiveGamepadKey(joystickNum, ignoredKeys) != GameKeyCode.NONE)
      {
        esc = esc || GameInput.IsGroupPressed(GameInput.menuCancel);
        if (esc)
          break;
        yield return null;
      }

      probeKey.Hide();
      UnlockMenu();

      //set key
      if (!esc)
        setting.BoxedValue = probedKey;
    }

    public static Coroutine ProbeIgnoredJoystickKeys(UnityShared.Input.JoystickConfig cfg)
    {
      return current.StartCoroutine(current.ProbeIgnoredJoystickKeysCoroutine(cfg));
    }

    IEnumerator ProbeIgnoredJoystickKeysCoroutine(UnityShared.Input.JoystickConfig cfg)
    {
      LockMenu();
      ignoreInputWindow.Show(cfg.name, cfg.Number);
      // Calibration starts only after a full press and release of Return.
      yield return StartCoroutine(WaitForKey(GameKeyCode.Return));
      // The map is cleared first and passed to each query as it grows. Each frame records at most
      // one active key, until a query returns NONE.
      cfg.ignoredInput.map.Clear();
      GameKeyCode probedKey;

      while ((probedKey = GameInput.GetActiveGamepadKey(cfg.Number, cfg.ignoredInput.map)) != GameKeyCode.NONE)
      {
        cfg.ignoredInput.map.Add(probedKey, true);
        yield return null;
      }

      while (GameInput.GetActiveGamepadKey(cfg.Number, cfg.ignoredInput.map) != GameKeyCode.NONE)
      {
        yield return null;
      }

      ignoreInputWindow.ShowConfirmation();
      yield return StartCoroutine(WaitForKey(GameKeyCode.Return));

      ignoreInputWindow.Hide();
      UnlockMenu();
      // Saves the rebuilt map only after the user confirms with a second Return press.
      cfg.Save();
    }

    /// <summary>
    /// Waits for one full press of keyCode. If the key is already held on entry, it must be
    /// released first.
    /// </summary>
    private IEnumerator WaitForKey(GameKeyCode keyCode)
    {
      while (GameInput.IsPressed(keyCode)) { yield return null; }
      while (!GameInput.IsPressed(keyCode)) { yield return null; }
      while (GameInput.IsPressed(keyCode)) { yield return null; }
    }

    public static void LockMenu()
    {
      oldRaycasterState = current.raycaster.enabled;
      current.raycaster.enabled = false;
      eventSystem.sendNavigationEvents = false;
      SubMenu.allowBackWithKey = false;
      // Makes Update skip its raycaster toggling, so mouse motion cannot re-enable pointer input
      // while locked.
      current.lockMenu = true;
    }

    public static void UnlockMenu()
    {
      // Restores the pre-lock state instead of forcing true, so the menu keeps the mouse or
      // directional mode it had.
      current.raycaster.enabled = oldRaycasterState;
      eventSystem.sendNavigationEvents = true;
      SubMenu.allowBackWithKey = true;
      current.lockMenu = false;
    }

    public static bool IsRaycasterEnabled()
    {
      return current.raycaster.enabled;
    }


    public void Hide()
    {
      gameObject.SetActive(false);
      menuRunner.OnHide();
    }

    // Update is called once per frame
    void Update()
    {
      if (lockMenu)
        return;
      if (GameInput.IsGroupPressed(GameInput.menuLeft) || GameInput.IsGroupPressed(GameInput.menuRight) || GameInput.IsGroupPressed(GameInput.menuUp) || GameInput.IsGroupPressed(GameInput.menuDown))
        raycaster.enabled = false;
      // Runs after the directional check, so if the mouse moves in the same frame as a direction
      // press, pointer mode wins.
      if ((UnityEngine.Input.mousePosition - oldMousePos).sqrMagnitude > 0)
      {
        raycaster.enabled = true;
        oldMousePos = UnityEngine.Input.mousePosition;
      }
    }

    void LateUpdate()
    {
      if (setPositionToCamera)
      {
        // Follows the main camera in x and y but keeps this object's own z. LateUpdate runs after
        // all Update calls, so the camera's position for this frame is already final.
        var camPos = Camera.main.transform.position;
        transform.position = new Vector3(camPos.x, camPos.y, transform.position.z);
      }
    }
  }
}
