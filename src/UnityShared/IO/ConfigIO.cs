/*
 * Reads and writes settings objects as flat JSON files, where each public field holding an
 * ISetting becomes one string-valued key named after the field. Load and Save take either an
 * instance or, through the Static variants, a type whose fields are read with a null instance.
 * Loading pushes each parsed value through the setting's BoxedValue setter, which fires its change
 * and save callbacks; the shared isLoading flag turns Save into a no-op meanwhile. GenericSetting
 * keeps a current and a default value so that Save writes only settings that differ from their
 * default.
 */
using SimpleJSON;
using System;
using System.Reflection;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityShared.Common;

namespace UnityShared.IO
{
    public static class ConfigIO
    {
        /// <summary>
        /// Set for the span of one Load: a second Load throws while it is set, and any Save returns
        /// at once. Each return inside Load clears it.
        /// </summary>
        private static bool isLoading = false;

        public static bool LoadStatic(Type t, string fileName, ConfigIOMode mode = ConfigIOMode.SEND_SETTINGS_EVENT)
        {
            return Load(t, null, fileName, mode);
        }

        public static void SaveStatic(Type t, string fileName, ConfigIOMode mode = ConfigIOMode.NONE)
        {
            Save(t, null, fileName, mode);
        }

        public static bool Load(object o, string fileName, ConfigIOMode mode = ConfigIOMode.SEND_SETTINGS_EVENT)
        {
            return Load(o.GetType(), o, fileName, mode);
        }

        public static void Save(object o, string fileName, ConfigIOMode mode = ConfigIOMode.NONE)
        {
            Save(o.GetType(), o, fileName, mode);
        }

        private static bool Load(Type t, object instance, string fileName, ConfigIOMode mode = ConfigIOMode.SEND_SETTINGS_EVENT)
        {
            if (isLoading)
            {
                throw new Exception("Config is already loading.");
            }

            Debug.Log("Loading " + fileName);
            fileName += ".json";

            isLoading = true;

			// ASSET files are read through ResourcesExt from the game path, where a failed read
			// throws and ends in the catch. Other files come from the config folder, and a missing
			// one simply returns false.
			bool asset = (mode & ConfigIOMode.ASSET) == ConfigIOMode.ASSET;

            string realPath = asset ? 
				Utils.GetAbsoluteGamePath(fileName) :
				Utils.GetConfigPath(fileName);

            try
            {
                string json = string.Empty;

				if (asset) {
                    json = ResourcesExt.LoadText(realPath);
                }
				else 
				{
					if (!File.Exists(realPath)) {
						isLoading = false;
						return false;
					}

                    json = File.ReadAllText(realPath);
                }

                if (json.Length == 0) {
					isLoading = false;
					return false;
				}

				JSONNode saveFile = JSON.Parse(json);

                var fields = t.GetFields();
                foreach (FieldInfo f in fields)
                {
					var name = f.Name;
					// Keys absent from the file are skipped, so those settings keep their current
					// values. Fields that do not hold an ISetting are ignored even if a key
					// matches.
					JSONNode node = saveFile[name];
					if (node == null) { continue; }

					object value = f.GetValue(instance);
					if (value is ISetting)
					{
						ISetting setting = (ISetting)value;
						Type wrappedType = setting.GetWrappedType();

						// Enums are stored by name and parsed back with Enum.Parse. Other types go
						// through Convert.ChangeType with the invariant culture, so "1.5" reads as
						// 1.5 on any locale. ToLoadedValue lets a setting map the parsed value
						// before it is assigned.
						if (wrappedType.IsEnum)
						{
							setting.BoxedValue = setting.ToLoadedValue(
								Enum.Parse(wrappedType, node.Value)
							);
						}
						else
						{
							setting.BoxedValue = setting.ToLoadedValue(
								Convert.ChangeType(node.Value, wrappedType, CultureInfo.InvariantCulture)
							);
						}
					}
                }

                if ((mode & ConfigIOMode.SEND_SETTINGS_EVENT) == ConfigIOMode.SEND_SETTINGS_EVENT) {
                    Utils.SendMessageToAll("OnSettingsChanged", "all");
                }
            }
            catch (Exception e)
            {
				// A failure stops the field loop partway, so settings before the bad field keep
				// their new values and later ones are left untouched.
				Debug.LogError(e.Message);
				isLoading = false;
			    return false;
            }

			isLoading = false;
			return true;
        }

        private static void Save(Type t, object instance, string fileName, ConfigIOMode mode = ConfigIOMode.NONE)
        {
            // Returns silently while loading, so save callbacks fired by settings that Load
            // changes do not write the file back.
            if (isLoading) { return; }

			bool asset = (mode & ConfigIOMode.ASSET) == ConfigIOMode.ASSET;

			Debug.Log("Saving " + fileName);
            fileName += ".json";

            string realPath = asset ? 
                Utils.GetAbsoluteGamePath(fileName) :
                Utils.GetConfigPath(fileName);

			try
            {
				JSONNode saveFile = new JSONClass();

                FieldInfo[] fields = t.GetFields();

				bool all_default = true;

                for (int i = 0; i < fields.Length; i ++)
                {
                    FieldInfo field = fields[i];
					var name = field.Name;

					object value = field.GetValue(instance);
					if (value is ISetting)
					{
						ISetting setting = (ISetting)value;

						if (!setting.IsDefault)
						{
							all_default = false;
							saveFile[name] = Convert.ToString(setting.ToSavedValue(setting.BoxedValue), CultureInfo.InvariantCulture);
						}
					}
                }

				// When every setting is at its default, the file is deleted instead of written. A
				// later Load then finds nothing, and the defaults from code stay in force.
				if (all_default)
				{
					if (File.Exists(realPath)) {
						File.Delete(realPath);
					}
				}
				else
				{
					File.WriteAllText(realPath, saveFile.ToString(string.Empty));
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
			}
        }

		public class GenericSetting<T> : ISetting<T>, ISetting
		{
			protected T value;
			public T Value
			{
				get {
					return value;
				}
				set
				{
					// Callbacks run only on a real change as judged by object.Equals. onChange
					// runs before save, and the constructors set the field directly, so they fire
					// neither callback.
					if (!object.Equals(this.value, value))
					{
						this.value = value;
						if (onChange != null) {
							onChange(value);
						}
						if (save != null) {
							save();
						}
					}
				}
			}

			public object BoxedValue
			{
				get {
					return value;
				}
				set {
					Value = (T)value;
				}
			}

			protected T defaultValue;

			public virtual bool IsDefault {
				get {
					// Compares values in saved form, so a subclass overriding ToSavedValue decides
					// what counts as default. Constructors without startVal leave the default at
					// default(T).
					return object.Equals(ToSavedValue(value), ToSavedValue(defaultValue));
				}
			}

			private Action save;

			public event Action<object> onChange;

			public GenericSetting() {
				value = default(T);
			}

			public GenericSetting(Action save) {
				this.save = save;
				value = default(T);
			}

			public GenericSetting(T startVal) {
				value = startVal;
				defaultValue = startVal;
			}

			public GenericSetting(T startVal, Action save) {
				this.save = save;
				value = startVal;
				defaultValue = startVal;
			}

			public Type GetWrappedType()
			{
				return typeof(T);
			}

			public virtual object ToLoadedValue(object value)
			{
				return value;
			}

			public virtual object ToSavedValue(object value)
			{
				return value;
			}
		}
    }
}
