/*
 * Marks a spawn point whose settings are found by reflection across all components on its
 * GameObject. Each field or property with SpawnerAttribute is exposed by name, and former names
 * map to current ones. Per-instance string defaults live in a dictionary subclass that Unity can
 * serialize. Each instance holds a guid checked for uniqueness against Spawn objects loaded from
 * Resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityShared.Common;
using Butcher.Game.Objects;
using Butcher.Game.SpawnEffects;
using UnityEngine.Serialization;

namespace Butcher.Game.Level
{
    public class Spawn : MonoBehaviour
    {
        public SpawnEffect spawnEffect;

        [Spawner(0.5f)]
        public float SpawnDelay = 0f;

        [SerializeField]
        public DefaultSettings defaultSettings;
        [SerializeField]
        public bool destroyOnHardcore;

        public string guid = String.Empty;
        public Dictionary<string, string> oldNamedSettings = new Dictionary<string,string>();

        /// <summary>
        /// Unity cannot serialize a Dictionary, so entries are copied into parallel key and value
        /// arrays before serialization and rebuilt afterward.
        /// </summary>
        [Serializable]
        public class DefaultSettings : Dictionary<string, string>, ISerializationCallbackReceiver
        {
            [SerializeField]
            private string[] keys;
            [SerializeField]
            private string[] values;

            public void OnBeforeSerialize()
            {
                keys = new string[Count];
                values = new string[Count];
                int i = 0;
                foreach (KeyValuePair<string, string> pair in this)
                {
                    keys[i] = pair.Key;
                    values[i] = pair.Value;
                    i++;
                }
            }

            /// <summary>
            /// Mismatched array lengths throw, and a repeated key makes Add throw. The arrays are
            /// dropped after rebuilding so only the dictionary holds the data.
            /// </summary>
            public void OnAfterDeserialize()
            {
                Clear();
                if (keys == null || values == null)
                    return;

                if (keys.Length != values.Length)
                {
                    throw new Exception("Error, non-serializable object in dictionary.");
                }

                for (int i = 0; i < keys.Length; i++)
                {
                    Add(keys[i], values[i]);
                }
                keys = null;
                values = null;
            }
        }

        [HideInInspector]
        public bool canSpawn = true;

        /// <summary>
        /// Replaces the referenced effect with an inactive clone parented to this object, so each
        /// spawn owns its own effect instance.
        /// </summary>
        [ExecuteInEditMode]
        void Awake()
        {
            if (spawnEffect != null)
            {
                spawnEffect = Instantiate(spawnEffect);
                spawnEffect.gameObject.SetActive(false);
                spawnEffect.transform.parent = transform;
            }
        }

        /// <summary>
        /// Regenerates while the guid matches another Spawn loaded from Resources. tries counts
        /// collisions, so after two collisions in a row the next pass throws.
        /// </summary>
        [ContextMenu("Regenerate GUID")]
        [ExecuteInEditMode]
        public void GenerateGUID()
        {
            int tries = 0;
            bool duplicate;
            do
            {
                if (tries > 1)
                    throw new Exception("Something is wrong with the Universe.");
                guid = Guid.NewGuid().ToString();
                duplicate = false;
                Spawn[] objs = Resources.LoadAll<Spawn>(String.Empty);
                for (int i = 0; i < objs.Length; i++)
                    if (this != objs[i] && objs[i].guid == guid)
                    {
                        tries++;
                        duplicate = true;
                        break;
                    }
            } while (duplicate);
        }


        /// <summary>
        /// Keyed by Spawn instance and filled once per instance, so MapMembers does not see
        /// components added after the first call.
        /// </summary>
        private static Dictionary<Spawn, Dictionary<string, ISettableMemberInfo>> membersCache = new Dictionary<Spawn, Dictionary<string, ISettableMemberInfo>>();

        /// <summary>
        /// Builds and caches the name-to-member map on first use; GetMembersInComponent has already
        /// thrown on duplicate names, so no entry is overwritten.
        /// </summary>
        public Dictionary<string, ISettableMemberInfo> MapMembers()
        {
            Dictionary<string, ISettableMemberInfo> map;
            if (membersCache.TryGetValue(this, out map))
                return map;

            ISettableMemberInfo[] members = GetExposedMembers();
            
            map = new Dictionary<string, ISettableMemberInfo>();
            for (int i = 0; i < members.Length; i++)
                map[members[i].Name] = members[i];

            membersCache.Add(this, map);
            return map;
        }

        /// <summary>
        /// Besides returning the members, prunes defaultSettings to the keys that name an exposed
        /// member, so stale defaults are dropped. defaultSettings must be non-null here.
        /// </summary>
        public ISettableMemberInfo[] GetExposedMembers()
        {
            Component[] comps = GetComponents<Component>();
            List<ISettableMemberInfo> spawnProperties = new List<ISettableMemberInfo>();

            Dictionary<string, bool> exists = new Dictionary<string, bool>();
            for (int i = 0; i < comps.Length; i++)
                GetMembersInComponent(comps[i], exists, spawnProperties);

            DefaultSettings defs = new DefaultSettings();
            for (int i = 0; i < spawnProperties.Count; i++)
            {
                string name = spawnProperties[i].Name;
                if (defaultSettings.ContainsKey(name))
                    defs[name] = defaultSettings[name];
            }
            defaultSettings = defs;


            return spawnProperties.ToArray();
        }

        /// <summary>
        /// Records each former name from SpawnerOldNameAttribute as pointing to the current name.
        /// Throws when two components expose the same name.
        /// </summary>
        private void GetMembersInComponent(Component comp, Dictionary<string, bool> exists, List<ISettableMemberInfo> spawnProperties)
        {
            var members = Utils.GetSettableMembersWithAttribute(comp, typeof(SpawnerAttribute));
            for (int i = 0; i < members.Length; i++)
            {
                ISettableMemberInfo info = members[i];
                var attrs = info.GetAttributes<SpawnerOldNameAttribute>();
                if (attrs.Length > 0)
                {
                    for (int j = 0; j < attrs.Length; j++)
                    {
                        oldNamedSettings[attrs[j].oldName] = info.Name;
                    }
                }
                if (exists.ContainsKey(info.Name))
                    throw new Exception(info.Name + " is duplicated in " + comp.GetType());
                exists[info.Name] = true;
            }
            spawnProperties.AddRange(members);
        }
    }
}
