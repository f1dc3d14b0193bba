using System;
using System.Collections.Generic;
using Assets.Scripts.Game.PickUps;
using Butcher.Core;
using Butcher.Game;
using Butcher.Game.Actors;
using Butcher.Game.AI;
using Butcher.Game.Animations;
using Butcher.Game.Components;
using Butcher.Game.Level;
using Butcher.Game.Particles;
using Butcher.Game.Particles.CommonComponents;
using Butcher.Game.PickUps;
using Butcher.Game.Weapons;
using UnityEngine;
using UnityShared.Sound;
using static Start.Scene;
using static Start.SpawnPrefabs;

namespace Start {
	// The weapons (Prefabs/Weapons/<Name>), the shared particle systems (Prefabs/Particles/Shared/<Name>), the AI icons (Prefabs/AIIcons),
	// and the prefabs the code pools or creates for them: bullets, grenades, missiles, flames, gibs, the drops' pickups, corpses.
	// Each is made once and kept: WeaponManager, AIUtils and the object pool hold on to the very prefabs across scenes.
	public static class ItemPrefabs {
		const float Tile = 8f;

		static readonly string[] sharedParticles = {
			"ExplosionSpark", "ChildFlames", "PersistentSmoke", "Smoke", "GunSpark", "Spark", "FlameDebris", "NapalmDrops",
			"RailgunMark", "RailgunImpact", "Ripples", "ChildLava", "ObjectPart", "Small"
		};

		static readonly InventoryItem[] pickUpItems = {
			InventoryItem.BLUE_KEY, InventoryItem.RED_KEY, InventoryItem.YELLOW_KEY, InventoryItem.GREEN_KEY, InventoryItem.VIOLET_KEY,
			InventoryItem.DOUBLE_JUMP_UPGRADE
		};

		static Dictionary<string, Component> made = new Dictionary<string, Component>();
		static List<ObjectPool.TypeCount> pooled = new List<ObjectPool.TypeCount>();
		static PhysicsManager.MaterialSet materials;

		public static void Register() {
			foreach (WeaponName name in Enum.GetValues(typeof(WeaponName))) {
				if (name != WeaponName.NONE) Host.RegisterResource("Prefabs/Weapons/" + name.ToString().UnderlineToCamelCase(), Weapon(name).gameObject);
			}
			foreach (string name in sharedParticles) {
				Host.RegisterResource("Prefabs/Particles/Shared/" + name, Once("Particles/" + name, () => SharedParticles(name)).gameObject);
			}
			Host.RegisterResource("Prefabs/AIIcons", AIIcons().gameObject);
		}

		/// <summary>Every prefab the code asks the object pool for, with the copies the pool keeps.</summary>
		public static ObjectPool.TypeCount[] PoolTypes() {
			Bullet();
			Grenade();
			Missile();
			RailgunBullet();
			ExplosionPart();
			Flame();
			Gib();
			FlameCone("FlameConeLow");
			FlameCone("FlameConeMax");
			return pooled.ToArray();
		}

		static T Once<T>(string key, Func<T> make) where T : Component {
			Component found;
			if (!made.TryGetValue(key, out found)) {
				found = make();
				made[key] = found;
			}
			return (T)found;
		}

		static T Pooled<T>(string key, int amount, Func<T> make) where T : Component {
			return Once(key, () => {
				T prefab = make();
				pooled.Add(new ObjectPool.TypeCount { obj = prefab.gameObject, amount = amount });
				return prefab;
			});
		}

		/// <summary>The physic materials PhysicsManager tells colliders apart by: actors' colliders are flesh, gibs are gib, lava is lava.</summary>
		public static PhysicsManager.MaterialSet Materials() {
			if (materials == null) {
				materials = new PhysicsManager.MaterialSet {
					standard = new PhysicMaterial("Standard"),
					flesh = new PhysicMaterial("Flesh"),
					gib = new PhysicMaterial("Gib"),
					lava = new PhysicMaterial("Lava")
				};
			}
			return materials;
		}

		public static Weapon Weapon(WeaponName name) {
			return Once("Weapon" + name, () => MakeWeapon(name));
		}

		static Weapon MakeWeapon(WeaponName name) {
			switch (name) {
			case WeaponName.PISTOL:
				return Gun(name, InventoryItem.RIFLE_ROUND, 1, 0f, FireMode.NORMAL);
			case WeaponName.SHOTGUN:
				return Gun(name, InventoryItem.SHOTGUN_SHELL, 6, 20f, FireMode.NORMAL);
			case WeaponName.ASSAULT_RIFLE:
				return Gun(name, InventoryItem.RIFLE_ROUND, 1, 0f, FireMode.BURST);
			case WeaponName.CHAINSAW:
				return Chainsaw();
			case WeaponName.FLAMETHROWER:
			case WeaponName.SPECIAL_MECH_FLAMER:
				return Flamethrower(name);
			case WeaponName.GND_LAUNCHER:
				return Launcher(name, typeof(GrenadeLauncher), Grenade());
			case WeaponName.SPECIAL_MECH_MISSILE:
				return Launcher(name, typeof(PoliceCarMissile), Missile());
			case WeaponName.RAILGUN:
				return Railgun();
			case WeaponName.BLOOD_PAINTER:
				Weapon painter = WeaponBase(name, typeof(BloodPainter), InventoryItem.CHAINSAW);
				painter.consumeAmmo = false;
				return painter;
			}
			throw new ArgumentException("No weapon prefab for " + name);
		}

		/// <summary>A weapon of that type (Weapon or a subclass) with its script, its visual, muzzle, crosshair and pickup frames.</summary>
		static Weapon WeaponBase(WeaponName name, Type weaponType, InventoryItem ammo, params Type[] scripts) {
			GameObject go = Prefab(name.ToString().UnderlineToCamelCase(), weaponType);
			foreach (Type t in scripts) go.AddComponent(t);
			Child(go, "Visual", typeof(SpriteRenderer), typeof(RelativeOrder)).GetComponent<SpriteRenderer>().sprite = Blank(16, 8);
			GameObject muzzle = Child(go, "Muzzle");
			muzzle.transform.localPosition = new Vector3(Tile, 0f, 0f);
			Weapon weapon = go.GetComponent<Weapon>();
			weapon.weaponName = name;
			weapon.ammoType = ammo;
			weapon.muzzle = muzzle.transform;
			weapon.crosshair = new Texture2D(16, 16);
			weapon.pickUpFrames = new[] { Blank(16, 8) };
			return weapon;
		}

		static Weapon Gun(WeaponName name, InventoryItem ammo, int bulletsPerShot, float spread, FireMode mode) {
			Weapon weapon = WeaponBase(name, typeof(Weapon), ammo, typeof(BulletShooter));
			weapon.fireMode = mode;
			Set(weapon, "bulletsPerShot", bulletsPerShot);
			Set(weapon, "spread", spread);
			Set(weapon.GetComponent<BulletShooter>(), "bulletParticle", Bullet());
			return weapon;
		}

		static Weapon Chainsaw() {
			Weapon weapon = WeaponBase(WeaponName.CHAINSAW, typeof(Weapon), InventoryItem.CHAINSAW, typeof(Animator), typeof(Chainsaw));
			weapon.consumeAmmo = false;
			Chainsaw saw = weapon.GetComponent<Chainsaw>();
			Set(saw, "audioSource", Sound(weapon.gameObject, "ChainsawEngine"));
			Set(saw, "fleshCutSounds", Sound(weapon.gameObject, "ChainsawFleshCut"));
			Set(saw, "solidCutSounds", Sound(weapon.gameObject, "ChainsawSolidCut"));
			Set(saw, "destructionMask", (LayerMask)LayerMask.GetMask("Destroyable", "Shield"));
			return weapon;
		}

		static Weapon Flamethrower(WeaponName name) {
			Weapon weapon = WeaponBase(name, typeof(Weapon), InventoryItem.NAPALM, typeof(Flamethrower));
			Flamethrower flamethrower = weapon.GetComponent<Flamethrower>();
			Set(flamethrower, "flamePrefabs", new[] { ExplosionPart() });
			Set(flamethrower, "shootingSound", Sound(weapon.gameObject, "FlamethrowerShooting"));
			Set(flamethrower, "calmFlame", Child(weapon.muzzle.gameObject, "CalmFlame", typeof(ParticleSystem)).GetComponent<ParticleSystem>());
			Set(flamethrower, "actionFlame", Child(weapon.muzzle.gameObject, "ActionFlame"));
			return weapon;
		}

		static Weapon Launcher(WeaponName name, Type script, Grenade shell) {
			Weapon weapon = WeaponBase(name, typeof(Weapon), InventoryItem.GRENADE, script);
			Set(weapon.GetComponent(script), "grenadePrefab", shell);
			return weapon;
		}

		static Weapon Railgun() {
			Weapon weapon = WeaponBase(WeaponName.RAILGUN, typeof(Weapon), InventoryItem.RAILGUN_CELL, typeof(Railgun));
			Railgun railgun = weapon.GetComponent<Railgun>();
			GameObject muzzle = weapon.muzzle.gameObject;
			Set(railgun, "bulletParticle", RailgunBullet());
			Set(railgun, "flameConeLow", FlameCone("FlameConeLow").gameObject);
			Set(railgun, "flameConeMax", FlameCone("FlameConeMax").gameObject);
			Set(railgun, "shot", Sound(weapon.gameObject, "RailgunShot"));
			Set(railgun, "loading", Sound(weapon.gameObject, "RailgunLoading"));
			Set(railgun, "flameSphere", Child(muzzle, "FlameSphere", typeof(SpriteRenderer)).transform);
			Set(railgun, "flameLight", Child(muzzle, "FlameLight", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>());
			Set(railgun, "overloadFlameLight", Child(muzzle, "OverloadFlameLight", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>());
			return weapon;
		}

		/// <summary>What a bullet hits besides the owner's foes: walls, destroyable cover, water, shields and vehicles.</summary>
		static LayerMask ShotMask() {
			return LayerMask.GetMask("LevelObstacle", "Destroyable", "Water", "Shield", "PhysicalNoOneWay", "ActorObstacle");
		}

		public static Bullet Bullet() {
			return Pooled("Bullet", 64, () => {
				GameObject go = Prefab("Bullet", typeof(PhysicalComponent), typeof(RaycastingComponent), typeof(SpriteRenderer), typeof(Bullet));
				go.GetComponent<SpriteRenderer>().sprite = Blank(2, 1);
				Set(go.GetComponent<RaycastingComponent>(), "collisionMask", ShotMask());
				// A shot fired from inside a shield (its bearer's sight) leaves it; shots from outside hit it.
				go.GetComponent<RaycastingComponent>().layersThatDontNeedStartPoint = LayerMask.GetMask("Shield");
				Set(go.GetComponent<Bullet>(), "destroyOnImpact", true);
				return go.GetComponent<Bullet>();
			});
		}

		static GameObject Shell(string name) {
			GameObject go = Prefab(name, typeof(PhysicalComponent), typeof(RaycastingComponent), typeof(SpriteRenderer), typeof(Grenade));
			go.GetComponent<SpriteRenderer>().sprite = Blank(3, 3);
			Set(go.GetComponent<RaycastingComponent>(), "collisionMask", ShotMask());
			return go;
		}

		public static Grenade Grenade() {
			return Pooled("Grenade", 16, () => Shell("Grenade").GetComponent<Grenade>());
		}

		/// <summary>A homing missile: a grenade that Missile steers (mech missiles, missile traps).</summary>
		public static Grenade Missile() {
			return Pooled("Missile", 16, () => {
				GameObject go = Shell("Missile");
				go.AddComponent<Missile>();
				GameObject exhaust = Child(go, "Exhaust");
				exhaust.transform.localPosition = new Vector3(-2f, 0f, 0f);
				Set(go.GetComponent<Missile>(), "particlePosition", exhaust.transform);
				return go.GetComponent<Grenade>();
			});
		}

		public static RailgunBullet RailgunBullet() {
			return Pooled("RailgunBullet", 4, () => {
				GameObject go = Prefab("RailgunBullet", typeof(RailgunBullet));
				RailgunBullet bullet = go.GetComponent<RailgunBullet>();
				GameObject ray = Child(go, "Ray", typeof(SpriteRenderer));
				ray.GetComponent<SpriteRenderer>().sprite = Blank(240, 1);
				Set(bullet, "raySprite", ray.GetComponent<SpriteRenderer>());
				Set(bullet, "lightSprite", Child(go, "Light", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>());
				Set(bullet, "muzzleSphere", Child(go, "MuzzleSphere", typeof(SpriteRenderer)).transform);
				Set(bullet, "levelMask", (LayerMask)LayerMask.GetMask("LevelObstacle"));
				Set(bullet, "destructionMask", (LayerMask)LayerMask.GetMask("Destroyable", "Shield", "PhysicalNoOneWay", "ActorObstacle"));
				return bullet;
			});
		}

		/// <summary>A burning blob that flies, burns the actors it meets and leaves flames behind (flamethrower, flame traps, burning deaths).</summary>
		public static ExplosionPart ExplosionPart() {
			return Pooled("ExplosionPart", 64, () => {
				GameObject go = Prefab("ExplosionPart", typeof(PhysicalComponent), typeof(RaycastingComponent), typeof(SpriteRenderer), typeof(Tracer),
					typeof(ExplosionPart));
				ExplosionPart part = go.GetComponent<ExplosionPart>();
				Set(part, "lifeSprites", new[] { Blank(4, 4) });
				Set(part, "visual", go.GetComponent<SpriteRenderer>());
				part.flamePrefabs = new[] { Flame() };
				Set(go.GetComponent<RaycastingComponent>(), "collisionMask",
					(LayerMask)LayerMask.GetMask("LevelObstacle", "Water", "PhysicalNoOneWay", "ActorObstacle", "Player", "Enemy", "Animal"));
				return part;
			});
		}

		/// <summary>A flame left behind by burning blobs and flame emitters; it moves by its own physics, the body only carries it.</summary>
		public static Flame Flame() {
			return Pooled("Flame", 128, () => {
				GameObject go = Prefab("Flame", typeof(Rigidbody), typeof(SimpleRaycastingComponent), typeof(PhysicalComponent), typeof(UnityPhysicalComponent),
					typeof(SpriteRenderer), typeof(Flame));
				go.GetComponent<Rigidbody>().isKinematic = true;
				go.GetComponent<SpriteRenderer>().sprite = Blank(4, 4);
				Set(go.GetComponent<SimpleRaycastingComponent>(), "collisionMask", (LayerMask)LayerMask.GetMask("LevelObstacle", "Water"));
				return go.GetComponent<Flame>();
			});
		}

		/// <summary>A piece of gore thrown by explosions of bodies; it falls and lies where it stops.</summary>
		public static PersistentShit Gib() {
			return Pooled("Gib", 64, () => {
				GameObject go = Prefab("Gib", typeof(Rigidbody), typeof(BoxCollider), typeof(UnityPhysicalComponent), typeof(SpriteRenderer),
					typeof(PersistentShit));
				go.GetComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);
				go.GetComponent<BoxCollider>().sharedMaterial = Materials().gib;
				PersistentShit gib = go.GetComponent<PersistentShit>();
				// On the level textures, as the level draws it in where it lies still: a region past their named sprites.
				Rect region = new Rect(Prefabs.levelTextureSprites.Length * 8, 0, 3, 3);
				gib.sprites = new[] { Sprite.Create(Resources.Load<Texture2D>("Textures/LevelTextures"), region, new Vector2(0.5f, 0.5f), 1f) };
				return gib;
			});
		}

		static SpriteParticle FlameCone(string name) {
			return Pooled(name, 4, () => {
				GameObject go = Prefab(name, typeof(PhysicalComponent), typeof(SpriteRenderer), typeof(SpriteParticle));
				go.GetComponent<SpriteParticle>().sprites = new[] { Blank(16, 8) };
				return go.GetComponent<SpriteParticle>();
			});
		}

		static ParticleSystemData SharedParticles(string name) {
			return Prefab(name, typeof(ParticleSystem), typeof(ParticleSystemData)).GetComponent<ParticleSystemData>();
		}

		public static AIIcons AIIcons() {
			return Once("AIIcons", () => {
				GameObject go = Prefab("AIIcons", typeof(SpriteRenderer), typeof(SpriteAnimation), typeof(AIIcons));
				AIIcons icons = go.GetComponent<AIIcons>();
				icons.attack = new[] { Blank(8, 8) };
				icons.confusion = new[] { Blank(8, 8) };
				return icons;
			});
		}

		/// <summary>A pickup: a trigger a tile wide that actors walk into, showing its frames.</summary>
		static GameObject PickUp(string name, Type pickUp) {
			GameObject go = Prefab(name, typeof(SpriteRenderer), typeof(SpriteAnimation), typeof(BoxCollider), pickUp);
			go.layer = LayerMask.NameToLayer("InteractiveObjects");
			go.GetComponent<SpriteRenderer>().sprite = Blank(8, 8);
			BoxCollider box = go.GetComponent<BoxCollider>();
			box.size = new Vector3(Tile, Tile, Tile);
			box.center = new Vector3(0f, Tile / 2f, 0f);
			box.isTrigger = true;
			Set(go.GetComponent(pickUp), "pickUpSound", Sound(go, name + "Sound"));
			return go;
		}

		/// <summary>The key or upgrade an ItemDrop leaves.</summary>
		public static ItemPickUp ItemPickUp() {
			return Once("ItemPickUp", () => {
				ItemPickUp pickUp = PickUp("ItemPickUp", typeof(ItemPickUp)).GetComponent<ItemPickUp>();
				Set(pickUp, "values", pickUpItems);
				Set(pickUp, "messages", Array.ConvertAll(pickUpItems, Inventory.ItemToDisplayString));
				pickUp.animations = Array.ConvertAll(pickUpItems, item => new ValueAnimation { frames = new[] { Blank(8, 8) } });
				return pickUp;
			});
		}

		/// <summary>The ammo an AmmoDrop leaves: a setting for each ammo kind, RIFLE_ROUND to NAPALM.</summary>
		public static AmmoPickUp AmmoPickUp() {
			return Once("AmmoPickUp", () => {
				AmmoPickUp pickUp = PickUp("AmmoPickUp", typeof(AmmoPickUp)).GetComponent<AmmoPickUp>();
				var settings = new AmmoPickUp.AmmoSetting[Inventory.maxAmmoType - Inventory.minAmmoType + 1];
				for (int i = 0; i < settings.Length; i++) {
					settings[i] = new AmmoPickUp.AmmoSetting { animation = new[] { Blank(8, 8) }, bonus = 10 };
				}
				Set(pickUp, "ammoSettings", settings);
				return pickUp;
			});
		}

		/// <summary>The weapon a WeaponDrop leaves (it shows the weapon's own pickup frames).</summary>
		public static WeaponPickUp WeaponPickUp() {
			return Once("WeaponPickUp", () => {
				GameObject go = PickUp("WeaponPickUp", typeof(WeaponPickUp));
				go.AddComponent<EventObject>();
				return go.GetComponent<WeaponPickUp>();
			});
		}

		/// <summary>The health a ValueDrop leaves: LOW, MEDIUM, LARGE and EXTRA_LARGE amounts.</summary>
		public static ValuePickUp HealthPickUp() {
			return Once("HealthPickUp", () => {
				ValuePickUp pickUp = PickUp("HealthPickUp", typeof(ValuePickUp)).GetComponent<ValuePickUp>();
				Set(pickUp, "type", ValuePickUp.ValueType.HEALTH);
				Set(pickUp, "values", new[] { 10, 25, 50, 100 });
				Set(pickUp, "canValueExceed100", new[] { false, false, false, true });
				pickUp.animations = new[] { Frames(), Frames(), Frames(), Frames() };
				return pickUp;
			});
		}

		/// <summary>A body that lies and bleeds where an actor died (PlatformerActor's corpse and burningCorpse).</summary>
		public static Spawn Corpse() {
			return Once("Corpse", () => CorpseActor("Corpse", typeof(CorpseController)).GetComponent<Spawn>());
		}

		/// <summary>A corpse whose bowels may hang from what it lies on or from its ripped-off legs (DeadLegs).</summary>
		public static Spawn EmboweledCorpse() {
			return Once("EmboweledCorpse", () => {
				GameObject go = CorpseActor("EmboweledCorpse", typeof(CorpseController), typeof(Emboweled));
				Transform visual = go.transform.Find("Visual");
				Emboweled emboweled = go.GetComponent<Emboweled>();
				GameObject legs = Child(visual.gameObject, "WholeLegs", typeof(SpriteRenderer));
				legs.GetComponent<SpriteRenderer>().sprite = Blank(8, 8);
				GameObject ripped = Child(visual.gameObject, "RippedOffLegs", typeof(SpriteRenderer));
				ripped.GetComponent<SpriteRenderer>().sprite = Blank(8, 4);
				ripped.SetActive(false);
				GameObject bowel = Child(go, "LongBowel", typeof(SpriteRenderer));
				bowel.GetComponent<SpriteRenderer>().sprite = Blank(2, 16);
				Set(emboweled, "legs", legs);
				Set(emboweled, "rippedOffLegs", ripped);
				Set(emboweled, "longBowel", bowel);
				Set(emboweled, "legsPrefab", DeadLegs());
				return go.GetComponent<Spawn>();
			});
		}

		/// <summary>The legs an emboweled corpse loses; they lie and turn like a corpse.</summary>
		public static Spawn DeadLegs() {
			return Once("DeadLegs", () => {
				GameObject go = CorpseActor("DeadLegs", typeof(CorpseController), typeof(DeadLegs));
				Transform visual = go.transform.Find("Visual");
				DeadLegs legs = go.GetComponent<DeadLegs>();
				Set(legs, "rotatingPart", visual);
				legs.legsSprite = visual.Find("Legs").GetComponent<SpriteRenderer>();
				return go.GetComponent<Spawn>();
			});
		}

		/// <summary>
		/// A dead actor: PlatformerActor (a corpse) on a Platformer with its animation, events and sight, a kinematic body whose
		/// collider bullets hit, and Corpse turning its visual as it lies.
		/// </summary>
		static GameObject CorpseActor(string name, params Type[] more) {
			GameObject go = Prefab(name, typeof(Spawn), typeof(Rigidbody), typeof(EventObject), typeof(ComplexObject), typeof(ExtraBounds),
				typeof(Platformer), typeof(ActorAnimation), typeof(PlatformerActor), typeof(Corpse));
			foreach (Type t in more) go.AddComponent(t);
			go.GetComponent<Spawn>().defaultSettings = new Spawn.DefaultSettings();
			SpawnPrefabs.Body(go, Tile / 2f, Tile / 2f, Tile / 2f, Tile);
			PlatformerActor actor = go.GetComponent<PlatformerActor>();
			Set(actor, "isCorpse", true);
			actor.canBeHooked = true;
			actor.DefaultWeapon = WeaponName.NONE;

			Corpse corpse = go.GetComponent<Corpse>();
			Set(corpse, "rotationalVisual", go.transform.Find("Visual"));
			Set(corpse, "bodyCollisionSounds", Sound(go, name + "BodyCollision"));
			return go;
		}

		/// <summary>A big piece of the boss: a body that flies off, bleeds, and bursts into gibs when shot.</summary>
		public static Boss1Gib Boss1Gib() {
			return Once("Boss1Gib", () => {
				GameObject go = Prefab("Boss1Gib", typeof(Rigidbody), typeof(BoxCollider), typeof(SpriteRenderer), typeof(Boss1Gib));
				go.layer = LayerMask.NameToLayer("Destroyable");
				go.GetComponent<BoxCollider>().size = new Vector3(Tile, Tile, Tile);
				go.GetComponent<SpriteRenderer>().sprite = Blank(8, 8);
				Set(go.GetComponent<Boss1Gib>(), "realGibParticle", Gib());
				return go.GetComponent<Boss1Gib>();
			});
		}

		static FMODAudioSource Sound(GameObject parent, string name) {
			FMODAudioSource source = Child(parent, name, typeof(FMODAudioSource)).GetComponent<FMODAudioSource>();
			Set(source, "asset", new FMODAsset { name = name, path = "event:/" + name });
			return source;
		}

		static ValueAnimation Frames() {
			return new ValueAnimation { frames = new[] { Blank(8, 8) } };
		}
	}
}
