/*
 * Maps an extended key-code enum onto Unity input. Codes below JoystickAxisXPlus go to Unity as
 * KeyCode values, and codes from it upward are read as named input axes split into a plus and a
 * minus half. Joystick codes come in a generic form and in a concrete form for four joysticks,
 * converted by fixed arithmetic offsets. Key groups bundle alternative codes for one action, and
 * SetupMenuNavigation fills the menu groups from a joystick config, by default the one found by
 * detection. isEnabled gates the single-key queries that every group query goes through, and the
 * cursor position comes from Windows Forms when the hardware cursor is on.
 */
using UnityEngine;
using UnityShared.IO;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

namespace UnityShared.Input
{
    public class GameKeyGroup
    {
		/// <summary>
		/// Alternative codes for one action; any one of them triggers the group. It starts empty,
		/// so group queries return false or 0 until it is filled.
		/// </summary>
		public GameKeyCode[] keyCodes = new GameKeyCode[0];
    }

    public class GameInput
    {
        /// <summary>
        /// GetAxis needs a raw value beyond 0.2 in the key's direction to count as held. GetRawAxis
        /// does not apply this threshold.
        /// </summary>
        private const float deadZone = 0.2f;

        /// <summary>
        /// One config per concrete joystick. Slot n is loaded from Unity's joystick name n and
        /// pairs with joystickNum n in GetJoystickConcreteCode.
        /// </summary>
        public static JoystickConfig[] joysticks = new JoystickConfig[]{
            new JoystickConfig(0),
            new JoystickConfig(1),
            new JoystickConfig(2),
            new JoystickConfig(3),
        };

        // Generic values
        private const GameKeyCode minGenericJoystickButton = GameKeyCode.JoystickButton0;
        private const GameKeyCode maxGenericJoystickButton = GameKeyCode.JoystickButton19;
        private const GameKeyCode minGenericJoystickAxis = GameKeyCode.JoystickAxisXPlus;
        private const GameKeyCode maxGenericJoystickAxis = GameKeyCode.JoystickAxis20Minus;

        // Concrete keycode values
        private const GameKeyCode minJoystickButton = GameKeyCode.Joystick1Button0;
        private const GameKeyCode maxJoystickButton = GameKeyCode.Joystick4Button19;
        private const GameKeyCode minJoystickAxis = GameKeyCode.Joystick1AxisXPlus;
        private const GameKeyCode maxJoystickAxis = GameKeyCode.Joystick4Axis20Minus;

        // Constant values
        private const int joystickAxisMappingDifference = 40;
        /// <summary>
        /// Each joystick's block spans 40 axis codes, matching the twenty axis names per joystick
        /// with a plus and a minus code each, and 20 buttons. Joystick n's codes therefore sit n
        /// blocks after Joystick1's.
        /// </summary>
        private const int joystickButtonMappingDifference = 20;

        /// <summary>
        /// maxCode sizes the per-code axis state arrays, so every code read through GetAxisChange
        /// must not exceed it.
        /// </summary>
        public const GameKeyCode maxCode = GameKeyCode.MouseWheelMinus;
        public const GameKeyCode minJoystickCode = GameKeyCode.Joystick1Button0;
        public const GameKeyCode maxJoystickCode = GameKeyCode.Joystick4Axis20Minus;


        // Default menu keys
        public static GameKeyGroup menuLeft = new GameKeyGroup();
        public static GameKeyGroup menuRight = new GameKeyGroup();
        public static GameKeyGroup menuUp = new GameKeyGroup();
        public static GameKeyGroup menuDown = new GameKeyGroup();
        public static GameKeyGroup menuSubmit = new GameKeyGroup();
        public static GameKeyGroup menuCancel = new GameKeyGroup();

        public static GameKeyGroup gameQuit = new GameKeyGroup();

        /// <summary>
        /// Unity input axis names, each serving two adjacent codes: entry k serves
        /// JoystickAxisXPlus + 2k (plus) and + 2k + 1 (minus). Twenty generic axes come first, then
        /// twenty per joystick for joysticks 1 to 4, then the mouse wheel, and the enum must follow
        /// the same order.
        /// </summary>
        private static string[] gamepadAxisNames = {
            // Any joystick's axis
            "j_x",  "j_y",   "j_3",  "j_4",  "j_5",  "j_6",  "j_7",
            "j_8",  "j_9",   "j_10", "j_11", "j_12", "j_13", "j_14",
            "j_15", "j_16",  "j_17", "j_18", "j_19", "j_20",
            // Joystick 1's Axis
            "j1_x",  "j1_y",  "j1_3",  "j1_4",  "j1_5",  "j1_6",  "j1_7",
            "j1_8",  "j1_9",  "j1_10", "j1_11", "j1_12", "j1_13", "j1_14",
            "j1_15", "j1_16", "j1_17", "j1_18", "j1_19", "j1_20",
            // Joystick 2's Axis
            "j2_x",  "j2_y",  "j2_3",  "j2_4",  "j2_5",  "j2_6",  "j2_7",
            "j2_8",  "j2_9",  "j2_10", "j2_11", "j2_12", "j2_13", "j2_14",
            "j2_15", "j2_16", "j2_17", "j2_18", "j2_19", "j2_20",
            // Joystick 3's Axis
            "j3_x",  "j3_y",  "j3_3",  "j3_4",  "j3_5",  "j3_6",  "j3_7",
            "j3_8",  "j3_9",  "j3_10", "j3_11", "j3_12", "j3_13", "j3_14",
            "j3_15", "j3_16", "j3_17", "j3_18", "j3_19", "j3_20",
            // Joystick 4's Axis
            "j4_x",  "j4_y",  "j4_3",  "j4_4",  "j4_5",  "j4_6",  "j4_7",
            "j4_8",  "j4_9",  "j4_10", "j4_11", "j4_12", "j4_13", "j4_14",
            "j4_15", "j4_16", "j4_17", "j4_18", "j4_19", "j4_20",
            // Extra mouse wheel axis
            "mouse_wheel"
        };

        /// <summary>
        /// Scanned in enum order by the wait-for-key helpers, so the first matching code in that
        /// order wins.
        /// </summary>
        private static GameKeyCode[] allKeyCodes = EnumExt.GetValues<GameKeyCode>();
        public static bool isEnabled = true;

        /// <summary>
        /// Index of the first joystick with a non-empty name. It is -1 after a detection that finds
        /// none, and GetFirstJoystick then falls back to slot 0.
        /// </summary>
        private static int firstJoystick = 0;

        // Axis keys as last read: the frame, held then, and held in the read before
        private static int[] axisFrame = new int[(int)maxCode + 1];
        private static bool[] axisHeld = new bool[(int)maxCode + 1];
        private static bool[] axisWasHeld = new bool[(int)maxCode + 1];

        public static bool hardwareCursorEnabled = false;
        public static bool IsHardwareCursor {
            get { return hardwareCursorEnabled; }
        }

        /// <summary>
        /// Moves the OS cursor in Windows Forms pixel coordinates, not Unity screen coordinates.
        /// </summary>
        public static void SetHardwareCursorPosition(int x, int y)
        {
            System.Windows.Forms.Cursor.Position = new Point(x, y);
        }

        private static UnityEngine.Vector2 hardwareCursorPos = UnityEngine.Vector2.zero;
        private static UnityEngine.Vector2 lastMousePosition;
        /// <summary>
        /// mousePosition only reports what this method last cached, so it must be called for the
        /// position to change.
        /// </summary>
        public static void UpdateHardwareCursor()
        {
            if (hardwareCursorEnabled)
            {
                Point point = System.Windows.Forms.Cursor.Position;
                Rectangle windowSize = System.Windows.Forms.Cursor.Clip;

                // Scales from the cursor clip rectangle to Unity's screen size and flips Y,
                // because Windows counts down from the top while Unity counts up from the bottom.
                // For example, with a 1920x1080 clip and a 960x540 screen, point (960, 270) maps
                // to (480, 405).
                hardwareCursorPos.x = point.X * ((float)UnityEngine.Screen.width / (float)windowSize.Width);
                hardwareCursorPos.y = UnityEngine.Screen.height - ((point.Y * ((float)UnityEngine.Screen.height / (float)windowSize.Height)));
            }
            else
            {
                hardwareCursorPos = UnityEngine.Input.mousePosition;
            }
        }

        public static UnityEngine.Vector2 mousePosition
        {
            get
            {
                // While input is disabled, the last position read while enabled is returned, so
                // callers see the cursor frozen.
                if(isEnabled) {
                    UnityEngine.Vector2 pos = hardwareCursorPos;
                    lastMousePosition.x = pos.x;
                    lastMousePosition.y = pos.y;
                }
                return lastMousePosition;
            }
        }

        public static GameKeyCode GetJoystickConcreteCode(GameKeyCode generic, int joystickNum)
        {
            if ((int)generic >= (int)minGenericJoystickAxis && (int)generic <= (int)maxGenericJoystickAxis) {
                // A generic code k places after JoystickAxisXPlus becomes Joystick1AxisXPlus + k +
                // 40 * joystickNum. With k = 3 and joystickNum 1 that is Joystick1AxisXPlus + 43.
                // Codes outside both generic ranges come back unchanged.
                return (GameKeyCode)((int)generic - (int)minGenericJoystickAxis + (int)minJoystickAxis + joystickAxisMappingDifference * joystickNum);
            }

            if((int)generic >= (int)minGenericJoystickButton && (int)generic <= (int)maxGenericJoystickButton) {
                return (GameKeyCode)((int)generic - (int)minGenericJoystickButton + (int)minJoystickButton + joystickButtonMappingDifference * joystickNum);
            }

            return generic;
        }
        
        public static GameKeyCode GetJoystickGenericCode(GameKeyCode concrete) {
            if ((int)concrete >= (int)minJoystickAxis && (int)concrete <= (int)maxJoystickAxis) {
                // Inverse of GetJoystickConcreteCode: the modulo drops the joystick block, and the
                // joystick number is lost. For example, Joystick1AxisXPlus + 43 gives 43 % 40 = 3,
                // so JoystickAxisXPlus + 3.
                return (GameKeyCode)((int)minGenericJoystickAxis + (((int)concrete - (int)minJoystickAxis) % joystickAxisMappingDifference));
            }

            if ((int)concrete >= (int)minJoystickButton && (int)concrete <= (int)maxJoystickButton) {
                return (GameKeyCode)((int)minGenericJoystickButton + (((int)concrete - (int)minJoystickButton) % joystickButtonMappingDifference));
            }

            return concrete;
        }

        public static JoystickConfig GetFirstJoystick()
        {
            if(firstJoystick >= 0) {
                return joysticks[firstJoystick];
            }
            return joysticks[0];
        }

        public static JoystickConfig[] DetectJoysticks()
        {
            string[] joystickNames = UnityEngine.Input.GetJoystickNames();
            // Resets firstJoystick before scanning. Only the first min(4, number of reported
            // names) slots are visited, so slots beyond the reported names keep whatever config
            // they had; a visited slot with an empty name gets its name cleared.
            firstJoystick = -1;
            for(int i = 0; i < Mathf.Min(joysticks.Length, joystickNames.Length); i ++) {
                string joystickName = joystickNames[i];
                
                JoystickConfig joystickCfg = joysticks[i];
                if (joystickName.Length > 0)
                {
                    joystickCfg.Load(joystickName);
                    if (firstJoystick < 0) {
                        firstJoystick = i;
                    }
                }
                else {
                    // Blank in case we're resetting
                    joystickCfg.name = string.Empty;
                }
            }

            return joysticks;
        }
        
        /// <summary>
        /// Performs the same scan as DetectJoysticks, but spread over frames. After loading each
        /// named joystick it runs cfg.onDetect as a coroutine on cfg.coroutineHolder and waits for
        /// it before moving on, then calls onEnd once. Unlike DetectJoysticks, slots with empty
        /// names are left as they were.
        /// </summary>
        public static IEnumerator LazyDetectJoysticks(JoystickDetectConfig cfg)
        {
            string[] joystickNames = UnityEngine.Input.GetJoystickNames();
            firstJoystick = -1;
            for(int i = 0; i < Mathf.Min(joysticks.Length, joystickNames.Length); i ++) {
                string joystickName = joystickNames[i];
                
                if (joystickName.Length > 0)
                {
                    JoystickConfig joystickCfg = joysticks[i];
                    joystickCfg.Load(joystickName);
                    
                    if (firstJoystick < 0) {
                        firstJoystick = i;
                    }

                    yield return cfg.coroutineHolder.StartCoroutine(cfg.onDetect(joystickCfg, i));
                }
            }
            
            cfg.onEnd();
        }

        public static bool IsPressed(GameKeyCode keyCode)
        {
            if (isEnabled)
            {
                // Axis codes count as held past the dead zone in their direction. Other codes go
                // straight to Unity as the KeyCode with the same number, so that part of the enum
                // must match KeyCode.
                return IsAxis(keyCode) ? GetAxis(keyCode) : UnityEngine.Input.GetKey((KeyCode)keyCode);
            }

            return false;
        }

        public static float GetAxisValue(GameKeyCode keyCode)
        {
            if (isEnabled)
            {
                // Keys give 0 or 1. Axes give their magnitude in the key's direction, with no dead
                // zone, and 0 when pushed the other way. The wait-for-key helpers compare this
                // against 0.5.
                return IsAxis(keyCode) ? GetRawAxis(keyCode) : (UnityEngine.Input.GetKey((KeyCode)keyCode) ? 1 : 0);
            }

            return 0;
        }

        public static float GetGroupAxisValue(GameKeyGroup group)
        {
            if (!isEnabled) {
                return 0;
            }

            // Returns the strongest input among the group's codes. Starting at 0 means an empty
            // group yields 0, and a held key gives 1.
            float v = 0;

            for (int i = 0; i < group.keyCodes.Length; i ++)
            { 
                var keyCode = group.keyCodes[i];
                if (IsAxis(keyCode)) {
                    v = Mathf.Max(v, GetRawAxis(keyCode));
                }
                else {
                    v = Mathf.Max(v, UnityEngine.Input.GetKey((KeyCode)keyCode) ? 1 : 0);
                }
            }

            return v;
        }

        public static bool IsDown(GameKeyCode keyCode)
        {
            if (isEnabled)
            {
                // Axes have no built-in down event, so GetAxisChange compares this frame's held
                // state with the previous read.
                return IsAxis(keyCode) ? GetAxisChange(keyCode, true) : UnityEngine.Input.GetKeyDown((KeyCode)keyCode);
            }

            return false;
        }

        public static bool IsUp(GameKeyCode keyCode)
        {
            if (isEnabled)
            {
                return IsAxis(keyCode) ? GetAxisChange(keyCode, false) : UnityEngine.Input.GetKeyUp((KeyCode)keyCode);
            }

            return false;
        }

        // Some game key groups have multiple sets of keys (usually keyboard and gamepad)
        
        public static bool IsGroupPressed(GameKeyGroup group)
        {
            // Stops at the first matching code. This loop does not test isEnabled itself, but
            // IsPressed does, as do IsUp and IsDown below.
            for(int i = 0; i < group.keyCodes.Length; i ++) {
                if (IsPressed(group.keyCodes[i])) {
                    return true;
                }
            }
            return false;
        }

        public static bool IsGroupUp(GameKeyGroup group)
        {        
            for(int i = 0; i < group.keyCodes.Length; i ++) {
                if (IsUp(group.keyCodes[i])) {
                    return true;
                }
            }
            return false;
        }

        public static bool IsGroupDown(GameKeyGroup group)
        {        
            for(int i = 0; i < group.keyCodes.Length; i ++) {
                if (IsDown(group.keyCodes[i])) {
                    return true;
                }
            }
            return false;
        }

        public static float DeadZone(float axisValue)
        {
            // Only values above 0.2 pass; a negative value such as -0.9 becomes 0, so callers pass
            // one direction's magnitude.
            return axisValue > deadZone ? axisValue : 0;
        }

        public static string GetKeyName(GameKeyCode keyCode)
        {
            return keyCode.ToString();
        }

        // Very useful for wait for input implementations
        public static GameKeyCode GetActiveGamepadKey(int gamepadNum, IDictionary<GameKeyCode, bool> ignoredKeys = null)
        {
            // Bounds of this gamepad's axis and button blocks, derived from the generic extremes.
            // For example, gamepadNum 0 gives Joystick1AxisXPlus through Joystick1Axis20Minus.
            GameKeyCode minAxisCode = GameInput.GetJoystickConcreteCode(GameKeyCode.JoystickAxisXPlus, gamepadNum);
            GameKeyCode maxAxisCode = GameInput.GetJoystickConcreteCode(GameKeyCode.JoystickAxis20Minus, gamepadNum);

            GameKeyCode minButtonCode = GameInput.GetJoystickConcreteCode(GameKeyCode.JoystickButton0, gamepadNum);
            GameKeyCode maxButtonCode = GameInput.GetJoystickConcreteCode(GameKeyCode.JoystickButton19, gamepadNum);

            for (int i = 0; i < allKeyCodes.Length; i ++)
            {
                GameKeyCode keyCode = allKeyCodes[i];

                // Only the axes and buttons of this gamepad
                if (
                    ((int)keyCode >= (int)minAxisCode && (int)keyCode <= (int)maxAxisCode) ||
                    ((int)keyCode >= (int)minButtonCode && (int)keyCode <= (int)maxButtonCode)
                    )
                {
                    // A code counts as active past half travel. Codes mapped to true in
                    // ignoredKeys are passed over, while a false entry or an absent key is not.
                    if (GameInput.GetAxisValue(keyCode) > 0.5f)
                    {
                        bool ignored = false;
                        if (ignoredKeys != null) {
                            ignoredKeys.TryGetValue(keyCode, out ignored);
                        }

                        if(!ignored) {
                            return keyCode;
                        }
                    }
                }
            }
            return GameKeyCode.None;
        }

        public static GameKeyCode GetActiveKey()
        {
            for (int i = 0; i < allKeyCodes.Length; i ++)
            {
                GameKeyCode keyCode = allKeyCodes[i];

                // No joysticks!
                if ((int)keyCode >= (int)minJoystickButton) {
                    continue;
                }

                if (GameInput.GetAxisValue(keyCode) > 0.5f)
                {
                    return keyCode;
                }
            }

            return GameKeyCode.None;
        }
        
        public static void SetupMenuNavigation(JoystickConfig preferred = null)
        {
            // Without a preferred joystick this uses the first detected one, or slot 0 when none
            // was found. Bindings are copied from each setting's Value now, so later rebinds need
            // another call.
            JoystickConfig first = preferred == null ? GetFirstJoystick() : preferred;
            
            menuLeft.keyCodes = new GameKeyCode[]{
                GameKeyCode.LeftArrow,
                first.dPadLeft.Value,
                first.leftStickLeft.Value
            };

            menuRight.keyCodes = new GameKeyCode[]{
                GameKeyCode.RightArrow,
                first.dPadRight.Value,
                first.leftStickRight.Value
            };
            
            menuUp.keyCodes = new GameKeyCode[]{
                GameKeyCode.UpArrow,
                first.dPadUp.Value,
                first.leftStickUp.Value
            };

            menuDown.keyCodes = new GameKeyCode[]{
                GameKeyCode.DownArrow,
                first.dPadDown.Value,
                first.leftStickDown.Value
            };

            menuSubmit.keyCodes = new GameKeyCode[]{
                GameKeyCode.Return,
                GameKeyCode.Space,
                GameKeyCode.KeypadEnter,
                first.a.Value
            };

            menuCancel.keyCodes = new GameKeyCode[]{
                GameKeyCode.Escape,
                first.b.Value
            };

            // Escape is in both menuCancel and gameQuit, so one press satisfies both groups in the
            // same frame.
            gameQuit.keyCodes = new GameKeyCode[]{
                GameKeyCode.Escape,
                first.start.Value,
            };
        }
        
        public static bool IsAxis(GameKeyCode keyCode)
        {
            // Everything from JoystickAxisXPlus upward counts as an axis, including
            // MouseWheelMinus, the highest code.
            return (int)keyCode >= (int)minGenericJoystickAxis;
        }

        private static bool GetAxis(GameKeyCode keyCode)
        {
            string axisName = GetAxisName(keyCode);

            if (IsAxisPlus(keyCode)) {
                return UnityEngine.Input.GetAxisRaw(axisName) > deadZone;
            }

            return UnityEngine.Input.GetAxisRaw(axisName) < -deadZone;
        }

        // An axis key went held (held true) or let go (held false) since it was read in an earlier frame
        private static bool GetAxisChange(GameKeyCode keyCode, bool held)
        {
            // The first call in a frame moves the stored state to the previous slot and samples
            // anew. Later calls in that frame reuse the sample, so IsDown and IsUp agree however
            // often they are called. A code not polled every frame is compared with its last read,
            // however old.
            if (axisFrame[(int)keyCode] != Time.frameCount) {
                axisWasHeld[(int)keyCode] = axisHeld[(int)keyCode];
                axisHeld[(int)keyCode] = GetAxis(keyCode);
                axisFrame[(int)keyCode] = Time.frameCount;
            }

            // For example, if the previous read was not held and this one is, IsDown gets true and
            // IsUp gets false for the whole frame.
            return axisHeld[(int)keyCode] == held && axisWasHeld[(int)keyCode] != held;
        }

        private static float GetRawAxis(GameKeyCode keyCode)
        {
            string axisName = GetAxisName(keyCode);
            
            if (IsAxisPlus(keyCode)) {
                // Clamped so the opposite direction reads 0. For example, a raw -0.7 gives 0 for
                // the plus code and 0.7 for the minus code.
                return Mathf.Max(0, UnityEngine.Input.GetAxisRaw(axisName));
            }

            return Mathf.Max(0, -UnityEngine.Input.GetAxisRaw(axisName));
        }

        private static string GetAxisName(GameKeyCode keyCode)
        {
            // Halving maps each plus/minus pair onto one name. For example, JoystickAxisXPlus + 5
            // gives index 2, the entry "j_3".
            int realIndex = (((int)keyCode - (int)GameKeyCode.JoystickAxisXPlus) >> 1);
            return gamepadAxisNames[realIndex];
        }

        public static bool IsAxisPlus(GameKeyCode keyCode)
        {
            // Relies on plus codes having even enum values, which means JoystickAxisXPlus itself
            // must be even.
            return ((int)keyCode & 1) == 0;
        }

        /// <summary>
        /// Callbacks for LazyDetectJoysticks. coroutineHolder runs each onDetect coroutine, which
        /// receives the loaded config and its slot index, and onEnd runs after the scan.
        /// </summary>
        public class JoystickDetectConfig
        {
            public MonoBehaviour coroutineHolder;
            public Func<JoystickConfig, int, IEnumerator> onDetect;
            public Action onEnd;
        }
    }
}
