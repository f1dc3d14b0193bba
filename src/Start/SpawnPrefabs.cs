using System;
using Assets.Scripts.Game.PickUps;
using Butcher.Core;
using Butcher.Game;
using Butcher.Game.Actors;
using Butcher.Game.AI;
using Butcher.Game.Animations;
using Butcher.Game.Components;
using Butcher.Game.Level;
using Butcher.Game.Objects;
using Butcher.Game.PickUps;
using Butcher.Game.SpawnEffects;
using Butcher.Game.UI;
using Butcher.Game.Weapons;
using UnityEngine;
using UnityEngine.UI;
using UnityShared.Sound;
using static Start.Scene;
using PickUpValue = Butcher.Game.PickUps.ValuePickUp.ValueType;

namespace Start {
	// The spawner the level editor and the level files place (Prefabs/Levels/Spawner) and the Spawn prefabs it makes (Prefabs/Spawns/<Name>):
	// the player, the enemies, the objects, traps and circuits, the pickups and the boss, each with the game's own components, the children
	// and colliders the code looks up, and a Spawn whose guid (the name in lower case) names it in level files. Art is a blank placeholder.
	public static class SpawnPrefabs {
		const float Tile = 8f;

		/// <summary>
		/// Each actor gets its own set, with one child per name, named "&lt;actor&gt;DeathSounds".
		/// </summary>
		static readonly string[] deathSoundNames = {
			"Death", "DrownDeath", "Fatality", "Burn", "ExtremeAgony", "LavaScream", "Drowning", "AfterDrown", "Laugh"
		};
		/// <summary>
		/// The index here is the key switch's sprite variant. Switch builds keys.Length variants
		/// from it, so reordering this array changes which key each variant asks for.
		/// </summary>
		static readonly InventoryItem[] keys = { InventoryItem.YELLOW_KEY, InventoryItem.BLUE_KEY, InventoryItem.RED_KEY, InventoryItem.GREEN_KEY, InventoryItem.VIOLET_KEY };
		/// <summary>
		/// values, messages and animations in ItemPickUp are all built from this array in this
		/// order and stay index-aligned. The order is not the same as in keys.
		/// </summary>
		static readonly InventoryItem[] items = {
			InventoryItem.BLUE_KEY, InventoryItem.RED_KEY, InventoryItem.YELLOW_KEY, InventoryItem.GREEN_KEY, InventoryItem.VIOLET_KEY, InventoryItem.DOUBLE_JUMP_UPGRADE
		};

		/// <summary>
		/// NameToLayer returns -1 when the project has no layer by that name.
		/// </summary>
		static int Layer(string name) {
			return LayerMask.NameToLayer(name);
		}

		public static void Register() {
			// The spawner goes to its own path. Every prefab in the list below goes under
			// Prefabs/Spawns, named after the object itself.
			Host.RegisterResource("Prefabs/Levels/Spawner", Spawner());
			foreach (GameObject spawn in new[] {
				Player(),
				Guard("Guard", typeof(AmmoDrop)), GuardWithKey(), Guard("GuardWithWeapon", typeof(WeaponDrop)), FlyingGuard(), ShieldGuard(),
				Melee(), Worker(), Suicider(), Cougar(), Vulture(), MechWarrior(), SawMechWarrior(), Boss1(), PoliceCar(),
				Switch("Switch", false), Switch("KeySwitch", true), Trigger(), Wire(), Door(), ExitDoor(), Checkpoint(), Lamp("Lamp"), Neon(),
				Window(), Teleport(), TrainCar(), SmelterPump(), AmbientSound(), GodRay(), Grass(), LevelText(), Destructible(), Spikes(), Hook(),
				Liquid("Lava", true), Liquid("Water", false), Saw(), FlameTrap(), MissileTrap(), Piranhas(),
				AmmoPickUp(), ValuePickUp("HealthPickUp", PickUpValue.HEALTH), ValuePickUp("ArmorPickUp", PickUpValue.ARMOR), WeaponPickUp(), ItemPickUp(),
				SkullPickUp()
			}) {
				// A prefab built by a helper but left out of this list, such as the wreck or the
				// boss saw, gets no path of its own.
				Host.RegisterResource("Prefabs/Spawns/" + spawn.name, spawn);
			}
		}

		static GameObject Spawner() {
			GameObject spawner = Prefab("Spawner", typeof(Spawner));
			GameObject info = Child(spawner, "EditorInfo", typeof(SpawnerEditorInfo), typeof(SpriteRenderer), typeof(BoxCollider));
			info.GetComponent<SpriteRenderer>().sprite = Blank(8, 8);
			info.GetComponent<BoxCollider>().size = new Vector3(Tile, Tile, Tile);
			info.GetComponent<BoxCollider>().isTrigger = true;
			// The spawner refers to its EditorInfo child, a trigger cube one Tile wide.
			Set(spawner.GetComponent<Spawner>(), "editorInfo", info);
			return spawner;
		}

		/// <summary>A Spawn prefab with these components; its guid is its name in lower case.</summary>
		static GameObject Spawnable(string name, params Type[] components) {
			GameObject go = Prefab(name, typeof(Spawn));
			Spawn spawn = go.GetComponent<Spawn>();
			// The guid is what level files use to name the spawn; "Player" becomes "player". The
			// invariant culture keeps the result the same on every machine locale.
			spawn.guid = name.ToLowerInvariant();
			// A fresh settings object per prefab, so that Default calls on one spawn never show up
			// on another.
			spawn.defaultSettings = new Spawn.DefaultSettings();
			foreach (Type t in components) go.AddComponent(t);
			return go;
		}

		/// <summary>What the spawner gives this setting when the level does not set it (instead of the attribute's default).</summary>
		static void Default(GameObject spawn, string setting, object value) {
			// The value is stored as base64 of the property, keyed by the setting's name; it must
			// be a type that PropertyToBase64 accepts.
			spawn.GetComponent<Spawn>().defaultSettings[setting] = Butcher.Game.Level.Spawner.PropertyToBase64(value);
		}

		static FMODAudioSource Sound(GameObject parent, string name) {
			return Child(parent, name, typeof(FMODAudioSource)).GetComponent<FMODAudioSource>();
		}

		/// <summary>A set of named sounds (MultipleAudioClipSet finds them by its children's names).</summary>
		static MultipleAudioClipSet Sounds(string name, params string[] names) {
			GameObject set = Prefab(name, typeof(MultipleAudioClipSet));
			foreach (string n in names) Child(set, n, typeof(FMODAudioSource));
			return set.GetComponent<MultipleAudioClipSet>();
		}

		/// <summary>What a spawner shows while its spawn comes in after its SpawnDelay (Spawner.DelayedSpawn): a sound and sparks.</summary>
		static SpawnEffect Effect(Type type) {
			GameObject go = Prefab(type.Name, type);
			// type must derive from SpawnEffect and have an "audioClip" field; otherwise the
			// GetComponent<SpawnEffect> below returns null.
			Set(go.GetComponent(type), "audioClip", Sound(go, "SpawnSound"));
			return go.GetComponent<SpawnEffect>();
		}

		static BoxCollider Box(GameObject go, float width, float height, bool trigger) {
			// An existing BoxCollider is reused, so a prefab that asked for typeof(BoxCollider)
			// never ends up with two. The depth is always one Tile.
			BoxCollider box = go.GetComponent<BoxCollider>();
			if (box == null) box = go.AddComponent<BoxCollider>();
			box.size = new Vector3(width, height, Tile);
			box.isTrigger = trigger;
			return box;
		}

		static Sprite[] Frames(int count, int w, int h) {
			var frames = new Sprite[count];
			for (int i = 0; i < count; i++) frames[i] = Blank(w, h);
			return frames;
		}

		internal static Sprite Blank(int w, int h) {
			// With 1 pixel per unit the sprite is w by h world units and is centred on its pivot,
			// so Blank(8, 8) covers exactly one Tile.
			return Sprite.Create(new Texture2D(w, h), new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), 1f);
		}

		static SpriteRenderer SpriteChild(GameObject parent, string name, int w, int h) {
			SpriteRenderer renderer = Child(parent, name, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
			renderer.sprite = Blank(w, h);
			return renderer;
		}

		// ---- Actors ----

		/// <summary>
		/// The body of an actor or a corpse: a kinematic rigidbody, the Visual with Legs, Torso and the WeaponSpot, a capsule collider of
		/// flesh, the Platformer's collision layers, and the parts ActorAnimation and PlatformerActor move.
		/// </summary>
		internal static void Body(GameObject go, float weaponHeight, float colliderHeight, float radius, float height) {
			// Body only fetches Rigidbody, Platformer, ActorAnimation and PlatformerActor; it
			// never adds them. The caller must have put all four on go first, or these lookups
			// come back null.
			Rigidbody body = go.GetComponent<Rigidbody>();
			body.isKinematic = true;
			body.useGravity = false;

			GameObject visual = Child(go, "Visual");
			GameObject legs = Child(visual, "Legs", typeof(SpriteRenderer), typeof(Animator), typeof(RelativeOrder));
			GameObject torso = Child(visual, "Torso", typeof(SpriteRenderer), typeof(Animator), typeof(RelativeOrder));
			legs.GetComponent<SpriteRenderer>().sprite = Blank(16, 16);
			torso.GetComponent<SpriteRenderer>().sprite = Blank(16, 16);
			GameObject weaponSpot = Child(visual, "WeaponSpot");
			weaponSpot.transform.localPosition = new Vector3(0f, weaponHeight, 0f);
			// With Actor's numbers the capsule is centred 6 up, with a radius of 4.8 and a height
			// of 9.6, so it spans y 1.2 to 10.8 above the actor's origin.
			GameObject collider = Child(go, "Collider", typeof(CapsuleCollider));
			collider.transform.localPosition = new Vector3(0f, colliderHeight, 0f);
			CapsuleCollider capsule = collider.GetComponent<CapsuleCollider>();
			capsule.radius = radius;
			capsule.height = height;
			capsule.sharedMaterial = ItemPrefabs.Materials().flesh;

			Platformer platformer = go.GetComponent<Platformer>();
			// The three masks differ only in LevelOneWay: collisions include it, jumping off
			// excludes it, and the one-way mask is that layer alone.
			platformer.collisionLayer = LayerMask.GetMask("LevelObstacle", "LevelOneWay", "ActorObstacle");
			Set(platformer, "jumpingOffLayer", (LayerMask)LayerMask.GetMask("LevelObstacle", "ActorObstacle"));
			Set(platformer, "oneWayOnlyLayer", (LayerMask)LayerMask.GetMask("LevelOneWay"));
			Set(platformer, "sweepCollider", capsule);

			ActorAnimation animation = go.GetComponent<ActorAnimation>();
			Set(animation, "legsAnim", legs.GetComponent<Animator>());
			Set(animation, "torso", torso.GetComponent<SpriteRenderer>());
			Set(animation, "torsoAnim", torso.GetComponent<Animator>());
			Set(animation, "weaponSpot", weaponSpot.transform);
			// An empty array, not null, so the torso has no variants to pick from.
			Set(animation, "torsoVariants", new Sprite[0]);

			PlatformerActor actor = go.GetComponent<PlatformerActor>();
			Set(actor, "visual", visual.transform);
			Set(actor, "weaponSpot", weaponSpot.transform);
		}

		/// <summary>
		/// An actor: PlatformerActor on a Platformer with its animation, events, sight and weapon spot, a kinematic body whose flesh collider
		/// is on the actor's layer, renderer bounds that wake it when the camera sees it, and what it leaves when it dies.
		/// </summary>
		static GameObject Actor(string name, HostilityClass hostility, params Type[] more) {
			GameObject go = Spawnable(name, typeof(Rigidbody), typeof(EventObject), typeof(ComplexObject), typeof(ExtraBounds),
				typeof(Platformer), typeof(ActorAnimation), typeof(PlatformerActor));
			foreach (Type t in more) go.AddComponent(t);
			Body(go, Tile, Tile * 0.75f, Tile * 0.6f, Tile * 1.2f);
			// The path depends on the child names Body gives, Visual and Torso. The torso gets
			// order 1; Legs keeps its default.
			go.transform.Find("Visual/Torso").GetComponent<RelativeOrder>().order = 1;
			Set(go.GetComponent<Platformer>(), "stepSound", Sound(go, "StepSound"));

			PlatformerActor actor = go.GetComponent<PlatformerActor>();
			Set(actor, "hostility", hostility);
			// Named per actor, so each actor's death set is its own prefab.
			actor.deathSounds = Sounds(name + "DeathSounds", deathSoundNames);
			Set(actor, "meleeSounds", Sounds(name + "MeleeSounds", "Hit", "Dry"));
			Set(actor, "switchToWeaponClips", Sound(go, "SwitchWeaponSound"));
			// Both corpses use the same placeholder.
			Set(actor, "corpse", ItemPrefabs.Corpse());
			Set(actor, "burningCorpse", ItemPrefabs.Corpse());
			Set(actor, "gibParticle", ItemPrefabs.Gib());
			Set(actor, "explosionPart", ItemPrefabs.ExplosionPart());
			go.GetComponent<Spawn>().spawnEffect = Effect(typeof(HumanSpawnEffect));
			return go;
		}

		/// <summary>A flyer: no fall is fast enough to hurt it (the platformer's speed stays under terminalSpeed).</summary>
		static void NoFallDamage(PlatformerActor actor) {
			actor.minUnsafeFallSpeed = 1000f;
			actor.maxUnsafeFallSpeed = 2000f;
		}

		/// <summary>An enemy the AI drives: AIUtils senses its victims (the AI icons above it), Fear keeps it off dangerous edges.</summary>
		static GameObject Enemy(string name, HostilityClass hostility, Type controller, params Type[] more) {
			// The controller goes last, so it is added after everything it refers to. With two
			// extra types the array is [AIUtils, Fear, more0, more1, controller], five long, and
			// more lands at indices 2 and 3.
			var components = new Type[more.Length + 3];
			components[0] = typeof(AIUtils);
			components[1] = typeof(Fear);
			more.CopyTo(components, 2);
			components[components.Length - 1] = controller;
			GameObject go = Actor(name, hostility, components);
			// Every enemy can be hooked unless its builder turns this off afterwards, as both
			// mechs do.
			go.GetComponent<PlatformerActor>().canBeHooked = true;
			return go;
		}

		/// <summary>Keeps an enemy from standing in another one of its kind.</summary>
		static OthersDetector Others(GameObject go) {
			OthersDetector others = go.GetComponent<OthersDetector>();
			Set(others, "actor", go.GetComponent<PlatformerActor>());
			// Others must run after Actor has set the hostility, since the mask comes from it. It
			// is a single bit: a layer index of 9 gives 1 << 9 = 512, so only actors on that same
			// layer count as others.
			Set(others, "othersMask", (LayerMask)(1 << (int)HostilityRelations.GetLayer(go.GetComponent<PlatformerActor>().Hostility)));
			// This is the flesh capsule that Body made under "Collider": the root has no collider,
			// and Visual's children have none. ShieldGuard adds its shield's BoxCollider only
			// after Guard has called Others, so the shield is never picked here.
			Set(others, "ignoreCollider", go.GetComponentInChildren<Collider>());
			return others;
		}

		static GameObject Player() {
			GameObject go = Actor("Player", HostilityClass.PLAYER, typeof(Inventory), typeof(PlayerController));
			PlatformerActor actor = go.GetComponent<PlatformerActor>();
			Set(actor, "hudName", "player1");
			Set(actor, "doubleJumpMode", PlatformerActor.UpgradeMode.INVENTORY);
			actor.difficultyMod = DifficultyModClass.NONE;
			actor.meleeHurt = 50f;
			actor.meleeStrength = 2f;
			// A full jump lands at about 2.2 px a frame on flat ground and 3.6 off gate1's highest platform: unhurt; longer falls hurt.
			actor.minUnsafeFallSpeed = 4f;
			actor.maxUnsafeFallSpeed = 8f;
			// An empty amounts array, rather than null, for the inventory.
			Set(go.GetComponent<Inventory>(), "amounts", new Inventory.AmountConfig[0]);
			Set(go.GetComponent<PlayerController>(), "foeMask", (LayerMask)LayerMask.GetMask("Enemy", "Animal"));
			// The player and its platformer cannot be turned off.
			go.GetComponent<PlayerController>().canTurnOff = false;
			go.GetComponent<Platformer>().canTurnOff = false;
			// The player starts with no weapon unless the level gives one.
			Default(go, "DefaultWeapon", WeaponName.NONE);
			return go;
		}

		/// <summary>A soldier: walks the waypoints, shoots the victims it sees with the weapon the spawner gives it (an assault rifle unless set).</summary>
		static GameObject Guard(string name, params Type[] more) {
			// OthersDetector is always in this list because Others() below reads it with
			// GetComponent and needs it on the object. The extra types go in after it, from index
			// 2.
			var components = new Type[more.Length + 2];
			components[0] = typeof(WaypointFollower);
			components[1] = typeof(OthersDetector);
			more.CopyTo(components, 2);
			GameObject go = Enemy(name, HostilityClass.ARMED_ENEMY, typeof(GuardController), components);
			// Others needs the hostility and the OthersDetector, and Guard has both by now. Any
			// later child with a collider cannot become the ignored one.
			Set(go.GetComponent<GuardController>(), "others", Others(go));
			Set(go.GetComponent<GuardController>(), "fear", go.GetComponent<Fear>());
			AmmoDrop ammoDrop = go.GetComponent<AmmoDrop>();
			// Only guards built with AmmoDrop or WeaponDrop have these, so each drop is wired only
			// when it is there.
			if (ammoDrop != null) Set(ammoDrop, "ammoPickUp", ItemPrefabs.AmmoPickUp());
			WeaponDrop weaponDrop = go.GetComponent<WeaponDrop>();
			if (weaponDrop != null) Set(weaponDrop, "weaponPickUp", ItemPrefabs.WeaponPickUp());
			return go;
		}

		static GameObject GuardWithKey() {
			GameObject go = Guard("GuardWithKey", typeof(AmmoDrop), typeof(ItemDrop));
			Set(go.GetComponent<ItemDrop>(), "itemPickUp", ItemPrefabs.ItemPickUp());
			return go;
		}

		/// <summary>A soldier with a jetpack: floats to its targets along the flying waypoints.</summary>
		static GameObject FlyingGuard() {
			GameObject go = Guard("FlyingGuard", typeof(AmmoDrop), typeof(Jetpack));
			Set(go.GetComponent<GuardController>(), "floatToTarget", true);
			NoFallDamage(go.GetComponent<PlatformerActor>());
			Set(go.GetComponent<Jetpack>(), "verticalAcceleration", 0.15f);
			Set(go.GetComponent<Jetpack>(), "jetpackSound", Sound(go, "JetpackSound"));
			Default(go, "WaypointGroup", WaypointManager.GroupType.FLYING_ENEMY);
			return go;
		}

		/// <summary>A soldier behind a shield that stops bullets (the Shield layer).</summary>
		static GameObject ShieldGuard() {
			GameObject go = Guard("ShieldGuard", typeof(AmmoDrop));
			GameObject shield = Child(go.transform.Find("Visual").gameObject, "Shield", typeof(SpriteRenderer), typeof(Animator), typeof(BoxCollider),
				typeof(Shield));
			shield.layer = Layer("Shield");
			shield.transform.localPosition = new Vector3(Tile * 0.75f, Tile * 0.75f, 0f);
			shield.GetComponent<SpriteRenderer>().sprite = Blank(4, 12);
			// From the guard's sight, where its bullets start and leave the shield unhit, to past the front of its body.
			Box(shield, Tile * 1.5f, Tile * 1.5f, false).center = new Vector3(-Tile / 4f, 0f, 0f);
			Set(shield.GetComponent<Shield>(), "animator", shield.GetComponent<Animator>());
			Set(shield.GetComponent<Shield>(), "ohHitSound", Sound(shield, "HitSound"));
			return go;
		}

		/// <summary>A ninja: no gun, charges at its victims and cuts them (MeleeChargeAttack).</summary>
		static GameObject Melee() {
			GameObject go = Enemy("Melee", HostilityClass.UNARMED_ENEMY, typeof(MeleeController), typeof(WaypointFollower), typeof(OthersDetector), typeof(MeleeChargeAttack));
			PlatformerActor actor = go.GetComponent<PlatformerActor>();
			actor.meleeHurt = 20f;
			actor.meleeStrength = 2f;
			MeleeController controller = go.GetComponent<MeleeController>();
			Set(controller, "others", Others(go));
			Set(controller, "fear", go.GetComponent<Fear>());
			Set(controller, "noticeScreams", Sounds("MeleeNoticeScreams", "Ninja"));
			MeleeChargeAttack charge = go.GetComponent<MeleeChargeAttack>();
			Set(charge, "chargeMaterial", Mat("Charge"));
			Set(charge, "originalMaterial", Mat("Sprite"));
			// Only the renderers present at this point are collected, which are Legs and Torso. A
			// SpriteRenderer added to the ninja later would not flash.
			Set(charge, "chargeRenderers", go.GetComponentsInChildren<SpriteRenderer>());
			Default(go, "DefaultWeapon", WeaponName.NONE);
			Default(go, "WaypointGroup", WaypointManager.GroupType.NINJA_ENEMY);
			return go;
		}

		/// <summary>A worker: works, surrenders or flees; leaves health when killed.</summary>
		static GameObject Worker() {
			GameObject go = Enemy("Worker", HostilityClass.UNARMED_ENEMY, typeof(WorkerController), typeof(OthersDetector), typeof(ValueDrop));
			Set(go.GetComponent<WorkerController>(), "others", Others(go));
			Set(go.GetComponent<ValueDrop>(), "healthPickUp", ItemPrefabs.HealthPickUp());
			Default(go, "DefaultWeapon", WeaponName.NONE);
			return go;
		}

		/// <summary>A suicider: runs at its victims screaming and explodes when killed.</summary>
		static GameObject Suicider() {
			GameObject go = Enemy("Suicider", HostilityClass.UNARMED_ENEMY, typeof(SuiciderController), typeof(OthersDetector), typeof(FMODAudioSource));
			Set(go.GetComponent<SuiciderController>(), "others", Others(go));
			Default(go, "DefaultWeapon", WeaponName.NONE);
			return go;
		}

		/// <summary>A cougar: hides, then leaps at its victims and mauls them.</summary>
		static GameObject Cougar() {
			GameObject go = Enemy("Cougar", HostilityClass.HOSTILE_ANIMAL_ENEMY, typeof(CougarController), typeof(WaypointFollower));
			PlatformerActor actor = go.GetComponent<PlatformerActor>();
			actor.meleeHurt = 20f;
			actor.meleeStrength = 2f;
			CougarController controller = go.GetComponent<CougarController>();
			Set(controller, "attackScreams", Sound(go, "AttackScreams"));
			Set(controller, "fear", go.GetComponent<Fear>());
			Set(controller, "animator", go.transform.Find("Visual/Legs").GetComponent<Animator>());
			Default(go, "DefaultWeapon", WeaponName.NONE);
			return go;
		}

		/// <summary>A vulture: flies about where it was placed and dives at whoever hurts one of its flock.</summary>
		static GameObject Vulture() {
			GameObject go = Enemy("Vulture", HostilityClass.HOSTILE_ANIMAL_ENEMY, typeof(VultureController), typeof(Jetpack));
			PlatformerActor actor = go.GetComponent<PlatformerActor>();
			actor.meleeHurt = 10f;
			actor.meleeStrength = 1f;
			// With no gravity the vulture only moves by its jetpack.
			go.GetComponent<Platformer>().gravity = 0f;
			NoFallDamage(actor);
			Set(go.GetComponent<Jetpack>(), "verticalAcceleration", 0.1f);
			VultureController controller = go.GetComponent<VultureController>();
			Set(controller, "idleScreams", Sound(go, "IdleScreams"));
			Set(controller, "attackScreams", Sound(go, "AttackScreams"));
			Set(controller, "rotationBase", go.transform.Find("Visual"));
			Set(controller, "fear", go.GetComponent<Fear>());
			Set(controller, "animator", go.transform.Find("Visual/Legs").GetComponent<Animator>());
			Default(go, "DefaultWeapon", WeaponName.NONE);
			return go;
		}

		/// <summary>A mech: walks heavily, burns and fires missiles at its victims with its own two weapons.</summary>
		static GameObject MechWarrior() {
			GameObject go = Enemy("MechWarrior", HostilityClass.ARMED_ENEMY, typeof(MechWarriorController), typeof(WaypointFollower), typeof(HeavyWalker));
			HeavyWalker walker = go.GetComponent<HeavyWalker>();
			Set(walker, "steps", Sound(go, "Steps"));
			Set(walker, "actor", go.GetComponent<PlatformerActor>());
			Set(go.GetComponent<MechWarriorController>(), "heavyWalker", walker);
			// This must come after Enemy, which sets canBeHooked to true.
			go.GetComponent<PlatformerActor>().canBeHooked = false;
			Default(go, "DefaultWeapon", WeaponName.NONE);
			return go;
		}

		/// <summary>A mech that throws a saw on a chain at its victims.</summary>
		static GameObject SawMechWarrior() {
			GameObject go = Enemy("SawMechWarrior", HostilityClass.ARMED_ENEMY, typeof(SawMechWarriorController), typeof(WaypointFollower));
			GameObject arm = Child(go, "SawArm", typeof(MechSawOnChain), typeof(Chain));
			arm.transform.localPosition = new Vector3(0f, Tile * 2f, 0f);
			Chain chain = arm.GetComponent<Chain>();
			Set(chain, "chainTile", SpriteChild(arm, "ChainTile", 4, 2));
			GameObject saw = SawObject(Child(arm, "Saw"));
			MechSawOnChain mechSaw = arm.GetComponent<MechSawOnChain>();
			Set(mechSaw, "chain", chain);
			Set(mechSaw, "saw", saw.GetComponent<Saw>());
			Set(mechSaw, "ownerActor", go.GetComponent<PlatformerActor>());
			// The home position (8, 16) is one tile ahead of the arm, which sits at (0, 16).
			Set(mechSaw, "homePosition", new Vector2(Tile, Tile * 2f));
			Set(mechSaw, "shootSounds", Sound(arm, "ShootSounds"));
			Set(mechSaw, "homeSounds", Sound(arm, "HomeSounds"));
			Set(go.GetComponent<SawMechWarriorController>(), "weapon", mechSaw);
			saw.GetComponent<Saw>().owner = go.GetComponent<PlatformerActor>();
			// This overrides the true that Enemy set.
			go.GetComponent<PlatformerActor>().canBeHooked = false;
			Default(go, "DefaultWeapon", WeaponName.NONE);
			return go;
		}

		/// <summary>
		/// The first boss: a flying machine with four spike launchers on chains and two armor plates around its core; it chases the player,
		/// shoots its spikes, throws saws and bursts into big gibs when its health is gone. A signal ON starts the fight.
		/// </summary>
		static GameObject Boss1() {
			GameObject go = Spawnable("Boss1", typeof(Rigidbody), typeof(EventObject), typeof(SpriteRenderer), typeof(BoxCollider), typeof(Boss1AI));
			go.layer = Layer("Destroyable");
			go.GetComponent<SpriteRenderer>().sprite = Blank(64, 64);
			Rigidbody body = go.GetComponent<Rigidbody>();
			body.isKinematic = true;
			body.useGravity = false;
			Box(go, Tile * 6f, Tile * 6f, false);
			Boss1AI boss = go.GetComponent<Boss1AI>();
			var spikes = new Boss1Spikes[4];
			for (int i = 0; i < spikes.Length; i++) {
				// The angles are 45, 135, 225 and 315 degrees, so the launchers sit on the
				// diagonals. Spikes0 sits at about (28.3, 28.3), five tiles out along its
				// direction.
				float angle = (45f + 90f * i) * Mathf.Deg2Rad;
				var direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
				spikes[i] = BossSpikes(go, "Spikes" + i, direction * Tile * 5f, direction);
			}
			Set(boss, "spikes", spikes);
			// The armor plates sit three tiles (24) to either side of the centre, inside the
			// 48-wide body box.
			Set(boss, "leftArmor", BossSpikes(go, "LeftArmor", Vector2.left * Tile * 3f, Vector2.left));
			Set(boss, "rightArmor", BossSpikes(go, "RightArmor", Vector2.right * Tile * 3f, Vector2.right));
			boss.playerMask = LayerMask.GetMask("Player", "LevelObstacle");
			boss.killableMask = LayerMask.GetMask("Player", "Enemy", "Animal");
			boss.onTargetHit = Sound(go, "OnTargetHit");
			boss.onShoot = Sound(go, "OnShoot");
			boss.onRelease = Sound(go, "OnRelease");
			boss.onGetHit = Sound(go, "OnGetHit");
			boss.onWetTargetHit = Sound(go, "OnWetTargetHit");
			boss.goreSound = Sound(go, "GoreSound");
			boss.deathCrySound = Sound(go, "DeathCrySound");
			boss.crySound = Sound(go, "CrySound");
			boss.gibParticle = ItemPrefabs.Gib();
			Set(boss, "engine", Sound(go, "Engine"));
			Set(boss, "alarm", SpriteChild(go, "Alarm", 8, 8).gameObject);
			Set(boss, "bigGibs", new[] { ItemPrefabs.Boss1Gib() });
			Set(boss, "deckAnimator", Child(go, "Deck", typeof(SpriteRenderer), typeof(Animator)).GetComponent<Animator>());
			GameObject deathLight = SpriteChild(go, "DeathLight", 32, 32).gameObject;
			// The death light starts inactive.
			deathLight.SetActive(false);
			Set(boss, "deathLight", deathLight);
			GameObject eye = SpriteChild(go, "Eye", 8, 8).gameObject;
			eye.AddComponent<Boss1EyeFollower>();
			Set(eye.GetComponent<Boss1EyeFollower>(), "angles", Frames(8, 8, 8));
			Set(boss, "eyeFollowers", new[] { eye.GetComponent<Boss1EyeFollower>() });
			GameObject core = SpriteChild(go, "Core", 16, 16).gameObject;
			core.AddComponent<Boss1HurtArea>();
			Box(core, Tile * 2f, Tile * 2f, true);
			Set(boss, "core", core);
			Set(boss, "sawLight", SpriteChild(go, "SawLight", 64, 8).gameObject);
			// The boss saw is a plain prefab with no Spawn on it and is not registered. The boss
			// keeps the reference.
			Set(boss, "sawPrefab", SawObject(Prefab("BossSaw")).GetComponent<Saw>());
			return go;
		}

		/// <summary>
		/// A flying police car actors get into (Interact, or autoMount from the level): its driver steers it and fires its missiles;
		/// it runs over the actors in its way, takes shots on its own health bar and breaks into four burning pieces.
		/// </summary>
		static GameObject PoliceCar() {
			GameObject go = Spawnable("PoliceCar", typeof(Rigidbody), typeof(BoxCollider), typeof(Vehicle));
			go.layer = Layer("PhysicalNoOneWay");
			go.GetComponent<Rigidbody>().useGravity = false;
			// The box is 48 by 16 and centred 8 up, so it rests on the car's origin. The body
			// stays non-kinematic but does not fall.
			Box(go, Tile * 6f, Tile * 2f, false).center = new Vector3(0f, Tile, 0f);
			Vehicle vehicle = go.GetComponent<Vehicle>();
			GameObject visuals = Child(go, "Visuals");
			GameObject rotation = Child(visuals, "Rotation");
			GameObject healthy = Child(rotation, "Healthy", typeof(SpriteRenderer));
			healthy.GetComponent<SpriteRenderer>().sprite = Blank(48, 16);
			GameObject engine = Child(rotation, "Engine", typeof(SpriteRenderer), typeof(Animator));
			GameObject seat0 = Child(rotation, "Seat0");
			GameObject seat1 = Child(rotation, "Seat1");
			seat0.transform.localPosition = new Vector3(Tile, Tile / 2f, 0f);
			seat1.transform.localPosition = new Vector3(-Tile, Tile / 2f, 0f);
			GameObject door = Child(go, "Door");
			GameObject aim = Child(rotation, "WeaponAim");
			aim.transform.localPosition = new Vector3(Tile * 3f, Tile, 0f);
			GameObject weapon = Child(aim, "Weapon", typeof(Weapon), typeof(PoliceCarMissile));
			Weapon gun = weapon.GetComponent<Weapon>();
			gun.weaponName = WeaponName.SPECIAL_MECH_MISSILE;
			// The missiles draw on the grenade type but do not use it up.
			gun.ammoType = InventoryItem.GRENADE;
			gun.consumeAmmo = false;
			gun.muzzle = weapon.transform;
			gun.crosshair = new Texture2D(16, 16);
			Set(weapon.GetComponent<PoliceCarMissile>(), "grenadePrefab", ItemPrefabs.Missile());
			GameObject crusher = Child(go, "Crusher", typeof(BoxCollider), typeof(VehicleCrusher));
			// The crusher has the same size and centre as the body box but is a trigger, so it
			// senses what the car runs into.
			Box(crusher, Tile * 6f, Tile * 2f, true).center = new Vector3(0f, Tile, 0f);
			GameObject pickUpArea = Child(go, "PickUpArea", typeof(BoxCollider), typeof(VehicleInteraction));
			pickUpArea.layer = Layer("InteractiveObjects");
			// This is one tile taller than the body, so it spans y -4 to 20 and reaches actors
			// standing beside the car.
			Box(pickUpArea, Tile * 6f, Tile * 3f, true).center = new Vector3(0f, Tile, 0f);
			Set(pickUpArea.GetComponent<VehicleInteraction>(), "parent", vehicle);
			Set(pickUpArea.GetComponent<VehicleInteraction>(), "actorLayer", (LayerMask)LayerMask.GetMask("Player", "Enemy"));
			GameObject hud = Prefab("VehicleHUD", typeof(HUD));
			// This is an empty HUD with no name and no entries, rather than null fields.
			hud.GetComponent<HUD>().hudName = string.Empty;
			hud.GetComponent<HUD>().entries = new HUD.HUDEntry[0];
			Set(vehicle, "hudPrefab", hud.GetComponent<HUD>());
			Set(vehicle, "offset", new Vector2(0f, Tile * 3f));
			Set(vehicle, "healthyVariant", healthy);
			Set(vehicle, "sittingPlaces", new[] { seat0.transform, seat1.transform });
			Set(vehicle, "doorPosition", door.transform);
			vehicle.visuals = visuals.transform;
			vehicle.rotation = rotation.transform;
			Set(vehicle, "weaponAim", aim.transform);
			Set(vehicle, "crushCollider", crusher);
			Set(vehicle, "destroyedVariants", Wreck());
			Set(vehicle, "weapon", gun);
			Set(vehicle, "engineAnimator", engine.GetComponent<Animator>());
			Set(vehicle, "playerPickUpArea", pickUpArea.GetComponent<BoxCollider>());
			Set(vehicle, "engineSound", Sound(go, "EngineSound"));
			Set(vehicle, "damageSound", Sound(go, "DamageSound"));
			Set(vehicle, "sirenSound", Sound(go, "SirenSound"));
			return go;
		}

		/// <summary>The four pieces a destroyed police car breaks into (a Destructible whose variant is the piece).</summary>
		static Spawn Wreck() {
			// Four frames (509) give the four wreck pieces. The wreck is reached only through the
			// vehicle's destroyedVariants.
			GameObject go = Spawnable("PoliceCarWreck", typeof(Rigidbody), typeof(SpriteRenderer), typeof(BoxCollider), typeof(Destructible));
			go.layer = Layer("Destroyable");
			go.GetComponent<SpriteRenderer>().sprite = Blank(24, 8);
			Box(go, Tile * 3f, Tile, false);
			Destructible wreck = go.GetComponent<Destructible>();
			Set(wreck, "destructionCollider", DestructionCore(go, Tile * 3f, Tile));
			Set(wreck, "variants", Frames(4, 24, 8));
			Set(wreck, "hpVariants", new Destructible.DestructibleHPVariant[0]);
			Set(wreck, "life", 100f);
			return go.GetComponent<Spawn>();
		}

		/// <summary>A part of the boss that flies on its chain, shoots at the player it detects, and takes the boss's hurt (Boss1SpikesShield).</summary>
		static Boss1Spikes BossSpikes(GameObject boss, string name, Vector2 position, Vector2 direction) {
			GameObject go = Child(boss, name, typeof(SpriteRenderer), typeof(Animator), typeof(Chain), typeof(BoxCollider), typeof(Boss1Spikes),
				typeof(Boss1SpikesShield));
			go.layer = Layer("Destroyable");
			go.transform.localPosition = position;
			go.GetComponent<SpriteRenderer>().sprite = Blank(16, 16);
			Box(go, Tile * 2f, Tile * 2f, true);
			Set(go.GetComponent<Chain>(), "chainTile", SpriteChild(go, "ChainTile", 4, 2));
			Boss1Spikes spikes = go.GetComponent<Boss1Spikes>();
			Set(spikes, "direction", direction);
			GameObject edge = Child(go, "Edge");
			edge.transform.localPosition = direction * Tile;
			Set(spikes, "spikesEdge", edge.transform);
			GameObject laser = SpriteChild(go, "Laser", 64, 1).gameObject;
			laser.SetActive(false);
			Set(spikes, "laser", laser);
			return spikes;
		}

		// ---- Objects, traps and circuits ----

		/// <summary>A switch the player uses (Interact): flips its signal ON/OFF; a key switch asks for the key of its sprite variant.</summary>
		static GameObject Switch(string name, bool requireItem) {
			GameObject go = Spawnable(name, typeof(SpriteRenderer), typeof(SpriteAnimation), typeof(BoxCollider), typeof(EventObject), typeof(Switch));
			go.layer = Layer("InteractiveObjects");
			go.GetComponent<SpriteRenderer>().sprite = Blank(8, 8);
			Box(go, Tile * 2f, Tile * 2f, true);
			// A key switch has one variant per key (5). Each variant has two frames for on and two
			// for off, so 10 each, plus 5 inactive frames.
			int variants = requireItem ? keys.Length : 1;
			Switch component = go.GetComponent<Switch>();
			component.RequireItem = requireItem;
			component.spriteVariantsToItems = requireItem ? keys : new InventoryItem[0];
			Set(component, "activeOnSprites", Frames(variants * 2, 8, 8));
			Set(component, "activeOffSprites", Frames(variants * 2, 8, 8));
			Set(component, "inactiveSprites", Frames(variants, 8, 8));
			var colors = new Color[variants * 2];
			// Colours alternate by frame, green at even indices and red at odd ones, and match the
			// two frames of each variant.
			for (int i = 0; i < colors.Length; i++) colors[i] = i % 2 == 0 ? Color.green : Color.red;
			Set(component, "highlightColors", colors);
			Set(component, "hoverSounds", Sound(go, "HoverSounds"));
			Set(component, "actionSounds", Sound(go, "ActionSounds"));
			Set(component, "hint", SpriteChild(go, "Hint", 8, 8));
			Set(component, "actorLayer", (LayerMask)LayerMask.GetMask("Player"));
			return go;
		}

		/// <summary>An area that turns its signal ON while the player is in it.</summary>
		static GameObject Trigger() {
			GameObject go = Spawnable("Trigger", typeof(BoxCollider), typeof(EventObject), typeof(Trigger));
			// 128 by 128 is 16 tiles on each side.
			Box(go, 128f, 128f, true);
			Set(go.GetComponent<Trigger>(), "actorMask", (LayerMask)LayerMask.GetMask("Player"));
			return go;
		}

		/// <summary>A wire drawn through its points that passes its signal on and shows it.</summary>
		static GameObject Wire() {
			GameObject go = Spawnable("Wire", typeof(MeshFilter), typeof(MeshRenderer), typeof(EventObject), typeof(Wire));
			Set(go.GetComponent<Wire>(), "onMaterial", Mat("WireOn"));
			Set(go.GetComponent<Wire>(), "offMaterial", Mat("WireOff"));
			return go;
		}

		/// <summary>A door that slides open on a signal ON; it stops actors, carries them, and crushes them when it closes on them.</summary>
		static GameObject Door() {
			GameObject go = Spawnable("Door", typeof(Rigidbody), typeof(MeshFilter), typeof(MeshRenderer), typeof(PaintableObject), typeof(Door));
			Rigidbody body = go.GetComponent<Rigidbody>();
			body.isKinematic = true;
			body.useGravity = false;
			GameObject collider = Child(go, "Collider", typeof(BoxCollider), typeof(DoorCollider));
			collider.layer = Layer("ActorObstacle");
			// This is the solid 8 by 24 part that stops actors, on ActorObstacle.
			Box(collider, Tile, Tile * 3f, false);
			GameObject killer = Child(go, "Killer", typeof(BoxCollider), typeof(DoorKillerCollider));
			killer.layer = Layer("Ignore Raycast");
			// The killer has the same size but is a trigger on Ignore Raycast, so it senses what
			// the closing door overlaps without stopping rays. It is linked both ways with the
			// door.
			Box(killer, Tile, Tile * 3f, true);
			Door door = go.GetComponent<Door>();
			killer.GetComponent<DoorKillerCollider>().parent = door;
			Set(door, "killerCollider", killer.GetComponent<DoorKillerCollider>());
			Set(door, "spriteVariants", new[] { Blank(8, 24) });
			Set(door, "openSound", Sound(go, "OpenSound"));
			Set(door, "shutSound", Sound(go, "ShutSound"));
			Set(door, "openingSound", Sound(go, "OpeningSound"));
			return go;
		}

		/// <summary>The way out of a level: when its nextLevel is set, it opens for the player and takes him there.</summary>
		static GameObject ExitDoor() {
			GameObject go = Spawnable("ExitDoor", typeof(BoxCollider), typeof(ExitDoor));
			// A 16 by 24 trigger centred 12 up, so its bottom is at the door's origin.
			Box(go, Tile * 2f, Tile * 3f, true).center = new Vector3(0f, Tile * 1.5f, 0f);
			ExitDoor door = go.GetComponent<ExitDoor>();
			GameObject wing = Child(go, "DoorWing");
			SpriteRenderer doorSprite = SpriteChild(wing, "Door", 16, 24);
			Set(door, "exitSign", SpriteChild(go, "ExitSign", 16, 8).gameObject);
			Set(door, "doorWing", wing.transform);
			Set(door, "doorSound", Sound(go, "DoorSound"));
			Set(door, "finishSound", Sound(go, "FinishSound"));
			Set(door, "doorSprite", doorSprite);
			Set(door, "doorBgSprite", SpriteChild(go, "DoorBg", 16, 24));
			Set(door, "exitSprite", SpriteChild(go, "Exit", 16, 8));
			Set(door, "unlockedLightRenderer", SpriteChild(go, "UnlockedLightAnimation", 4, 4));
			Set(door, "unlockedLight", SpriteChild(go, "UnlockedLight", 4, 4));
			Sprite[] lights = Frames(2, 4, 4);
			Set(door, "unlockedLightAnimation", lights);
			Set(door, "variants", new[] {
				new ExitDoor.ExitDoorVariant { doorSprite = doorSprite.sprite, doorBgSprite = Blank(16, 24), exitSprite = Blank(16, 8), unlockedLightAnimation = lights }
			});
			// The wing opens by its own height, 24, i.e. three tiles.
			Set(door, "openedOffset", new Vector2(0f, Tile * 3f));
			return go;
		}

		/// <summary>Where the player comes back after dying, once he has walked through it.</summary>
		static GameObject Checkpoint() {
			GameObject go = Spawnable("Checkpoint", typeof(Rigidbody), typeof(SpriteRenderer), typeof(Animator), typeof(BoxCollider), typeof(Checkpoint));
			Rigidbody body = go.GetComponent<Rigidbody>();
			body.isKinematic = true;
			body.useGravity = false;
			go.GetComponent<SpriteRenderer>().sprite = Blank(8, 16);
			Box(go, Tile, 16f, true);
			Set(go.GetComponent<Checkpoint>(), "activationSounds", Sound(go, "ActivationSounds"));
			Set(go.GetComponent<Checkpoint>(), "destructionSounds", Sound(go, "DestructionSounds"));
			return go;
		}

		/// <summary>A lamp whose light a signal turns on and off; when Destroyable, shots break it.</summary>
		static GameObject Lamp(string name, params Type[] more) {
			GameObject go = Spawnable(name, typeof(SpriteRenderer), typeof(FMODAudioSource), typeof(BoxCollider));
			foreach (Type t in more) go.AddComponent(t);
			go.AddComponent<Lamp>();
			// Every lamp, Neon included, is put on Destroyable.
			go.layer = Layer("Destroyable");
			go.GetComponent<SpriteRenderer>().sprite = Blank(8, 8);
			Box(go, Tile, Tile, false);
			Lamp lamp = go.GetComponent<Lamp>();
			GameObject light = Child(go, "Light", typeof(SpriteRenderer), typeof(Light2D));
			light.GetComponent<SpriteRenderer>().sprite = Blank(16, 16);
			Set(lamp, "lampSpriteRenderer", SpriteChild(go, "LampLight", 8, 8));
			Set(lamp, "light", light.GetComponent<Light2D>());
			Set(lamp, "visualVariants", new[] { Blank(8, 8) });
			Set(lamp, "lampVariants", new[] { Blank(8, 8) });
			return go;
		}

		/// <summary>A lamp that flickers by its modulator and at random.</summary>
		static GameObject Neon() {
			GameObject go = Lamp("Neon", typeof(SignalModulator));
			// Neon goes on after the Lamp that Lamp() adds, with its SignalModulator before both.
			go.AddComponent<Neon>();
			return go;
		}

		/// <summary>A window the outside light shines through, scaled to its size.</summary>
		static GameObject Window() {
			GameObject go = Spawnable("Window", typeof(SpriteRenderer), typeof(Window));
			go.GetComponent<SpriteRenderer>().sprite = Blank(8, 8);
			return go;
		}

		/// <summary>A teleport that pulls the player in and ends the level: it turns him to gore and sends teleport_player_kill, teleport_end.</summary>
		static GameObject Teleport() {
			GameObject go = Spawnable("Teleport", typeof(SpriteRenderer), typeof(BoxCollider), typeof(EventObject), typeof(Teleport));
			go.GetComponent<SpriteRenderer>().sprite = Blank(24, 32);
			Box(go, Tile * 2f, Tile * 3f, true).center = new Vector3(0f, Tile * 1.5f, 0f);
			Teleport teleport = go.GetComponent<Teleport>();
			GameObject animation = Child(go, "ActiveAnimation", typeof(SpriteRenderer), typeof(SpriteAnimation));
			animation.GetComponent<SpriteRenderer>().sprite = Blank(24, 32);
			Set(teleport, "activeAnimation", animation.GetComponent<SpriteAnimation>());
			Set(teleport, "teleportSounds", Sound(go, "TeleportSounds"));
			Set(teleport, "goreSounds", Sound(go, "GoreSounds"));
			Set(teleport, "teleportActive", Sound(go, "TeleportActive"));
			Set(teleport, "checkedLight", SpriteChild(go, "CheckedLight", 4, 4));
			Set(teleport, "uncheckedLight", SpriteChild(go, "UncheckedLight", 4, 4));
			Set(teleport, "gibParticle", ItemPrefabs.Gib());
			Set(teleport, "inactiveColor", new Color(0.5f, 0.5f, 0.5f, 1f));
			Set(teleport, "activeColor", Color.white);
			return go;
		}

		/// <summary>A train car actors stand on and ride; StartMoving sets it going, CoupleWith hitches the next car.</summary>
		static GameObject TrainCar() {
			GameObject go = Spawnable("TrainCar", typeof(Rigidbody), typeof(TrainCar));
			Rigidbody body = go.GetComponent<Rigidbody>();
			body.isKinematic = true;
			body.useGravity = false;
			GameObject car = Child(go, "Car", typeof(SpriteRenderer), typeof(BoxCollider));
			car.layer = Layer("ActorObstacle");
			car.GetComponent<SpriteRenderer>().sprite = Blank(64, 24);
			Box(car, Tile * 8f, Tile * 3f, false).center = new Vector3(0f, Tile * 1.5f, 0f);
			Set(go.GetComponent<TrainCar>(), "variants", new[] { car });
			return go;
		}

		/// <summary>A pump that a signal ON works for a while; it heats its lava and sends finished_job.</summary>
		static GameObject SmelterPump() {
			GameObject go = Spawnable("SmelterPump", typeof(SpriteRenderer), typeof(Animator), typeof(EventObject), typeof(SmelterPump));
			go.GetComponent<SpriteRenderer>().sprite = Blank(32, 32);
			SmelterPump pump = go.GetComponent<SmelterPump>();
			Set(pump, "lavaRenderer", SpriteChild(go, "Lava", 16, 16));
			Set(pump, "pumpAnimator", go.GetComponent<Animator>());
			Set(pump, "smokeEmitPos", Child(go, "SmokeEmitPos").transform);
			Set(pump, "sparkEmitPos", Child(go, "SparkEmitPos").transform);
			Set(pump, "temperatureSprites", new[] { SpriteChild(go, "Temperature", 16, 16) });
			Set(pump, "pumpEngine", Sound(go, "PumpEngine"));
			Set(pump, "steamSound", Sound(go, "SteamSound"));
			Set(pump, "closeSound", Sound(go, "CloseSound"));
			return go;
		}

		/// <summary>A sound that plays louder the closer the camera is to its area.</summary>
		static GameObject AmbientSound() {
			return Spawnable("AmbientSound", typeof(FMODAudioSource), typeof(AmbientSound));
		}

		static GameObject GodRay() {
			GameObject go = Spawnable("GodRay", typeof(GodRay));
			SpriteRenderer ray = SpriteChild(go, "Ray", 1, 1);
			Set(go.GetComponent<GodRay>(), "rayTransform", ray.transform);
			Set(go.GetComponent<GodRay>(), "spriteRenderer", ray);
			return go;
		}

		/// <summary>Grass that moves and rustles when something passes through it.</summary>
		static GameObject Grass() {
			GameObject go = Spawnable("Grass", typeof(SpriteRenderer), typeof(Animator), typeof(FMODAudioSource), typeof(BoxCollider), typeof(Grass));
			go.GetComponent<SpriteRenderer>().sprite = Blank(8, 8);
			Box(go, Tile, Tile, true);
			Set(go.GetComponent<Grass>(), "ownSpriteRenderer", go.GetComponent<SpriteRenderer>());
			Set(go.GetComponent<Grass>(), "visualVariants", new[] { Blank(8, 8) });
			return go;
		}

		/// <summary>A text written on the level.</summary>
		static GameObject LevelText() {
			GameObject go = Spawnable("LevelText", typeof(Canvas), typeof(LevelText));
			Set(go.GetComponent<LevelText>(), "ownCanvas", go.GetComponent<Canvas>());
			Set(go.GetComponent<LevelText>(), "text", Child(go, "Text", typeof(Text)).GetComponent<Text>());
			return go;
		}

		/// <summary>A crate: a body that falls, takes shots and breaks into pieces.</summary>
		static GameObject Destructible() {
			GameObject go = Spawnable("Destructible", typeof(Rigidbody), typeof(SpriteRenderer), typeof(BoxCollider), typeof(Destructible));
			go.layer = Layer("Destroyable");
			go.GetComponent<SpriteRenderer>().sprite = Blank(8, 8);
			Box(go, Tile, Tile, false);
			Destructible crate = go.GetComponent<Destructible>();
			Set(crate, "destructionCollider", DestructionCore(go, Tile, Tile));
			Set(crate, "variants", new[] { go.GetComponent<SpriteRenderer>().sprite });
			Set(crate, "hpVariants", new Destructible.DestructibleHPVariant[0]);
			Set(crate, "life", 100f);
			Set(crate, "fallSounds", Sound(go, "FallSounds"));
			Set(crate, "destroySounds", Sound(go, "DestroySounds"));
			Set(crate, "partiallyDestroySounds", Sound(go, "PartiallyDestroySounds"));
			return go;
		}

		/// <summary>
		/// What breaks a Destructible on contact: a core inside its body, a pixel in from each side, that what rests on the body or
		/// touches it does not reach, only what crushes it.
		/// </summary>
		static Collider DestructionCore(GameObject go, float width, float height) {
			GameObject core = Child(go, "DestructionCore");
			core.layer = go.layer;
			// A Tile-wide crate gets a 6 by 6 core. width and height must be over 2, or the box
			// has no size. The core takes the parent's layer, so it is hit like the body.
			return Box(core, width - 2f, height - 2f, false);
		}

		/// <summary>Spikes that impale the actors kicked onto them and hold their corpses.</summary>
		static GameObject Spikes() {
			GameObject go = Spawnable("Spikes", typeof(SpriteRenderer), typeof(BoxCollider), typeof(HookCore), typeof(Spikes));
			go.layer = Layer("PhysicsDangers");
			Box(go, Tile * 2f, Tile, true);
			HookCore core = go.GetComponent<HookCore>();
			core.isStationary = true;
			core.killAll = true;
			Set(core, "hitSound", Sound(go, "HitSound"));
			Spikes spikes = go.GetComponent<Spikes>();
			Set(spikes, "hookCore", core);
			Set(spikes, "spriteRenderer", go.GetComponent<SpriteRenderer>());
			Set(spikes, "normalSprites", new[] { Blank(16, 8) });
			Set(spikes, "bloodSprites", new[] { Blank(16, 8) });
			return go;
		}

		/// <summary>A meat hook swinging on its rope: it kills the actors kicked onto it and holds their corpses.</summary>
		static GameObject Hook() {
			GameObject go = Spawnable("Hook", typeof(Hook));
			GameObject hook = Child(go, "HookCore", typeof(SpriteRenderer), typeof(BoxCollider), typeof(HookCore));
			hook.layer = Layer("PhysicsDangers");
			hook.GetComponent<SpriteRenderer>().sprite = Blank(4, 8);
			Box(hook, Tile, Tile, true);
			Set(hook.GetComponent<HookCore>(), "hitSound", Sound(hook, "HitSound"));
			Set(go.GetComponent<Hook>(), "hookCore", hook.GetComponent<HookCore>());
			return go;
		}

		/// <summary>A pool of liquid actors swim in (Buoyancy): lava burns what falls in, water does not; shots splash in it.</summary>
		static GameObject Liquid(string name, bool harmful) {
			// Water is the same Lava component with harmful set to false.
			GameObject go = Spawnable(name, typeof(BoxCollider), typeof(Buoyancy), typeof(Lava));
			go.layer = harmful ? Layer("Dangers") : Layer("Default");
			BoxCollider box = Box(go, 32f, 32f, true);
			box.sharedMaterial = harmful ? ItemPrefabs.Materials().lava : ItemPrefabs.Materials().standard;
			Lava lava = go.GetComponent<Lava>();
			GameObject surface = Child(go, "Surface", typeof(MeshFilter), typeof(MeshRenderer));
			GameObject splash = Child(go, "Splash", typeof(BoxCollider), typeof(LavaBulletCollider));
			splash.layer = Layer("Water");
			// Both boxes are centred at the origin; the splash box is 2 shorter, so it stops 1
			// short of the pool's top and bottom. The splash is on the Water layer even in lava.
			Box(splash, 32f, 30f, true);
			Set(splash.GetComponent<LavaBulletCollider>(), "ownCollider", splash.GetComponent<BoxCollider>());
			Set(splash.GetComponent<LavaBulletCollider>(), "parentLava", lava);
			Set(lava, "lavaRenderer", surface.GetComponent<MeshRenderer>());
			Set(lava, "lavaTransform", surface.transform);
			Set(lava, "lavaCollider", box);
			Set(lava, "liquidSound", Sound(go, "LiquidSound"));
			Set(lava, "lavaBulletCollider", splash.GetComponent<LavaBulletCollider>());
			Set(lava, "harmful", harmful);
			return go;
		}

		/// <summary>A spinning saw (a trigger that cuts the actors in it and pushes them along its turn).</summary>
		static GameObject SawObject(GameObject go) {
			// This is added before Saw so that Box below finds this collider rather than adding a
			// second one.
			go.AddComponent<BoxCollider>();
			go.AddComponent<Saw>();
			Box(go, Tile * 2f, Tile * 2f, true);
			GameObject blade = Child(go, "Blade", typeof(MeshFilter), typeof(MeshRenderer), typeof(PaintableObject));
			Set(blade.GetComponent<PaintableObject>(), "originalSprite", Blank(16, 16));
			Saw saw = go.GetComponent<Saw>();
			Set(saw, "paintableObject", blade.GetComponent<PaintableObject>());
			Set(saw, "cutSounds", Sound(go, "CutSounds"));
			return go;
		}

		static GameObject Saw() {
			// The Spawn comes with no components; SawObject adds the collider, the Saw and the
			// blade.
			return SawObject(Spawnable("Saw"));
		}

		/// <summary>A nozzle that throws flames its way while its signal (modulated) is ON.</summary>
		static GameObject FlameTrap() {
			GameObject go = Spawnable("FlameTrap", typeof(SpriteRenderer), typeof(FMODAudioSource), typeof(SignalModulator), typeof(FlameTrap));
			Set(go.GetComponent<FlameTrap>(), "particlePrefab", ItemPrefabs.ExplosionPart());
			Set(go.GetComponent<FlameTrap>(), "sprites", Frames(8, 8, 8));
			return go;
		}

		/// <summary>A launcher that fires a missile its way each time its signal (modulated) turns ON.</summary>
		static GameObject MissileTrap() {
			GameObject go = Spawnable("MissileTrap", typeof(SpriteRenderer), typeof(SignalModulator), typeof(MissileTrap));
			Set(go.GetComponent<MissileTrap>(), "missilePrefab", ItemPrefabs.Missile());
			Set(go.GetComponent<MissileTrap>(), "sprites", Frames(8, 8, 8));
			Set(go.GetComponent<MissileTrap>(), "shotSound", Sound(go, "ShotSound"));
			return go;
		}

		/// <summary>Piranhas in a pool: they bite whoever is in the water with them.</summary>
		static GameObject Piranhas() {
			GameObject go = Spawnable("Piranhas", typeof(BoxCollider), typeof(Piranhas));
			go.layer = Layer("Dangers");
			Box(go, 64f, 64f, true);
			Piranhas piranhas = go.GetComponent<Piranhas>();
			Set(piranhas, "biteSound", Sound(go, "BiteSound"));
			Set(piranhas, "attackSound", Sound(go, "AttackSound"));
			Set(piranhas, "splashSound", Sound(go, "SplashSound"));
			Set(piranhas, "fishSprite", Blank(4, 2));
			Set(piranhas, "attackSprites", Frames(2, 4, 2));
			Set(piranhas, "material", Mat("Piranha"));
			return go;
		}

		// ---- Pickups ----

		/// <summary>A pickup: a trigger a tile wide that actors walk into, showing its frames.</summary>
		static GameObject PickUp(string name, Type pickUp, params Type[] more) {
			GameObject go = Spawnable(name, typeof(SpriteRenderer), typeof(SpriteAnimation), typeof(BoxCollider));
			// The extra types go on before the pickup component; the Lamp builder keeps the same
			// order.
			foreach (Type t in more) go.AddComponent(t);
			go.AddComponent(pickUp);
			go.layer = Layer("InteractiveObjects");
			go.GetComponent<SpriteRenderer>().sprite = Blank(8, 8);
			// Centred half a tile up, the trigger spans 0 to 8 above the pickup's origin.
			Box(go, Tile, Tile, true).center = new Vector3(0f, Tile / 2f, 0f);
			Set(go.GetComponent(pickUp), "pickUpSound", Sound(go, "PickUpSound"));
			go.GetComponent<Spawn>().spawnEffect = Effect(typeof(PickupSpawnEffect));
			return go;
		}

		static GameObject AmmoPickUp() {
			GameObject go = PickUp("AmmoPickUp", typeof(AmmoPickUp));
			// One setting per ammo type from minAmmoType to maxAmmoType inclusive; types 1 to 5
			// would give 5 entries, each worth 10.
			var settings = new AmmoPickUp.AmmoSetting[Inventory.maxAmmoType - Inventory.minAmmoType + 1];
			for (int i = 0; i < settings.Length; i++) settings[i] = new AmmoPickUp.AmmoSetting { animation = Frames(1, 8, 8), bonus = 10 };
			Set(go.GetComponent<AmmoPickUp>(), "ammoSettings", settings);
			return go;
		}

		static GameObject ValuePickUp(string name, PickUpValue type) {
			GameObject go = PickUp(name, typeof(ValuePickUp));
			ValuePickUp pickUp = go.GetComponent<ValuePickUp>();
			Set(pickUp, "type", type);
			// values, canValueExceed100 and animations are index-aligned, four entries each. Only
			// the 100 pickup may push the value past 100.
			Set(pickUp, "values", new[] { 10, 25, 50, 100 });
			Set(pickUp, "canValueExceed100", new[] { false, false, false, true });
			pickUp.animations = new[] { Animation(), Animation(), Animation(), Animation() };
			return go;
		}

		static GameObject WeaponPickUp() {
			return PickUp("WeaponPickUp", typeof(WeaponPickUp), typeof(EventObject));
		}

		static GameObject ItemPickUp() {
			GameObject go = PickUp("ItemPickUp", typeof(ItemPickUp));
			ItemPickUp pickUp = go.GetComponent<ItemPickUp>();
			Set(pickUp, "values", items);
			// Every item takes its inventory display name except the double jump upgrade, which
			// gets its own text.
			Set(pickUp, "messages", Array.ConvertAll(items, item => item == InventoryItem.DOUBLE_JUMP_UPGRADE ? "Double jump" : Inventory.ItemToDisplayString(item)));
			pickUp.animations = Array.ConvertAll(items, item => Animation());
			return go;
		}

		/// <summary>A secret skull: the level registers it, taking it resolves the secret.</summary>
		static GameObject SkullPickUp() {
			return PickUp("SkullPickUp", typeof(SkullPickUp), typeof(EventObject));
		}

		static ValueAnimation Animation() {
			return new ValueAnimation { frames = Frames(1, 8, 8) };
		}
	}
}
