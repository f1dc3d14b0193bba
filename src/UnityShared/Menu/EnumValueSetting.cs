using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityShared.IO;

namespace UnityShared.Menu {
    /// <summary>
    ///      Display all enum values and cycle through it by flip the value element. <br/>
    ///      This uses default ValueSetting::Execute like all other handlers uses. In input events <br/>
    ///      this will be next setting. If you want to go back, set appropriate callback in <br/>
    ///      ValueSetting::MoveLeft <br/>
    /// <para/> As of now, this cannot work with custom event handler. Also this does not support any concrete case <br/>
    /// because I built this for all path setting cases. In future if this gets ambiguous, will change it. <br/>
    /// </summary>
    public class EnumValueSetting : IMenuActionHandler {
        // cache settings lookup in constructor for faster access in run time
        private Dictionary<object, int> enumToIndex = new Dictionary<object, int>();
        private Dictionary<object, string> enumToString = new Dictionary<object, string>();
        public Func<object, string> settingToString;
        private object[] settingsValues;
        private int currentIndex;
        private Type wrappedType;
        private ValueSetting valueHandler;
        private Action<object> dataCallback;
        private ISetting setting;

        public EnumValueSetting(ISetting setting) {
            this.setting = setting;
            Init();
        }

        /// <summary>
        /// setup runs before Init, so a settingToString assigned there is used when caching.
        /// Assigning it later has no effect, because the strings are already cached.
        /// </summary>
        public EnumValueSetting(ISetting setting, Action<EnumValueSetting> setup) {
            this.setting = setting;
            setup(this);
            Init();
        }

        private void Init() {
            valueHandler = new ValueSetting(setting, (ValueSetting handler) => {
                handler.settingToString = InternalSettingToString;
                handler.nextSetting = NextSetting;
				handler.prevSetting = PrevSetting;
            });

            if (settingToString == null) {
                settingToString = DefaultSettingToString;
            }


            wrappedType = setting.GetWrappedType();
            if (wrappedType.IsEnum) {
                CacheValues(); // cache enum values at the start for faster access in runtime
            } else {
                throw new Exception("Enum is required for this handler.");
            }



            // The current value must be one of the cached enum values, or the lookup throws
            // KeyNotFoundException.
            currentIndex = enumToIndex[setting.BoxedValue];


            // Keeps currentIndex in step when the setting is changed from elsewhere.
            dataCallback = (object val) => {
                currentIndex = enumToIndex[val];
            };
            // slightly different than ValueSetting as this updates based on setting (controlled by enum)
            setting.onChange += dataCallback;
        }

        public void AttachTo(UIBehaviour element) {
            valueHandler.AttachTo(element);
        }

        public void Execute() {
            NextSetting(setting.BoxedValue);
        }

        private void CacheValues() {
            settingsValues = EnumExt.GetConvertedValues<object>(wrappedType);
            for (int i = 0; i < settingsValues.Length; i++) {
                object item = settingsValues[i];
                // Dictionary.Add throws if two converted values are equal.
                enumToIndex.Add(item, i);
                enumToString.Add(item, settingToString(item));
            }
        }

        private static string DefaultSettingToString(object setting) {
            return setting.ToString();
        }

        private string InternalSettingToString(object setting) {
            return enumToString[setting];
        }

        // keyboard input
        private object NextSetting(object value) {
            // Steps from currentIndex and ignores the argument. For example, with 3 values index 2
            // wraps to 0.
            currentIndex = (currentIndex + 1) % settingsValues.Length;
            setting.BoxedValue = settingsValues[currentIndex];
            return setting.BoxedValue;
        }

        // also keyboard input
        private object PrevSetting(object value) {
            // Length is added before subtracting so the operand stays non-negative. For example,
            // with 3 values index 0 gives (0+3-1)%3 = 2.
            currentIndex = (currentIndex + settingsValues.Length - 1) % settingsValues.Length;
            setting.BoxedValue = settingsValues[currentIndex];
            return setting.BoxedValue;
        }

        public void CleanUp() {
            valueHandler.CleanUp();
            setting.onChange -= dataCallback;
        }
    }
}
