/*
 * Hosts the per-level script through a singleton component. RunLevelScript resets level state and
 * builds a LevelAPI. On the next Update, the level's script runs through ScriptRunner with that
 * API and a callbacks object, whose update action is then invoked every frame. When the player's
 * kill event fires, LevelAPI waits and calls RunLevelScript again with isRestarted set, so
 * counters, secrets and player placement follow the restart rules, such as respawning at the last
 * checkpoint. NextLevel ends a level by saving stats, carrying player items in a static field and
 * running an intermission cutscene. Nested wrappers let scripts find spawners, spawned objects and
 * lights by name or regex.
 */
using IronPython.Hosting;
using Microsoft.Scripting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityShared.Common;
using Butcher.Core;
using Butcher.Game.Flow;
using Butcher.Game.Cutscenes;
using Butcher.Game.UI;
using Butcher.Game.Objects;
using Butcher.Game.Actors;
using Butcher.CameraUtils;
using System.Text.RegularExpressions;
using UnityShared.Steam;
using UnityShared.Saving;
using System.Linq;

namespace Butcher.Game.Level
{
    public class ScriptEnvironment : PausableMonoBehaviour
    {
        private const WeaponName startWeapon = WeaponName.CHAINSAW;

        /// <summary>
        /// Set in Awake. Static helpers and LevelAPI reach the component through it, so Awake must
        /// have run before any of them is used.
        /// </summary>
        private static ScriptEnvironment instance;

        [SerializeField]
        private Intermission intermission;

        private ScriptEnvironment() { }

        /// <summary>
        /// Registered secrets keyed by guid; a value turns true once resolved. The dictionary is
        /// cleared on every RunLevelScript, so scripts register their secrets again after a
        /// restart.
        /// </summary>
        private static Dictionary<Guid, bool> secrets = new Dictionary<Guid, bool>();
        /// <summary>
        /// Kills from earlier attempts at the current level. Added to killCounter for the
        /// intermission total.
        /// </summary>
        private static int beforeCheckpointKills = 0;
        public static int secretsResolved = 0;
        public static int killCounter = 0;
        public static int waveKillCounter = 0;
        public static int respawnedCounter = 0;
        private static bool isCountingWave = false;
        public static bool IsCountingWave { get { return isCountingWave; } }
        private static int waveCounterID = 0;
        public static int WaveCounterID { get { return waveCounterID; } }

        private LevelAPI level;

        /// <summary>
        /// Set by RunLevelScript once LevelAPI is built and consumed by the next Update, so the
        /// script starts from Update rather than inside the restart call.
        /// </summary>
        private bool isRunScheduled;
        private static bool isRestarted = false;
        public static bool IsRestarted {
            get { return isRestarted; }
        }

        public static int restarts = 0;

        public static bool isSubLevel = false;
        public static ActorItemsDataSet actorItemsFromPreviousLevel = null;
        private static long levelStartTime = 0;
        /// <summary>
        /// Captured from the active checkpoint before RunLevelScript resets checkpoints.
        /// PreparePlayer uses it only while isRestarted is true.
        /// </summary>
        private static Vector2? checkpointRespawn = null;
        /// <summary>
        /// Null between a reset and the next script run, and after StopAllScripts. Update checks
        /// for null before invoking update.
        /// </summary>
        private static ScriptCallbacks callbacks = new ScriptCallbacks();

        public static ScriptEnvironment Instance {
            get { return instance; }
        }

        public static LevelAPI CurrentLevel {
            get {
                return instance == null ? null : instance.level;
            }
        }

        public bool IsRunSheduled { get { return isRunScheduled; } }

        private void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Order matters: the script runs first, then the fix begun in RestartStuff is ended and
        /// the level saved, and the flag is cleared last. The update callback then runs every
        /// frame, including the frame in which the script started.
        /// </summary>
        private void Update()
        {
            if (isRunScheduled)
            {
                RunScript();
                GameManager.EndBeforeGameFix();
                LevelManager.Instance.Save();
                isRunScheduled = false;
            }
            if (callbacks != null && callbacks.update != null)
                callbacks.update();
        }

        /// <summary>
        /// Also clears level, so CurrentLevel returns null until the next RunLevelScript.
        /// </summary>
        public void StopAllScripts()
        {
            StopLevelCoroutines();

            level = null;
            callbacks = null;

            MusicSystem.Instance.StopEvents();

            isRunScheduled = false;
        }

        /// <summary>
        /// Stops coroutines on both this component and GameManager. This ends timed spawns, wave
        /// waits and a pending DelayRestart started through LevelAPI.
        /// </summary>
        private static void StopLevelCoroutines()
        {
            instance.StopAllCoroutines();
            GameManager.Instance.StopAllCoroutines();
        }

        /// <summary>
        /// Marks the level as a gate, so LevelAPI skips automatic player placement and the script
        /// places the player through PreparePlayerAtSpawner.
        /// </summary>
        public void RunMenuDemoScript()
        {
            LevelManager.Instance.isGate = true;
            FirstRunLevelScript();
        }

        public void FirstRunLevelScript()
        {
            isRestarted = false;
            RunLevelScript();
        }

        public void RunLevelScript()
        {
            secrets.Clear();
            Checkpoint.ResetCheckpoints();
            isCountingWave = false;
            // On a restart, the kills of the attempt that just ended are folded in. For example, 5
            // kills before the first death give 5, and 3 more before the next death give 8. A
            // first run starts from 0.
            beforeCheckpointKills = isRestarted ? beforeCheckpointKills + killCounter : 0;
            killCounter = 0;
            secretsResolved = 0;
            waveCounterID = 0;
            Debug.Log("Running level: " + LevelIO.LevelName);

            Debug.Log("-------------------------------");
            Debug.Log("Is restarted: " + isRestarted);
            Debug.Log("Save context mode: " + SaveGame.GetContextMode());

            Debug.Log("-------------------------------");
            Debug.Log("Total kills: " + beforeCheckpointKills);

            Debug.Log("-------------------------------");
            Debug.Log("Total level time: " + Utils.FormatTime(levelStartTime));
            Debug.Log("Checkpoint time: " + Utils.FormatTime(Time.time));
            GameManager.SetWater(false);

            // restarts counts consecutive restarts of this level, and the achievement fires only
            // on exactly the tenth. A first run resets the count and restarts the level clock
            // instead.
            if (isRestarted)
            {
                restarts++;
                if (restarts == 10)
                    SteamWrapper.UnlockAchievement("repeats");
            }
            else
            {
                GameManager.Instance.ResumeCountingTime();
                levelStartTime = GameManager.Instance.ElapsedGameTime();
                restarts = 0;
            }

            // Clears the previous script's update callback so it stops running until RunScript
            // installs a new callbacks object.
            callbacks = null;

            // Building LevelAPI may already place the player. If it throws, ReportError stops
            // everything and isRunScheduled stays false, so no script runs.
            try
            {
                level = new LevelAPI();
                isRunScheduled = true;
            }
            catch (Exception e)
            {
                ReportError(e);
            }

            // Broadcast even when building LevelAPI failed.
            Utils.SendMessageToAll("OnRunLevelScript", null);
        }

        /// <summary>
        /// Resets the accumulated game clock and drops carried-over player items, so the next level
        /// starts without an inherited inventory.
        /// </summary>
        public void FirstLevelCleanUp()
        {
            GameManager.Instance.ResetCountingTime();
            actorItemsFromPreviousLevel = null;
        }

        public class ScriptCallbacks
        {
            public Action update;
        }

        /// <summary>
        /// The script gets the current LevelAPI and a new callbacks object; any update action it
        /// assigns is then called by Update.
        /// </summary>
        private void RunScript()
        {
            try
            {
                callbacks = new ScriptCallbacks();
                ScriptRunner.RunScript(LevelIO.LevelName, new object[] {level, callbacks});
            }
            catch (Exception e)
            {
                ReportError(e);
            }
        }

        /// <summary>
        /// StopAllScripts runs before logging, so a failing script leaves no callbacks or
        /// coroutines running and no run scheduled.
        /// </summary>
        private void ReportError(Exception e)
        {
            StopAllScripts();
            Debug.LogError(e.ToString());
            if (e.InnerException != null)
                Debug.LogError(e.InnerException.ToString());
        }

        /// <summary>
        /// Base for script lookups of components of type T. Subclasses supply the name and regex
        /// searches, and the shared overloads fetch another component from each result, by type
        /// name string or by generic type.
        /// </summary>
        public abstract class Wrapper<T> where T : Component
        {
            public LevelManager levelManager;

            public abstract T Find(string name);
            public abstract T Find(Regex pattern);

            public abstract T[] FindAll(string name);
            public abstract T[] FindAll(Regex pattern);

            public Wrapper(LevelManager lm)
            {
                levelManager = lm;
            }

            public Component Find(string t, string name)
            {
                return TryGetComponent(t, name, Find(name));
            }

            public Component Find(string t, Regex pattern)
            {
                return TryGetComponent(t, pattern, Find(pattern));
            }

            public S Find<S>(string name) where S : Component
            {
                return TryGetComponent<S>(name, Find(name));
            }

            public S Find<S>(Regex pattern) where S : Component
            {
                return TryGetComponent<S>(pattern, Find(pattern));
            }

            /// <summary>
            /// The name is wrapped as an anchored, case-insensitive regex without escaping. So
            /// "Door" matches only door in any case, while regex characters in a name still act as
            /// a pattern.
            /// </summary>
            public Component[] FindAll(string t, string name)
            {
                return FindAll(t, new Regex("^" + name + "$", RegexOptions.IgnoreCase));
            }

            public S[] FindAll<S>(string name) where S : Component
            {
                return FindAll<S>(new Regex("^" + name + "$", RegexOptions.IgnoreCase));
            }

            /// <summary>
            /// The result has one entry per match, in the same order. An entry is null where that
            /// object lacks the requested component.
            /// </summary>
            public Component[] FindAll(string t, Regex pattern)
            {
                T[] arr = FindAll(pattern);
                Component[] l = new Component[arr.Length];

                for (int i = 0; i < arr.Length; i++)
                    l[i] = TryGetComponent(t, pattern, arr[i]);
                return l;
            }

            public S[] FindAll<S>(Regex pattern) where S : Component
            {
                T[] arr = FindAll(pattern);
                S[] l = new S[arr.Length];

                for (int i = 0; i < arr.Length; i++)
                    l[i] = TryGetComponent<S>(pattern, arr[i]);
                return l;
            }

            /// <summary>
            /// Logs only when no object matched. If the object exists but lacks the component,
            /// GetComponent yields null without a log.
            /// </summary>
            private Component TryGetComponent(string t, object key, T c)
            {
                if (c != null)
                    return c.GetComponent(t);
                Debug.LogError("Could not find " + t + " in " + key + ", valid types: " + GetAllComponents(c));
                return null;
            }

            private S TryGetComponent<S>(object key, T c) where S : Component
            {
                if (c != null)
                    return c.GetComponent<S>();
                Debug.LogError("Could not find " + typeof(S).Name + " in " + key + ", valid types: " + GetAllComponents(c));
                return null;
            }

            /// <summary>
            /// Lists the MonoBehaviour type names on the object, comma separated with no trailing
            /// separator, e.g. "A, B".
            /// </summary>
            private string GetAllComponents(T c)
            {
                if (c == null)
                    return "[the object is null]";

                StringBuilder sb = new StringBuilder();
                List<MonoBehaviour> list = new List<MonoBehaviour>();
                c.GetComponents<MonoBehaviour>(list);
                for (int i = 0; i < list.Count; i++)
                {
                    sb.Append(list[i].GetType().Name);
                    if (i != list.Count - 1)
                        sb.Append(", ");
                }
                return sb.ToString();
            }
        }

        public class SpawnerWrapper : Wrapper<Spawner>
        {
            public SpawnerWrapper(LevelManager lm)
                : base(lm)
            {
            }

            public override Spawner Find(string name)
            {
                return levelManager.FindSpawner(new Regex("^" + name + "$", RegexOptions.IgnoreCase));
            }

            public override Spawner Find(Regex pattern)
            {
                return levelManager.FindSpawner(pattern);
            }

            /// <summary>
            /// Results are sorted with Spawner's default comparison, so scripts get matches in that
            /// order rather than LevelManager's search order.
            /// </summary>
            public override Spawner[] FindAll(string name)
            {
                Spawner[] spawners = levelManager.FindAllSpawners(new Regex("^" + name + "$", RegexOptions.IgnoreCase));
                Array.Sort<Spawner>(spawners);
                return spawners;
            }

            public override Spawner[] FindAll(Regex pattern)
            {
                Spawner[] spawners = levelManager.FindAllSpawners(pattern);
                Array.Sort<Spawner>(spawners);
                return spawners;
            }
        }

        public class ObjectsWrapper : Wrapper<Spawn>
        {
            public ObjectsWrapper(LevelManager lm)
                : base(lm)
            {
            }

            public override Spawn Find(string name)
            {
                name = name.ToLower();
                return levelManager.FindSpawn(new Regex("^" + name + "$", RegexOptions.IgnoreCase));
            }

            public override Spawn Find(Regex pattern)
            {
                return levelManager.FindSpawn(pattern);
            }

            public override Spawn[] FindAll(string name)
            {
                return levelManager.FindAllSpawns(new Regex("^" + name + "$", RegexOptions.IgnoreCase));
            }

            public override Spawn[] FindAll(Regex pattern)
            {
                return levelManager.FindAllSpawns(pattern);
            }
        }

        public class LightsWrapper : Wrapper<Light2D>
        {
            public LightsWrapper(LevelManager lm)
                : base(lm)
            {
            }

            public override Light2D Find(string name)
            {
                name = name.ToLower();
                return levelManager.FindLight(new Regex("^" + name + "$", RegexOptions.IgnoreCase));
            }

            public override Light2D Find(Regex pattern)
            {
                return levelManager.FindLight(pattern);
            }

            public override Light2D[] FindAll(string name)
            {
                return levelManager.FindAllLights(new Regex("^" + name + "$", RegexOptions.IgnoreCase));
            }

            public override Light2D[] FindAll(Regex pattern)
            {
                return levelManager.FindAllLights(pattern);
            }
        }

        private class ScriptDebug
        {
            public void Log(object attr)
            {
                Debug.Log("[script] " + attr);
            }
        }

        /// <summary>
        /// The object handed to the level script; its public members form the script-facing API. It
        /// reads and writes ScriptEnvironment's static counters directly.
        /// </summary>
        public class LevelAPI
        {
            public LevelManager levelManager;

            public SpawnerWrapper spawners;
            public ObjectsWrapper objects;
            public LightsWrapper lights;

            public PlatformerActor player;
            public string levelName = String.Empty;

            private List<Guid> skullsTaken = new List<Guid>();

            /// <summary>
            /// Outside gate levels, the player is placed at once at the "player" spawner. Gate
            /// levels wait for PreparePlayerAtSpawner.
            /// </summary>
            public LevelAPI()
            {
                levelManager = LevelManager.Instance;
                spawners = new SpawnerWrapper(levelManager);
                objects = new ObjectsWrapper(levelManager);
                lights = new LightsWrapper(levelManager);
                levelName = GetType().Name;
                if (!LevelManager.Instance.isGate)
                    PreparePlayer(null);
            }

            [Obsolete]
            public int TotalSecrets
            {
                get { return 0; }
                set { }
            }

            /// <summary>
            /// Counts registered secrets, whether resolved or not.
            /// </summary>
            public int TotalSecretsCount
            {
                get { return secrets.Count; }
            }

            /// <summary>
            /// Starts the delayed restart as a coroutine on the ScriptEnvironment component.
            /// </summary>
            private void OnPlayerKill(EventObject eo, object data)
            {
                instance.StartCoroutine(DelayRestart());
            }

            public MusicSystem Music
            {
                get { return MusicSystem.Instance; }
            }

            public void PreparePlayerAtSpawner(Spawner spawner)
            {
                PreparePlayerAtSpawner(spawner, ScriptEnvironment.isRestarted);
            }

            /// <summary>
            /// Does nothing outside gate levels. delay is written to isRestarted, which makes
            /// PreparePlayer use Spawn instead of SpawnNow and lets a stored checkpoint position
            /// override the spawner.
            /// </summary>
            public void PreparePlayerAtSpawner(Spawner spawner, bool delay)
            {
                if (!LevelManager.Instance.isGate)
                    return;
                ScriptEnvironment.isRestarted = delay;
                PreparePlayer(spawner);
            }

            [Obsolete]
            public void ResolveSecret()
            {
            }

            /// <summary>
            /// Counts the secret and keeps its guid so SaveLevelData can mark the skull as taken.
            /// Then it shows the running tally, e.g. "(2/5)" after two of five registered secrets.
            /// player must already be set.
            /// </summary>
            public void ResolveSecret(Guid guid)
            {
                ResolveSecretSilently(guid);
                skullsTaken.Add(guid);

                player.connectedHud.SetMessage("you've found a <color=\"cyan\">secret</color> (" + secretsResolved + "/" + secrets.Count + ")");
            }

            public void RegisterSecret(Guid guid)
            {
                secrets[guid] = false;
            }

            /// <summary>
            /// Increments secretsResolved only the first time a guid is resolved. An unregistered
            /// guid is counted and stored as resolved, which also raises secrets.Count.
            /// </summary>
            public void ResolveSecretSilently(Guid guid)
            {
                bool resolved = false;
                if (!secrets.TryGetValue(guid, out resolved) || !resolved)
                {
                    secretsResolved++;
                    secrets[guid] = true;
                }
            }

            /// <summary>
            /// Flushes elapsed play time to the save data, then waits the configured restart delay
            /// before restarting.
            /// </summary>
            private IEnumerator DelayRestart()
            {
                UpdateGameTime();
                yield return new WaitForSeconds(ConstSettingsManager.Main.levelRestartTime);
                RestartStuff();
            }

            /// <summary>
            /// isRestarted is set first and the checkpoint position read here because
            /// RunLevelScript resets checkpoints. RunLevelScript depends on both to keep the kill
            /// total and respawn at the checkpoint.
            /// </summary>
            private void RestartStuff()
            {
                isRestarted = true;
                checkpointRespawn = Checkpoint.activeCheckpoint != null ? Checkpoint.activeCheckpoint.RespawnPoint : (Vector2?)null;
                ScriptEnvironment.StopLevelCoroutines();
                Butcher.CameraUtils.Pixelation.Instance.RunDoomEffect();
                GameManager.BeginBeforeGameFix();
                LevelManager.Instance.PrepareForRestart();
                instance.RunLevelScript();
            }

            /// <summary>
            /// In the editor save context, the level only returns to the main menu and saves
            /// nothing.
            /// </summary>
            public void NextLevel(string nextLevel)
            {
                if (SaveGame.GetContextMode() == SaveContextMode.EDITOR)
                {
                    GameManager.Instance.State = GameState.MAIN_MENU;
                    return;
                }

                GameManager.Instance.PauseCountingTime();

                isRestarted = false;
                isSubLevel = false;

                // Keys are removed before the inventory snapshot, so they are not carried into the
                // next level.
                if (player != null)
                    player.RemoveKeysFromInventory();
                if (player != null)
                    actorItemsFromPreviousLevel = player.PrepareForSave();
                else
                    actorItemsFromPreviousLevel = null;

                LevelStats stats = SaveGame.saveData.GetLevelStats(LevelIO.LevelName);

                Intermission intermission = UnityEngine.Object.Instantiate(instance.intermission);
                intermission.nextLevel = nextLevel;
                intermission.isGate = LevelManager.Instance.isGate;
                // Stats are filled only for non-gate levels. Elapsed values are divided by 1000;
                // e.g. a difference of 90500 gives a timeStat of 90.5.
                if (!LevelManager.Instance.isGate)
                {
                    intermission.killsStat = killCounter + beforeCheckpointKills;
                    intermission.timeStat = (GameManager.Instance.ElapsedGameTime() - levelStartTime) / 1000f;
                    intermission.secretsStat = secretsResolved;
                    intermission.maxSecretsStat = secrets.Count;
                    intermission.gameTimeStat = GameManager.Instance.ElapsedGameTime() / 1000f;
                }
                // Game time is flushed before level stats are saved and before the cutscene
                // starts.
                UpdateGameTime();
                SaveLevelData(stats);

                ReportLevelCompleted();

                GameManager.Instance.RunCutscene(intermission.GetComponent<Cutscene>());
            }

            public float GetLevelTime()
            {
                return (GameManager.Instance.ElapsedGameTime() - levelStartTime) / 1000f;
            }

            /// <summary>
            /// saveData.gameTime holds the last flushed clock value, and only the difference is
            /// added to the total. E.g. gameTime 60000 and a clock of 75000 add 15000 and store
            /// 75000, so an immediate second call adds nothing.
            /// </summary>
            public void UpdateGameTime()
            {
                long time = GameManager.Instance.ElapsedGameTime();
                long timeAdded = time - SaveGame.saveData.gameTime;
                SaveGame.saveData.gameTime = time;
                SaveGame.saveData.totalGameTime += timeAdded;
            }

            public LevelStats SaveLevelStatsManually()
            {
                LevelStats stats = SaveGame.saveData.GetLevelStats(LevelIO.LevelName);
                SaveLevelData(stats);
                return stats;
            }

            public void ReportLevelCompleted()
            {
            }

            public void ReportRageQuit()
            {
            }

            /// <summary>
            /// Keeps the best kill and secret counts recorded for this level, but overwrites
            /// maxSecrets with the current registration count.
            /// </summary>
            private void SaveLevelData(LevelStats levelStats)
            {
                levelStats.completed = true;
                levelStats.kills = Mathf.Max(levelStats.kills, killCounter);
                levelStats.secrets = Mathf.Max(levelStats.secrets, secretsResolved);
                levelStats.maxSecrets = secrets.Count;

                for (int i = 0; i < skullsTaken.Count; i++)
                {
                    SaveGame.saveData.TakeSkull(skullsTaken[i]);
                }

                UnlockAchievements();
            }

            /// <summary>
            /// Each achievement fires only when the total skull count equals its threshold at save
            /// time. Skipped in the editor save context.
            /// </summary>
            private void UnlockAchievements()
            {
                if (SaveGame.GetContextMode() == SaveContextMode.EDITOR)
                    return;

                switch (SaveGame.saveData.GetSkullsAmount())
                {
                    case 10:
                        SteamWrapper.UnlockAchievement("skulls_10");
                        break;

                    case 20:
                        SteamWrapper.UnlockAchievement("skulls_20");
                        break;

                    case 30:
                        SteamWrapper.UnlockAchievement("skulls_30");
                        break;

                    case 35:
                        SteamWrapper.UnlockAchievement("skulls_all");
                        break;
                }
            }

            /// <summary>
            /// Position comes from overridePosition if given, otherwise the "player" spawner; on a
            /// restart with a stored checkpoint, the checkpoint wins. Items carried from the
            /// previous level replace this level's stored items, otherwise the stored ones are
            /// reused. With neither, the player gets only the start weapon.
            /// </summary>
            private void PreparePlayer(Spawner overridePosition)
            {
                Spawner spawner = spawners.Find("player");
                player = null;
                if (spawner != null)
                {
                    Vector3 position = overridePosition == null ? spawner.transform.position : overridePosition.transform.position;
                    if (isRestarted && checkpointRespawn.HasValue)
                        position = checkpointRespawn.Value;

                    ActorItemsDataSet dataSet = ScriptEnvironment.actorItemsFromPreviousLevel;
                    LevelStats levelStats = SaveGame.saveData.GetLevelStats(LevelIO.LevelName);

                    if (dataSet != null)
                        levelStats.playerItems = dataSet;
                    else
                        dataSet = levelStats.playerItems;

                    // Restarts and the first level use Spawn; other entries use SpawnNow.
                    if (isRestarted || levelManager.isFirst)
                        player = spawner.Spawn<PlatformerActor>(position);
                    else
                        player = spawner.SpawnNow<PlatformerActor>(position);

                    if (dataSet != null)
                    {
                        Debug.Log("Loading player items.");
                        player.RestoreFromSave(dataSet);
                    }
                    else
                    {
                        Debug.Log("Creating player items.");
                        player.GiveWeapon(startWeapon);
                    }

                    BasicInitPlayer();
                }
                else
                    Debug.LogError("'player' spawn not found!");
            }

            /// <summary>
            /// Hooks the kill event that drives the restart cycle. After StopListeningToKill, a
            /// kill no longer starts DelayRestart from this object.
            /// </summary>
            private void BasicInitPlayer()
            {
                SideScroller.Instance.Following = player.transform;

                player.Events().On("kill", OnPlayerKill);
            }

            public void StopListeningToKill()
            {
                player.Events().Off("kill", OnPlayerKill);
            }

            public float Rnd()
            {
                return UnityEngine.Random.value;
            }

            public float RndRange(float a, float b)
            {
                return UnityEngine.Random.Range(a, b);
            }

            public void CameraFollow(Component component)
            {
                SideScroller.Instance.Following = component.transform;
            }

            public void CameraUnfollow()
            {
                SideScroller.Instance.Following = null;
            }

            /// <summary>
            /// Each call takes a new id and zeroes respawnedCounter and waveKillCounter before
            /// counting is switched on.
            /// </summary>
            public void StartWaveCounter()
            {
                waveCounterID++;
                respawnedCounter = 0;
                waveKillCounter = 0;
                isCountingWave = true;
                Debug.Log("Starting kill 'em all, id = " + waveCounterID);
            }

            /// <summary>
            /// Finishes once waveKillCounter reaches amount times respawnedCounter; e.g. 20 spawned
            /// with amount 0.75 finish at 15 kills. Counting is switched off as the wait begins,
            /// and with nothing spawned the wait ends at once.
            /// </summary>
            public YieldInstruction WaitForWaveKills(float amount)
            {
                return instance.StartCoroutine(WaitForWaveKillsCoroutine(amount));
            }

            private IEnumerator WaitForWaveKillsCoroutine(float amount)
            {
                isCountingWave = false;
                while (waveKillCounter < respawnedCounter * amount)
                {
                    yield return null;
                }
                Debug.Log("Kill 'em all finished.");
            }

            public YieldInstruction WaitSec(float sec)
            {
                return new WaitForSeconds(sec);
            }

            /// <summary>
            /// Returns null when func is null, so the script gets nothing to wait on.
            /// </summary>
            public Wave RunWave(string waveName, IEnumerator func)
            {
                if (func != null)
                    return Wave.Run(instance, waveName, func);
                else
                    return null;
            }

            /// <summary>
            /// Stops only this component's coroutines, unlike the restart path, which also stops
            /// GameManager's.
            /// </summary>
            public void StopAllCoroutines()
            {
                instance.StopAllCoroutines();
            }

            public void SpawnAll(Spawner[] spawners)
            {
                for (int i = 0; i < spawners.Length; i++)
                    spawners[i].Spawn();
            }

            /// <summary>
            /// Waits after every spawn, including the last; e.g. 3 spawners with time 2 finish
            /// after about 6 seconds.
            /// </summary>
            public YieldInstruction SpawnAllTimed(Spawner[] spawners, float time)
            {
                return instance.StartCoroutine(SpawnAllTimedCoroutine(spawners, time));
            }

            private IEnumerator SpawnAllTimedCoroutine(Spawner[] spawners, float time)
            {
                for (int i = 0; i < spawners.Length; i++)
                {
                    spawners[i].Spawn();
                    yield return WaitSec(time);
                }
            }

            public void SpawnAllNow(Spawner[] spawners)
            {
                for (int i = 0; i < spawners.Length; i++)
                    spawners[i].SpawnNow();
            }

            public bool IsRestarted {
                get { return ScriptEnvironment.isRestarted; }
            }

            /// <summary>
            /// Shows the message on the HUD registered as player1 if one exists. The wave sound
            /// plays either way.
            /// </summary>
            public void StartArena()
            {
                GameManager.Instance.WaveSound();
                HUD hud = HUD.Get("player1");
                if (hud != null)
                    hud.SetMessage("<color=\"red\">EXTERMINATION</color>");
            }

            public void EndArena()
            {
                GameManager.Instance.WaveSound();
                HUD hud = HUD.Get("player1");
                if (hud != null)
                    hud.SetMessage("<color=\"red\">PROCEED</color>");
            }

            public long LevelFrames
            {
                get { return GameManager.LevelFrames; }
            }
        }
    }
}
