/*
 * Drives one actor, player or enemy, in a side-scrolling platformer: each frame it reads a
 * movement controller's input feed and turns it into aiming, shooting, melee, walking, jumping,
 * swimming and interaction on the attached Platformer physics body. It also keeps the actor's
 * health, armor, oxygen, weapons and inventory, and mirrors them to an optional HUD. All damage
 * enters through HurtMessage, BurnMessage, Drown or fall tests and is applied by
 * DecreaseHealthArmor. Once health reaches zero, KillMessage or BurnToDeathMessage picks a corpse,
 * gore or flame death, and every one of those paths ends in Death, which destroys the GameObject.
 * Awake must run before Start, which gives the default weapon and subscribes to Platformer events;
 * Respawn resets the stats and marks the actor ready one frame later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Butcher.CameraUtils;
using Butcher.Core;
using Butcher.Game.Animations;
using Butcher.Game.Components;
using Butcher.Game.Level;
using Butcher.Game.Objects;
using Butcher.Game.Particles;
using Butcher.Game.UI;
using Butcher.Game.UI.HUDElements;
using Butcher.Game.Weapons;
using Butcher.InGameEditor;
using UnityEngine;
using UnityShared.Common;
using UnityShared.Sound;
using UnityShared.Steam;

namespace Butcher.Game.Actors {
    [RequireComponent(typeof(ActorAnimation))]
    [RequireComponent(typeof(Platformer))]
    public class PlatformerActor : PausableMonoBehaviour {
        /// <summary>
        /// Number of level frames after an accepted burn during which further BurnMessage calls are
        /// ignored. A burn at frame 100 blocks burns until frame 104.
        /// </summary>
        private const int flameImmunityFrames = 4;
        /// <summary>
        /// Divisor used to scale the walk animation speed from the current movement amount. With 10
        /// and 0.2 the animation runs at speed 50.
        /// </summary>
        [SerializeField] float neutralAnimationSpeedMovement = 0.2f;

        /// <summary>
        /// Horizontal movement passed to Platformer.Move while grounded and not swimming. Otherwise
        /// horizontalAirMovementAmount is used.
        /// </summary>
        [SerializeField] float horizontalMovementAmount = 10f;
        [SerializeField] float horizontalAirMovementAmount = 10f;
        /// <summary>
        /// Name of the HUD to connect to in Start. An empty name leaves connectedHud null, and
        /// every HUD update is then skipped.
        /// </summary>
        [SerializeField] string hudName = string.Empty;
        [SerializeField] bool canJump = true;
        [SerializeField] PersistentShit gibParticle;
        [SerializeField] public MultipleAudioClipSet deathSounds;
        [SerializeField] MultipleAudioClipSet meleeSounds;
        [SerializeField] Transform weaponSpot;
        [SerializeField] bool stopMeleeWhenHurt;
        /// <summary>
        /// Scales the recoil pushed into the platformer on every shot, as -angle * 0.01 *
        /// kickbackFactor.
        /// </summary>
        [SerializeField] public float kickbackFactor;
        /// <summary>
        /// Armor and health restored by Respawn. startHealth is also the normal healing cap and the
        /// IsMaxHealth threshold, while maxHealth is the cap when exceeding is allowed and the
        /// divisor for HUD and low-health display.
        /// </summary>
        [SerializeField] public float startArmor = 0f;
        [SerializeField] public float startHealth = 100f;
        [SerializeField] public float maxHealth = 200f;

        /// <summary>
        /// Base damage and push force of a melee hit. Force is scaled by 0.2 for a normal hit and
        /// 0.5 for a dash.
        /// </summary>
        [SerializeField] public float meleeHurt;
        [SerializeField] public float meleeStrength;

        [SerializeField] public bool immuneToFire;
        [SerializeField] public float flameVulnerability = 1f;
        [SerializeField] public float railgunVulnerability = 1f;

        [SerializeField] public bool immuneToHarm;
        [SerializeField] public bool flameDeath;
        [SerializeField] public bool canBeHooked;
        /// <summary>
        /// Extra factor applied to meleeHurt only when the melee target is the player.
        /// </summary>
        [SerializeField] public float playerMeleeHurtMultiplier = 1f;
        /// <summary>
        /// Frames that meleeProcess counts down after each Melee call; no new melee can start while
        /// it is above zero.
        /// </summary>
        [SerializeField] public int meleeDelay = 10;

        [SerializeField] Spawn corpse;
        [SerializeField] Spawn burningCorpse;
        /// <summary>
        /// Share of damage absorbed by armor that still reaches health: normal damage uses the
        /// first value, burns use the second. See DecreaseHealthArmor.
        /// </summary>
        [SerializeField] public float normalArmorHealthAffect = 0.1f;
        [SerializeField] public float burnArmorHealthAffect = 0.2f;
        [SerializeField] ExplosionPart explosionPart;
        [SerializeField] public float energyTransferFactor = 1f;
        [SerializeField] public bool canScream = true;

        /// <summary>
        /// Fall speeds between which landing damage ramps linearly from zero to one maxHealth. A
        /// maxUnsafeFallSpeed of zero or less makes any grounded frame lethal in TestFall.
        /// </summary>
        [SerializeField] public float minUnsafeFallSpeed = 1.5f;
        [SerializeField] public float maxUnsafeFallSpeed = 2f;
        [SerializeField] public bool canBeSpiked = true;
        [SerializeField] private FMODAudioSource switchToWeaponClips;


        // Options
        [SerializeField] private bool dontBurnOnDeath;
        [SerializeField] private bool canMoveWhenKicked;
        [SerializeField] UpgradeMode doubleJumpMode = UpgradeMode.DISABLED;
        /// <summary>
        /// Wind-up frames between starting a melee animation and the Melee hit test; the counter is
        /// set one higher because it is decremented in the same frame.
        /// </summary>
        [SerializeField] public int meleeMaxPreProcess = 30;
        [SerializeField] private bool scaleAnimationSpeed = true;
        [SerializeField] public DifficultyModClass difficultyMod = DifficultyModClass.ENEMY;
        /// <summary>
        /// Chance that a killed actor leaves a corpse instead of gore. Drown forces it to 1.
        /// </summary>
        [SerializeField] public float corpseProbability = 0.8f;
        /// <summary>
        /// Health at or below which a kill always takes the gore or flame path, whatever
        /// corpseProbability says. At -150, an actor knocked to -200 never leaves a corpse.
        /// </summary>
        [SerializeField] private int fatalityHPThreshold = -150;

        [Spawner(WeaponName.ASSAULT_RIFLE)] public WeaponName DefaultWeapon;

        [HideInInspector] public EventObject eventObject;
        /// <summary>
        /// Interactables currently in range, added by EnterInteractiveObject and removed by
        /// ExitInteractiveObject; Interact picks the nearest usable one.
        /// </summary>
        List<IInteractable> availableInteractions = new List<IInteractable>();

        [SerializeField] Vector2 corpseSpawnSpeed = new Vector2(0f, 1f);

        /// <summary>
        /// Marks this actor as a spawned corpse. A corpse is skipped by wave respawn counting and
        /// does not scream in lava.
        /// </summary>
        [SerializeField] private bool isCorpse = false;
        /// <summary>
        /// Set by MeleeMessage and cleared by Behave on the first frame the platformer reports
        /// being grounded. While set, walking and jumping are blocked unless canMoveWhenKicked.
        /// </summary>
        [HideInInspector] public bool isMeleeKicked = false;
        [HideInInspector] public bool isHooked;
        [HideInInspector] public bool isHiding;
        ParticleSystemData smokeParticles;
        /// <summary>
        /// Public factors for explosion handling; they are not read in the code shown here.
        /// </summary>
        public float explosionTransfer = 1f;
        public float explosionHurt = 1f;

        [SerializeField] float lavaHurt = 40f;
	    [SerializeField] public bool canBeMovedBySaw = true;
        [SerializeField] private float weaponDamageMultiplier = 1f;
        /// <summary>
        /// Handle of the running LavaBurn loop. BurnToDeathMessage also checks it to decide whether
        /// a burning corpse is spawned.
        /// </summary>
        Coroutine lavaBurnCoroutine;
        
        [SerializeField] HostilityClass hostility;

        /// <summary>
        /// Currently equipped weapon, or null. It is always one of the values in weapons when set
        /// by SwitchToWeapon.
        /// </summary>
        public Weapon weapon;
        [HideInInspector] public Inventory inventory;
        [HideInInspector] public HUD connectedHud;
        [HideInInspector] public Platformer platformer;
        [SerializeField] Transform visual;

        ActorAnimation actorAnimation;
        MovementController controller;
        ComplexObject complexObject;
        /// <summary>
        /// Handle of the pending ProcessSwitchingToBestWeapon coroutine. Null means none is
        /// running, and Behave only starts a new one in that case.
        /// </summary>
        Coroutine switchingToBestWeapon;

        [HideInInspector] public Collider collider;
        [HideInInspector] public PlatformerActor attacker;
        [HideInInspector] public PlatformerActor spawnedCorpse;

        /// <summary>
        /// Health can go below zero; the sign decides IsDead, and the exact negative value is
        /// compared with fatalityHPThreshold on death.
        /// </summary>
        float health;
        float armor;
        /// <summary>
        /// meleeProcess is the cooldown after a hit; meleePreProcess is the wind-up countdown to
        /// the next hit.
        /// </summary>
        int meleeProcess;
        int meleePreProcess;

        /// <summary>
        /// One shared end-of-frame yield instruction, reused by all SetReady coroutines.
        /// </summary>
        static WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();

        /// <summary>
        /// Runs on the GameManager instance so the wait keeps going even if one of the observed
        /// actors is destroyed. The returned coroutine finishes once every item is dead or gone.
        /// </summary>
        public static Coroutine WaitForDeath(ICollection<MonoBehaviour> observedItems) {
            return GameManager.Instance.StartCoroutine(WaitForDeathCoroutine(observedItems));
        }

        /// <summary>
        /// Waits for items one after another: it polls the first actor each frame until it is dead
        /// or destroyed, then moves to the next. Null items and items without a PlatformerActor are
        /// skipped at once. Destroyed actors compare equal to null through Unity's overloaded ==,
        /// which ends the wait for them.
        /// </summary>
        static IEnumerator WaitForDeathCoroutine(ICollection<MonoBehaviour> observedItems) {
            foreach (MonoBehaviour mb in observedItems) {
                if (mb == null) {
                    continue;
                }

                PlatformerActor pa = mb.GetComponent<PlatformerActor>();
                while (pa != null && !pa.IsDead) {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Facing direction. The setter writes the enum's integer value into the visual's x scale,
        /// so the sprite mirrors without touching the physics transform.
        /// </summary>
        [Spawner(CharacterDirection.RIGHT)]
        public CharacterDirection Direction {
            get {
                return direction;
            }
            set {
                direction = value;
                visual.localScale = new Vector3((int)Direction, 1f, 1f);
            }
        }

        [SerializeField] bool infiniteOxygen = false;
        /// <summary>
        /// When set, the actor ignores OnBecameVisible and OnBecameInvisible and is never put to
        /// sleep off-screen.
        /// </summary>
        [Spawner(false)] [HideInInspector] public bool neverSleep;

        /// <summary>
        /// canDoubleJump is re-armed whenever the actor is grounded and spent by a double jump;
        /// doubleJumpEnabled is recomputed only by UpdateUpgrades.
        /// </summary>
        bool canDoubleJump;
        bool doubleJumpEnabled;

        /// <summary>
        /// Owned weapons keyed by WeaponManager rank, at most one per rank. Lower ranks are tried
        /// first by SwitchToBestAvailableWeapon.
        /// </summary>
        Dictionary<int, Weapon> weapons = new Dictionary<int, Weapon>();

        /// <summary>
        /// Level frame of the last weapon switch. Behave refuses to fire until more than 10 frames
        /// have passed since then.
        /// </summary>
        long weaponChangeFrames = 0;



        CharacterDirection direction;

        bool canDisplayWeaponMessage;
        bool isPlayer;
        bool isReady;
        private bool vulnerable = true;

        /// <summary>
        /// Assigning a different value reapplies tag, layers and relation masks through
        /// UpdateHostility. Assigning the same value does nothing.
        /// </summary>
        public HostilityClass Hostility {
            get { return hostility; }
            set {
                if (hostility != value) {
                    hostility = value;
                    UpdateHostility();
                }
            }
        }

        public void RemoveKeysFromInventory() {
            if (inventory != null) {
                // The chained assignment sets all four key counts to 0 in one statement.
                inventory[InventoryItem.YELLOW_KEY] =  inventory[InventoryItem.BLUE_KEY] = inventory[InventoryItem.RED_KEY] = inventory[InventoryItem.GREEN_KEY] = 0;
            }
        }

        public bool IsPlayer { get { return isPlayer; } }
        public bool IsCorpse { get { return isCorpse; } }
        /// <summary>
        /// True once health reaches startHealth, not maxHealth, so overhealed actors also count as
        /// full.
        /// </summary>
        public bool IsMaxHealth { get { return health >= startHealth; } }
        /// <summary>
        /// Horizontal position of the actor combined with the animation's aim height. Melee, sounds
        /// and gore use it as their origin.
        /// </summary>
        public Vector2 SightPosition { get { return new Vector2(transform.position.x, actorAnimation.AimPosition.y); } }

        public Vector3 SightPosition3 {
            get { return new Vector3(transform.position.x, actorAnimation.AimPosition.y, transform.position.z); }
        }

        public Vector3 CenterPosition {
            // Falls back to the transform position when no child collider was found in Awake.
            get { return collider != null ? collider.bounds.center : transform.position; }
        }

        /// <summary>
        /// Hostile when this actor's hostility value shares at least one bit with the other actor's
        /// relation mask from HostilityRelations.
        /// </summary>
        public bool IsHostile(PlatformerActor other) {
            return (((int) Hostility & other.hostilityRelation) > 0);
        }

        public bool IsMelee { get { return actorAnimation.IsMelee; } }
        /// <summary>
        /// Health of exactly zero already counts as dead.
        /// </summary>
        public bool IsDead { get { return (health <= 0f); } }
        /// <summary>
        /// Returns null when the actor has no movement controller.
        /// </summary>
        public MovementController.Feed Feed { get { return controller != null ? controller.feed : null; } }

        private bool noAmmoCondition = true;
        /// <summary>
        /// Frames of air left while submerged; it is refilled to 240 on leaving the liquid. Behave
        /// decrements it once per frame.
        /// </summary>
        int oxygenLevel = 240;
        /// <summary>
        /// Starts at long.MinValue so the first burn is never blocked by the flame immunity window.
        /// </summary>
        long lastHurtByFlameFrames = long.MinValue;

        public bool IsReady { get { return isReady; } }

        /// <summary>
        /// Two seconds of invulnerability with the blinking visual.
        /// </summary>
        public void Invulnerability() {
            StartCoroutine(InvulnerabilityCoroutine(2f, false));
        }

        public void Invulnerability(float time) {
            StartCoroutine(InvulnerabilityCoroutine(time, false));
        }

        public void SilentInvulnerability(float time) {
            StartCoroutine(InvulnerabilityCoroutine(time, true));
        }

        /// <summary>
        /// Time is converted to frames at a fixed 60 per second, so 2 seconds gives 120 yields, and
        /// the visual toggles every 4th frame, 30 times in all. vulnerable is cleared for the whole
        /// span. Overlapping calls each set it back to true when they end, so the first one to
        /// finish restores vulnerability.
        /// </summary>
        IEnumerator InvulnerabilityCoroutine(float time, bool silent) {
            int totalFrames = 0;
            int maxFrames = (int) (60f * time);
            WaitForEndOfFrame endFrame = new WaitForEndOfFrame();
            vulnerable = false;

            while (totalFrames < maxFrames) {
                if (!silent && totalFrames % 4 == 0 && invulnerabilityVisual != null) {
                    invulnerabilityVisual.SetActive(!invulnerabilityVisual.activeSelf);
                }
               

                yield return endFrame;

                totalFrames++;
            }

            // Makes sure the visual ends hidden even if the toggle count left it shown.
            if (!silent && invulnerabilityVisual != null) {
                invulnerabilityVisual.SetActive(false);
            }
            vulnerable = true;
        }

        /// <summary>
        /// Caches sibling and child components that the rest of the class uses without null checks
        /// for platformer, actorAnimation and complexObject. An actor counts as a player only when
        /// its MovementController is a PlayerController.
        /// </summary>
        void Awake() {
            smokeParticles = SharedParticleSystem.GetParticleSystem("Smoke");
            inventory = GetComponent<Inventory>();
            platformer = GetComponent<Platformer>();
            actorAnimation = GetComponent<ActorAnimation>();
            controller = GetComponent<MovementController>();
            complexObject = GetComponentInChildren<ComplexObject>();
            collider = GetComponentInChildren<Collider>();
            eventObject = GetComponent<EventObject>();

            weapon = null;

            isPlayer = controller is PlayerController;

            // The serialized sound sets are replaced by the results of Utils.Create with this
            // transform; later code only uses these replacements.
            if (deathSounds != null) {
                deathSounds = Utils.Create(deathSounds, transform);
            }

            if (meleeSounds != null) {
                meleeSounds = Utils.Create(meleeSounds, transform);
            }

            // Pickup messages stay hidden until Respawn enables them, so weapons given during
            // setup show no message.
            canDisplayWeaponMessage = false;

            // Applies tag, layer and hostility masks for the serialized hostility before any other
            // component queries them.
            UpdateHostility();
        }

        /// <summary>
        /// Wakes the actor when it comes on screen. The controller stays off while the in-game
        /// editor is active. Passengers are left alone because SetIsPassenger manages their state.
        /// </summary>
        void OnBecameVisible() {
            if (!neverSleep && !isPassenger) {
                platformer.TurnOn();
                enabled = true;
                if (controller != null) {
                    controller.enabled = !EditorManager.Instance.IsEditorMode;
                }
            }
        }

        /// <summary>
        /// Puts physics to sleep off-screen. The controller is turned off only if it allows it;
        /// this component itself is disabled later through OnPlatformerDeactivate.
        /// </summary>
        void OnBecameInvisible() {
            if (!neverSleep && !isPassenger) {
                platformer.TurnOff();
                if (controller != null && controller.canTurnOff) {
                    controller.enabled = false;
                }
            }
        }

        /// <summary>
        /// Everything hostility affects in one place: tag, relation bitmask used by IsHostile, own
        /// layer (also pushed to the platformer's colliders) and the layer mask Melee searches.
        /// </summary>
        void UpdateHostility() {
            tag = Hostility.ToString().UnderlineToCamelCase();
            hostilityRelation = HostilityRelations.GetRelation(hostility);
            gameObject.layer = (int) HostilityRelations.GetLayer(hostility);
            platformer.SetColliderLayer(gameObject.layer);
            hostileLayer = HostilityRelations.GetHostileLayer(hostility);
        }

        /// <summary>
        /// Runs a last fall-damage check before disabling, so a landing in the same step as
        /// deactivation still hurts.
        /// </summary>
        void OnPlatformerDeactivate() {
            TestFall();
            enabled = false;

            if (controller != null) {
                controller.enabled = false;
            }
        }

        /// <summary>
        /// With a HUD, first clears every weapon and ammo slot, then fills in the keys, the owned
        /// weapons and health. The default weapon is given only if no weapon of its rank is owned
        /// yet, for example after RestoreFromSave.
        /// </summary>
        void Start() {
            if (hudName.Length > 0) {
                connectedHud = HUD.Get(hudName);
                connectedHud.Enable();

                for (int i = 0; i < WeaponManager.MaxHUDIndex; ++i) {
                    connectedHud.UpdateValue("wpn_avail", i, 0f);
                    connectedHud.UpdateValue("wpn_select", i, 0f);
                }

                connectedHud.UpdateValue("ammo", 0f);

                for (InventoryItem item = InventoryItem.RIFLE_ROUND; item <= InventoryItem.CHAINSAW_BLOOD; ++item) {
                    connectedHud.UpdateValue("ammo_list", (int) item, 0f);
                }

                connectedHud.UpdateValue("item", (int) InventoryItem.YELLOW_KEY, (float) inventory[InventoryItem.YELLOW_KEY]);
                connectedHud.UpdateValue("item", (int) InventoryItem.BLUE_KEY, (float) inventory[InventoryItem.BLUE_KEY]);

                SendWeaponInfoToHUD();
                UpdateHealthStatus();
            }

            if (weapon == null && DefaultWeapon == WeaponName.NONE) {
                weapon = null;
            } else if(!weapons.ContainsKey(WeaponManager.GetWeaponRank(DefaultWeapon))){
                GiveWeapon(DefaultWeapon);
            }
            
            // Starts the actor asleep; OnBecameVisible wakes it once a renderer is seen.
            OnBecameInvisible();
            platformer.onDeactivate += OnPlatformerDeactivate;
            platformer.onInsideWall += OnInsideWall;

            if (isPlayer && weapon != null) {
                CursorManager.SetCursor(weapon.crosshair);
            }
        }

        /// <summary>
        /// Being pushed inside a wall is always fatal, with the body thrown upward.
        /// </summary>
        void OnInsideWall() {
            if (isPlayer) {
                Debug.Log("Player killed inside a wall.");
            }
            KillMessage(Vector2.up);
        }

        /// <summary>
        /// Resets health and armor to their start values and refreshes HUD and structure. isReady
        /// is only set one frame later, and kill requests made before then are routed through
        /// WaitForReady. During a counted wave, non-player, non-corpse actors record the wave ID,
        /// which Death compares to count wave kills.
        /// </summary>
        public void Respawn() {
            if(ScriptEnvironment.IsCountingWave && !isPlayer && !isCorpse) {
                ScriptEnvironment.respawnedCounter++;
                bornWaveID = ScriptEnvironment.WaveCounterID;
            }

            isReady = false;
            complexObject.UpdateStructure();
            health = startHealth;
            armor = startArmor;
            UpdateHealthStatus();
            NotifyAmmoChange();
            canDisplayWeaponMessage = true;
            StartCoroutine(SetReady());

            if (controller != null) {
                controller.enabled = !EditorManager.Instance.IsEditorMode;
            }
        }

        IEnumerator SetReady() {
            yield return endOfFrame;
            isReady = true;
        }

        /// <summary>
        /// Marks every owned weapon available on the HUD with its ammo count. Only the equipped one
        /// is also marked selected, gets its ammo cap and shows the switch message.
        /// </summary>
        void SendWeaponInfoToHUD() {
            if (connectedHud != null) {
                foreach (Weapon w in weapons.Values) {
                    connectedHud.UpdateValue("wpn_avail", WeaponManager.GetWeaponHUDIndex(w.weaponName), 1f);

                    if (inventory != null) {
                        connectedHud.UpdateValue("ammo_list", (int) w.ammoType, inventory[w.ammoType]);
                    }

                    if (w == weapon) {
                        connectedHud.UpdateValue("wpn_select", WeaponManager.GetWeaponHUDIndex(w.weaponName), 1f);
                        connectedHud.UpdateValue("ammo_cap", inventory.GetMax(w.ammoType));
                        WeaponManager.DisplaySwitchMessage(connectedHud, w.weaponName);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the current-ammo display and the ammo list entry of the equipped weapon; it
        /// does nothing without inventory, HUD or weapon.
        /// </summary>
        void NotifyAmmoChange() {
            if (inventory != null && connectedHud != null && weapon != null) {
                connectedHud.UpdateValue("ammo", inventory[weapon.ammoType]);
                connectedHud.UpdateValue("ammo_list", (int) weapon.ammoType, inventory[weapon.ammoType]);
            }
        }


        bool isPassenger;
        public bool IsPassenger { get { return isPassenger; } }
        public Vehicle vehicle;

        /// <summary>
        /// The camera follows the vehicle instead of the player while riding.
        /// </summary>
        public void GetInVehicle(Vehicle v) {
            vehicle = v;
            if (isPlayer) {
                SideScroller.Instance.Following = vehicle.transform;
            }
            SetIsPassenger(true);
        }

        public void GetOutVehicle() {
            vehicle = null;
            if (isPlayer) {
                SideScroller.Instance.Following = transform;
            }
            SetIsPassenger(false);
        }

        /// <summary>
        /// Only acts on a real change. Entering disables platformer physics and hides the weapon;
        /// leaving turns physics back on. The actor and its controller stay enabled either way so
        /// Update can keep the passenger in sync with the vehicle.
        /// </summary>
        void SetIsPassenger(bool value) {
            if (isPassenger != value) {
                isPassenger = value;

                if (value) {
                    platformer.enabled = false;
                } else {
                    platformer.TurnOn();
                }

                if (weapon != null) {
                    weapon.gameObject.SetActive(!value);
                }

                enabled = true;

                if (controller != null) {
                    controller.enabled = true;
                }

                if (value) {
                    actorAnimation.Walking = false;
                    actorAnimation.Jumping = false;
                    actorAnimation.SetTempSortingLayer("ItemsBack");
                    if (isPlayer && vehicle.Weapon != null) {
                        CursorManager.SetCursor(vehicle.Weapon.crosshair);
                    }

                } else {
                    // Reassigning Direction reapplies the visual scale, since Update forces RIGHT
                    // while riding.
                    Direction = Direction;
                    actorAnimation.RestoreSortingLayer();
                    // Puts the physics body where the transform was carried by the vehicle and
                    // drops any stale velocity.
                    platformer.position = transform.position;
                    platformer.velocity = Vector2.zero;
                    if (isPlayer && weapon != null) {
                        CursorManager.SetCursor(weapon.crosshair);
                    }
                }
            }
        }

        /// <summary>
        /// Called when an ammo count changes. Any pending automatic weapon switch is cancelled. If
        /// a player whose last manual choice uses this ammo type now has some and is holding the
        /// chainsaw, the player is switched back to that choice, provided the switch-to-new-weapon
        /// option is on.
        /// </summary>
        public void NotifyAmmoChange(InventoryItem ammoType) {
            if (inventory != null && connectedHud != null) {
                connectedHud.UpdateValue("ammo_list", (int)ammoType, inventory[ammoType]);

                if (switchingToBestWeapon != null) {
                    StopCoroutine(switchingToBestWeapon);
                    switchingToBestWeapon = null;
                }

                if (isPlayer && lastSelectedWeapon != -1 && weapons.ContainsKey(lastSelectedWeapon)) {
                    Weapon w = weapons[lastSelectedWeapon];

                    if (Config.switchToNewWeapon.Value && w.ammoType == ammoType && inventory[ammoType] > 0 && weapon != null) {
                        if (weapon.ammoType == InventoryItem.CHAINSAW || weapon.ammoType == InventoryItem.CHAINSAW_BLOOD) {
                            SwitchToWeapon(lastSelectedWeapon);
                        }
                    }
                }
            }
        }

        public void NotifyItemChange(InventoryItem type) {
            if (inventory != null && connectedHud != null) {
                connectedHud.UpdateValue("item", (int) type, inventory[type]);
            }
        }

        void NotifyWeaponSwitch() {
            if (connectedHud != null && weapon != null) {
                connectedHud.UpdateValue("wpn_select", WeaponManager.GetWeaponHUDIndex(weapon.weaponName), 1f);
                WeaponManager.DisplaySwitchMessage(connectedHud, weapon.weaponName);

                if (inventory != null) {
                    connectedHud.UpdateValue("ammo_cap", inventory.GetMax(weapon.ammoType));
                }
            }
        }

        public void ResetPhysics() {
            platformer.ResetPhysics();
        }

        /// <summary>
        /// Stores the flag as a count of 1 or 0 and mirrors it to the HUD item slot.
        /// </summary>
        public void SetInventoryItem(InventoryItem item, bool value) {
            if (inventory != null) {
                inventory[item] = value ? 1 : 0;
                
                if (connectedHud != null) {
                    connectedHud.UpdateValue("item", (int) item, inventory[item]);
                }
            }
        }

        /// <summary>
        /// Snapshots the inventory items, the owned weapon names in the dictionary's enumeration
        /// order and the equipped weapon's name. It expects a weapon to be equipped.
        /// </summary>
        public ActorItemsDataSet PrepareForSave() {
            ActorItemsDataSet ids = new ActorItemsDataSet();

            ids.inventoryItems = inventory.Items;
            ids.weapons = new WeaponName[weapons.Count];
            ids.usedWeapon = weapon.weaponName;

            int i=0;
            foreach (Weapon w in weapons.Values) {
                ids.weapons[i++] = w.weaponName;
            }

            return ids;
        }

        /// <summary>
        /// Rebuilds from a snapshot. Weapons are given with a zero ammo bonus so they add nothing
        /// before the saved inventory overwrites the item counts. A null snapshot leaves the actor
        /// unarmed.
        /// </summary>
        public void RestoreFromSave(ActorItemsDataSet aids) {
            weapon = null;
            weapons.Clear();

            if (aids == null) {
                NotifyAmmoChange();
                return;
            }

            for (int i = 0; i < aids.weapons.Length; ++i) {
                GiveWeapon(aids.weapons[i], 0);
            }

            inventory.Items = aids.inventoryItems;
            // The equipped weapon is selected after the inventory is restored, so the HUD shows
            // the restored ammo.
            SwitchToWeapon(WeaponManager.GetWeaponRank(aids.usedWeapon));

            NotifyAmmoChange();
        }

        /// <summary>
        /// A negative override means each weapon's defaultAmmoBonus is used.
        /// </summary>
        public void GiveWeapon(WeaponName wn) {
            GiveWeapon(wn, -1);
        }

        
        /// <summary>
        /// True only if the weapon is owned and its ammo type is at the inventory maximum; unowned
        /// weapons report false.
        /// </summary>
        public bool IsWeaponMaxed(WeaponName wn) {
            int rank = WeaponManager.GetWeaponRank(wn);
            Weapon w;
            if (inventory != null && weapons.TryGetValue(rank, out w)) {
                return inventory.IsMax(w.ammoType);
            }

            return false;
        }

        /// <summary>
        /// Looks for an owned weapon that uses the given ammo type. The -1 key stands for none
        /// found and is not a rank in use.
        /// </summary>
        public bool IsWeaponPickedUp(InventoryItem ammo) {
            int rank = -1;
            foreach(KeyValuePair<int, Weapon> kvp in weapons) {
                if (kvp.Value.ammoType == ammo) {
                    rank = kvp.Key;
                    break;
                }
            }

            return weapons.ContainsKey(rank);
        }

        public bool IsWeaponPickedUp(WeaponName wn) {
            int rank = WeaponManager.GetWeaponRank(wn);
            return weapons.ContainsKey(rank);
        }

        public bool IsDrowning { get { return oxygenLevel <= 0; } }
        public float AimAngle { get { return actorAnimation.weaponAngle; } }

        /// <summary>
        /// A new rank creates the weapon under weaponSpot, scales its bullet damage, adds its ammo
        /// bonus and keeps it inactive until selected. An owned rank only adds ammo. An override of
        /// 0 or more replaces defaultAmmoBonus: for example, -1 with a default of 30 adds 30, while
        /// 0 adds nothing. An unarmed actor then equips the given rank.
        /// </summary>
        public void GiveWeapon(WeaponName wn, int overrideAmmoBonus) {
            if (wn == WeaponName.NONE) {
                return;
            }

            int hudIndex = WeaponManager.GetWeaponHUDIndex(wn);
            int rank = WeaponManager.GetWeaponRank(wn);
            
            if (!weapons.ContainsKey(rank)) {
                Weapon w = WeaponManager.CreateWeapon(wn);
                w.transform.position = weaponSpot.position;
                w.transform.parent = weaponSpot;
                w.owner = this;
                w.bulletHurt *= weaponDamageMultiplier;
                
                // Lets the complex object place the new weapon's renderer in its draw order.
                complexObject.UpdateOneChild(w.GetComponentInChildren<RelativeOrder>());

                int ammoBonus = w.defaultAmmoBonus;
                if (overrideAmmoBonus >= 0) {
                    ammoBonus = overrideAmmoBonus;
                }

                if (inventory != null) {
                    inventory[w.ammoType] += ammoBonus;
                }

                w.gameObject.SetActive(false);

                weapons[rank] = w;

                if (connectedHud != null) {
                    connectedHud.UpdateValue("wpn_avail", hudIndex, 1f);

                    if (inventory != null) {
                        connectedHud.UpdateValue("ammo_list", (int) w.ammoType, inventory[w.ammoType]);
                    }

                    if (canDisplayWeaponMessage) {
                        WeaponManager.DisplayPickUpMessage(connectedHud, wn);
                    }
                }

                // Players with the switch-to-new-weapon option equip a newly gained weapon at
                // once, and the switch counts as a manual choice.
                if (isPlayer && Config.switchToNewWeapon.Value) {
                    UserSwitchToWeapon(rank);
                }

                // Having a weapon or fresh ammo ends the no-ammo state, which stops
                // ProcessSwitchingToBestWeapon's retry loop.
                noAmmoCondition = false;
            } else if (inventory != null) {
                // Add ammo to the gun.
                Weapon w = weapons[rank];
                inventory[w.ammoType] += overrideAmmoBonus >= 0 ? overrideAmmoBonus : w.defaultAmmoBonus;

                // Update HUD
                if (connectedHud != null) {
                    connectedHud.UpdateValue("ammo_list", (int) w.ammoType, inventory[w.ammoType]);

                    if (weapon == w) {
                        connectedHud.UpdateValue("ammo", inventory[weapon.ammoType]);
                    }
                }

                noAmmoCondition = false;
            }

            if (weapon == null) {
                SwitchToWeapon(rank);
            }
        }

        /// <summary>
        /// After a half-second delay it tries every frame until SwitchToBestAvailableWeapon finds a
        /// loaded weapon. Under liquid it gives up at once. The handle is cleared at the end so
        /// Behave may start another attempt.
        /// </summary>
        IEnumerator ProcessSwitchingToBestWeapon() {
            if (!platformer.IsSubmergedInLiquid) {
                yield return new WaitForSeconds(0.5f);

                while (true) {
                    SwitchToBestAvailableWeapon();
                    if (noAmmoCondition == false) {
                        break;
                    }
                    yield return null;
                }
            }
            
            switchingToBestWeapon = null;
        }

        /// <summary>
        /// Ignored under liquid, where the player is held on the chainsaw. Otherwise the rank is
        /// remembered as the manual choice.
        /// </summary>
        public void UserSwitchToWeapon(int w) {
            if (!platformer.IsSubmergedInLiquid) {
                SwitchToWeapon(w);
                lastSelectedWeapon = w;
            }
        }

        /// <summary>
        /// Takes a rank. Does nothing for passengers or when the rank is already equipped. The
        /// current weapon is released and hidden only if the target rank is owned, so asking for an
        /// unowned rank keeps the current one. The switch sound plays only when replacing a weapon
        /// on a ready actor, which keeps spawn and load silent.
        /// </summary>
        public void SwitchToWeapon(int w) {
            if(IsPassenger) {
                return;
            }
            
            bool hasWeapon = weapons.ContainsKey(w);

            if (weapon != null) {
                if (WeaponManager.GetWeaponRank(weapon.weaponName) == w) {
                    return;
                } else if (hasWeapon) {
                    weapon.ReleaseTrigger();
                    weapon.gameObject.SetActive(false);
                }
            }

            if (hasWeapon) {
                if(weapon != null && switchToWeaponClips != null && isReady) {
                    switchToWeaponClips.PlayOneShot(SightPosition);
                }

                // A manual or automatic switch supersedes any pending best-weapon search.
                if (switchingToBestWeapon != null) {
                    StopCoroutine(switchingToBestWeapon);
                    switchingToBestWeapon = null;
                }

                weapon = weapons[w];
                weapon.gameObject.SetActive(true);

                if (isPlayer) {
                    CursorManager.SetCursor(weapon.crosshair);
                }

                actorAnimation.SetWeaponSpot(weapon.transform);
                NotifyAmmoChange();
                NotifyWeaponSwitch();
                // Starts the 10-frame firing lockout checked in Behave.
                weaponChangeFrames = GameManager.LevelFrames;
            }
        }

        /// <summary>
        /// INVENTORY makes the upgrade depend on a DOUBLE_JUMP_UPGRADE item count above zero.
        /// </summary>
        public enum UpgradeMode {
            INVENTORY,
            ENABLED,
            DISABLED,
        }

       
        /// <summary>
        /// Needs to be called after the upgrade item or mode changes; Behave only reads the cached
        /// flag.
        /// </summary>
        public void UpdateUpgrades() {
            doubleJumpEnabled = doubleJumpMode == UpgradeMode.ENABLED
                || (doubleJumpMode == UpgradeMode.INVENTORY && inventory[InventoryItem.DOUBLE_JUMP_UPGRADE] > 0);
        }

        /// <summary>
        /// Scans ranks from 0 to MaxRank and equips the first owned, loaded weapon. If none is
        /// loaded, noAmmoCondition stays true and the weapon is not changed.
        /// </summary>
        public void SwitchToBestAvailableWeapon() {
            if (weapons.Count == 0) {
                return;
            }

            // The +1 makes MaxRank itself part of the range.
            int maxRank = WeaponManager.MaxRank + 1;
            noAmmoCondition = true;
            for (int i = 0; i < maxRank; ++i) {
                Weapon w;
                if (weapons.TryGetValue(i, out w) && w.isWeaponLoaded()) {
                    noAmmoCondition = false;
                    SwitchToWeapon(i);
                    return;
                }
            }
        }

        public void UserSwitchToNextWeapon() {
            lastSelectedWeapon = SwitchToNextWeapon();
        }

        public void UserSwitchToPrevWeapon() {
            lastSelectedWeapon = SwitchToPrevWeapon();
        }

        /// <summary>
        /// Walks HUD slots forward, wrapping around and ending on the current slot. For example,
        /// with MaxHUDIndex 7 and the current slot at 3, it tries slots 4,5,6,7,0,1,2,3. It
        /// switches to the first owned, loaded weapon and returns its rank, or -1. It expects a
        /// weapon to be equipped when any are owned.
        /// </summary>
        public int SwitchToNextWeapon() {
            if (weapons.Count == 0) {
                return -1;
            }

            int curIndex = WeaponManager.GetWeaponHUDIndex(weapon.weaponName);

            int maxWeaponNo = WeaponManager.MaxHUDIndex + 1;
            for (int index = curIndex + 1, i = curIndex + maxWeaponNo + 1; index < i; index++) {
                int loopedIndex = index % maxWeaponNo;
                int rank = WeaponManager.GetRankFromHUDIndex(loopedIndex);

                Weapon w;

                if (weapons.TryGetValue(rank, out w) && w.isWeaponLoaded()) {
                    SwitchToWeapon(rank);
                    return rank;
                }
            }

            return -1;
        }

        /// <summary>
        /// Mirror of SwitchToNextWeapon going backwards: with MaxHUDIndex 7 and the current slot at
        /// 3, the indices 2 down to -5 wrap to 2,1,0,7,6,5,4,3. Adding maxWeaponNo before the
        /// modulo keeps negative indices in range.
        /// </summary>
        public int SwitchToPrevWeapon() {
            if (weapons.Count == 0) {
                return -1;
            }

            int curIndex = WeaponManager.GetWeaponHUDIndex(weapon.weaponName);

            int maxWeaponNo = WeaponManager.MaxHUDIndex + 1;
            for (int index = curIndex - 1, i = curIndex - maxWeaponNo - 1; index > i; index--) {
                int loopedIndex = (index + maxWeaponNo) % maxWeaponNo;
                int rank = WeaponManager.GetRankFromHUDIndex(loopedIndex);

                Weapon w;

                if (weapons.TryGetValue(rank, out w) && w.isWeaponLoaded()) {
                    SwitchToWeapon(rank);
                    return rank;
                }
            }

            return -1;
        }

        /// <summary>
        /// Actors without a controller get no per-frame behaviour. Passengers only copy the vehicle
        /// velocity and face right, so the body stays in step with the vehicle.
        /// </summary>
        void Update() {
            if (controller == null) {
                return;
            }

            if (isPassenger) {
                platformer.velocity = vehicle.Velocity;
                Direction = CharacterDirection.RIGHT;
                HUDUpdate();
                return;
            } else {
                Aim();
                Behave();
                Interact();
                HUDUpdate();
            }
         }

        public void ForceUpdateAim() {
            if (controller != null) {
                controller.UpdateAim();
            }
        }

        /// <summary>
        /// Absolute aims are world points. After the animation looks at one, it is turned into an
        /// offset from the actor, so aim is always relative when Melee uses it.
        /// </summary>
        void Aim() {
            ForceUpdateAim();

            aim = controller.feed.aim;
           

            if (controller.feed.isAbsoluteAim) {
                actorAnimation.LookAtGlobal(aim);
                aim -= (Vector2) transform.position;
            } else {
                actorAnimation.LookAt(aim);
            }

            // Resets the weapon's local rotation and scale each frame.
            if (weapon != null) {
                weapon.transform.localRotation = Quaternion.identity;
                weapon.transform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// True when left is the direction to prefer while both move inputs are held; Behave uses
        /// it so the most recently pressed direction wins.
        /// </summary>
        bool inputPrimaryLeft = false;

        /// <summary>
        /// hostilityRelation and hostileLayer are derived by UpdateHostility and not serialized.
        /// </summary>
        [NonSerialized] public int hostilityRelation = 0;
        [NonSerialized] public LayerMask hostileLayer = 0;
        [NonSerialized] public float lastSawHurtTime = float.NegativeInfinity;

        [SerializeField] GameObject invulnerabilityVisual;
        /// <summary>
        /// Weapon held before going under liquid, or NONE when not submerged. It is restored on
        /// surfacing.
        /// </summary>
        WeaponName lastSubmergedWeapon;

        /// <summary>
        /// Wave in which this actor was respawned, or -1 if none. Death counts a wave kill only
        /// when it matches the current wave.
        /// </summary>
        int bornWaveID = -1;

        Vector2 aim;
        bool hasBeenKilled;
        
        /// <summary>
        /// The main per-frame routine. In order it handles firing with recoil and the empty-weapon
        /// auto switch, melee wind-up and cooldown, oxygen, running and walking animation,
        /// horizontal movement, jumps, fall damage, and, for the player only, the underwater weapon
        /// swap and platform shake. Ground movement uses horizontalMovementAmount only when
        /// grounded and not swimming.
        /// </summary>
        void Behave() {
            float mha = (platformer.isGrounded > 0 && platformer.isSwimming == 0) ? horizontalMovementAmount : horizontalAirMovementAmount;

            var feed = controller.feed;

            if (weapon != null) {
                if (feed.shoot) {
                    Vector2 weaponAngle = Vector2.zero;

                    // Firing is blocked for the first 10 frames after a switch. Recoil pushes the
                    // body opposite to the shot angle.
                    if ((GameManager.LevelFrames - weaponChangeFrames > 10L) && weapon.PullTrigger(actorAnimation.weaponAngle, out weaponAngle)) {
                        actorAnimation.Shoot(weaponAngle);
                        platformer.Kick(-weaponAngle * 0.01f * kickbackFactor);
                    }
                } else if (weapon.IsTriggerPulled) {
                    weapon.ReleaseTrigger();
                }

                // An empty weapon may start one delayed search for a loaded one, unless the weapon
                // vetoes auto switching or the option is off.
                if (! weapon.isWeaponLoaded()) {
                    if (weapon.canAutoSwitch == null || weapon.canAutoSwitch()) {
                        if (switchingToBestWeapon == null && Config.autoSwitchWeaponsOnNoAmmo.Value) {
                            Vector2 weaponAngle;
                            weapon.PullTrigger(0f, out weaponAngle);
                            switchingToBestWeapon = StartCoroutine(ProcessSwitchingToBestWeapon());
                        }
                    }
                }
            }

            // The cooldown must reach zero before a new melee starts. A new one also waits for any
            // wind-up in progress.
            if (meleeProcess > 0) {
                --meleeProcess;
            } else if (feed.melee && meleePreProcess == 0) {
                actorAnimation.Melee();
                meleePreProcess = meleeMaxPreProcess + 1;
            }

            // Counting down from meleeMaxPreProcess + 1, the hit lands meleeMaxPreProcess frames
            // after the request: 31 drops to 30 in the same frame, and Melee fires 30 frames
            // later.
            if (meleePreProcess > 0) {
                --meleePreProcess;
                if (meleePreProcess == 0) {
                    Melee(1f, false, aim.normalized);
                }
            }

            // Oxygen drains one unit per frame under liquid. From 0 on, Drown runs every 30 frames
            // (at 0, -30, -60 …), so 240 frames of air pass before the first drowning damage.
            if (!infiniteOxygen) {
                if (platformer.IsSubmergedInLiquid) {
                    oxygenLevel--;
                    if (oxygenLevel <= 0 && oxygenLevel % 30 == 0) {
                        Drown();
                    }
                } else {
                    // A negative level means at least one drowning tick happened, so the recovery
                    // sound plays before the refill.
                    if (oxygenLevel < 0 && deathSounds != null) {
                        deathSounds["AfterDrown"].PlayOneShot(CenterPosition);
                    }
                    oxygenLevel = 240;
                }
            }

            platformer.SetRunning(feed.run);
            actorAnimation.Running = feed.run;
            actorAnimation.velocityY = platformer.velocity.y;
            bool isWalking = feed.moveLeft || feed.moveRight;

            if (!canMoveWhenKicked && isMeleeKicked) {
                isWalking = false;
            }

            actorAnimation.Walking = isWalking;
            actorAnimation.Jumping = (platformer.isGrounded == 0);

            // Walk animation speed follows the movement amount only while walking on the ground;
            // in all other cases it is reset to 1.
            if (scaleAnimationSpeed && platformer.isGrounded > 0 && isWalking) {
                actorAnimation.Speed = mha / neutralAnimationSpeedMovement;
            } else {
                actorAnimation.Speed = 1f;
            }

            // Mirror is +1 when moving the way the actor faces and -1 when moving backwards.
            actorAnimation.Mirror = Mathf.Sign((int)Direction * platformer.velocity.x);

            // When both directions are held, the flag decides which one wins. Pressing right while
            // holding left sets it false, and pressing left while holding right sets it true, so
            // the newest press wins. Releasing one key updates the flag to the one still held.
            if (isWalking) {
                if (inputPrimaryLeft) {
                    if (feed.moveLeft) {
                        platformer.Move(-mha);
                        inputPrimaryLeft = feed.moveRight;
                    } else if (feed.moveRight) {
                        platformer.Move(mha);
                    }
                } else {
                    if (feed.moveRight) {
                        platformer.Move(mha);
                        inputPrimaryLeft = !feed.moveLeft;
                    } else if (feed.moveLeft) {
                        platformer.Move(-mha);
                    }
                }
            } else {
                platformer.StopMoving();
            }

            // The kick lock lasts only until the body touches ground again.
            if (isMeleeKicked && (platformer.isGrounded != 0)) {
                isMeleeKicked = false;
            }

            if (canJump) {
                if (!isMeleeKicked || canMoveWhenKicked) {
                    if (platformer.isGrounded > 0) {
                        canDoubleJump = true;
                    }

                    if (feed.jump) {
                        // A double jump in the air zeroes vertical speed, releases the held jump
                        // and fakes a grounded state. The following Jump call then acts as a
                        // ground jump. It is spent until the next landing.
                        if (doubleJumpEnabled && !platformer.IsJumpHold && canDoubleJump && platformer.isGrounded == 0) {
                            platformer.velocity.y = 0f;
                            platformer.JumpRelease();
                            platformer.isGrounded = 1;

                            for (int i = 0; i < 5; i++) {
                                SharedParticleSystem.Emit(smokeParticles, 1, (Vector2) transform.position + UnityEngine.Random.insideUnitCircle * 6f, Vector2.down * 20f);
                            }

                            canDoubleJump = false;
                        }

                        platformer.Jump();
                    } else {
                        platformer.JumpRelease();
                    }

                    if (feed.jumpOff) {
                        platformer.JumpOff();
                    } else {
                        platformer.JumpOffRelease();
                    }
                }
            }

            TestFall();

            // Players shake the camera every third frame while falling faster than the safe speed,
            // capped at strength 4.
            if (platformer.velocity.y < 0f) {
                float fallAmount = GetFallAmount(platformer.velocity.y);

                if (isPlayer && fallAmount > 0) {
                    if (GameManager.LevelFrames % 3 == 0) {
                        SideScroller.Instance.Shake(Mathf.Min(4f, fallAmount));
                    }
                }
            }

            if (isPlayer) {
                bool submerged = platformer.IsSubmergedInLiquid;

                // Diving swaps to the chainsaw and remembers the previous weapon; surfacing swaps
                // back and clears the memory.
                if (submerged && lastSubmergedWeapon == WeaponName.NONE) {
                    lastSubmergedWeapon = weapon.weaponName;
                    SwitchToWeapon(WeaponManager.GetWeaponRank(WeaponName.CHAINSAW));
                } else if (!submerged && lastSubmergedWeapon != WeaponName.NONE) {
                    SwitchToWeapon(WeaponManager.GetWeaponRank(lastSubmergedWeapon));
                    lastSubmergedWeapon = WeaponName.NONE;
                }

                GameManager.SetWater(submerged);

                float platformVelocity = platformer.PlatformVelocity.magnitude;

                // Riding a fast platform shakes the camera. At a speed of 1.9 the shake is (1.9 -
                // 1) * 2 = 1.8, and it is capped at 2.
                if (platformVelocity > 1.8f) {
                    SideScroller.Instance.Shake(Mathf.Min(2f, (platformVelocity - 1f) * 2f));
                }
            }
        }

        /// <summary>
        /// Applies landing damage from the platformer's fall velocity. With the defaults 1.5 and 2,
        /// a fall velocity of -1.75 gives amount 0.5 and deals 0.5 * maxHealth (100 for 200). When
        /// maxUnsafeFallSpeed is not above zero, touching ground deals twice maxHealth.
        /// </summary>
        void TestFall() {
            if (enabled) {
                if (maxUnsafeFallSpeed > 0f) {
                    if (platformer.fallVelocity < 0f && enabled) {
                        float fallAmount = GetFallAmount(platformer.fallVelocity);

                        if (fallAmount > 0) {
                            HurtMessage(fallAmount * maxHealth, CenterPosition, Vector2.up);
                            if (isPlayer) {
                                SideScroller.Instance.DirectionalShake(Vector2.down * Mathf.Min(8f, fallAmount));
                            }
                        }
                    }
                } else {
                    if (platformer.isGrounded > 0) {
                        HurtMessage(2f * maxHealth, CenterPosition, Vector2.up);
                    }
                }
            }
        }

        /// <summary>
        /// Linear ramp: 0 at minUnsafeFallSpeed, 1 at maxUnsafeFallSpeed, above 1 beyond it and
        /// negative below it. The input is a downward, negative velocity.
        /// </summary>
        float GetFallAmount(float fallVelocity) {
            return (-fallVelocity - minUnsafeFallSpeed) / (maxUnsafeFallSpeed - minUnsafeFallSpeed);
        }

        /// <summary>
        /// Hit test in a sphere of radius 8. The sphere is centred 4 units along direction from the
        /// sight point, or on the sight point itself for a dash. Destroyable objects get a
        /// DestroyMessage. Hostile actors are hurt, kicked and knocked airborne, and a dash kills
        /// them outright. Returns whether anything counted as hit; dash hits never count. It always
        /// starts the meleeDelay cooldown.
        /// </summary>
        bool Melee(float amount, bool dash, Vector2 direction) {
            Collider[] overlaps = Physics.OverlapSphere(SightPosition + (dash ? Vector2.zero : direction * 4f), 8f, hostileLayer | GameManager.destroyableMask);
            bool actorHit = false;

            for (int i = 0; i < overlaps.Length; i++) {
                var other = overlaps[i];

                // Checks the collider's layer bit against the destroyable mask to tell objects
                // from actors.
                if ((( 1 << other.gameObject.layer) & GameManager.destroyableMask) > 0) {
                    other.SendMessage("DestroyMessage", new DestructionData {
                        hurt = meleeHurt * amount,
                        force = direction * meleeStrength * (dash ? 0.5f : 0.2f),
                        point = SightPosition + direction * 4f,
                        attacker = this
                    }, SendMessageOptions.DontRequireReceiver);

                    if (!dash) {
                        actorHit = true;
                    }
                } else {
                    // Actors are found through the collider's rigidbody, so a hit on any child
                    // collider reaches the actor.
                    PlatformerActor pa = overlaps[i].attachedRigidbody.GetComponent<PlatformerActor>();

                    if (pa != this && pa != null) {
                        if (((int) hostility & pa.hostilityRelation) > 0) {
                            float finalHurt = meleeHurt;

                            if (pa.IsPlayer) {
                                finalHurt *= playerMeleeHurtMultiplier;
                            }

                            pa.attacker = this;
                            pa.HurtMessage(finalHurt * amount, SightPosition + direction * 4f, direction);
                            pa.MeleeMessage(direction * meleeStrength);
                            pa.platformer.isGrounded = 0;
                            if (dash) {
                                pa.KillMessage(direction);
                            } else {
                                actorHit = true;
                            }
                        }
                    }
                }
            } 

            meleeProcess = meleeDelay;

            // Camera feedback only when the camera follows this actor, and only for normal melee;
            // it is stronger when something was hit.
            if (!dash && transform == SideScroller.Instance.Following) {
                SideScroller.Instance.DirectionalShake(direction * (3f + (actorHit ? 1.5f : 0f)));
            }

            if (meleeSounds != null) {
                if (actorHit) {
                    meleeSounds["Hit"].PlayOneShot(SightPosition3);
                } else if(!dash) {
                    meleeSounds["Dry"].PlayOneShot(SightPosition3);
                }
            }

            return actorHit;
        }

        /// <summary>
        /// On the interact input, plays the button animation and uses the nearest interactable that
        /// currently allows interaction, judged by squared 2D distance. Nothing happens if none
        /// qualifies.
        /// </summary>
        void Interact() {
            if (controller.feed.interact) {
                actorAnimation.SetCustomTrigger(pressButtonHash);

                IInteractable closestInteractable = null;
                float distance = Mathf.Infinity;

                for (int i=0;i< availableInteractions.Count; i++) {
                    IInteractable it = availableInteractions[i];

                    if (!it.CanInteract()) {
                        continue;
                    }

                    MonoBehaviour mb = (MonoBehaviour) it;
                    if (mb != null) {
                        float localDist = (((Vector2) mb.transform.position) - (Vector2) transform.position).sqrMagnitude;

                        if (localDist < distance) {
                            distance = localDist;
                            closestInteractable = it;
                        }
                    }
                }

                if (closestInteractable != null) {
                    closestInteractable.Interact(this);
                }
            }
        }

        /// <summary>
        /// Restores the weapon crosshair after a pause.
        /// </summary>
        protected override void OnUnpauseGame() {
            base.OnUnpauseGame();
            if (isPlayer && weapon != null) {
                CursorManager.SetCursor(weapon.crosshair);
            }
        }

        /// <summary>
        /// Ignores repeat entries so one object is stored only once.
        /// </summary>
        void EnterInteractiveObject(IInteractable obj) {
            if (availableInteractions.IndexOf(obj) == -1) {
                availableInteractions.Add(obj);
            }
        }

        void ExitInteractiveObject(IInteractable obj) {
            availableInteractions.Remove(obj);
        }

        /// <summary>
        /// Last ammo count sent to the HUD. -1 forces the first update.
        /// </summary>
        private int oldAmmo = -1;

        /// <summary>
        /// Sends ammo to the HUD only when the equipped weapon's count differs from the last value
        /// sent.
        /// </summary>
        void HUDUpdate() {
            if (connectedHud != null && inventory != null && weapon != null && oldAmmo != inventory[weapon.ammoType]) {
                oldAmmo = inventory[weapon.ammoType];
                connectedHud.UpdateValue("ammo", (float) oldAmmo);
                connectedHud.UpdateValue("ammo_list", (int) weapon.ammoType, oldAmmo);
            }
        }
        
        /// <summary>
        /// Heals by a share of startHealth without exceeding it. For example, 0.25 with startHealth
        /// 100 heals 25.
        /// </summary>
        public void HealMessageFraction(float fraction) {
            HealMessage(fraction * startHealth, false);
        }

        /// <summary>
        /// The cap is startHealth, or maxHealth when exceed100 is set. Returns false without change
        /// when already at the cap, so callers can decline a pickup.
        /// </summary>
        public bool HealMessage(float amount, bool exceed100) {
            float limit = exceed100 ? maxHealth : startHealth;

            if (health >= limit) {
                return false;
            }

            health = Mathf.Min(limit, health + amount);
            UpdateHealthStatus();

            return true;
        }

        /// <summary>
        /// Armor uses the same caps as healing: startHealth, or maxHealth when exceed100 is set.
        /// </summary>
        public bool ArmorMesssage(float amount, bool exceed100) {
            float limit = exceed100 ? maxHealth : startHealth;

            if (armor >= limit) {
                return false;
            }

            armor = Mathf.Min(limit, armor + amount);
            UpdateHealthStatus();

            return true;
        }

        /// <summary>
        /// Ignores damage to the dead, the immune, the temporarily invulnerable and passengers.
        /// Otherwise it flashes blood near the camera, can interrupt melee, triggers stagger,
        /// paints five blood splats, applies the damage through armor and kills once health reaches
        /// zero.
        /// </summary>
        public void HurtMessage(float amount, Vector2 impact, Vector2 direction) {
            if (health <= 0f || immuneToHarm || !vulnerable || isPassenger) {
                return;
            }

            HUDBlood();

            // Cancels the wind-up and starts a full cooldown, so a hurt actor cannot hit back at
            // once.
            if (stopMeleeWhenHurt) {
                actorAnimation.InterruptMelee();
                meleePreProcess = 0;
                meleeProcess = meleeDelay;
            }

            SendMessage("OnStagger", SendMessageOptions.DontRequireReceiver);

            attacker = null;

            for (int i = 0; i < 5; ++i) {
                PaintSystem.Current.Spawn(impact, (direction + Vector2.one * UnityEngine.Random.Range(-0.7f, 0.7f)).normalized * (float) UnityEngine.Random.Range(1, 2) + platformer.velocity, UnityEngine.Random.Range(40, 60), true, ConstSettingsManager.GetBloodColor(), 0, UnityEngine.Random.value > 0.7f);
            }

            DecreaseHealthArmor(amount, normalArmorHealthAffect);

            UpdateHealthStatus();

            if (health <= 0f) {
                KillMessage(direction);
            }
        }

        /// <summary>
        /// Unlike HurtMessage, it ignores invulnerability and immunity. Each tick applies 20 damage
        /// through armor. A drowning death always tries for a corpse and a scream.
        /// </summary>
        void Drown() {
            if (deathSounds != null) {
                deathSounds["Drowning"].PlayOneShot(CenterPosition);
            }

            HUDBlood();

            SendMessage("OnStagger", SendMessageOptions.DontRequireReceiver);

            attacker = null;

            DecreaseHealthArmor(20f, normalArmorHealthAffect);

            UpdateHealthStatus();

            if (health <= 0f) {
                corpseProbability = 1f;
                canScream = true;
                KillMessage(Vector2.up);
            }
        }

        /// <summary>
        /// Fire damage, scaled by flameVulnerability and limited to one hit per flameImmunityFrames
        /// window. The heavier burn armor factor is used. A lethal burn ends in a plain kill when
        /// dontBurnOnDeath is set, and in a burning death otherwise.
        /// </summary>
        public void BurnMessage(float amount) {
            if (health <= 0f || immuneToFire || !vulnerable || isPassenger) {
                return;
            }

            if (GameManager.LevelFrames < lastHurtByFlameFrames + flameImmunityFrames) {
                return;
            }

            lastHurtByFlameFrames = GameManager.LevelFrames;

            amount *= flameVulnerability;
            
            DecreaseHealthArmor(amount, burnArmorHealthAffect);
            UpdateHealthStatus();

            SendMessage("OnBurnStagger", SendMessageOptions.DontRequireReceiver);

            attacker = null;

            if (health <= 0f) {
                if (dontBurnOnDeath) {
                    KillMessage(Vector2.zero);
                } else {
                    BurnToDeathMessage(Vector2.zero);
                }
            }
        }

        /// <summary>
        /// Any running lava loop is stopped first, so only one is active.
        /// </summary>
        public void StartLavaBurn() {
            EndLavaBurn();
            lavaBurnCoroutine = StartCoroutine(LavaBurn());
        }

        public void EndLavaBurn() {
            if (lavaBurnCoroutine != null) {
                StopCoroutine(lavaBurnCoroutine);
            }
        }

        /// <summary>
        /// Never ends by itself. Each round screams once, then applies ten damage ticks 0.1 s
        /// apart, each 1.2 times the previous: with lavaHurt 40 the first tick is 1.2 * 40 = 48 and
        /// the second 57.6. The exponent keeps growing across rounds. Fire-immune actors take the
        /// damage as normal hurt instead of burns. Passengers are skipped while riding.
        /// </summary>
        IEnumerator LavaBurn() {
            WaitForSeconds wait = new WaitForSeconds(0.1f);
            int exp = 1;

            while (true) {
                if (isPassenger) {
                    yield return wait;
                    continue;
                }

                if (!isCorpse && deathSounds != null) {
                    deathSounds["LavaScream"].PlayOneShot(transform.position);
                }

                for (int i = 0; i < 10; ++i) {
                    float hurt = Mathf.Pow(1.2f, exp) * lavaHurt;

                    if (immuneToFire) {
                        HurtMessage(hurt, transform.position, Vector2.up);
                    } else {
                        BurnMessage(hurt);
                    }

                    ++exp;
                    yield return wait;
                }
            }
        }

        /// <summary>
        /// Uses the actor's own energyTransferFactor.
        /// </summary>
        public void KickMessage(Vector2 amount) {
            KickMessage(amount, energyTransferFactor);
        }

        public void KickMessage(Vector2 amount, float energyTransfer) {
            platformer.Kick(amount * energyTransfer);
            SendMessage("Kicked", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Marks the actor as melee-kicked, which locks movement until it lands.
        /// </summary>
        public void MeleeMessage(Vector2 amount) {
            platformer.Kick(amount * energyTransferFactor);
            isMeleeKicked = true;
            SendMessage("MeleeKicked", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Runs at most once per actor. Player deaths and other kills are counted as separate Steam
        /// stats. A corpse is spawned only if one is configured, the random roll passes
        /// corpseProbability and health is at least fatalityHPThreshold. Otherwise the body either
        /// bursts into gore or, with flameDeath, goes through BurnToDeathMessage.
        /// </summary>
        public void KillMessage(Vector2 direction) {
            if(hasBeenKilled) {
                return;
            }

            if (!isReady) {
                StartCoroutine(WaitForReady(KillMessage, direction));
            }

            if (isPlayer) {
                SteamWrapper.GrowStat("total_deaths", 1);
            } else {
                SteamWrapper.GrowStat("total_kills", 1);
            }

            if (corpse != null && UnityEngine.Random.value <= corpseProbability && health >= fatalityHPThreshold) {
                if (canScream && deathSounds != null) {
                    if (platformer.IsSubmergedInLiquid) {
                        deathSounds["DrownDeath"].PlayOneShot(CenterPosition);
                    } else {
                        deathSounds["Death"].PlayOneShot(SightPosition);
                    }
                }

                ZeroHealth();
                SpawnCorpse(corpse, platformer.IsSubmergedInLiquid);
                Death();
            } else {
                if (deathSounds != null) {
                    deathSounds["Fatality"].PlayOneShot(SightPosition);
                }

                if (flameDeath) {
                    BurnToDeathMessage(direction);
                } else {
                    ExplodeTheBody();
                    ZeroHealth();
                    Death();
                }
            }
        }

        /// <summary>
        /// Runs at most once. It zeroes health, plays burn sounds and spawns gore and five flame
        /// parts. A burning corpse appears only while a lava burn coroutine handle is set, and it
        /// is pushed along direction. Ends in Death.
        /// </summary>
        public void BurnToDeathMessage(Vector2 direction) {
            if (hasBeenKilled) {
                return;
            }

            if (!isReady) {
                StartCoroutine(WaitForReady(BurnToDeathMessage, direction));
            }


            if (!isPlayer) {
                SteamWrapper.GrowStat("total_enemies_burned", 1);
            }

            ZeroHealth();

            if (deathSounds != null) {
                deathSounds["Burn"].PlayOneShot(SightPosition);

                if (canScream) {
                    deathSounds["ExtremeAgony"].PlayOneShot(SightPosition);
                }
            }

            ExplodeTheBody();
            ExplodeFlames(direction);

            if (burningCorpse != null && lavaBurnCoroutine != null) {
                SpawnCorpse(burningCorpse, false);
                spawnedCorpse.platformer.velocity += direction * 1.3f;
            }

            GameManager.Instance.FlashExplosion(transform.position, 5f, 0.5f);

            Death();
        }

        /// <summary>
        /// Keeps an already negative health and only clamps positive values to zero.
        /// </summary>
        private void ZeroHealth() {
            health = Mathf.Min(0f, health);
            UpdateHealthStatus();
        }

        /// <summary>
        /// Polls each frame until Respawn's SetReady marks the actor ready, then invokes the
        /// callback with the stored direction.
        /// </summary>
        IEnumerator WaitForReady(Action<Vector2> callback, Vector2 data) {
            while (!isReady) {
                yield return null;
            }
            callback(data);
        }

        /// <summary>
        /// Sets hasBeenKilled, fires the "kill" event, bumps the kill counters and destroys the
        /// GameObject, which ends WaitForDeath for this actor.
        /// </summary>
        void Death() {
            hasBeenKilled = true;
            eventObject.Trigger("kill");
            eventObject.Disable();
            ScriptEnvironment.killCounter++;

            if(bornWaveID == ScriptEnvironment.WaveCounterID) {
                ScriptEnvironment.waveKillCounter++;
            }

            Destroy(gameObject);
        }

        public void ExplodeTheBody() {
            HUDBlood();
            Utils.GoreExplosion(SightPosition, platformer.velocity, gibParticle, 70, 10);
        }

        /// <summary>
        /// Flashes the screen red only when the actor is within 16 units of the camera transform.
        /// </summary>
        void HUDBlood() {
            float dist;
            var t = SideScroller.Instance.transform;
            dist = ((Vector2) t.position - SightPosition).magnitude;

            if (dist < 16) {
                GameManager.Instance.BloodFlash(0.8f);
            }
        }

        public float ownWallExplosionHurt = 1f;

        /// <summary>
        /// Throws five pooled explosion parts from the sight point with random direction and
        /// gravity. Each inherits the body's velocity plus a push along direction, and dies on
        /// collision after 18 to 28 frames. The owner is set to this actor. ObjectPool.Done is
        /// called after setup.
        /// </summary>
        void ExplodeFlames(Vector2 direction) {
            for (int i = 0; i < 5; ++i) {
                float angle = UnityEngine.Random.Range(0, 360);
                var effect = ObjectPool.Next(explosionPart);
                effect.physical.gravity.y *= UnityEngine.Random.value;
                effect.physical.RealPosition = SightPosition;
                effect.physical.velocity = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * (UnityEngine.Random.Range(0f, 1f)) + platformer.velocity + direction * 1.3f;
                effect.life = (int) (18 + 10 * UnityEngine.Random.value);
                effect.owner = this;
                effect.deathOnCollision = true;

             
                effect.flameParticleLifeMul = 0.3f;
                effect.childFlameParticleLifeMul = 0.8f;
                effect.flameInterval = 2;
                effect.childFlameInterval = 4;

                ObjectPool.Done(effect);
            }
        }

        /// <summary>
        /// Copies layer, tag, hostility and facing to the new corpse. The corpse starts with this
        /// body's velocity plus corpseSpawnSpeed and is stored in spawnedCorpse. Under liquid,
        /// embowelment is prepared without bowels.
        /// </summary>
        void SpawnCorpse(Spawn corpse, bool disableEmbowelment) {
            var spawn = Spawner.SpawnCopy(corpse, transform.position);
            PlatformerActor pa = spawn.GetComponent<PlatformerActor>();
            var emb = pa.GetComponent<Emboweled>();
            if (emb != null) {
                if (disableEmbowelment) {
                    emb.PrepareNoBowel();
                } else {
                    emb.Prepare();
                }
            }
            pa.gameObject.layer = gameObject.layer;
            pa.tag = tag;
            pa.Hostility = Hostility;
            pa.platformer.velocity = platformer.velocity + corpseSpawnSpeed;
            pa.Direction = Direction;
            spawnedCorpse = pa;
        }

        /// <summary>
        /// Only living actors laugh. The sound set must exist, since it is indexed without a null
        /// check.
        /// </summary>
        public void Laugh() {
            if (health > 0f) {
                var ad = deathSounds["Laugh"];
                if (ad != null) {
                    ad.PlayOneShot(transform.position);
                }
            }
        }

        /// <summary>
        /// Enemy-class damage is divided by the difficulty multiplier. With armor 50 and 30 damage,
        /// armor drops to 20 and health loses 30 * 0.1 = 3. With armor 10, health loses 30 - 10 +
        /// 10 * 0.1 = 21 and armor becomes 0. Without armor, health takes the full amount.
        /// </summary>
        void DecreaseHealthArmor(float amount, float armorHealthAffect) {
            if (difficultyMod == DifficultyModClass.ENEMY) {
                amount *= 1f/ConstSettingsManager.GetDifficultyMultiplier();
            }
            
            if (armor <= 0f) {
                health -= amount;
            } else if (armor < amount) {
                health -= amount - armor + armor * armorHealthAffect;
                armor = 0f;
            } else {
                armor -= amount;
                health -= amount * armorHealthAffect;
            }

            actorAnimation.HurtBlink();
        }

        /// <summary>
        /// Low health means 25% of maxHealth or less. The HUD gets health and armor on a 0–200
        /// scale relative to maxHealth, so 100 of 200 health is shown as 100.
        /// </summary>
        void UpdateHealthStatus() {
            actorAnimation.IsLowHealth = health / maxHealth <= 0.25f;

            if (connectedHud) {
                connectedHud.UpdateValue("health", health / maxHealth * 200);
                connectedHud.UpdateValue("armor", armor / maxHealth * 200);
            }
        }
        /// <summary>
        /// Animator hash for the button-press trigger, computed once per instance.
        /// </summary>
        int pressButtonHash = Animator.StringToHash("PressButton");
        /// <summary>
        /// Rank of the last weapon the player chose manually, or -1 if none yet.
        /// </summary>
        private int lastSelectedWeapon = -1;

    }
}
