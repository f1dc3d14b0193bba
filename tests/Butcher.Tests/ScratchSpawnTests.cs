using System;
using System.Collections.Generic;
using System.IO;
using Butcher.CameraUtils;
using Butcher.Game;
using Butcher.Game.Actors;
using Butcher.Game.Components;
using Butcher.Game.Level;
using Butcher.Game.AI;
using Butcher.Game.Objects;
using Butcher.Game.PickUps;
using Butcher.Game.UI;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Butcher.Tests {
	public class ScratchSpawnTests : EngineTest {
		readonly ITestOutputHelper output;

		public ScratchSpawnTests(ITestOutputHelper output) {
			this.output = output;
		}

		static void DropAssets(Type type) {
			var list = (System.Collections.IList)type.GetField("all", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
			var isAsset = typeof(GameObject).GetField("isAsset", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			for (int i = list.Count - 1; i >= 0; i--) {
				if ((bool)isAsset.GetValue(((Component)list[i]).gameObject)) list.RemoveAt(i);
			}
		}

		PlatformerActor Setup(StringWriter err) {
			Start.Scene.Build();
			DropAssets(typeof(Collider));
			DropAssets(typeof(Rigidbody));
			DropAssets(typeof(Renderer));
			DropAssets(typeof(Camera));
			PhysicsManager.Instance.materials = Start.SpawnPrefabs.Materials;
			Frames(10);
			output.WriteLine("state " + GameManager.Instance.State + " paused " + GameManager.IsPaused);
			LevelManager level = LevelManager.Instance;
			for (int x = 0; x < 60; x++) {
				for (int y = 0; y < 4; y++) level.TileMap.SetTile(x, y, 0, 1);
			}
			level.RefreshLayers();
			GameObject floor = new GameObject("Floor");
			floor.layer = LayerMask.NameToLayer("LevelObstacle");
			BoxCollider box = floor.AddComponent<BoxCollider>();
			box.center = new Vector3(240, 16, 0);
			box.size = new Vector3(480, 32, 16);
			var huds = (Dictionary<string, HUD>)typeof(HUD).GetField("huds", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
			foreach (var h in new List<HUD>(huds.Values)) {
				huds["player1"] = h;
				foreach (var m in new[] { h.messageBox, h.largeMessageBox }) {
					typeof(Butcher.Game.UI.HUDElements.HUDMessages).GetField("messageContainer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(m, m.GetComponent<UnityEngine.UI.Text>());
				}
			}
			typeof(Butcher.Game.Particles.PaintSystem).GetField("stainTypes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(Butcher.Game.Particles.PaintSystem.Current,
				new[] { Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 1f) });
			Config.playerInteract.Value = UnityShared.Input.GameKeyCode.E;
			Spawner spawner = level.AddNewSpawner();
			spawner.name = "player";
			spawner.Prefab = Resources.Load<Spawn>("Prefabs/Spawns/Player");
			spawner.transform.position = new Vector3(64, 40, 0);
			PlatformerActor player = spawner.SpawnNow<PlatformerActor>();
			SideScroller.Instance.Following = player.transform;
			return player;
		}

		[Fact]
		public void PlayerFallsAndWalks() {
			var err = new StringWriter();
			PlatformerActor player = Setup(err);
			for (int i = 0; i < 6; i++) {
				Frames(10);
				output.WriteLine("pos " + player.transform.position + " grounded " + player.platformer.isGrounded + " weapon " + player.weapon);
			}
			float x0 = player.transform.position.x;
			Camera main = Camera.main;
			output.WriteLine("main " + main.name + " at " + main.transform.position + " size " + main.orthographicSize + " asset " + Host.IsPrefab(main.gameObject));
			foreach (Renderer r in player.GetComponentsInChildren<Renderer>()) output.WriteLine("renderer " + r.name + " " + r.bounds.center + " " + r.bounds.size + " enabled " + r.enabled);
			Input.SetKey(KeyCode.D, true);
			for (int i = 0; i < 3; i++) {
				Frames(10);
				output.WriteLine("pos " + player.transform.position + " paused " + GameManager.IsPaused + " right " + player.Feed.moveRight + " ctl " + player.GetComponent<PlayerController>().enabled + " pa " + player.enabled + " state " + GameManager.Instance.State);
			}
			Input.SetKey(KeyCode.D, false);
			output.WriteLine("pos " + player.transform.position);
			Assert.True(player.transform.position.x > x0 + 8);
			Assert.InRange(player.transform.position.y, 31f, 33f);
		}

		[Fact]
		public void EverySpawnRuns() {
			TextWriter oldErr = Console.Error;
			var err = new StringWriter();
			PlatformerActor player = Setup(err);
			Frames(30);
			Console.SetError(err);
			try {
				foreach (Spawn prefab in Resources.LoadAll<Spawn>("Prefabs/Spawns/")) {
					if (prefab.name == "Player") continue;
					err.GetStringBuilder().Clear();
					Spawner spawner = LevelManager.Instance.AddNewSpawner();
					spawner.name = prefab.name.ToLower();
					spawner.Prefab = prefab;
					spawner.transform.position = new Vector3(120, 48, 0);
					Spawn spawn = spawner.SpawnNow();
					Frames(120);
					string text = err.ToString();
					output.WriteLine("=== " + prefab.name + " at " + (spawn != null ? spawn.transform.position.ToString() : "-") + (spawn == null ? " GONE" : ""));
					if (text.Length > 0) output.WriteLine(text.Length > 3000 ? text.Substring(0, 3000) : text);
					if (spawn != null) UnityEngine.Object.Destroy(spawn.gameObject);
					LevelManager.Instance.RemoveSpawner(spawner);
					Frames(2);
				}
			} finally {
				Console.SetError(oldErr);
			}
			output.WriteLine("player " + player.transform.position + " dead " + player.IsDead);
		}

		static Spawn SpawnAt(string name, float x, float y) {
			Spawner spawner = LevelManager.Instance.AddNewSpawner();
			spawner.name = name.ToLower();
			spawner.Prefab = Resources.Load<Spawn>("Prefabs/Spawns/" + name);
			spawner.transform.position = new Vector3(x, y, 0);
			return spawner.SpawnNow();
		}

		[Fact]
		public void GuardShootsPlayer() {
			PlatformerActor player = Setup(new StringWriter());
			Frames(20);
			PlatformerActor guard = SpawnAt("Guard", 140, 40).GetComponent<PlatformerActor>();
			for (int i = 0; i < 20; i++) {
				Frames(30);
				output.WriteLine("guard " + guard.transform.position + " weapon " + guard.weapon + " victim " + guard.GetComponent<AIUtils>().currentVictim + " shoot " + guard.Feed.shoot + " player max " + player.IsMaxHealth + " dead " + player.IsDead);
			}
			Assert.NotNull(guard.weapon);
			Assert.False(player.IsMaxHealth);
		}

		[Fact]
		public void SwitchOpensDoorAndTriggerFires() {
			PlatformerActor player = Setup(new StringWriter());
			Frames(20);
			Switch sw = SpawnAt("Switch", 64, 32).GetComponent<Switch>();
			Door door = SpawnAt("Door", 120, 44).GetComponent<Door>();
			Trigger trigger = SpawnAt("Trigger", 64, 40).GetComponent<Trigger>();
			sw.ConnectTo(door);
			Frames(10);
			output.WriteLine("switch " + sw.State + " active " + sw.IsActive + " trigger " + trigger.State + " door " + door.transform.position);
			var avail = (System.Collections.IList)typeof(PlatformerActor).GetField("availableInteractions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(player);
			output.WriteLine("available " + avail.Count + " player " + (player == null ? "destroyed" : "ok") + " dead " + player.IsDead + " ctl " + player.GetComponent<PlayerController>());
			Input.SetKey(KeyCode.E, true);
			Frames(1);
			output.WriteLine("interact " + player.Feed.interact);
			Frames(1);
			output.WriteLine("interact " + player.Feed.interact + " switch " + sw.State);
			Input.SetKey(KeyCode.E, false);
			Frames(60);
			output.WriteLine("switch " + sw.State + " trigger " + (trigger == null ? "gone" : trigger.State.ToString()) + " door " + door.transform.position);
			Assert.Equal(CircuitSignal.ON, sw.State);
			Assert.True(door.transform.position.y > 60);
		}

		[Fact]
		public void PickUpsChangeInventory() {
			PlatformerActor player = Setup(new StringWriter());
			Frames(20);
			player.GiveWeapon(WeaponName.ASSAULT_RIFLE);
			int ammo = player.inventory[InventoryItem.RIFLE_ROUND];
			SpawnAt("AmmoPickUp", 64, 32);
			Frames(10);
			output.WriteLine("ammo " + ammo + " -> " + player.inventory[InventoryItem.RIFLE_ROUND]);
			Assert.Equal(ammo + 10, player.inventory[InventoryItem.RIFLE_ROUND]);
			SpawnAt("ItemPickUp", 64, 32);
			Frames(10);
			Assert.Equal(1, player.inventory[InventoryItem.BLUE_KEY]);
			SpawnAt("WeaponPickUp", 64, 32);
			Frames(10);
			player.HurtMessage(50, player.CenterPosition, Vector2.up);
			Assert.False(player.IsMaxHealth);
			SpawnAt("HealthPickUp", 64, 32).GetComponent<ValuePickUp>().Bonus = ValuePickUp.ValueAmount.EXTRA_LARGE;
			Frames(10);
			Assert.True(player.IsMaxHealth);
		}

		[Fact]
		public void LavaBurnsPlayer() {
			PlatformerActor player = Setup(new StringWriter());
			Frames(20);
			SpawnAt("Lava", 64, 32);
			for (int i = 0; i < 6; i++) {
				Frames(30);
				output.WriteLine("player " + (player == null ? "gone" : player.transform.position + " max " + player.IsMaxHealth + " dead " + player.IsDead));
			}
			Assert.True(player == null || player.IsDead);
		}

		[Theory]
		[InlineData("Melee")]
		[InlineData("Worker")]
		[InlineData("Suicider")]
		[InlineData("Cougar")]
		[InlineData("Vulture")]
		[InlineData("MechWarrior")]
		[InlineData("SawMechWarrior")]
		[InlineData("FlyingGuard")]
		[InlineData("ShieldGuard")]
		public void EnemyActs(string name) {
			PlatformerActor player = Setup(new StringWriter());
			Frames(20);
			PlatformerActor enemy = SpawnAt(name, 120, 40).GetComponent<PlatformerActor>();
			for (int i = 0; i < 10; i++) {
				Frames(30);
				output.WriteLine(name + " " + (enemy == null ? "gone" : enemy.transform.position + " weapon " + enemy.weapon + " victim " + enemy.GetComponent<AIUtils>().currentVictim + " enabled " + enemy.enabled) + " player max " + player.IsMaxHealth + " dead " + player.IsDead);
			}
		}

		static void Level(PlatformerActor player) {
			var level = new ScriptEnvironment.LevelAPI();
			level.player = player;
			typeof(ScriptEnvironment).GetField("level", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(ScriptEnvironment.Instance, level);
		}

		[Theory]
		[InlineData("Saw")]
		[InlineData("Piranhas")]
		[InlineData("FlameTrap")]
		[InlineData("Spikes")]
		[InlineData("Hook")]
		public void TrapsHurt(string trap) {
			PlatformerActor player = Setup(new StringWriter());
			Frames(20);
			{
				player.HealMessage(1000, false);
				var spawn = SpawnAt(trap, 64, trap == "FlameTrap" ? 33 : trap == "Hook" ? 60 : 38);
				if (trap == "Piranhas") SpawnAt("Water", 64, 38);
				Frames(2);
				if (trap == "FlameTrap") spawn.GetComponent<FlameTrap>().UpdateSignal(CircuitSignal.ON);
				if (trap == "Spikes") player.isMeleeKicked = true;
				if (trap == "Hook") {
					var worker = SpawnAt("Worker", 64, 40).GetComponent<PlatformerActor>();
					worker.isMeleeKicked = true;
					Frames(30);
					output.WriteLine("worker on hook dead " + (worker == null || worker.IsDead));
				}
				Frames(120);
				output.WriteLine(trap + ": player max " + player.IsMaxHealth + " dead " + player.IsDead);
				UnityEngine.Object.Destroy(spawn.gameObject);
				Frames(2);
			}
		}

		[Fact]
		public void MissileTrapFires() {
			PlatformerActor player = Setup(new StringWriter());
			Level(player);
			Frames(20);
			var trap = SpawnAt("MissileTrap", 200, 40).GetComponent<MissileTrap>();
			Frames(5);
			trap.UpdateSignal(CircuitSignal.ON);
			for (int i = 0; i < 8; i++) {
				Frames(20);
				int active = 0;
				foreach (var g in UnityEngine.Object.FindObjectsOfType<Butcher.Game.Particles.Grenade>()) active++;
				output.WriteLine("missiles " + active + " player max " + player.IsMaxHealth + " dead " + player.IsDead);
			}
		}

		[Fact]
		public void ObjectsWork() {
			PlatformerActor player = Setup(new StringWriter());
			Level(player);
			Frames(20);
			var lamp = SpawnAt("Lamp", 100, 60).GetComponent<Lamp>();
			Frames(5);
			lamp.UpdateSignal(CircuitSignal.OFF);
			Frames(2);
			output.WriteLine("lamp light after OFF active " + lamp.transform.Find("Light").gameObject.activeSelf);
			var crate = SpawnAt("Destructible", 100, 40);
			Frames(30);
			output.WriteLine("crate at " + crate.transform.position);
			crate.SendMessage("DestroyMessage", new DestructionData { hurt = 200, point = crate.transform.position, force = Vector2.up });
			Frames(2);
			output.WriteLine("crate " + (crate == null ? "broken" : "still there"));
			var pump = SpawnAt("SmelterPump", 150, 40).GetComponent<SmelterPump>();
			bool finished = false;
			pump.GetComponent<Butcher.Core.EventObject>().On("finished_job", (o, d) => finished = true);
			Frames(2);
			pump.UpdateSignal(CircuitSignal.ON);
			Frames(400);
			output.WriteLine("pump finished " + finished);
			var boss = SpawnAt("Boss1", 200, 100).GetComponent<Boss1AI>();
			Frames(30);
			boss.UpdateSignal(CircuitSignal.ON);
			Frames(200);
			output.WriteLine("boss at " + boss.transform.position + " player dead " + player.IsDead);
			boss.SendMessage("DestroyMessage", new DestructionData { hurt = 60000, point = boss.transform.position, force = Vector2.up });
			Frames(300);
			output.WriteLine("boss " + (boss == null ? "dead" : "alive"));
			var water = SpawnAt("Water", 300, 32);
			player.platformer.position = new Vector2(300, 40);
			Frames(30);
			output.WriteLine("swimming " + player.platformer.isSwimming + " pos " + player.transform.position);
			var tele = SpawnAt("Teleport", 64, 32);
			player.platformer.position = new Vector2(64, 40);
			Frames(120);
			output.WriteLine("player after teleport active " + player.gameObject.activeSelf);
		}

		[Fact]
		public void SpawnersSaveAndLoad() {
			PlatformerActor player = Setup(new StringWriter());
			Frames(5);
			var names = new List<string>();
			int i = 0;
			foreach (Spawn prefab in Resources.LoadAll<Spawn>("Prefabs/Spawns/")) {
				Spawner spawner = LevelManager.Instance.AddNewSpawner();
				spawner.name = "s_" + prefab.name;
				spawner.Prefab = prefab;
				spawner.transform.position = new Vector3(8 * i++, 100, 0);
				names.Add(prefab.name);
			}
			LevelManager.Instance.SetSpawnersEditMode(true);
			Frames(2);
			LevelIO.SaveLevel("scratch_all");
			LevelManager.Instance.RemoveAllSpawners();
			Frames(2);
			LevelIO.LoadLevel("scratch_all");
			Frames(2);
			int found = 0;
			foreach (Spawner sp in LevelManager.Instance.Spawners) {
				if (sp.name.StartsWith("s_")) {
					Assert.Equal(sp.name.Substring(2), sp.Prefab.name);
					found++;
				}
			}
			output.WriteLine("found " + found + " of " + names.Count);
			Assert.Equal(names.Count, found);
			File.Delete(Butcher.Game.Level.LevelIO.LevelName.Length > 0 ? UnityShared.Common.Utils.GetAbsoluteGamePath("Levels/scratch_all.blv") : "");
		}
	}
}
