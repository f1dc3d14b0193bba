using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityShared.Common;
using System.IO;
using System;
using System.Xml.Serialization;
using SpawnEffect = Butcher.Game.SpawnEffects.SpawnEffect;

namespace Butcher.Game.Level
{
    /// <summary>
    /// The following class handles an individual spawn. It handles initializing a spawn, its settings, and its behavior.
    /// </summary>
    public class Spawner : MonoBehaviour, IComparable{

        /// <summary>
        /// How far away the spawn point has to be from the player character to consider spawning elsewhere
        /// </summary>
        public const float maxAlternativeSpawnDistance = 64;

        /// <summary>
        /// A prefab that this spawner creates
        /// </summary>
        [SerializeField]
        private Spawn prefab; 

        /// <summary>
        /// Is this spawner going to generate a single static spawn?
        /// </summary>
        private bool isStatic = false;

        /// <summary>
        /// A spawn that is instantiated when the level is loaded if this spawner is static
        /// </summary>
        private Spawn staticSpawn = null;

        /// <summary>
        /// Mapping from the prefab's settable field names to their information
        /// </summary>
        private Dictionary<string, UnityShared.Common.ISettableMemberInfo> spawnMembers = null;

        /// <summary>
        /// Child that contains editor info (e.g. icons and collider)
        /// </summary>
        [SerializeField]
        private GameObject editorInfo;

        /// <summary>
        /// Same as the spawn settings but a few more are set by the editor
        /// </summary>
        private Dictionary<string, object> settings = new Dictionary<string, object>();

        /// <summary>
        /// Alternate spawn positions.  
        /// </summary>
        public List<Vector2> alternateSpawnPoints = new List<Vector2>();

        /// <summary>
        /// Scratch list reused by ChooseAlternateSpawnPoint so each call avoids allocating a new
        /// list.
        /// </summary>
        private List<Vector2> positions = new List<Vector2>();

        /// <summary>
        /// Gets and sets the prefab.  This will change the type of spawn that the
        /// spawner makes.  It will also clear the spawner's settings.
        /// </summary>
        public Spawn Prefab {
            get {
                return prefab;
            }
            set {
                // Assigning the same prefab again keeps the current settings.
                if (prefab != value) {
                    prefab = value;

                    //Clear the settings that haven't been copied
                    spawnMembers = null; 
                    settings.Clear();

                    if (isStatic) {
                        // The static instance is rebuilt so it reflects the new prefab.
                        RespawnStatic();
                    }
                }
            }
        }

        /// <summary>
        /// Gets and sets whether this spawner should generate one instance of the object
        /// that is in existence when the level is loaded
        /// </summary>
        public bool Static {
            get { return isStatic; }
            set {
                if (isStatic != value) {
                    isStatic = value;

                    if (!isStatic) {
                        if (staticSpawn != null) {
                            GameObject.Destroy(staticSpawn.gameObject);
                            staticSpawn = null;
                        }
                    }
                    else {
                        // isStatic is already true here, so Spawn() shows the instance
                        // immediately, without the delayed effect.
                        staticSpawn = Spawn();
                    }
                }
            }
        }

        /// <summary>
        /// Called when the spawner is destroyed
        /// </summary>
        void OnDestroy()
        {
            if (staticSpawn != null)
            {
                GameObject.Destroy(staticSpawn.gameObject);
            }
        }

        /// <summary>
        /// Allocates the editor field ids the first time a spawner wakes up
        /// </summary>
        void Awake()
        {
            // fieldIDs is static and shared by every spawner, so only the first Awake allocates
            // ids.
            if (!fieldIDInitialized)
            {
                for (int i = 0; i < fieldIDs.Length; i++)
                {
                    fieldIDs[i] = Butcher.InGameEditor.CommonGUI.GetNextContentID();
                }
                fieldIDInitialized = true;
            }
        }

        /// <summary>
        /// Destroys every object inside of the level's object container
        /// </summary>
        public static void RemoveAllSpawns()
        {
            Transform container = LevelManager.Instance.ObjectsContainer;
            int count = container.childCount;
            // Destroy is deferred to the end of the frame, so the children keep their indices for
            // the whole loop.
            for (int i = 0; i < count; i++)
            {
                GameObject.Destroy(container.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Respawns all static spawns and stops any pending delayed spawns
        /// </summary>
        public static void RestartAllSpawners()
        {
            foreach (Spawner spawner in LevelManager.Instance.Spawners)
            {
                if (spawner.isStatic)
                {
                    spawner.RespawnStatic();
                }
                // This also cancels any DelayedSpawn in progress. A spawn it was holding inactive
                // stays inactive.
                spawner.StopAllCoroutines();
            }
        }

        /// <summary>
        /// Writes the spawner's prefab id, name, position, static flag, settings
        /// and alternate spawn points.
        /// </summary>
        public void Save(System.IO.BinaryWriter writer)
        {
            // With no prefab, an empty id is written so the record layout stays the same.
            writer.Write(prefab == null ? string.Empty : prefab.guid);
            writer.Write(gameObject.name);
            writer.Write(transform.position.x);
            writer.Write(transform.position.y);
            writer.Write(isStatic);

            // The layout is a count followed by key/tagged-value pairs. Load reads them back in
            // exactly this order.
            writer.Write(settings.Count);
            foreach (var pair in settings){
                writer.Write(pair.Key);
                SaveType(pair.Value, writer);
            }

            //Alternate spawn position data
            writer.Write(true);
            writer.Write(alternateSpawnPoints.Count);
            for (int i = 0; i < alternateSpawnPoints.Count;i++)
            {
                Vector2 vec = alternateSpawnPoints[i];
                writer.Write(vec.x);
                writer.Write(vec.y);
            }
            // End marker. Load reads it and discards it.
            writer.Write(false);
        }

        /// <summary>
		/// The spawner must know what sort of object it is spawning before it can properly
        /// load its data. This is unfortunately a bit complex thanks to the way Unity saves
        /// per-object data separately from its ID.  Furthermore, the Spawner itself can
        /// easily change its type and the settings associated with it in the editor.
        /// Because of this, the spawner's full data must be loaded prior to creating
        /// any object open load.  This then means that this Load function must
        /// create all objects and save prefabids in a dictionary before calling
        /// the LoadFromReader routines.  When an object is constructed, it will
        /// request its full type information by looking up its ID and grabbing the
        /// stored type if it has not been loaded already.
        /// </summary>
        /// <param name="reader"></param>
        public void Load(BinaryReader reader)
        {
            //Grab the prefab
            string guid = reader.ReadString();
            // Reset first so an unknown guid leaves prefab null rather than keeping the previous
            // one.
            prefab = null;
            if (GameManager.GUIDToSpawn.ContainsKey(guid))
            {
                prefab = GameManager.GUIDToSpawn[guid];
            }

            //Get the name and position (in that order)
            gameObject.name = reader.ReadString();

            //Generate a list of all settable properties and what their types are.  We need this to work
            //even if the prefab is null (to prevent exceptions from being thrown) so we will initialize
            //to an empty list.
            var properties = prefab == null ? new Dictionary<string, UnityShared.Common.ISettableMemberInfo>() : prefab.MapMembers();
            // C# evaluates arguments left to right, so x is read before y. The current z is kept.
            transform.position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), transform.position.z);
            isStatic = reader.ReadBoolean();

            int numSettings = reader.ReadInt32();
            spawnMembers = null;
            settings.Clear();
            for (int i = 0; i < numSettings; i++)
            {
                var key = reader.ReadString();
                bool hasProperty = properties.ContainsKey(key);
                UnityShared.Common.ISettableMemberInfo prop = null;
                if (hasProperty)
                {
                    prop = properties[key];
                }
                else if (prefab == null)
                {
                    //Prefab is null, which can occur if it's hot off the packaging (i.e. first save after loading
                    //the arconica_uprising_level_editor scene)
                    UnityEngine.Debug.LogError("Prefab " + gameObject.name + " is null");
                }
                else if(prefab.oldNamedSettings == null)
                {
                    UnityEngine.Debug.LogError("Prefab's old named settings " + prefab.name + " are null");
                }
                else
                {
                    //The prefab doesn't know about the setting.  Is it an old setting though?
                    string newName;
                    // An old name is translated to the current one, and the value is stored under
                    // the new key. If the new name is also unknown, prop stays null.
                    if (prefab.oldNamedSettings.TryGetValue(key, out newName))
                    {
                        key = newName;
                        properties.TryGetValue(key, out prop);
                    }
                }

                var type = prop != null ? prop.MemberType : null;
                // The value is read even when no property matches, because every value carries its
                // own tag and skipping it would misalign the rest of the stream. The type only
                // matters for enum tags.
                object value = LoadType(reader, type);
                //prop can be null if the setting was removed from the prefab between save instances.
                var oldSetting = prop != null ? prop.GetAttribute<ObsoleteAttribute>() : null;
                if(oldSetting == null)
                {
                    // Settings for removed properties are kept and saved again.
                    // CreateSpawnInstance skips them because they are not in spawnMembers.
                    settings[key] = value;
                }
                else
                {
                    // An obsolete setting is never stored under its own key. It is carried forward
                    // only when a converter exists and succeeds; otherwise it is dropped.
                    SpawnerConverterAttribute converter = prop.GetAttribute<SpawnerConverterAttribute>();
                    object newSetting;
                    if (converter != null && converter.Convert(prefab.GetComponent(prop.DeclaringType), value, out newSetting))
                    {
                        settings[converter.newPropertyName] = newSetting;
                    }
                }
            }

            // Defaults are filled in after loading and only for absent keys, so loaded values take
            // precedence.
            UpdateSpawnProperties();


            //The level editor won't save alternate spawn point data
            if (reader.ReadBoolean())
            {
                // The points are cleared only when a block is present; otherwise the existing list
                // is kept.
                int count = reader.ReadInt32();
                alternateSpawnPoints.Clear();
                for (int i = 0; i < count; i++)
                {
                    Vector2 vec = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                    alternateSpawnPoints.Add(vec);
                }

                //marker to end the data, so on error it doesn't ruin the whole level load.
                reader.ReadBoolean();
            }
        }
      

        /// <summary>
        /// Because we cannot control the XMLSerialize, SpawnerCustomEditor instances cannot be stored directly
        /// to XML so we resolve to using Unity's serializer on the PropertyToBase64 and Base64ToProperty functions 
        ///which may cause issues because of byte order.
        /// </summary>
        public static string PropertyToBase64(object value)
        {
            // This uses the same tagged encoding as SaveType, so Base64ToProperty reverses it
            // exactly.
            MemoryStream memStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memStream);

            //Actually write the save data
            Spawner.SaveType(value, writer);

            //Prepare a string and save the data
            memStream.Seek(0, SeekOrigin.Begin);
            // The writer leaves the stream at its end, so it is rewound before the whole content
            // is copied out.
            byte[] buffer = new byte[memStream.Length];
            memStream.Read(buffer, 0, (int)memStream.Length);

            // Binary Data encoded in Base64 string format, saved as serialized C# data
            return Convert.ToBase64String(buffer, Base64FormattingOptions.None);
        }

        public static object Base64ToProperty(string b64, System.Type propertyType)
        {
            MemoryStream memStream = new MemoryStream(Convert.FromBase64String(b64));

            BinaryReader reader = new BinaryReader(memStream);

            // propertyType is consulted only for enum tags.
            return LoadType(reader, propertyType);
        }

        /// <summary>
        /// Each value is written as a one-character tag followed by its payload. Types are matched
        /// exactly, and any other type, or null, is written as '?' and loads back as null.
        /// </summary>
        public static void SaveType(object value, System.IO.BinaryWriter writer)
        {
            var type = value == null ? null : value.GetType();
            if (typeof(bool) == type)
            {
                writer.Write('b');
                writer.Write((bool)value);
            }
            else if (typeof(string) == type)
            {
                writer.Write('s');
                writer.Write((string)value);
            }
            else if (typeof(int) == type)
            {
                writer.Write('i');
                writer.Write((int)value);
            }
            else if (typeof(float) == type)
            {
                writer.Write('f');
                writer.Write((float)value);
            }
            else if (typeof(Color) == type)
            {
                writer.Write('c');
                Color color = (Color)value;
                writer.Write(color.r);
                writer.Write(color.g);
                writer.Write(color.b);
                writer.Write(color.a);
            }
            else if (typeof(Vector2) == type)
            {
                writer.Write('v');
                Vector2 vec = (Vector2)value;
                writer.Write(vec.x);
                writer.Write(vec.y);
            }
            else if (typeof(Guid) == type)
            {
                writer.Write('G');
                // 16 bytes, matching ReadBytes(16) in LoadType.
                writer.Write(((Guid)value).ToByteArray());
            }
            else if (type != null && type.IsEnum)
            {
                writer.Write('E');
                // Writing the name first lets a value survive reordering of the enum. Unboxing to
                // int requires the enum's underlying type to be int.
                writer.Write(value.ToString());
                writer.Write((int)value); //As a fallback, save it as an int as well
            }
            else
            {
                writer.Write('?'); //Unsupported type
            }
        }
        public static object LoadType(System.IO.BinaryReader reader, System.Type propType)
        {
            // The tag decides how many bytes follow. An unrecognised tag returns null and reads
            // nothing more.
            var variant = reader.ReadChar();
            switch (variant)
            {
                case '?':
                    return null; //Unsupported type
                case 'b':
                    return reader.ReadBoolean();
                case 's':
                    return reader.ReadString();
                case 'f':
                    return reader.ReadSingle();
                case 'i':
                    return reader.ReadInt32();
                case 'c':
                    return new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                case 'v':
                    return new Vector2(reader.ReadSingle(), reader.ReadSingle());
                case 'e': //'e' for enum is deprecated
                    //These should not be stored using enumerated values anymore, but for historical reasons
                    //this remains valid
                    return System.Enum.Parse(propType, reader.ReadString());
                case 'G': //GUID
                    return new System.Guid(reader.ReadBytes(16));
                case 'E': //Enum data fail-safe
                    var enumString = reader.ReadString();
                    try
                    {
                        System.Object enumData = System.Enum.Parse(propType, enumString);
                        // Both branches consume the trailing int, so the reader stays aligned
                        // whichever path is taken.
                        reader.ReadInt32(); //Skip the fail-safe which we don't need
                        return enumData;
                    }
                    catch (Exception)
                    {
                        //IF the enumtype is incorrect, fall back on the integer that we saved
                        int intDat = reader.ReadInt32();
                        try
                        {
                            return Enum.ToObject(propType, intDat);
                        }
                        catch (Exception)
                        {
                            //If that fails, fall back on the first possible value within the enum (value 0)
                            try
                            {
                                return Enum.GetValues(propType).GetValue(0);
                            }
                            catch (Exception)
                            {
                                //if that fails, we can safely assume that there are no values within the enum (empty enum)
                                //fall back on val 0, as that will most likely be the only (unused) value within the enum.
                                return 0;
                            }
                        }
                    }
                default:
                    return null;
            }
        }

        /// Built during the editor to assist with picking a prefab
        /// <summary>
        /// An incrementing id for controls on the editor.  This is used to change focus between fields when
        /// the editor is used to spawn a level.
        /// </summary>
        private static int prefabDropDownID = Butcher.InGameEditor.CommonGUI.GetNextContentID();

        /// <summary>
        /// Max number of fields; we can probably use a resizeable structure but it is too hard to
        /// predict how many members a Spawn would contain and how many fields they would need
        /// to display.
        /// </summary>
        private static int maxFields = 32;

        /// <summary>
        /// List of field ids to allocate
        /// </summary>
        private static int[] fieldIDs = new int[maxFields];

        /// <summary>
        /// Has a field ID been initialized for each possible member?
        /// </summary>
        private static bool fieldIDInitialized = false;

        /// <summary>
        /// Typically null but if there is a custom editor being used, this holds that editor.
        /// This object takes a list of spawners
        /// </summary>
        public static SpawnerCustomEditor currentEditor = null;

        /// <summary>
		/// Draws the game editor settings for the spawn object, allowing spawns
        /// to be customized.
        /// </summary>
        public void DrawEditor(Spawn[] prefabs, out bool changed)
        {
            changed = false;

            // currentEditor is static, so only one custom editor is open across all spawners.
            // Drawing any other spawner closes it.
            if(currentEditor != null && currentEditor.spawner != this)
            {
                //this isn't where the current editor is being used, so don't show it from here
                currentEditor = null;
            }

            if (currentEditor != null)
            {
                //We're using a custom editor to edit this value, call it and don't draw the regular default stuff.
                GUILayout.BeginHorizontal();
                GUILayout.Label(currentEditor.propertyName + " editor:");
                GUILayout.Space(10);
                GUILayout.EndHorizontal();
                currentEditor.DrawEditor(ref changed);

				bool shouldLeave = GUILayout.Button("Back");
				if(changed || shouldLeave) {
					// The edited data is written back on every change and on leaving.
					settings[currentEditor.propertyName] = currentEditor.GetData();

					//We changed something, respawn this spawn
					CancelInvoke("RespawnStatic");
					// Cancelling first debounces the respawn: a burst of edits causes one respawn,
					// one second after the last change. RespawnStatic does nothing unless the
					// spawner is static.
					Invoke("RespawnStatic", 1);
				}
				if( shouldLeave ) {
					currentEditor = null;
				}

                //Draw nothing else
                return;
            }

            if (spawnMembers == null)
            {
                UpdateSpawnProperties();
            }

            GUILayout.BeginHorizontal();
            GUILayout.Label("Name:", GUILayout.Width(80));
            var newName = GUILayout.TextField(gameObject.name);
            // GUI.changed stays set for the rest of the GUI pass, so the value is also compared to
            // avoid false changes.
            if (GUI.changed && newName != gameObject.name) {
                changed = true;
                gameObject.name = newName;
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("Prefab:", GUILayout.Width(80));
            var newPrefab = Butcher.InGameEditor.CommonGUI.DropDown<Spawn>(prefabDropDownID, prefabs, Prefab, ConvertPrefabToString);
            if (GUI.changed && newPrefab != Prefab)
            {
                changed = true;
                Prefab = newPrefab;
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            var newStatic = GUILayout.Toggle(Static, "static");
            if (GUI.changed && newStatic != Static)
            {
                changed = true;
                Static = newStatic;
            }
            GUILayout.EndHorizontal();

            GUILayout.Space(20);

            if (spawnMembers != null)
            {

                //Draw all the settable fields
                int cur = 0;
                foreach (var prop in spawnMembers.Values)
                {
                    cur++;//Always increment, we need fields to be distinct                    
                    // cur is incremented before use, so fieldIDs[0] is never used and at most 31
                    // properties get a field. Obsolete properties still consume an id, which keeps
                    // each visible property's id stable between frames.
                    if (cur >= fieldIDs.Length)
                    {
                        break; //If we reach the end of the field ids, stop drawing properties
                    }
                    //Hide obsolete values
                    var oldSetting = prop.GetAttribute<ObsoleteAttribute>();
                    if(oldSetting != null){
                        continue;
                    }
                    var readOnly = prop.GetAttribute<ReadOnlyAttribute>();
                    

                    GUILayout.BeginHorizontal();
                    GUILayout.Label(prop.Name, GUILayout.Width(80));
                    if (readOnly != null)
                    {
                        // A read-only property must already have a value in settings (loaded or
                        // defaulted). Otherwise this lookup throws.
                        GUILayout.Label(settings[prop.Name].ToString());
                    }
                    else
                    {                        
                        DrawProperty(fieldIDs[cur], prop, ref changed); // Extra logic to prevent drawing editable read only values
                    }
                    GUILayout.EndHorizontal();
                }
            }
            
            //Some kind of change occurred
			if(GUI.changed && Static){
				//We changed something, respawn this spawn
				CancelInvoke("RespawnStatic");
				Invoke("RespawnStatic", 1);
			}
        }        
        private string ConvertPrefabToString(object obj)
        {
            return (obj as Spawn).gameObject.name;
        }

        /// <summary>
        /// Draws a single spawn setting
        /// </summary>
        /// <param name="id">the unique layout ID for this control</param>
        private void DrawProperty(int id, UnityShared.Common.ISettableMemberInfo prop, ref bool changed)
        {

            //Ensure that the settings have some valid values (if we end up with null
            //settings inside of XML, then we will fail to generate a level)
            if (!settings.ContainsKey(prop.Name))
            {
                //Use the default type value
                settings[prop.Name] = UnityShared.Common.Utils.GetDefault(prop.MemberType);
            }

            //Have a custom editor for a field
            SpawnerCustomEditorAttribute customEditor = prop.GetAttribute<SpawnerCustomEditorAttribute>();
            if(customEditor != null){
                if(GUILayout.Button("Edit")){
                    EnterCustomEditor(prop, customEditor);
                }
                // Properties with a custom editor show only a button here. Their value is written
                // back by the custom editor branch of DrawEditor.
                return;
            }

            //See if the field has a special drop down attached
            SpawnerFileDropDownAttribute filedd = prop.GetAttribute<SpawnerFileDropDownAttribute>();
            object newValue = null;
            try{
                if (filedd != null)
                {
                    // When no file list is returned, newValue stays null and the setting is left
                    // unchanged.
                    var values = GetDropDownFiles(filedd);
                    if (values != null)
                    {
                        //Draw a file drop down
                        newValue = Butcher.InGameEditor.CommonGUI.DropDown<string>(id, values, (string)settings[prop.Name]);
                    }                
                }
                else
                {
                    //Use the default editor
                    newValue = Butcher.InGameEditor.CommonGUI.AutoField(prop.MemberType, settings[prop.Name], id);
                }
            }catch(Exception e){
                throw new Exception("Exception thrown by " + prop.Name +  " (type: " + prop.MemberType.Name + ", setting value type: " + settings[prop.Name].GetType().Name + "): " + e.Message, e);
            }

            //Changed value
            if (GUI.changed && newValue != null && settings[prop.Name] != newValue) {
                settings[prop.Name] = newValue;
                changed = true;
            }
        }

        /// <summary>
        /// Updates alternate spawn points to reflect moving the spawn
        /// </summary>
        /// <param name="amount"></param>
        private void MovedBy(Vector2 amount) {
            for (int i = 0; i < alternateSpawnPoints.Count; i++) {
                alternateSpawnPoints[i] -= amount;
            }
        }

        /// <summary>
        /// Starts a custom editor
        /// </summary>
        private void EnterCustomEditor(UnityShared.Common.ISettableMemberInfo prop, SpawnerCustomEditorAttribute customEditor)
        {
            // The editor type needs a public parameterless constructor and must derive from
            // SpawnerCustomEditor.
            currentEditor = Activator.CreateInstance(customEditor.editor) as SpawnerCustomEditor;
            currentEditor.spawner = this;
            currentEditor.propertyName = prop.Name;
            // DrawProperty has already ensured an entry exists for this property.
            currentEditor.SetData(settings[prop.Name]);
        }

        private List<string> GetDropDownFiles(SpawnerFileDropDownAttribute dropDownAttr)
        {
            return UnityShared.Common.Utils.GetAssetsInDirectory(dropDownAttr.directory, dropDownAttr.type);
        }

        /// <summary>
        ///  Update the settings based upon the spawning prefab.  Control changes
        /// may affect the values of the current prefab (such as when it is set
        /// from an existing Spawner).  For instance, if a Spawner already has a
        /// "ItemReward" and the settings are loaded, the prefab may no longer
        /// be ItemReward.  Although an ItemPickup may  also have an ItemReward
        /// setting, we should always prefer it over a guid.
        /// </summary>
        private void UpdateSpawnProperties()
        {
            if (prefab == null)
            {
                // With no prefab, spawnMembers stays null, so callers try mapping again on the
                // next spawn or draw.
                return;
            }

            //Update the member info (which makes the setting change to the prefab actually work)
            spawnMembers = prefab.MapMembers();

            //Default the default settings (used for generating the editor UI)
            Spawn.DefaultSettings additionalDefaultSettings = prefab.defaultSettings;

            //Copy over default settings listed inside of the prefab.  These are settings that we don't need to
            //alter through the UI (like setting an id to a guid).
            foreach (var prop in spawnMembers.Values)
            {
                // Value precedence is: existing setting, then the prefab's Base64 default, then a
                // fresh Guid, then the attribute default. The Base64 strings use the
                // PropertyToBase64 format.
                if (additionalDefaultSettings.ContainsKey(prop.Name) && !settings.ContainsKey(prop.Name))
                {
                    settings[prop.Name] = Base64ToProperty(additionalDefaultSettings[prop.Name], prop.MemberType);
                }

                //Fill in defaults if it wasn't provided (e.g. if a default is only specified in a field attr and not
                //in the defaultSettings
                if (!settings.ContainsKey(prop.Name))
                {
                    var spawnAttr = prop.GetAttribute<SpawnerAttribute>();


                    //the spawn will block because of the null... so we need to fill it in.
                    if (prop.MemberType == typeof(Guid))
                    {
						//Give the thing a unique key
						settings[prop.Name] = System.Guid.NewGuid();
                    }
                    else if (spawnAttr.hasDefault)
                    {
                        // Members come from Spawn.GetMembersInComponent, which selects them by
                        // SpawnerAttribute, so spawnAttr is present. ChangeType requires the
                        // default to be convertible to the member type.
                        settings[prop.Name] = System.Convert.ChangeType(spawnAttr.defaultValue, prop.MemberType);
                    }
                }
            }
        }

        /// <summary>
        /// Draws editor for a static spawn
        /// </summary>
        public void DrawGizmo()
        {
            if (isStatic && staticSpawn != null)
            {
                staticSpawn.SendMessage("DrawGizmo", SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Initialize static spawns if needed.  This is called one time
        /// during the initialization of the level.
        /// </summary>
        public void InitStatic()
        {
            if (isStatic)
            {
                // This does not destroy an existing static instance, so it is meant to be called
                // only once per level load.
                staticSpawn = Spawn<Spawn>();
            }
        }

        /// <summary>
        /// Respawns a static spawn; for use during level creation.
        /// </summary>
        public void RespawnStatic()
        {
            if (isStatic)
            {
                if (staticSpawn != null)
                {
                    GameObject.Destroy(staticSpawn.gameObject);
                }
                // Spawn<Spawn> returns null when there is no prefab, leaving no static instance.
                staticSpawn = Spawn<Spawn>();
            }
        }

        /// <summary>
        /// Spawns the prefab at the stored position.
        /// </summary>
        /// <returns></returns>
        public Spawn Spawn()
        {
            return Spawn(transform.position);
        }

        /// <summary>
        /// Spawns the prefab at the specified position (ignoring z) 
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public Spawn Spawn(Vector2 position)
        {
            if (spawnMembers == null)
            {
                UpdateSpawnProperties();
            }

            Spawn spawn = CreateSpawnInstance(position);

            if (spawn == null)
            {
                return null;
            }

            // The flag is reset before PreRespawn so any receiver can veto the spawn by setting it
            // to false.
            spawn.canSpawn = true;
            spawn.SendMessage("PreRespawn", spawn, SendMessageOptions.DontRequireReceiver);

            bool removeSpawn = !spawn.canSpawn;

            // Static spawns, and spawns without an effect, appear at once. Others stay hidden
            // until DelayedSpawn finishes.
            if (!removeSpawn && !isStatic && spawn.spawnEffect != null)
            {
                spawn.gameObject.SetActive(false);
                StartCoroutine(DelayedSpawn(spawn));
            }

            // Needed for the serverspawners to get rid of spawns that wont appear
            if (removeSpawn)
            {
                // A vetoed spawn is still returned. Unity destroys it at the end of the frame.
                Destroy(spawn.gameObject);
            }

            return spawn;
        }

        /// <summary>
        /// Spawns the prefab at the stored position and avoids the spawn delay if any.
        /// </summary>
        /// <returns></returns>
        public Spawn SpawnNow()
        {
            return SpawnNow(transform.position);
        }

        /// <summary>
        /// Spawns the prefab at the stored position and avoids the spawn delay if any.
        /// </summary>
        /// <returns></returns>
        public Spawn SpawnNow(Vector2 position)
        {
            if (spawnMembers == null)
            {
                UpdateSpawnProperties();
            }
            
            // Unlike Spawn, this skips the PreRespawn veto and the spawn effect.
            Spawn spawn = CreateSpawnInstance(position);
            
            if (spawn == null)
            {
                return null;
            }

			// Remove spawner if destroy on hardcore and in hardcore or above!
			if (spawn.destroyOnHardcore && SaveGame.saveData.storyDifficulty >= Difficulty.HARDEST) {
				// The object is still returned, and Unity destroys it at the end of the frame.
				GameObject.Destroy(spawn.gameObject);
			}
            
            return spawn;
        }

        /// <summary>
        /// Spawns the object at our current position and returns the specified
        /// component attached to the result.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T Spawn<T>() where T : Component
        {
            return Spawn<T>(transform.position);
        }

        /// <summary>
        /// Spawns the  object at the specified position and returns the specified
        /// component attached to the result.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T Spawn<T>(Vector2 position) where T : Component
        {
            // The prefab is checked first so a missing component returns null without
            // instantiating anything.
            if (prefab == null || prefab.GetComponent<T>() == null){
                return null;
            }
            var rez = Spawn(position);
            return rez.GetComponent<T>();
        }

        /// <summary>
        /// Spawns the object at our current position and returns the specified
        /// component attached to the result which avoids any delays in spawning.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T SpawnNow<T>() where T : Component
        {
            return SpawnNow<T>(transform.position);
        }

        /// <summary>
        /// Spawns the  object at the specified position and returns the specified
        /// component attached to the result which avoids any spawn delay if any.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T SpawnNow<T>(Vector2 position) where T : Component
        {
            if (prefab == null || prefab.GetComponent<T>() == null){
                return null;
            }
            var rez = SpawnNow(position);
            return rez.GetComponent<T>();
        }

        /// <summary>
        /// Sets a flag indicating whether the spawn should display icons, which is used
        /// during the dynamic map to remove the child objects responsible for drawing
        /// icons in the editor.
        /// </summary>
        /// <param name="mode">whether or not to draw an icon</param>
        public void SetEditorMode(bool mode) {
            if (editorInfo != null) {
                editorInfo.SetActive(mode);
            }
        }

        /// <summary>
        /// Gets the static object attached to this spawn if one exists; otherwise
        /// throws an exception.
        /// </summary>
        public T GetStatic<T>() where T : Spawn
        {
            if (!isStatic)
            {
                throw new UnityException("This spawner is not static!");
            }
            return staticSpawn as T;
        }

        /// <summary>
        /// Called when the static spawner moves
        /// </summary>
        public void MoveStaticSpawner()
        {
            if (isStatic && staticSpawn != null)
            {
                // The static instance keeps its own z.
                staticSpawn.transform.position = new Vector3(transform.position.x, transform.position.y, staticSpawn.transform.position.z);
                staticSpawn.SendMessage("UpdateAfterMove", SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Copies settings from another spawner
        /// </summary>
        /// <param name="source">the other spawner</param>
        public void CopySettings(Spawner source)
        {
            name = source.name;
            // Assigning the field directly bypasses the Prefab setter, so there is one respawn at
            // the end instead of one per change.
            prefab = source.prefab;
            spawnMembers = null;
            isStatic = source.isStatic;
            settings.Clear();
            foreach (var item in source.settings)
				settings.Add(item.Key, item.Value);
			

            // This does nothing unless the copied flag made this spawner static.
            RespawnStatic();
        }
        IEnumerator DelayedSpawn(Spawn spawn)
        {
            float initTime = Time.time;
            SpawnEffects.SpawnEffect effect = spawn.spawnEffect;

            spawn.gameObject.SetActive(false);
            effect.StartRespawn(spawn.transform.position);
            WaitForSeconds wait = new WaitForSeconds(0.01f);

            // A delay of zero or less skips the progress phase and finishes on the first step.
            if (spawn.SpawnDelay > 0)
            {
                // The null check uses Unity's overload, so the loop stops if the spawn is
                // destroyed while waiting.
                while ((spawn != null) && (Time.time <= initTime + spawn.SpawnDelay))
                {
                    // Progress runs from 0 to at most 1. For example, with a 0.5 s delay, 0.25 s
                    // in gives 0.5.
                    effect.ProcessRespawn(spawn.transform.position, (Time.time - initTime) / spawn.SpawnDelay);
                    yield return wait;
                }
            }

            if (spawn != null)
            {
                effect.FinishRespawn(spawn.transform.position);
                spawn.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Copies the supplied spawn and moves it to the specified position
        /// </summary>
        /// <param name="original"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static Spawn SpawnCopy(Spawn original, Vector2 position)
        {
            // Settings are not applied, and no alternate point is chosen.
            return PrepareSpawn(original.name, original, position);
        }


        /// <summary>
        /// A testing spawn just returns where the spawn would spawn at.  Should be used
        /// as a way of getting where the player would spawn at without instantiating 
        /// actual objects.
        /// </summary>
        public Vector2 TestSpawn(Vector2 mockPlayerPos) {
            // With no alternate points, the list holds only the spawner's own position, so that
            // position is returned.
            return ChooseAlternateSpawnPoint(transform.position, mockPlayerPos);
        }

        /// <summary>
        /// Creates an empty instance at the specified position with all changed
        /// settings applied to it.
        /// </summary>
        /// <returns></returns>
        private Spawn CreateSpawnInstance(Vector2 position)
        {
            if (prefab == null)
            {
                return null;
            }

            // The Vector3 result is converted back to a Vector2 here. The spawner's z is reapplied
            // below.
            position = ChoosePoint(position);

            //Copy the object
            Spawn spawn = PrepareSpawn(name, prefab, new Vector3(position.x, position.y, transform.position.z));

            //Apply settings (they are assumed to be in correct type)
            foreach (var pair in settings)
            {
                // Keys without a matching member, such as removed properties, are skipped.
                if (spawnMembers.ContainsKey(pair.Key))
                {

                    UnityShared.Common.ISettableMemberInfo memberInfo = spawnMembers[pair.Key];
                    Component comp = spawn.GetComponent(memberInfo.DeclaringType.Name);
                    object value = pair.Value;
                    // Stored values must be non-null. A mismatched type is converted, for example
                    // an int 3 becomes 3f for a float member.
                    if (value.GetType() != memberInfo.MemberType)
                    {
                        value = System.Convert.ChangeType(value, memberInfo.MemberType);
                    }

                    if (memberInfo != null)
                    {
                        memberInfo.Set(comp, value);
                    }
                }
            }

            return spawn;
        }
        /// <summary>
        /// Chooses the position the spawn will be at based upon the viability of the alternate
        /// spawn points compared to the default spawn point.  This assumes that the spawn will be
        /// instantiated in the current level
        /// </summary>
        private Vector3 ChoosePoint(Vector2 position)
        {
            
            // Without alternate points or a current level, the requested position is used
            // unchanged.
            if (alternateSpawnPoints.Count > 0 && ScriptEnvironment.CurrentLevel != null)
            {
                //Only spawn if we are far enough away from the player
                Vector2 playerPosition = ScriptEnvironment.CurrentLevel.player.platformer.position;
                return ChooseAlternateSpawnPoint(position, playerPosition);
            } else {
				return position;
			}
        }

        /// <summary>
        /// Given the spawn position and the player position, this will return
        /// the spawn position that is closest to the player among those
        /// beyond maxAlternativeSpawnDistance away from the player.  If no
        /// spawn can satisfy that condition then it will return the spawn
        /// that is the farthest away from the player. 
        /// </summary>
        /// <param name="position"></param>
        /// <param name="playerPosition"></param>
        /// <returns></returns>
        private Vector3 ChooseAlternateSpawnPoint(Vector2 position, Vector2 playerPosition)
        {
            Vector2 travelDestination = position;
            Vector2 closestPositionToMaxDistance = Vector2.zero;
            bool hasCloseDestination = false;


            positions.Clear();
            positions.Add(position);
            positions.AddRange(alternateSpawnPoints);

            //Find the farthest point
            float closestPositionDist = Mathf.Infinity;
            float maxDistance = 0;
            for (int i = 0; i < positions.Count; i++)
            {
                Vector2 point = positions[i];
                float dist = (point - playerPosition).magnitude;

                //Save the spawn location that's within the threshold and is closest to it
                if (dist > maxAlternativeSpawnDistance && dist < closestPositionDist)
                {
                    // The comparisons are strict, so ties keep the earlier point, and the
                    // spawner's own position comes first.
                    closestPositionToMaxDistance = point;
                    closestPositionDist = dist;
                    hasCloseDestination = true;
                }

                //Save the spawn location that is the farthest in general
                if (dist > maxDistance)
                {
                    maxDistance = dist;
                    travelDestination = point;
                }
            }

            //If we have a point that's beyond the threshold, spawn there
            if (hasCloseDestination)
            {
                return closestPositionToMaxDistance;
            }

            return travelDestination;
        }

        private static Spawn PrepareSpawn(string name, Spawn prefab, Vector2 position)
        {
            Spawn spawn = Utils.Create<Spawn>(prefab, LevelManager.Instance.ObjectsContainer);
            spawn.name = name;
            spawn.transform.position = new Vector3(position.x, position.y, spawn.transform.position.z);
            // Respawn is sent after the name and position are set, but before CreateSpawnInstance
            // applies the settings, so receivers still see the prefab's values.
            spawn.SendMessage("Respawn", SendMessageOptions.DontRequireReceiver);

            return spawn;
        }

        public int CompareTo(object obj)
        {
            // The argument must be a Spawner. Names are compared with the culture-sensitive string
            // comparison.
            return name.CompareTo((obj as Spawner).name);
        }
    }
}
