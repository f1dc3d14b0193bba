/*
 * Central game controller, kept as a single MonoBehaviour reached through `instance`. Awake and
 * Start set up the layer masks, FMOD banks, snapshots and buses, particle handles and the spawn
 * lookup. The state machine then runs through the State setter: PrepareStateChange tears down the
 * old state and may veto the change, and only if it allows does PrepareNewState set up the new
 * one. The static isPaused flag, a Stopwatch plus an offset, and the FMOD snapshots tie pausing,
 * focus loss, menus and the in-game timer together. Explosion combines camera shake and flash,
 * particle bursts, and a sphere overlap that hurts actors or sends destruction messages. Static
 * members that dereference `instance` work only after Awake has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using UnityEngine;

using Debug = UnityEngine.Debug;

using UnityShared;
using UnityShared.Common;
using UnityShared.Sound;
using UnityShared.Menu;
using UnityShared.Config;
using UnityShared.Input;
using UnityShared.Persistence;
using UnityShared.Core;
using UnityShared.Steam;

using CC = CodeControl;

using Butcher.Core;
using Butcher.CameraUtils;
using Butcher.Game.Actors;
using Butcher.Game.Cutscenes;
using Butcher.Game.Level;
using Butcher.Game.Particles;
using Butcher.Game.UI;
using Butcher.Game.UI.Menu;
using Butcher.Game.Items;
using Butcher.Game.Editor;

using Butcher.InGameEditor;

using FMOD_Studio = FMOD.Studio;

using Steamworks;

namespace Butcher.Game {
    /// <summary>
    /// INIT is the first member, so it is the default value and the `state` field starts as INIT.
    /// </summary>
    public enum GameState {
        INIT,
        MAIN_MENU,
        GAME,
        GAME_INTRO,
        OUTRO,
    }

    public class GameManager : MonoBehaviour {
        /// <summary>
        /// Assigned in Awake; SetWater, GUIDToSpawn and the Before/EndBeforeGameFix helpers
        /// dereference it and throw if Awake has not run yet.
        /// </summary>
        private static GameManager instance;

        /// <summary>
        /// All masks are filled once in Awake from layer names; LayerMask.GetMask gives 0 for a
        /// name with no matching layer.
        /// </summary>
        public static LayerMask destroyableMask;
        public static LayerMask actorObstacleMask;
        public static LayerMask levelOneWayMask;
        public static LayerMask interactiveObjectsMask;
        public static LayerMask levelObstacleMask;
        public static LayerMask levelObstacleWithCoverMask;
        public static LayerMask levelObstacleAndDefaultMask;
        public static LayerMask physicsDangersMask;
        public static LayerMask shieldMask;
        public static LayerMask waterMask;
        public static LayerMask dangersMask;
        public static LayerMask defaultMask;
        public static LayerMask physicalNoOneWayMask;

        /// <summary>
        /// Indexed by SetupPalette, which ignores indices outside the array.
        /// </summary>
        public Texture[] palettes;
        /// <summary>
        /// Milliseconds added on top of the stopwatch in ElapsedGameTime; set by StartGame so a run
        /// can continue from an earlier total.
        /// </summary>
        private long startTimeOffset = 0;
        private Stopwatch gameStartTime = new Stopwatch();

        private GameManager() {}

        /// <summary>
        /// Shared by IsPaused, Update, LateUpdate, OnApplicationFocus and SetPaused; only SetPaused
        /// changes it.
        /// </summary>
        private static bool isPaused = false;
        /// <summary>
        /// Incremented in Update except while paused in GAME, and reset to 0 by OnLoadLevel.
        /// </summary>
        private static long levelFrames = 0;

        [SerializeField]
        private Cutscene introCutscenePrefab = null;
        [SerializeField]
        private Cutscene gameIntroCutscenePrefab = null;
        [SerializeField]
        private Cutscene outroCutscenePrefab = null;
        [SerializeField]
        private Texture2D menuCursor = null;
        [SerializeField]
        private GameObject gameCamera = null;
        [SerializeField]
        private bool toggleEditorOnStart = false;
        [SerializeField]
        public Transform oneShotSounds = null;

        [HideInInspector]
        public Cutscene currentCutscene = null;

        [SerializeField]
        private FMODAudioSource explosionSounds = null;
        [SerializeField]
        private FMODAudioSource waveSounds = null;
        [SerializeField]
        private GameMenu gameMenu = null;
        [SerializeField]
        private GameObject debugMenu = null;
        /// <summary>
        /// Raised by FlashExplosion and BloodFlash and pulled back toward target 0 by ProcessLinear
        /// in every Update that is not paused in GAME.
        /// </summary>
        public Butcher.Core.GameMath.LazyFloat explosionFlash = new Butcher.Core.GameMath.LazyFloat(0, 2);
        public Butcher.Core.GameMath.LazyFloat bloodFlash = new Butcher.Core.GameMath.LazyFloat(0, 0.2f);
        private SideScroller cam;

        FMOD_StudioSystem fmod;
        FMOD.Studio.Bus soundBus;
        FMOD.Studio.Bus musicBus;

        FMOD_Studio.EventInstance waterSnapshot;
        FMOD_Studio.EventInstance pauseSnapshot;
        FMOD_Studio.EventInstance menuSnapshot;

        /// <summary>
        /// Tracks the water snapshot's state so SetWater starts or stops it only on a real change.
        /// </summary>
        private static bool isWater = false;

        /// <summary>
        /// True while the intermission level browser is on screen; IsPausePossible refuses to pause
        /// during that time.
        /// </summary>
        private bool isIntermission = false;
        /// <summary>
        /// False between BeginBeforeGameFix and EndBeforeGameFix, and also before the first
        /// EndBeforeGameFix, so pausing stays blocked until then.
        /// </summary>
        private bool canPause = false;

        /// <summary>
        /// Starts as an empty array so Array.Find and the Length check in
        /// GetPreferredJoystickConfig work before Start detects pads.
        /// </summary>
        public static JoystickConfig[] detectedPads = new JoystickConfig[0];

        /// <summary>
        /// Filled in Awake from every Spawn resource; when two spawns share a guid, the one loaded
        /// later replaces the earlier entry.
        /// </summary>
        private Dictionary<string, Spawn> guidToSpawn = new Dictionary<string, Spawn>();

        public static GameManager Instance { get { return instance; } }

        public static Dictionary<string, Spawn> GUIDToSpawn { get { return instance.guidToSpawn; } }

        public static bool IsPaused { get { return isPaused; } }

        public static long LevelFrames {
            get { return levelFrames; }
        }

        /// <summary>
        /// Entering water starts the water snapshot and leaving it stops the snapshot with a
        /// fade-out; repeated calls with the same value do nothing.
        /// </summary>
        public static void SetWater(bool water) {
            if(water != isWater) {
                isWater = water;
                instance.SetSnapshot(instance.waterSnapshot, water);
            }
        }

        /// <summary>
        /// A null instance is ignored, so calls made before Start has fetched the snapshots do
        /// nothing.
        /// </summary>
        private void SetSnapshot(FMOD_Studio.EventInstance e, bool state) {
            if(e != null) {
                if(state)
                    e.start();
                else
                    e.stop(FMOD_Studio.STOP_MODE.ALLOWFADEOUT);
            }
        }

        private GameState state;

        /// <summary>
        /// Assigning the current value does nothing. Otherwise PrepareStateChange runs while
        /// `state` still holds the old value, and if it returns false the state stays unchanged and
        /// PrepareNewState is skipped.
        /// </summary>
        public GameState State {
            get {
                return this.state;
            }
            set {
                if (this.state != value) {

                    if(PrepareStateChange()) {
                        this.state = value;
                        PrepareNewState();
                    }
                }
            }
        }

        public void WaveSound() {
            waveSounds.PlayOneShot();
        }

        /**
         * Returns true if state change is OK to proceed
         */
        private bool PrepareStateChange() {
            // Switches on the state being left, not the one being entered.
            switch (this.state) {
                case GameState.OUTRO:
                    Pixelation.Instance.RunDoomEffect();
                    return true;
                case GameState.GAME_INTRO:
                    Pixelation.Instance.RunDoomEffect();
                    return true;
                case GameState.GAME:
                    // Reports and records the level's time before the teardown below destroys the
                    // level.
                    if(ScriptEnvironment.CurrentLevel != null) {
                        ScriptEnvironment.CurrentLevel.ReportRageQuit();
                        ScriptEnvironment.CurrentLevel.UpdateGameTime();
                    }

                    // In editor context, leaving GAME returns to edit mode instead. For example,
                    // setting State to MAIN_MENU from a paused GAME hides the menu, unpauses,
                    // enables edit mode and leaves the state as GAME.
                    if(SaveGame.GetContextMode() == SaveContextMode.EDITOR) {
                        // abort pause menu etc
                        if(isPaused) {
                            this.gameMenu.Hide();
                            SetPaused(false);
                        }

                        EditorManager.Instance.SetEditMode(true, true);
                        // must not run other preparations
                        return false;
                    }

                    // Audio snapshots, water and pause are cleared first so that the next state
                    // starts with neutral sound and timeScale back at 1.
                    SetSnapshot(menuSnapshot, false);
                    SetWater(false);
                    SetPaused(false);

                    Pixelation.Instance.RunDoomEffect();
                    InterruptCutscene();

                    // The editor, the level and the HUD are reset last, after the cutscene is
                    // interrupted.
                    EditorManager.Instance.Reset();
                    LevelManager.Instance.DestroyGame();
                    HUD.HideAll();

                    return true;
                // Leaving the menu resets the camera view, hides the menu and destroys the demo
                // level running behind it.
                case GameState.MAIN_MENU:
                    SetInGameView();
                    gameMenu.Hide();
                    LevelManager.Instance.DestroyGame();
                    return true;
                default:
                    return true;
            }
        }

        private void PrepareNewState() {
            // Every new state starts with the custom cursor position turned off.
            Pixelation.Instance.useCustomCursorPosition = false;

            switch (this.state) {
                case GameState.OUTRO:
                    CursorManager.ClearCursor();
                    break;
                case GameState.GAME_INTRO:
                    CursorManager.ClearCursor();
                    break;
                case GameState.GAME:
                    SetSnapshot(menuSnapshot, false);
                    SetSnapshot(pauseSnapshot, false);
                    SetInGameView();
                    LevelManager.Instance.EnableGame();
                    HUD.RestoreAll();
                    break;
                // Start calls PrepareNewState directly for INIT. It plays the intro cutscene,
                // which also mutes game sounds through BeginBeforeGameFix, and loads the menu demo
                // level behind it.
                case GameState.INIT:
                    SetSnapshot(menuSnapshot, true);
                    SetSnapshot(pauseSnapshot, false);
                    RunIntro();
                    RunDemoLevel();

                    break;
                case GameState.MAIN_MENU:
                    SetSnapshot(menuSnapshot, true);
                    SetSnapshot(pauseSnapshot, false);
                    SideScroller.Instance.Following = null;

                    // When the player came from the level browser, the menu reopens on the browser
                    // at the current hideout; the save context is then forced back to LIVE in
                    // either case.
                    MenuData data = null;
                    if(SaveGame.GetContextMode() == SaveContextMode.LEVEL_BROWSER) {
                        data = new MenuData {
                            showLevelBrowser = true,
                            browserHideoutName = SaveGame.saveData.currentHideout
                        };
                    }
                    SaveGame.SetSaveContext(SaveContextMode.LIVE);

                    this.gameMenu.Show(data);
                    CursorManager.SetCursor(this.menuCursor);
                    SetMenuGameView();
                    RunDemoLevel();
                    // Runs after the menu is shown, so the unlock popup can appear on top of it.
                    CheckIfSkullsCanUnlock();
                    SetupPalette(0);
                    break;
            }
        }

        /// <summary>
        /// Runs at most once per save: for example, with 20 or more skulls and the flag unset, the
        /// flag is set and saved before the popup, so later menu visits skip this block.
        /// </summary>
        void CheckIfSkullsCanUnlock() {
            if(!SaveGame.saveData.isSecretDifficultyActivated && SaveGame.saveData.GetSkullsAmount() >= 20) {
                SaveGame.saveData.isSecretDifficultyActivated = true;
                SaveGame.Save();

                // show popup
                gameMenu.Show();
                gameMenu.ShowPopup(skullsUnlockPopup, ShowSkullsUnlockPopup());

                // unlock Steam achievement
                SteamWrapper.UnlockAchievement("impossible");
            }
        }

        /// <summary>
        /// Finishes only after every key is released, a half-second wait passes and a new key is
        /// pressed, so the key that opened the menu cannot dismiss the popup at once.
        /// </summary>
        IEnumerator ShowSkullsUnlockPopup() {
            while(GameInput.GetActiveKey() != GameKeyCode.None) {
                yield return null;
            }

            yield return new WaitForSeconds(0.5f);

            while(GameInput.GetActiveKey() == GameKeyCode.None) {
                yield return null;
            }
        }

        /// <summary>
        /// Skips the reload when menu_demo is already the loaded level, so returning to the menu
        /// keeps a running demo.
        /// </summary>
        private static void RunDemoLevel() {
            Debug.Log(LevelIO.LevelName);
            if (LevelIO.LevelName != "menu_demo") {
                LevelManager.Instance.EnableGame();
                LevelIO.LoadLevel("menu_demo");
                LevelManager.Instance.RunDemo();
            }
        }

        /// <summary>
        /// Sets the camera target offset to zero and applies it immediately.
        /// </summary>
        public void SetInGameView() {
            SideScroller.Instance.targetOffset = new Vector2(0, 0);
            SideScroller.Instance.UpdateOffset();
        }

        public void SetMenuGameView() {
            SideScroller.Instance.targetOffset = new Vector2(0, 0);
            SideScroller.Instance.UpdateOffset();
        }

        /// <summary>
        /// The flag set here blocks pausing until IntermissionCoroutine clears it; the script hands
        /// back the LevelBrowser that the coroutine drives.
        /// </summary>
        public void RunIntermissionLevelBrowser(string nextLevel) {
            isIntermission = true;
            Pixelation.Instance.RunDoomEffect();
            ScriptRunner.RunScript("intermission_level_browser", (Action<LevelBrowser>)((levelBrowser) => {
                StartCoroutine(IntermissionCoroutine(levelBrowser, nextLevel));
            }));
        }

        /// <summary>
        /// Back-key navigation and the menu event system are disabled so the browser is
        /// display-only, then re-enabled before the level starts.
        /// </summary>
        private IEnumerator IntermissionCoroutine(LevelBrowser levelBrowser, string nextLevel) {
            SubMenu.allowBackWithKey = false;
            GameMenu.eventSystem.enabled = false;

            this.gameMenu.ShowNoEvents();
            levelBrowser.SetMode(LevelBrowser.Mode.INTERMISSION);

            // The wait of up to 3 seconds, or until a key is pressed, happens only when NextLevel
            // returns true; otherwise the level starts right away.
            if (levelBrowser.NextLevel(nextLevel))
                yield return StartCoroutine(Utils.WaitForSecondsOrKey(3F));

            this.gameMenu.Hide();
            SetInGameView();
            GameMenu.eventSystem.enabled = true;
            Pixelation.Instance.RunDoomEffect();
            isIntermission = false;
            SubMenu.allowBackWithKey = true;

            HUD.RestoreAll();
            StartLevelNow(nextLevel);
        }

        /// <summary>
        /// When pausing is possible, losing focus opens the pause menu, which also pauses music,
        /// and regaining focus leaves it open. Otherwise, while not paused, only the music follows
        /// focus. While already paused, nothing changes.
        /// </summary>
        void OnApplicationFocus(bool focusState) {
            if(IsPausePossible()) {
                if(!focusState)
                    SetPaused(true);
            } else if(!isPaused) {
                if(focusState) {
                    MusicSystem.Instance.Unpause();
                } else {
                    MusicSystem.Instance.Pause();
                }
            }
        }

        /// <summary>
        /// The context is forced to LIVE before saving so the write goes to the live save data
        /// whatever context was active.
        /// </summary>
        void OnApplicationQuit() {
            if(ScriptEnvironment.CurrentLevel != null)
                ScriptEnvironment.CurrentLevel.ReportRageQuit();
            SaveGame.SetSaveContext(SaveContextMode.LIVE);
            SaveGame.Save();
        }

        public void SetupPalette(int index) {
            if (index >= 0 && index < palettes.Length) {
                Texture texture = palettes[index];
                Pixelation.Instance.SetPalette(texture);
            }
        }

        /// <summary>
        /// Masks, FMOD banks, `instance` and time settings are all set here, before any Start runs,
        /// so other components can use them in their own Start.
        /// </summary>
        private void Awake() {
            SteamWrapper.Init(gameObject);

            fmod = FMOD_StudioSystem.instance;
            Debug.Log(fmod);

            ScriptRunner.Initialize();

            destroyableMask = LayerMask.GetMask("Destroyable");
            actorObstacleMask = LayerMask.GetMask("ActorObstacle");
            levelOneWayMask = LayerMask.GetMask("LevelOneWay");
            interactiveObjectsMask = LayerMask.GetMask("InteractiveObjects");
            levelObstacleMask = LayerMask.GetMask("LevelObstacle");
            levelObstacleWithCoverMask = LayerMask.GetMask("LevelObstacle", "Destroyable");
            // Adding 1 sets bit 0, which is Unity's built-in Default layer; defaultMask below
            // holds that bit alone.
            levelObstacleAndDefaultMask = LayerMask.GetMask("LevelObstacle") | 1;
            physicsDangersMask = LayerMask.GetMask("PhysicsDangers");
            shieldMask = LayerMask.GetMask("Shield");
            waterMask = LayerMask.GetMask("Water");
            dangersMask = LayerMask.GetMask("Dangers");
            physicalNoOneWayMask = LayerMask.GetMask("PhysicalNoOneWay");

            defaultMask = 1;

            String path;

            // Both banks are loaded into the same out variable, and neither handle is kept after
            // Awake.
            path = Utils.PathAddBackslash(Application.streamingAssetsPath) + "Master Bank.bank";
            FMOD_Studio.Bank masterBank;
            fmod.System.loadBankFile(path, FMOD_Studio.LOAD_BANK_FLAGS.NORMAL, out masterBank);

            path = Utils.PathAddBackslash(Application.streamingAssetsPath) + "Sounds.bank";
            fmod.System.loadBankFile(path, FMOD_Studio.LOAD_BANK_FLAGS.NORMAL, out masterBank);

            instance = this;
            // With vSync off, the frame rate target of 60 governs pacing. Setting maximumDeltaTime
            // to the 1/60 fixed step means a slow frame slows the game instead of running extra
            // physics steps to catch up.
            Application.targetFrameRate = 60;
            Time.maximumDeltaTime = Time.fixedDeltaTime = 1/60F;
            Time.timeScale = 1F;
			QualitySettings.vSyncCount = 0;
            SharedParticleSystem.Initialize();

            // The particle handles are looked up only after SharedParticleSystem.Initialize.
            explosionSparkParticles = SharedParticleSystem.GetParticleSystem("ExplosionSpark");
            childFlameParticles = SharedParticleSystem.GetParticleSystem("ChildFlames");
            persistentSmokeParticles = SharedParticleSystem.GetParticleSystem("PersistentSmoke");

            cam = Utils.Create<GameObject>(gameCamera, transform).GetComponentInChildren<SideScroller>();
				
            // An empty path makes Resources.LoadAll search every Resources folder.
            var spawns = Resources.LoadAll<Spawn>(string.Empty);
            foreach(var spawn in spawns) {
                guidToSpawn[spawn.guid] = spawn;
            }

            SaveGame.Load();
            // Hidden here; the MAIN_MENU setup, pausing or the intermission show it later.
            gameMenu.gameObject.SetActive(false);

            // Each handler reads the current config value instead of its argument.
            Config.debugInfo.onChange += (value) => {
                if(debugMenu != null)
                    debugMenu.gameObject.SetActive(Config.debugInfo.Value);
            };

            Config.visualDecals.onChange += value => {
                Utils.SendMessageToAll("OnDecalEnable", Config.visualDecals.Value);
            };

            SteamWrapper.RequestStats();
        }

        public static bool IsInsideUnity() {
            return Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor;
        }

        /// <summary>
        /// Adds to the current flash, capped at 1, then lets it fade to 0. For example, 0.8 plus
        /// 0.5 gives 1.
        /// </summary>
        public void BloodFlash(float amount) {
            bloodFlash.Value = Mathf.Min(1f, bloodFlash.Value + amount);
            bloodFlash.target = 0;
        }

        private void OnLoadLevel() {
            levelFrames = 0;
        }

        /// <summary>
        /// FMOD snapshots and buses are fetched here, after Awake, so SetSnapshot calls made
        /// earlier have no effect. Each volume setting is applied once immediately and then again
        /// on every change.
        /// </summary>
        void Start() {
            if(toggleEditorOnStart) {
                EditorManager.Instance.ToggleEditMode();
            }

            HUD.HideAll();
            LevelManager.Instance.DestroyGame();
            EditorManager.Instance.Reset();
            // Pads are detected before menu navigation is set up, because
            // GetPreferredJoystickConfig searches detectedPads.
            detectedPads = GameInput.DetectJoysticks();
            GameInput.SetupMenuNavigation(GetPreferredJoystickConfig());
            LevelManager.Instance.InitializeLayers();

            waterSnapshot = fmod.GetEvent("snapshot:/water");
            menuSnapshot = fmod.GetEvent("snapshot:/menu");
            pauseSnapshot = fmod.GetEvent("snapshot:/pause");
            fmod.System.getBus("bus:/game_music", out musicBus);
            fmod.System.getBus("bus:/game_sounds", out soundBus);

            Config.musicVolume.onChange += value => {
                musicBus.setFaderLevel(Config.musicVolume.Value);
            };
            musicBus.setFaderLevel(Config.musicVolume.Value);

            Config.audioVolume.onChange += value => {
                soundBus.setFaderLevel(Config.audioVolume.Value);
            };
            soundBus.setFaderLevel(Config.audioVolume.Value);

            Pixelation.Instance.SetContrast(Config.contrast.Value);

            Config.contrast.onChange += value => {
                Pixelation.Instance.SetContrast(Config.contrast.Value);
            };
            // the field starts as INIT already, and the State setter acts only on a change
            PrepareNewState();
        }

        /// <summary>
        /// With a saved favourite that is not found, it falls back to GetFirstJoystick even when no
        /// pads were detected. With no favourite, it asks for the first joystick only if at least
        /// one pad exists. It can return null.
        /// </summary>
        public static JoystickConfig GetPreferredJoystickConfig() {
            string fav = Config.favoriteGamepad.Value;
            JoystickConfig ret = null;
            if(fav.Length > 0) {
                ret = Array.Find(detectedPads, (cfg) => cfg.name == fav);
                if(ret == null) {
                    Debug.Log("Couldn't find preferred pad: " + fav);
                    ret = GameInput.GetFirstJoystick();
                } else {
                    Debug.Log("Found preferred pad: " + fav);
                }
            }

            if(ret == null && detectedPads.Length > 0) {
                ret = GameInput.GetFirstJoystick();
            }

            return ret;
        }

        /// <summary>
        /// Blocks pausing, parks the camera a million units away and mutes the sound bus.
        /// EndBeforeGameFix undoes all three, restoring volume from config.
        /// </summary>
        public static void BeginBeforeGameFix() {
            instance.canPause = false;
            SideScroller.Instance.Position = Vector2.one * -1000000f;
            instance.soundBus.setFaderLevel(0);
        }

        public static void EndBeforeGameFix() {
            instance.canPause = true;
            SideScroller.Instance.Position = Vector2.zero;
            instance.soundBus.setFaderLevel(Config.audioVolume.Value);
        }

        public SideScroller Camera {
            get {
                return cam;
            }
        }

        public object ConfigSystem {
            get; private set;
        }

        /// <summary>
        /// These overloads default the attacker to null and hurtOwnerFully to true.
        /// </summary>
        public void Explosion(Vector2 position, float strength, float radius) {
            Explosion(position, strength, radius, null, true);
        }

        public void Explosion(Vector2 position, float strength, float radius, PlatformerActor attacker) {
            Explosion(position, strength, radius, attacker, true);
        }

        /// <summary>
        /// The visual part scales with strength. For example, strength 1 emits 100 sparks, 50
        /// static flames within half the radius, 12 moving flames within 0.45 of the radius and 4
        /// smoke particles, plus shake 16 and a full flash. Fractional counts are truncated by the
        /// int casts.
        /// </summary>
        public void Explosion(Vector2 position, float strength, float radius, PlatformerActor attacker, bool hurtOwnerFully) {
            {
                FlashExplosion(position, strength * 16, 1);

                SharedParticleSystem.Emit(explosionSparkParticles, (int)(100 * strength), position);

                int childFlames = (int)(50 * strength);
                for(int i = 0; i < childFlames; ++i) {
                    SharedParticleSystem.Emit(childFlameParticles, 1, position + UnityEngine.Random.insideUnitCircle * radius * 0.5F, 8F, UnityEngine.Random.Range(0.2F, 0.4F));
                }

                int childFlames2 = (int)(12 * strength);

                for(int i = 0; i < childFlames2; ++i) {
                    SharedParticleSystem.Emit(childFlameParticles, 1, position + UnityEngine.Random.insideUnitCircle * radius * 0.45F, UnityEngine.Random.insideUnitCircle * 15F, 1F, 0.6F);
                }

                SharedParticleSystem.Emit(persistentSmokeParticles, (int)(4 * strength), position, 0f, 5f);
            }


            // Three radii are used: full hurt inside `radius`, falling to zero at 1.5 times
            // radius, and the overlap query reaching 3 times radius. The Vector2 position becomes
            // a 3D point with z equal to 0.
            float outerRadius = radius * 1.5F;
            float outerRadius2 = radius * 3F;

            Collider[] hitted = Physics.OverlapSphere(position, outerRadius2);
            foreach(var collider in hitted) {
                // Distance is measured to the closest point on the collider's bounds, so a
                // collider containing the centre gets distance 0 and a zero direction, and
                // therefore no kick.
                Vector2 closest = collider.ClosestPointOnBounds(position);
                Vector2 diff = closest - position;
                Vector2 direction = diff.normalized;
                float distance = diff.magnitude;

                // Example with radius 2 and strength 1: at distance 2.5 the closeness is 1 - 2.5/3
                // ≈ 0.17 and the hurt is 350 × (1 - 0.5/1) = 175. At 3 or more, both are 0.
                float closeness = Mathf.Clamp01(1-distance/outerRadius);
                Vector2 kick = direction * 3F * strength * closeness;

                float hurt = 350f * strength * Mathf.Clamp01((1-((distance-radius) / (outerRadius-radius))));

                // Flesh colliders are affected only within outerRadius. Other colliders out to 3
                // times radius still get DestroyMessage and a force, even when hurt and kick are
                // zero.
                if(collider.sharedMaterial == PhysicsManager.Instance.materials.flesh) {
                    if(distance <= outerRadius) {
                        PlatformerActor actor = collider.attachedRigidbody != null ? collider.attachedRigidbody.GetComponent<PlatformerActor>() : null;

                        if(actor != null) {
                            // Only the attacker's own actor with hurtOwnerFully false is scaled by
                            // ownWallExplosionHurt; a factor of zero or less skips both hurt and
                            // kick.
                            float ownExplosionHurt = 1;
                            if(actor == attacker) {
                                if(!hurtOwnerFully)
                                    ownExplosionHurt = actor.ownWallExplosionHurt;
                            }

                            if(ownExplosionHurt > 0f) {
                                actor.attacker = attacker;
                                actor.HurtMessage(hurt * actor.explosionHurt * ownExplosionHurt, collider.transform.position, direction);
                                if(actor.explosionTransfer > 0F)
                                    actor.KickMessage(kick, actor.explosionTransfer);
                            }
                        } else {
                            ApplyDestruction(collider, attacker, position, hurt, closeness, kick);
                            if(collider.attachedRigidbody != null)
                                collider.attachedRigidbody.AddForce(kick / Time.fixedDeltaTime, ForceMode.Impulse);
                        }
                    }
                } else {
                    ApplyDestruction(collider, attacker, position, hurt, closeness, kick);
                    if(collider.attachedRigidbody != null)
                        collider.attachedRigidbody.AddForce(kick / Time.fixedDeltaTime, ForceMode.Impulse);
                }
            }

            explosionSounds.PlayOneShot(position);
        }

        /// <summary>
        /// DontRequireReceiver means colliders without a DestroyMessage handler are silently
        /// skipped.
        /// </summary>
        private static void ApplyDestruction(Collider collider, PlatformerActor attacker, Vector2 position, float hurt, float kickStrength, Vector2 kick) {
            DestructionData data = new DestructionData {
                force = kick,
                point = collider.ClosestPointOnBounds(position),
                hurt = hurt,
                attacker = attacker,
            };
            collider.SendMessage("DestroyMessage", data, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Shake falls off with distance from the followed object: at 100 units, di = 1/(1+1) =
        /// 0.5. When nothing is followed there is no shake, but the flash still applies.
        /// </summary>
        public void FlashExplosion(Vector2 position, float shakeStrength, float flashStrength) {
            if (shakeStrength > 0) {
                SideScroller cam = SideScroller.Instance;
                if (cam.Following != null) {
                    float di = 1/(1f+(position - (Vector2)cam.Following.transform.position).magnitude * 0.01f);
                    cam.Shake(di*shakeStrength);
                }
            }

            // The flash takes the larger of the two values instead of summing, so overlapping
            // explosions do not stack.
            explosionFlash.Value = Mathf.Max(explosionFlash.Value, flashStrength);
            explosionFlash.target = 0;
        }

        /// <summary>
        /// Storing the cutscene lets InterruptCutscene stop it when GAME is left.
        /// </summary>
        public void RunCutscene(Cutscene cutscene) {
            cutscene.Run();
            this.currentCutscene = cutscene;
        }

        /// <summary>
        /// Clears the global cutscene flag directly, so pausing and the F2 toggle work again right
        /// away.
        /// </summary>
        public void InterruptCutscene() {
            if(this.currentCutscene != null) {
                this.currentCutscene.Interrupt();
                Cutscene.isCutsceneActive = false;
                this.currentCutscene = null;
            }
        }

        public void RunIntro() {
            var intro = Instantiate(introCutscenePrefab);

            BeginBeforeGameFix();
            RunCutscene(intro);
        }

        public void RunGameIntro() {
            var gameIntro = Instantiate(gameIntroCutscenePrefab);
            RunCutscene(gameIntro);
        }

        public void RunOutro() {
            var outro = Instantiate(outroCutscenePrefab);
            RunCutscene(outro);
        }

        /// <summary>
        /// Runs in every state. The early return while paused in GAME freezes levelFrames and the
        /// flash decay there.
        /// </summary>
        void Update() {

            GameInput.hardwareCursorEnabled = Screen.fullScreen;
            GameInput.UpdateHardwareCursor();

            // This key group only opens the pause menu; IsPausePossible already requires that the
            // game is not paused.
            if(IsPausePossible() && GameInput.IsGroupDown(GameInput.gameQuit)) {
                SetPaused(true);
            }

            if (this.state == GameState.GAME) {
                if(!EditorManager.Instance.IsEditorMode) {
                    // The cursor is locked only in gamepad mode while unpaused; otherwise it is
                    // confined to the window.
                    Cursor.lockState = !isPaused && Config.gamepadMode.Value ? CursorLockMode.Locked : CursorLockMode.Confined;
                    Cursor.visible = false;
                } else {
                    Cursor.lockState = CursorLockMode.None;
                    Cursor.visible = true;
                }

                if(isPaused)
                    return;

                // The F2 editor toggle works only when running inside the Unity editor and no
                // cutscene is active.
                if(!Cutscene.isCutsceneActive && IsInsideUnity() && Input.GetKeyDown(KeyCode.F2)) {
                    EditorManager.Instance.ToggleEditMode();
                }
            } else {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = false;
            }

            levelFrames++;
            explosionFlash.ProcessLinear();
            bloodFlash.ProcessLinear();
        }

        /// <summary>
        /// Pausing requires GAME state, no active pause, the before-game phase finished, and no
        /// editor, cutscene or intermission.
        /// </summary>
        private bool IsPausePossible() {
            return this.state == GameState.GAME && !isPaused && canPause && !EditorManager.Instance.IsEditorMode && !Cutscene.isCutsceneActive && !isIntermission;
        }

        /// <summary>
        /// Calls that repeat the current value do nothing. Pausing stops the game timer, broadcasts
        /// OnPauseGame, shows the in-game menu and sets timeScale to 0; unpausing reverses each
        /// step.
        /// </summary>
        public void SetPaused(bool paused) {
            if(isPaused != paused) {
                isPaused = paused;

                SetSnapshot(pauseSnapshot, paused);

                if(paused) {
                    this.PauseCountingTime();
                    MusicSystem.Instance.Pause();
                    Utils.SendMessageToAll("OnPauseGame");
                    this.gameMenu.Show(new MenuData {
                        isInGame = true
                    });
                    Pixelation.Instance.useCustomCursorPosition = false;
                    Time.timeScale = 0F;
                } else {
                    this.ResumeCountingTime();
                    MusicSystem.Instance.Unpause();
                    Utils.SendMessageToAll("OnUnpauseGame");
                    this.gameMenu.Hide();
                    Time.timeScale = 1F;
                }
            }
        }
        
        /// <summary>
        /// The menu cursor is reapplied every frame while paused.
        /// </summary>
        void LateUpdate() {
            if(isPaused) {
                CursorManager.SetCursor(this.menuCursor);
            }
        }

        /// <summary>
        /// The state is set before loading, so leaving the old state (such as destroying the menu
        /// demo) happens first. When already in GAME, the setter does nothing and the new level
        /// simply loads.
        /// </summary>
        public void StartLevelNow(string levelName) {
            WeaponManager.ClearKnownWeapons();
            this.State = GameState.GAME;
            LevelIO.LoadLevel(levelName);
            LevelManager.Instance.Play();
        }

        public void ResetGame() {
            SaveGame.Reset();
        }

        /// <summary>
        /// Leaves the stopwatch at zero and stopped until ResumeCountingTime.
        /// </summary>
        public void ResetCountingTime() {
            gameStartTime.Reset();
            gameStartTime.Stop();
        }

        public void PauseCountingTime() {
            gameStartTime.Stop();
        }

        public void ResumeCountingTime() {
            gameStartTime.Start();
        }

        /// <summary>
        /// Returns milliseconds. For example, an offset of 60000 and 1500 elapsed gives 61500.
        /// </summary>
        public long ElapsedGameTime() {
            return startTimeOffset + gameStartTime.ElapsedMilliseconds;
        }

        /// <summary>
        /// The offset is stored before the intermission starts, so ElapsedGameTime includes it from
        /// the first level.
        /// </summary>
        public void StartGame(string levelName, long stopwatchOffset) {
            ScriptEnvironment.Instance.FirstLevelCleanUp();
            startTimeOffset = stopwatchOffset;
            RunIntermissionLevelBrowser(levelName);
        }

        public void StartGameNoLevelBrowser(string levelName) {
            ScriptEnvironment.Instance.FirstLevelCleanUp();
            Pixelation.Instance.RunDoomEffect();
            StartLevelNow(levelName);
        }

        /// <summary>
        /// Switches to GAME and loads the default level straight into the editor, without the level
        /// browser.
        /// </summary>
        public void EditEmptyLevel() {
            WeaponManager.ClearKnownWeapons();
            this.State = GameState.GAME;
            EditorManager.Instance.LoadDefaultLevelToEditor();
        }

        /// <summary>
        /// Assigned in Awake from SharedParticleSystem and used only by Explosion.
        /// </summary>
        private ParticleSystemData explosionSparkParticles;
		private ParticleSystemData childFlameParticles;
        private ParticleSystemData persistentSmokeParticles;
		
        [SerializeField]
        private GameObject skullsUnlockPopup = null;
    }
}
