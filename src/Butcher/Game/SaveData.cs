/*
 * Stores save-game progress. SaveData is the old form with skull IDs as strings; XMLSaveData is
 * current and can be built from it. XMLSaveData keeps its tables in private dictionaries and
 * mirrors them into public SavedPair lists for serialization: BeforeSerialize must run before
 * writing, and AfterDeserialize after reading, which rebuilds the dictionaries and empties the
 * lists. The query methods test membership with ContainsKey, so only the presence of a key
 * matters, not its stored bool.
 */
using System;
using System.Collections.Generic;

using UnityShared.Common;
using Butcher.Game.Level;

namespace Butcher.Game
{
    /// <summary>
    /// obsolete
    /// </summary>
	[Serializable]
	public class SaveData
	{
		public bool isGameCompleted = false;
		public string currentLevel = String.Empty;
		public string currentHideout = String.Empty;
		public Dictionary<string, bool> completedHideouts = new Dictionary<string, bool>();
		public Dictionary<string, bool> enabledHideouts = new Dictionary<string, bool>();
		public Dictionary<string, bool> skullsTaken = new Dictionary<string, bool>();
		public Dictionary<string, LevelStats> levelStats = new Dictionary<string, LevelStats>();

        /// <summary>
        /// Replaces null tables with empty ones; the converting constructor calls this first
        /// because it iterates skullsTaken and copies the other tables.
        /// </summary>
        public void CleanUp()
        {
            if (completedHideouts == null)
                completedHideouts = new Dictionary<string, bool>();

            if (enabledHideouts == null)
                enabledHideouts = new Dictionary<string, bool>();

            if (skullsTaken == null)
                skullsTaken = new Dictionary<string, bool>();

            if (levelStats == null)
                levelStats = new Dictionary<string, LevelStats>();
        }

	}

	[Serializable]
	public class XMLSaveData
	{
        /*
         **************
         *** Params ***
         **************
         */

        public bool isGameCompleted = false;
        public bool isSecretDifficultyActivated = false;
		public long gameTime = 0; // milliseconds
		public long totalGameTime = 0; // milliseconds
        public string currentLevel = String.Empty;
        public string currentHideout = String.Empty;

        public Difficulty storyDifficulty = Difficulty.HARDER;


        /*
         **************************
         *** Serialization Lists ***
         **************************
         */

        private Dictionary<string, bool> completedHideouts = new Dictionary<string, bool>();
        private Dictionary<string, bool> enabledHideouts = new Dictionary<string, bool>();
        private Dictionary<Guid, bool> skullsTaken = new Dictionary<Guid, bool>();
        private Dictionary<string, LevelStats> levelStats = new Dictionary<string, LevelStats>();


        public List<SavedPair<string, bool>> savedCompletedHideouts = new List<SavedPair<string, bool>>();
        public List<SavedPair<string, bool>> savedEnabledHideouts = new List<SavedPair<string, bool>>();
        public List<SavedPair<Guid, bool>> savedSkullsTaken = new List<SavedPair<Guid, bool>>();
        public List<SavedPair<string, LevelStats>> savedLevelStats = new List<SavedPair<string, LevelStats>>();

        /// <summary>
        /// A key and its value that XmlSerializer writes and reads back (it cannot set KeyValuePair's read-only Key and Value).
        /// </summary>
        [Serializable]
        public struct SavedPair<K, V>
        {
            public K Key;
            public V Value;
        }

        private static List<SavedPair<K, V>> ToSaved<K, V>(Dictionary<K, V> dict)
        {
            return Utils.DictionaryToList(dict).ConvertAll(p => new SavedPair<K, V> { Key = p.Key, Value = p.Value });
        }

        private static Dictionary<K, V> FromSaved<K, V>(List<SavedPair<K, V>> list)
        {
            return Utils.ListToDictionary(list.ConvertAll(p => new KeyValuePair<K, V>(p.Key, p.Value)));
        }

        public XMLSaveData()
        {
        }

        /// <summary>
        /// Compatibility with old save data format.
        /// </summary>
        public XMLSaveData(SaveData oldStyle)
        {
            oldStyle.CleanUp();

            currentHideout = oldStyle.currentHideout;
            currentLevel = oldStyle.currentLevel;
            isGameCompleted = oldStyle.isGameCompleted;

            // These tables are taken by reference, so oldStyle and this object share them
            // afterwards.
            completedHideouts = oldStyle.completedHideouts;
            enabledHideouts = oldStyle.enabledHideouts;
            levelStats = oldStyle.levelStats;

            skullsTaken = new Dictionary<Guid, bool>();
            foreach(var v in oldStyle.skullsTaken) {
                // Each old string key is parsed by the Guid constructor, which throws on text that
                // is not a GUID.
                skullsTaken.Add(new Guid(v.Key), v.Value);
            }
        }

        public void Reset()
        {
            // Clears hideout progress, the gate1 stats, the current position and gameTime, but
            // keeps skulls, other levels' stats, totalGameTime, completion, difficulty and the
            // secret-difficulty flag.
            completedHideouts.Clear();
            enabledHideouts.Clear();
            if (levelStats.ContainsKey("gate1"))
                levelStats.Remove("gate1");
            currentHideout = String.Empty;
            currentLevel = String.Empty;
            gameTime = 0;
        }
        
        public void BeforeSerialize()
        {
            // Rebuilt from the dictionaries on every call, so any changes since the last save are
            // included.
            savedCompletedHideouts = ToSaved(completedHideouts);
			savedEnabledHideouts = ToSaved(enabledHideouts);
			savedLevelStats = ToSaved(levelStats);
            savedSkullsTaken = ToSaved(skullsTaken);
        }

		public void AfterDeserialize()
		{
			completedHideouts = FromSaved(savedCompletedHideouts);
			enabledHideouts = FromSaved(savedEnabledHideouts);
			levelStats = FromSaved(savedLevelStats);
            skullsTaken = FromSaved(savedSkullsTaken);
            // The lists are emptied once copied, so they hold data only around a read or write.
            savedCompletedHideouts.Clear();
            savedEnabledHideouts.Clear();
            savedLevelStats.Clear();
            savedSkullsTaken.Clear();
		}


        public void RestoreSkulls(XMLSaveData data)
        {
            // Takes data's skull table by reference and copies secrets and maxSecrets only into
            // levels present in both saves; levels found only in data are ignored. LevelStats is a
            // reference type, since ResetSkulls assigns through v.Value, so writing ls updates the
            // stored entry.
            skullsTaken = data.skullsTaken;

            foreach (var v in data.levelStats)
            {
                LevelStats ls;
                if (levelStats.TryGetValue(v.Key, out ls))
                {
                    ls.secrets = v.Value.secrets;
                    ls.maxSecrets = v.Value.maxSecrets;
                }
            }
        }

		public void ResetSkulls()
        {
            // Zeroes secrets for every level but leaves maxSecrets.
            skullsTaken.Clear();
            foreach (var v in levelStats)
            {
                v.Value.secrets = 0;
            }
        }

        public void CompleteHideout(string h)
        {
            completedHideouts[h] = true;
        }

        public bool IsHideoutCompleted(string h)
        {
            // Because of ContainsKey, an entry stored as false still counts as completed.
            return completedHideouts.ContainsKey(h);
        }

        public void EnableHideout(string h)
        {
            enabledHideouts[h] = true;
        }

        public bool IsHideoutEnabled(string h)
        {
            return enabledHideouts.ContainsKey(h);
        }

        public void TakeSkull(Guid skullID)
        {
            skullsTaken[skullID] = true;
        }

        public bool IsSkullTaken(Guid skullID)
        {
            return skullsTaken.ContainsKey(skullID);
        }

        public int GetSkullsAmount()
        {
            // Counts entries, whatever their stored value.
            return skullsTaken.Count;
        }

        public LevelStats GetLevelStats(string levelName)
        {
            LevelStats ls;
            if (levelStats.TryGetValue(levelName, out ls))
                return ls;
            
            // A miss creates and stores empty stats, so merely querying a level adds it to the
            // next save.
            ls = new LevelStats();
            levelStats[levelName] = ls;

            return ls;
        }
	}
}
