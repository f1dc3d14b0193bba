/*
 * Holds one joystick's gamepad bindings as setting objects whose defaults are generic key codes
 * turned into concrete codes for this joystick number. Load builds a file name from the given name
 * and a platform label and asks ConfigIO to fill the settings from it. Save writes back only after
 * Load has been given a non-empty name, so Load must come first. JoyMapping stores generic codes
 * and maps them back to this joystick on load, and JoyIgnore keeps ignored inputs as a
 * comma-separated string of generic codes. The static fields array is filled by the first instance
 * built and then shared by all instances.
 */
using UnityEngine;
using System.Reflection;
using UnityShared.IO;
using UnityShared.Common;

namespace UnityShared.Input {
    public class JoystickConfig {
        /// <summary>
        /// A group of config settings. This reflects the user setting.
        /// </summary>
        public string name = string.Empty;

        /// <summary>
        /// Static, so it is filled by the first constructor call and then reused by every later
        /// instance.
        /// </summary>
        private static FieldInfo[] fields; // list of user settings to persist
        /// <summary>
        /// Passed to GetJoystickConcreteCode, so defaults and loaded values point at this
        /// joystick's inputs.
        /// </summary>
        private int joystickNum;
        /// <summary>
        /// Stays empty until Load gets a non-empty name, and Save writes nothing while it is empty.
        /// </summary>
        private string fileName = string.Empty;

        #region joystick gamepad mappings
        // global input setting
        public JoyIgnore ignoredInput;

        // joystick gamepad buttons, the user will be setting this
        public JoyMapping dPadLeft;
        public JoyMapping dPadRight;
        public JoyMapping dPadUp;
        public JoyMapping dPadDown;
        public JoyMapping leftStickLeft;
        public JoyMapping leftStickRight;
        public JoyMapping leftStickUp;
        public JoyMapping leftStickDown;
        public JoyMapping rightStickLeft;
        public JoyMapping rightStickRight;
        public JoyMapping rightStickUp;
        public JoyMapping rightStickDown;
        public JoyMapping leftBumper;
        public JoyMapping rightBumper;

        public JoyMapping leftTrigger;
        public JoyMapping rightTrigger;

        public JoyMapping a;
        public JoyMapping b;
        public JoyMapping x;
        public JoyMapping y;

        public JoyMapping start;
        public JoyMapping back;
        #endregion

        public JoystickConfig(int joystickNum) {
            // Must be assigned before any JoyMapping is built, because JoyMapping's base call
            // reads parent.Number to make its concrete default.
            this.joystickNum = joystickNum;

            if (fields == null) {
                fields = Utils.GetFields<JoystickConfig, ISetting>();
            }
            ignoredInput = new JoyIgnore(this);
            dPadLeft = new JoyMapping(this, "DPad Left", GameKeyCode.JoystickAxis6Minus);
            dPadRight = new JoyMapping(this, "DPad Right", GameKeyCode.JoystickAxis6Plus);
            dPadUp = new JoyMapping(this, "DPad Up", GameKeyCode.JoystickAxis7Plus);
            dPadDown = new JoyMapping(this, "DPad Down", GameKeyCode.JoystickAxis7Minus);
            leftStickLeft = new JoyMapping(this, "LStick Left", GameKeyCode.JoystickAxisXMinus);
            leftStickRight = new JoyMapping(this, "LStick Right", GameKeyCode.JoystickAxisXPlus);
            leftStickUp = new JoyMapping(this, "LStick Up", GameKeyCode.JoystickAxisYMinus);
            leftStickDown = new JoyMapping(this, "LStick Down", GameKeyCode.JoystickAxisYPlus);
            rightStickLeft = new JoyMapping(this, "RStick Left", GameKeyCode.JoystickAxis4Minus);
            rightStickRight = new JoyMapping(this, "RStick Right", GameKeyCode.JoystickAxis4Plus);
            rightStickUp = new JoyMapping(this, "RStick Up", GameKeyCode.JoystickAxis5Minus);
            rightStickDown = new JoyMapping(this, "RStick Down", GameKeyCode.JoystickAxis5Plus);
            leftBumper = new JoyMapping(this, "LBumper", GameKeyCode.JoystickButton4);
            rightBumper = new JoyMapping(this, "RBumper", GameKeyCode.JoystickButton5);
            // Both triggers share axis 3: the left trigger is its plus half and the right trigger
            // its minus half.
            leftTrigger = new JoyMapping(this, "LTrigger", GameKeyCode.JoystickAxis3Plus);
            rightTrigger = new JoyMapping(this, "RTrigger", GameKeyCode.JoystickAxis3Minus);
            a = new JoyMapping(this, "A", GameKeyCode.JoystickButton0);
            b = new JoyMapping(this, "B", GameKeyCode.JoystickButton1);
            x = new JoyMapping(this, "X", GameKeyCode.JoystickButton2);
            y = new JoyMapping(this, "Y", GameKeyCode.JoystickButton3);
            start = new JoyMapping(this, "Start", GameKeyCode.JoystickButton7);
            back = new JoyMapping(this, "Back", GameKeyCode.JoystickButton6);
        }

        /// <summary>
        /// Save this settings to storage.
        /// </summary>
        public void Save() {
            // do nothing if custom mapping not load
            if (fileName != string.Empty) {
                // Saves to the file name built by Load, in ASSET mode.
                ConfigIO.Save(this, fileName, ConfigIOMode.ASSET);
            }
        }

        public int Number { get { return joystickNum; } }

        /// <summary>
        /// Load this setting from storage.
        /// </summary>
        /// <param name="name"></param>
        public void Load(string name) {
            string dir = Utils.PathAddBackslash("Joysticks/");
            this.name = name;
            // if no name, default mapping will be used.
            if (name != string.Empty) {
                // For example, the name "Pad" in a Windows player or editor gives dir followed by
                // "Pad-Windows".
                fileName = dir + name + "-" + GetPlatform();
                // The log shows only when loading succeeds, but fileName stays set on failure, so
                // a later Save still writes to it.
                if (ConfigIO.Load(this, fileName, ConfigIOMode.ASSET)) {
					Debug.Log("Custom gamepad mapping loaded: " + fileName);
				}
            } else {
                // Clearing the name makes Save do nothing, and the constructor defaults stay in
                // use.
                fileName = string.Empty;
            }
        }

        /// <summary>
        /// Editor and player on Windows or macOS collapse to one label, so both share one mapping
        /// file; any other platform uses its enum name.
        /// </summary>
        private string GetPlatform() {
            switch (Application.platform) {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    return "Windows";
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    return "OSX";
            }
            return Application.platform.ToString();
        }

        /// <summary>
        /// Keys in map are concrete codes for the parent joystick and every value is true; the
        /// setting counts as default while map is empty.
        /// </summary>
        public class JoyIgnore : ISetting<string> {
            private JoystickConfig parent;
            public System.Collections.Generic.Dictionary<GameKeyCode, bool> map;

            public JoyIgnore(JoystickConfig parent) {
                this.parent = parent;
                map = new System.Collections.Generic.Dictionary<GameKeyCode, bool>();
            }

            public event System.Action<object> onChange;

            public bool IsDefault {
                get {
                    return map.Count == 0;
                }
            }

            public string Value {
                get {
                    return FromMap();
                }
                set {
                    ToMap(value);
                }
            }

            public object BoxedValue {
                get {
                    return FromMap();
                }
                set {
                    ToMap((string)value);
                }
            }

            public System.Type GetWrappedType() {
                return typeof(string);
            }

            public object ToLoadedValue(object value) {
                return value;
            }

            public object ToSavedValue(object value) {
                return value;
            }

            /// <summary>
            /// Turns each concrete key back into its generic code and joins them with commas, in
            /// the dictionary's enumeration order; an empty map gives an empty string.
            /// </summary>
            private string FromMap() {
                string[] values = new string[map.Count];
                int i = 0;
                foreach (GameKeyCode code in map.Keys) {
                    values[i] = GameInput.GetJoystickGenericCode(code).ToString();
                    i++;
                }
                return string.Join(",", values);
            }

            /// <summary>
            /// Replaces the map from a comma-separated list of GameKeyCode names, trimming each
            /// part. A part that fails to parse, or that repeats a key already added, throws inside
            /// the try and is skipped, so "JoystickButton0, bogus" leaves one entry. An empty
            /// string also parses to nothing and leaves the map empty.
            /// </summary>
            private void ToMap(string input) {
                string[] values = input.Split(',');
                map.Clear();
                for (int i = 0; i < values.Length; i++) {
                    try {
                        GameKeyCode code = (GameKeyCode)System.Enum.Parse(typeof(GameKeyCode), values[i].Trim());
                        map.Add(GameInput.GetJoystickConcreteCode(code, parent.Number), true);
                    } catch (System.Exception) {
                        // do nothing
                    }
                }
            }
        }

        /// <summary>
        /// The base setting starts at the concrete form of the default code. ToSavedValue writes
        /// the generic code and ToLoadedValue turns a stored generic code into the concrete code
        /// for the parent joystick.
        /// </summary>
        public class JoyMapping : ConfigIO.GenericSetting<GameKeyCode> {
            private JoystickConfig parent;
            private string name = string.Empty;

            public JoyMapping(JoystickConfig parent, string name, GameKeyCode def)
            : base(GameInput.GetJoystickConcreteCode(def, parent.Number)) {
                this.name = name;
                this.parent = parent;
            }

            public string Name { get { return name; } }
            public int Number { get { return parent.Number; } }

            public override object ToSavedValue(object input) {
                int key = (int)input;
                return GameInput.GetJoystickGenericCode((GameKeyCode)key);
            }

            public override object ToLoadedValue(object input) {
                int key = (int)input;
                // Reads the parent's joystickNum field directly; it is the same value as Number.
                return GameInput.GetJoystickConcreteCode((GameKeyCode)key, parent.joystickNum);
            }
        }
    }
}
