/*
 * Plays the game end to end. Each test builds the start scene, waits for the main menu and starts
 * a new game in gate1, or loads a level directly, then drives the player with simulated keys,
 * mouse and pad axes while spawning actors, traps and pickups beside him. Results are read from
 * game state, from component fields and from Device.Print, the screen's text, which includes the
 * HUD's numbers. Helpers spawn prefabs from Resources through the LevelManager's spawners, place
 * actors on the floor at y -480 and wait for a condition up to a frame limit.
 */
using System;
using System.Linq;
using Butcher.Core;
using Butcher.Game;
using Butcher.Game.Actors;
using Butcher.Game.Components;
using Butcher.Game.Level;
using Butcher.Game.Objects;
using Butcher.Game.Particles;
using Butcher.Game.PickUps;
using Butcher.Game.UI.Menu;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Butcher.Tests {
	// The jobs of a level, played in gate1 as the game starts it, with the prefabs the start registers.
	public class GameplayTests : EngineTest {
		/// <summary>
		/// Set by PlayGate1 and read inside wait conditions. As a Unity object it compares equal to
		/// null once it is destroyed, so several checks also accept a null player as hurt.
		/// </summary>
		PlatformerActor player;

		// A new game from the main menu at that difficulty, in gate1.
		void PlayGate1(string difficulty = "HARDER") {
			// 900 frames let the start scene reach the main menu before NewGame clicks through it;
			// the player is read only after the state is GAME.
			Start.Scene.Build();
			Frames(900);
			NewGame(difficulty);
			Assert.Equal(GameState.GAME, GameManager.Instance.State);
			player = ScriptEnvironment.CurrentLevel.player;
		}

		static Spawn SpawnAt(string name, float x, float y) {
			Spawner spawner = LevelManager.Instance.AddNewSpawner();
			// The name is lower-cased here, unlike in Unspawned below, which keeps the name as
			// given so the autoMount patterns can match it.
			spawner.name = name.ToLower();
			spawner.Prefab = Resources.Load<Spawn>("Prefabs/Spawns/" + name);
			spawner.transform.position = new Vector3(x, y, 0);
			return spawner.SpawnNow();
		}

		// Lets frames pass until it is so, at most that many; true when it was seen so.
		static bool FramesUntil(Func<bool> seen, int most) {
			// The condition is checked before each frame and once more at the end, so no more than
			// most frames pass, and a condition first met after the last frame still counts.
			for (int i = 0; i < most && !seen(); i++) Frames(1);
			return seen();
		}

		// Puts the actor on the floor at x, as if it had walked there.
		static void MoveTo(PlatformerActor actor, float x) {
			// -480 is the floor height where the player starts in gate1, as the walking test
			// asserts.
			actor.transform.position = new Vector3(x, -480, 0);
			actor.GetComponent<Platformer>().ResetPhysics();
		}

		[Fact]
		public void ThePlayerStandsOnTheFloorAndWalksWithItsKeys() {
			PlayGate1();
			Vector3 start = player.transform.position;
			Assert.Equal(-480f, start.y);
			Input.SetKey(KeyCode.D, true);
			Frames(60);
			Input.SetKey(KeyCode.D, false);
			// Sixty frames of D must carry the player more than 32 units right while he stays on
			// the floor.
			Assert.True(player.transform.position.x > start.x + 32);
			Assert.Equal(-480f, player.transform.position.y);
		}

		[Fact]
		public void AWeaponFiredByItsOwnerSendsOutItsProjectileAndCountsAmmo() {
			PlayGate1();
			player.GiveWeapon(WeaponName.PISTOL);
			player.SwitchToWeapon(WeaponManager.GetWeaponRank(WeaponName.PISTOL));
			Frames(10);
			int ammo = player.inventory[InventoryItem.RIFLE_ROUND];
			Input.SetKey(KeyCode.Mouse0, true);
			Frames(3);
			Input.SetKey(KeyCode.Mouse0, false);
			// At least one pooled Bullet is active, and the pistol's shots use up RIFLE_ROUND
			// ammo.
			Assert.Contains(Object.FindObjectsOfType<Bullet>(), b => b.gameObject.activeInHierarchy);
			Assert.True(player.inventory[InventoryItem.RIFLE_ROUND] < ammo);
		}

		// A railgun shot with no owner is the world's: it hurts the actors hostile to the world in its way.
		[Fact]
		public void ARailgunShotWithNoOwnerHurtsTheGuardInItsWay() {
			PlayGate1();
			Vector3 at = player.transform.position;
			PlatformerActor guard = SpawnAt("Guard", at.x + 60, at.y + 8).GetComponent<PlatformerActor>();
			Frames(2);
			RailgunBullet shot = ObjectPool.Next(Start.ItemPrefabs.RailgunBullet());
			// The shot starts 30 units left of the guard's centre, heading right, with no owner
			// and 50 of hurt. After Done gets the shot, two frames must be enough for it to hurt
			// the guard.
			shot.transform.position = guard.CenterPosition - new Vector3(30, 0, 0);
			shot.direction = Vector2.right;
			shot.owner = null;
			shot.hurtAmount = 50;
			ObjectPool.Done(shot);
			Frames(2);
			Assert.False(guard.IsMaxHealth);
		}

		[Fact]
		public void ASwitchsSignalOpensTheDoorItIsConnectedTo() {
			PlayGate1();
			Vector3 at = player.transform.position;
			Switch lever = SpawnAt("Switch", at.x, at.y).GetComponent<Switch>();
			Door door = SpawnAt("Door", at.x + 56, at.y + 12).GetComponent<Door>();
			lever.ConnectTo(door);
			float closed = door.transform.position.y;
			Frames(10);
			// The switch stands where the player is, so Space tapped there flips it, and the
			// connected door must then rise more than 16 units within 60 frames.
			Tap(KeyCode.Space);
			Frames(60);
			Assert.Equal(CircuitSignal.ON, lever.State);
			Assert.True(door.transform.position.y > closed + 16);
		}

		[Fact]
		public void ADelayedSignalReachesTheGateItFeedsOnlyAfterItsDelay() {
			Start.Scene.Build();
			Frames(1);
			CircuitElement and = CircuitFlow.AND();
			CircuitElement delay = CircuitFlow.DELAY(and, 1f);
			CircuitElement not = CircuitFlow.NOT(and);
			delay.UpdateSignal(CircuitSignal.ON);
			not.UpdateSignal(CircuitSignal.OFF);
			// The AND stays OFF until the DELAY passes its ON on, and the NOT, fed OFF, is the
			// other input. After 70 frames, taken as longer than the 1 s delay, the AND is ON.
			Assert.Equal(CircuitSignal.OFF, and.State);
			Frames(70);
			Assert.Equal(CircuitSignal.ON, and.State);
		}

		[Fact]
		public void PickUpsTakenByThePlayerChangeItsInventory() {
			PlayGate1();
			Vector3 at = player.transform.position;
			int ammo = player.inventory[InventoryItem.RIFLE_ROUND];
			SpawnAt("AmmoPickUp", at.x, at.y);
			SpawnAt("ItemPickUp", at.x, at.y);
			// Both pickups lie on the player, so ten frames are enough for him to take them: more
			// rifle rounds and one blue key.
			Frames(10);
			Assert.True(player.inventory[InventoryItem.RIFLE_ROUND] > ammo);
			Assert.Equal(1, player.inventory[InventoryItem.BLUE_KEY]);
		}

		// Armor pickups that may not pass 100 stop there: 10, then 50 and 50 make 100 (the HUD's second number).
		[Fact]
		public void ArmorPickUpsThatMayNotPass100StopThere() {
			PlayGate1();
			Vector3 at = player.transform.position;
			foreach (ValuePickUp.ValueAmount bonus in new[] { ValuePickUp.ValueAmount.LOW, ValuePickUp.ValueAmount.LARGE, ValuePickUp.ValueAmount.LARGE }) {
				// Each pickup's size is set right after it spawns, before the frames that let the
				// player take it.
				SpawnAt("ArmorPickUp", at.x, at.y).GetComponent<ValuePickUp>().Bonus = bonus;
				Frames(10);
			}
			Assert.Contains("text: 100\ntext: 100\n", Device.Print());
		}

		[Fact]
		public void AKilledGuardsKeyLiesByItsCorpseUntilThePlayerTakesIt() {
			PlayGate1();
			Vector3 at = player.transform.position;
			PlatformerActor guard = SpawnAt("GuardWithKey", at.x + 40, at.y).GetComponent<PlatformerActor>();
			Frames(2);
			// 150 of hurt kills the guard. Sixty frames later exactly one corpse and one key
			// pickup lie there, and walking right for 60 frames takes the key.
			guard.HurtMessage(150, guard.CenterPosition, Vector2.right);
			Frames(60);
			Assert.Single(Object.FindObjectsOfType<Corpse>());
			Assert.Single(Object.FindObjectsOfType<ItemPickUp>());
			Input.SetKey(KeyCode.D, true);
			Frames(60);
			Input.SetKey(KeyCode.D, false);
			Assert.Empty(Object.FindObjectsOfType<ItemPickUp>());
			Assert.Equal(1, player.inventory[InventoryItem.BLUE_KEY]);
		}

		[Fact]
		public void APoliceCarRestsOnTheFloor() {
			PlayGate1();
			Vector3 at = player.transform.position;
			Spawn car = SpawnAt("PoliceCar", at.x + 40, at.y);
			Frames(120);
			// The car, spawned at floor height, may end up at most 0.01 below it after 120 frames,
			// and never above it.
			Assert.InRange(car.transform.position.y, at.y - 0.01f, at.y);
		}

		[Theory]
		[InlineData("Guard")]
		[InlineData("ShieldGuard")]
		public void AGuardSeesThePlayerAndShootsIt(string name) {
			PlayGate1();
			Vector3 at = player.transform.position;
			PlatformerActor guard = SpawnAt(name, at.x + 60, at.y + 8).GetComponent<PlatformerActor>();
			// 600 frames give either guard time to draw its weapon and hurt the player.
			Frames(600);
			Assert.NotNull(guard.weapon);
			Assert.False(player.IsMaxHealth);
		}

		[Theory]
		[InlineData("Saw")]
		[InlineData("FlameTrap")]
		[InlineData("Lava")]
		public void ATrapHurtsThePlayerInIt(string trap) {
			PlayGate1();
			Vector3 at = player.transform.position;
			// The flame trap goes 1 unit above the floor and the others 6 units. Only the flame
			// trap is sent an ON signal. A null player passes, since the trap may kill him.
			Spawn spawn = SpawnAt(trap, at.x, trap == "FlameTrap" ? at.y + 1 : at.y + 6);
			Frames(2);
			if (trap == "FlameTrap") spawn.GetComponent<FlameTrap>().UpdateSignal(CircuitSignal.ON);
			Frames(120);
			Assert.True(player == null || !player.IsMaxHealth);
		}

		[Fact]
		public void EscapePausesTheGameWithTheMenuAndResumeGoesOn() {
			PlayGate1();
			Tap(KeyCode.Escape);
			Assert.True(GameManager.IsPaused);
			string menu = Device.Print();
			Assert.Contains("RESUME", menu);
			// RESUME without NEW GAME shows that the pause menu is up and not the main menu.
			Assert.DoesNotContain("NEW GAME", menu);
			Input.Click("RESUME");
			Frames(2);
			Assert.False(GameManager.IsPaused);
		}

		[Fact]
		public void TheHudShowsThePlayersHealthAsItIsHurt() {
			PlayGate1();
			Assert.Contains("text: 100\n", Device.Print());
			player.HurtMessage(30, player.CenterPosition, Vector2.up);
			Frames(5);
			// Health shows as three digits: 100, then 070 after 30 of hurt.
			Assert.Contains("text: 070\n", Device.Print());
		}

		[Fact]
		public void Gate1sExitLeadsThroughTheIntermissionsStatsAndBrowserToGate2() {
			PlayGate1();
			Input.SetKey(KeyCode.D, true);
			Frames(60);
			MoveTo(player, 960);
			// With D still held, the player is moved to x 960, which this test uses as gate1's
			// exit. Then come the stats with the one secret found and the browser showing Gate 2,
			// where gate1's button shows its first skull only. Last, gate2 loads and gate1 is
			// saved as completed.
			Assert.True(FramesUntil(() => Device.Print().Contains("text: SECRETS\ntext: 1/1\n"), 600));
			Input.SetKey(KeyCode.D, false);
			Assert.True(FramesUntil(() => Device.Print().Contains("text: Gate 2"), 600));
			LevelButton gate1 = Object.FindObjectsOfType<LevelButton>().First(button => button.levelName == "gate1");
			Assert.True(gate1.transform.Find("Skulls/SkullBg0/Skull").gameObject.activeInHierarchy);
			Assert.False(gate1.transform.Find("Skulls/SkullBg1").gameObject.activeSelf);
			Assert.True(FramesUntil(() => LevelIO.LevelName == "gate2", 600));
			Assert.Equal(GameState.GAME, GameManager.Instance.State);
			Assert.True(SaveGame.saveData.GetLevelStats("gate1").completed);
		}

		[Fact]
		public void Gate2sEndRunsTheOutroCreditsAndKeysReturnToTheMainMenu() {
			Start.Scene.Build();
			Frames(900);
			// gate2 is started straight from the main menu, with no new-game clicks.
			GameManager.Instance.StartGame("gate2", 0);
			Assert.True(FramesUntil(() => LevelIO.LevelName == "gate2", 600));
			Frames(10);
			MoveTo(ScriptEnvironment.CurrentLevel.player, 880);
			Input.SetKey(KeyCode.D, true);
			// From x 880, walking right must reach gate2's end and the OUTRO state within 120
			// frames. Two Return taps then pass the outro and the credits back to the main menu.
			Assert.True(FramesUntil(() => GameManager.Instance.State == GameState.OUTRO, 120));
			Input.SetKey(KeyCode.D, false);
			Frames(30);
			Tap(KeyCode.Return);
			Frames(30);
			Tap(KeyCode.Return);
			Frames(60);
			Assert.Equal(GameState.MAIN_MENU, GameManager.Instance.State);
			Assert.Contains("text: > NEW GAME", Device.Print());
		}

		[Fact]
		public void TheDifficultyChosenForANewGameIsPlayedAndSaved() {
			PlayGate1("HARD");
			Assert.Equal(Difficulty.HARD, SaveGame.saveData.storyDifficulty);
			Host.Quit();
			SaveGame.saveData = new XMLSaveData();
			// Host.Quit and a fresh XMLSaveData make Load read the difficulty back from the saved
			// data rather than from memory.
			SaveGame.Load();
			Assert.Equal(Difficulty.HARD, SaveGame.saveData.storyDifficulty);
		}

		[Fact]
		public void AfterADeathThePlayerRestartsAtTheCheckpointHeReached() {
			PlayGate1("HARD");
			Vector3 start = player.transform.position;
			Spawner checkpoint = LevelManager.Instance.AddNewSpawner();
			checkpoint.Prefab = Resources.Load<Spawn>("Prefabs/Spawns/Checkpoint");
			checkpoint.transform.position = start + new Vector3(48, 0, 0);
			checkpoint.Static = true;
			// RightBracket is the key this test uses for a death, and 180 frames cover the
			// restart. Before he passes the checkpoint the player restarts at his start; after
			// walking right past it, he restarts at its x, 48 units on.
			Tap(KeyCode.RightBracket);
			Frames(180);
			Assert.Equal(start, ScriptEnvironment.CurrentLevel.player.transform.position);
			Input.SetKey(KeyCode.D, true);
			Frames(60);
			Input.SetKey(KeyCode.D, false);
			Tap(KeyCode.RightBracket);
			Frames(180);
			Assert.Equal(start.x + 48, ScriptEnvironment.CurrentLevel.player.transform.position.x);
		}

		[Fact]
		public void AFullJumpLandsUnhurtAndALongFallHurts() {
			PlayGate1();
			Input.SetKey(KeyCode.W, true);
			// W held for 20 frames makes a full jump that lands unhurt. Dropped from 200 units
			// above the floor, the player is hurt by the fall.
			Frames(20);
			Input.SetKey(KeyCode.W, false);
			Frames(120);
			Assert.True(player.IsMaxHealth);
			player.transform.position += Vector3.up * 200;
			player.ResetPhysics();
			Frames(200);
			Assert.False(player.IsMaxHealth);
		}

		[Fact]
		public void TheHudShowsTheKeyAndTheWeaponHeldAndTheBossHealth() {
			PlayGate1();
			Vector3 at = player.transform.position;
			// The HUD starts with CHAINSAW. After the key pickup and the shotgun, 300 frames later
			// it shows Blue Keycard, with SHOTGUN in place of CHAINSAW.
			Assert.Contains("text: CHAINSAW\n", Device.Print());
			SpawnAt("ItemPickUp", at.x, at.y);
			player.GiveWeapon(WeaponName.SHOTGUN);
			player.SwitchToWeapon(WeaponManager.GetWeaponRank(WeaponName.SHOTGUN));
			Frames(300);
			string screen = Device.Print();
			Assert.Contains("Blue Keycard", screen);
			Assert.Contains("text: SHOTGUN\n", screen);
			Assert.DoesNotContain("text: CHAINSAW\n", screen);
			Spawn boss = SpawnAt("Boss1", at.x + 80, at.y + 48);
			boss.GetComponent<CircuitElement>().UpdateSignal(CircuitSignal.ON);
			Frames(2);
			boss.SendMessage("DestroyMessage", new DestructionData { hurt = 25000f, point = boss.transform.position });
			Frames(1);
			// Boss1 is started with an ON signal, and after 25000 of hurt the HUD reads 050.
			Assert.Contains("text: 050\n", Device.Print());
		}

		[Fact]
		public void DebugInfoTurnedOnInTheSettingsShowsInPlay() {
			Start.Scene.Build();
			Frames(900);
			Input.Click("SETTINGS");
			Frames(2);
			// DEBUG INFO is toggled in the settings before the new game, and the screen text in
			// play then holds LIVE.
			Input.Click("DEBUG INFO");
			Frames(2);
			Input.Click("BACK");
			Frames(2);
			NewGame("HARDER");
			Assert.Equal(GameState.GAME, GameManager.Instance.State);
			Assert.Contains("text: LIVE\n", Device.Print());
		}

		[Fact]
		public void ASpawnerSpawnsAfterItsDelayWithItsEffect() {
			PlayGate1();
			Spawner spawner = LevelManager.Instance.AddNewSpawner();
			spawner.Prefab = Resources.Load<Spawn>("Prefabs/Spawns/Guard");
			spawner.transform.position = player.transform.position + new Vector3(60, 8, 0);
			// Spawn, unlike SpawnNow, returns the guard inactive. At 20 frames it is still off and
			// Spark particles are alive; at 40 frames it is active, so the delay falls between the
			// two.
			Spawn guard = spawner.Spawn();
			Frames(20);
			Assert.False(guard.gameObject.activeSelf);
			Assert.True(SharedParticleSystem.GetParticleSystem("Spark").system.GetParticles(new ParticleSystem.Particle[100]) > 0);
			Frames(20);
			Assert.True(guard.gameObject.activeSelf);
		}

		[Fact]
		public void ACorpseHangsOnAHook() {
			PlayGate1();
			Vector3 at = player.transform.position;
			SpawnAt("Hook", at.x + 40, at.y + 24);
			PlatformerActor worker = SpawnAt("Worker", at.x + 40, at.y + 8).GetComponent<PlatformerActor>();
			Frames(2);
			// The hook hangs 16 units above the worker, and once he is killed with an upward push,
			// his corpse must be hooked within ten frames.
			worker.KillMessage(Vector2.up);
			Frames(10);
			Assert.True(worker.spawnedCorpse.isHooked);
		}

		[Fact]
		public void ACrateStandsUntilItIsShot() {
			PlayGate1();
			Vector3 at = player.transform.position;
			Destructible crate = SpawnAt("Destructible", at.x + 40, at.y + 4).GetComponent<Destructible>();
			Frames(60);
			Input.SetKey(KeyCode.D, true);
			Frames(60);
			Input.SetKey(KeyCode.D, false);
			// The crate does not block the walk: the player ends more than 8 units past it, and
			// the crate still stands.
			Assert.True(player.transform.position.x > crate.transform.position.x + 8);
			Assert.True(crate.gameObject.activeSelf);
			player.GiveWeapon(WeaponName.PISTOL);
			player.SwitchToWeapon(WeaponManager.GetWeaponRank(WeaponName.PISTOL));
			// The player is now right of the crate, so the mouse at x 0 aims back at it. Up to 40
			// taps are made, stopping once the destroyed crate compares equal to null.
			Input.MoveMouse(0, 360);
			for (int i = 0; i < 40 && crate != null; i++) Tap(KeyCode.Mouse0);
			Assert.True(crate == null);
		}

		[Fact]
		public void ASawMechWarriorHoldsItsSawOnTheSideItFacesAndCutsThePlayer() {
			PlayGate1();
			Vector3 at = player.transform.position;
			PlatformerActor mech = SpawnAt("SawMechWarrior", at.x + 40, at.y + 8).GetComponent<PlatformerActor>();
			Transform arm = mech.transform.Find("SawArm");
			Frames(60);
			Assert.Equal(CharacterDirection.LEFT, mech.Direction);
			// Facing the player on its left, the mech holds its arm at a negative local x, and
			// still does one frame later.
			Assert.True(arm.localPosition.x < 0);
			Frames(1);
			Assert.True(arm.localPosition.x < 0);
			Frames(300);
			Assert.True(player == null || !player.IsMaxHealth);
		}

		// The foreground's pixels of a region, in level pixels from its left and bottom.
		static Color32[,] Pixels(LevelLayer layer, int left, int bottom) {
			// Indexed as [x, y] from the region's left and bottom; the region is 256 wide and 128
			// high.
			var pixels = new Color32[256, 128];
			for (int x = 0; x < 256; x++) {
				for (int y = 0; y < 128; y++) pixels[x, y] = layer.GetPixelLierally(left + x, bottom + y);
			}
			return pixels;
		}

		// Blood stains colour the level's pixels but leave clear ones clear; a gib lying still draws its sprite there too.
		[Fact]
		public void GibsThatComeToRestAreDrawnIntoTheLevelWhereTheyLie() {
			PlayGate1();
			Vector3 at = player.transform.position;
			LevelLayer layer = LevelManager.Instance.Foreground;
			// bottom turns a world y into a layer row by adding the layer's height. With the
			// player at y -480 and a height of 1024, bottom is 512, 32 rows under his feet.
			int left = (int)at.x - 64, bottom = (int)at.y + layer.TotalHeight - 32;
			Color32[,] before = Pixels(layer, left, bottom);
			PlatformerActor guard = SpawnAt("Guard", at.x + 60, at.y + 8).GetComponent<PlatformerActor>();
			Frames(2);
			guard.HurtMessage(1000, guard.CenterPosition, Vector2.up);
			Frames(1);
			// Only gibs active right after the kill are kept; inactive ones are left out.
			PersistentShit[] gibs = Object.FindObjectsOfType<PersistentShit>().Where(gib => gib.gameObject.activeInHierarchy).ToArray();
			Assert.NotEmpty(gibs);
			// A gib that comes to rest turns inactive, so the wait ends when every kept gib has.
			Assert.True(FramesUntil(() => gibs.All(gib => !gib.gameObject.activeSelf), 600));
			Color32[,] after = Pixels(layer, left, bottom);
			Assert.Contains(gibs, gib => {
				// Each gib's rounded final position becomes region coordinates as above. A pixel
				// within 2 each way of it, clipped to the region, that was clear before and is not
				// after shows the gib was drawn in.
				int lx = Mathf.RoundToInt(gib.unityPhysical.RealPosition.x) - left, ly = Mathf.RoundToInt(gib.unityPhysical.RealPosition.y) + layer.TotalHeight - bottom;
				for (int x = Math.Max(lx - 2, 0); x <= lx + 2 && x < 256; x++) {
					for (int y = Math.Max(ly - 2, 0); y <= ly + 2 && y < 128; y++) {
						if (before[x, y].a == 0 && after[x, y].a > 0) return true;
					}
				}
				return false;
			});
		}

		// A gib that brushes a door's side as it falls, then lies still on the floor, is drawn into the level there, not on the door.
		[Fact]
		public void AGibThatLeftADoorIsDrawnIntoTheLevelWhereItLies() {
			PlayGate1();
			Vector3 at = player.transform.position;
			SpawnAt("Door", at.x + 40, at.y + 40);
			Frames(2);
			LevelLayer layer = LevelManager.Instance.Foreground;
			int left = (int)at.x - 64, bottom = (int)at.y + layer.TotalHeight - 32;
			Color32[,] before = Pixels(layer, left, bottom);
			PersistentShit gib = ObjectPool.Next(Start.ItemPrefabs.Gib());
			// The gib starts 4 units right of the door's spawn point and 20 above it, with no
			// speed.
			gib.unityPhysical.RealPosition = new Vector2(at.x + 44, at.y + 60);
			gib.unityPhysical.Velocity = Vector2.zero;
			ObjectPool.Done(gib);
			Assert.True(FramesUntil(() => !gib.gameObject.activeSelf, 600));
			Color32[,] after = Pixels(layer, left, bottom);
			int lx = Mathf.RoundToInt(gib.unityPhysical.RealPosition.x) - left, ly = Mathf.RoundToInt(gib.unityPhysical.RealPosition.y) + layer.TotalHeight - bottom;
			// The exact pixel under the gib's rounded resting point must go from clear to
			// coloured. The index is not clipped, so the gib must come to rest inside the region.
			Assert.True(before[lx, ly].a == 0 && after[lx, ly].a > 0);
		}

		[Fact]
		public void AVultureHurtByThePlayerAndItsFlockAttackHim() {
			PlayGate1();
			Vector3 at = player.transform.position;
			SpawnAt("Vulture", at.x + 60, at.y + 16);
			SpawnAt("Vulture", at.x + 70, at.y + 24);
			player.GiveWeapon(WeaponName.SHOTGUN);
			player.SwitchToWeapon(WeaponManager.GetWeaponRank(WeaponName.SHOTGUN));
			Frames(60);
			// The mouse at x 1280 aims right at the vultures. Each shot is followed by 30 frames,
			// and then the flock has up to 600 frames to hurt the player.
			Input.MoveMouse(1280, 360);
			for (int i = 0; i < 10; i++) {
				Tap(KeyCode.Mouse0);
				Frames(30);
			}
			Assert.True(FramesUntil(() => player == null || !player.IsMaxHealth, 600));
		}

		// Held up on a gamepad's stick, the player jumps once, not again and again while it is held.
		[Fact]
		public void AJumpHeldOnTheGamepadJumpsOnce() {
			Start.Scene.Build();
			Frames(900);
			// gamepadMode is set before the new game and turned back off in finally, even when an
			// assertion fails.
			Config.gamepadMode.Value = true;
			try {
				NewGame("HARDER");
				player = ScriptEnvironment.CurrentLevel.player;
				Input.SetAxis("j1_y", -1f);
				int jumps = 0;
				for (int i = 0; i < 180; i++) {
					float y = player.transform.position.y;
					Frames(1);
					// A jump is counted in any frame that starts on the floor at -480 and ends
					// higher; with up held for 180 frames, only one may start.
					if (y == -480f && player.transform.position.y > y) jumps++;
				}
				Assert.Equal(1, jumps);
			} finally {
				Config.gamepadMode.Value = false;
			}
		}

		/// <summary>
		/// Sets up a spawner without spawning from it.
		/// </summary>
		static Spawner Unspawned(string name, string prefab, float x, float y) {
			Spawner spawner = LevelManager.Instance.AddNewSpawner();
			spawner.name = name;
			spawner.Prefab = Resources.Load<Spawn>("Prefabs/Spawns/" + prefab);
			spawner.transform.position = new Vector3(x, y, 0);
			return spawner;
		}

		// A police car mounts the actors it names, past a named crate, and its driver fires only with no wall in the way.
		[Fact]
		public void APoliceCarMountsItsDriverWhoShootsThePlayerInClearSight() {
			PlayGate1();
			Vector3 at = player.transform.position;
			Unspawned("crate", "Destructible", at.x + 260, at.y + 4);
			Unspawned("driver", "Guard", at.x + 200, at.y + 8);
			Spawn car = SpawnAt("PoliceCar", at.x + 100, at.y);
			// The autoMount list holds two patterns split by a semicolon, one for each spawner
			// name. Within 10 frames the car has a driver, who must then hurt the player.
			car.GetComponent<Vehicle>().autoMount = "^crate$;^driver$";
			Frames(10);
			Assert.NotNull(car.GetComponent<Vehicle>().DriverActor);
			Assert.True(FramesUntil(() => player == null || !player.IsMaxHealth, 600));
		}

		// Ammo the player cannot carry lies where it is, also when he dies on it.
		[Fact]
		public void AmmoThePlayerCannotCarryStaysWhenHeDiesOnIt() {
			PlayGate1();
			Vector3 at = player.transform.position;
			player.inventory[InventoryItem.RIFLE_ROUND] = player.inventory.GetMax(InventoryItem.RIFLE_ROUND);
			AmmoPickUp ammo = SpawnAt("AmmoPickUp", at.x, at.y).GetComponent<AmmoPickUp>();
			Frames(10);
			player.HurtMessage(150, player.CenterPosition, Vector2.up);
			Frames(10);
			// Rifle rounds are filled to the maximum before the pickup appears on the player.
			// After 150 of hurt kills him, the pickup must still exist.
			Assert.True(ammo != null);
		}

		// A work schedule's jump and jump off move the worker as such, not as a walk; a walk stops when he panics, and he forgets
		// the victim he fled from once it is out of his senses.
		[Fact]
		public void AWorkersScheduleJumpsAndWalksUntilHePanicsAndHeForgetsHisVictimAway() {
			PlayGate1();
			MoveTo(player, 500);
			Frames(30);
			var worker = SpawnAt("Worker", 668, -472).GetComponent<Butcher.Game.AI.WorkerController>();
			Frames(30);
			// The jump target lies 40 units right, yet after 20 frames x is still 668 while y has
			// risen.
			worker.JumpCoroutine(worker.transform.position + Vector3.right * 40);
			Frames(20);
			Assert.Equal(668f, worker.transform.position.x);
			Assert.True(worker.transform.position.y > -472);
			Frames(120);
			worker.JumpOffCoroutine(worker.transform.position + Vector3.right * 40);
			Frames(2);
			Assert.Equal(668f, worker.transform.position.x);
			// Two frames after the jump-off starts, x is unchanged and the worker's feed has
			// jumpOff set.
			Assert.True(worker.feed.jumpOff);
			worker = SpawnAt("Worker", 668, -472).GetComponent<Butcher.Game.AI.WorkerController>();
			Frames(30);
			worker.WalkToPosition(new Vector3(400, -480, 0));
			// The second worker walks toward x 400, past the player at 500, and must panic within
			// 300 frames.
			Assert.True(FramesUntil(() => worker.isPanicked, 300));
			float x = worker.transform.position.x;
			MoveTo(player, 64);
			Frames(30);
			// With the player moved to x 64, the worker moves right, away from him, and must lose
			// his victim within 180 frames.
			Assert.True(worker.transform.position.x > x);
			Assert.True(FramesUntil(() => worker.GetComponent<Butcher.Game.AI.AIUtils>().currentVictim == null, 180));
		}

		// The boss hurt by a phase's worth while it still glides in goes on with the next phase only.
		[Fact]
		public void TheBossHurtOutOfItsFirstPhaseEarlyDoesNotStartItsChase() {
			PlayGate1();
			Vector3 at = player.transform.position;
			Spawn boss = SpawnAt("Boss1", at.x + 80, at.y + 48);
			bool phase1Chase = false;
			// The listener is added before the boss starts, so any phase1_chase event is heard.
			boss.GetComponent<Butcher.Core.EventObject>().On("phase1_chase", (sender, data) => phase1Chase = true);
			Frames(2);
			boss.GetComponent<CircuitElement>().UpdateSignal(CircuitSignal.ON);
			Frames(2);
			// 20000 of hurt lands two frames after the start signal, while the boss still glides
			// in, and 240 frames must then pass without the chase event.
			boss.SendMessage("DestroyMessage", new DestructionData { hurt = 20000f, point = boss.transform.position });
			Frames(240);
			Assert.False(phase1Chase);
		}

		// A ninja made without notice screams still charges at the victim it senses.
		[Fact]
		public void ANinjaWithoutNoticeScreamsChargesAtItsVictim() {
			PlayGate1();
			MoveTo(player, 500);
			Frames(30);
			Spawn ninja = SpawnAt("Melee", 600, -472);
			typeof(Butcher.Game.AI.MeleeController).GetField("noticeScreams", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.SetValue(ninja.GetComponent<Butcher.Game.AI.MeleeController>(), null);
			Assert.True(FramesUntil(() => ninja.GetComponent<Butcher.Game.AI.MeleeChargeAttack>().IsAttacking(), 300));
		}

		// A mech keeps its distance: too near its victim, it backs off.
		[Fact]
		public void AMechBacksOffFromItsVictim() {
			PlayGate1();
			MoveTo(player, 500);
			Frames(30);
			PlatformerActor mech = SpawnAt("MechWarrior", 476, -472).GetComponent<PlatformerActor>();
			Frames(60);
			// Spawned 24 units left of the player, the mech must be below x 468 after 60 frames,
			// at least 8 units further away.
			Assert.True(mech.transform.position.x < 468);
		}
	}
}
