using System;
using Butcher.Game.Components;
using Butcher.Game.Cutscenes;
using Butcher.Game.Objects;
using Butcher.Game.UI;
using Butcher.Game.UI.HUDElements;
using Butcher.Game.UI.Menu;
using UnityEngine;
using UnityEngine.UI;
using UnityShared.Menu;
using UnityShared.Sound;
using static Start.Scene;

namespace Start {
	// The prefabs the scene names and the code instantiates or loads from Resources, each in its plainest working form:
	// a GameObject with the game's own components and the children the code looks up. Art is a blank placeholder.
	public static class Prefabs {
		// The weapons by their HUD index (WeaponManager.GetWeaponHUDIndex).
		static readonly string[] hudWeapons = { "CHAINSAW", "SHOTGUN", "ASSAULT RIFLE", "FLAMETHROWER", "GRENADE LAUNCHER", "RAILGUN" };
		// The level textures' sprites, 8 px apart from the left, by the name prefixes the code looks for (blood stains, the texture panel's groups).
		internal static readonly string[] levelTextureSprites = { "BloodStain0", "BloodStain1", "textures0", "stairs0", "city0", "decals0", "outdoor0", "lamps0", "door_and_windows0", "outline0", "key_area0" };

		public static void Register() {
			Host.RegisterResource("GUI/Minimal", new GUISkin());
			// The level textures: a blank placeholder, opaque, as the editor's brushes skip clear pixels.
			Texture2D levelTextures = new Texture2D(256, 256);
			var opaque = new Color32[256 * 256];
			for (int i = 0; i < opaque.Length; i++) opaque[i] = Color.white;
			levelTextures.SetPixels32(opaque);
			Host.RegisterResource("Textures/LevelTextures", levelTextures);
			for (int i = 0; i < levelTextureSprites.Length; i++) {
				Sprite sprite = Sprite.Create(levelTextures, new Rect(i * 8, 0, 8, 8), new Vector2(0.5f, 0.5f), 1f);
				sprite.name = levelTextureSprites[i];
				Host.RegisterResource("Textures/LevelTextures/" + sprite.name, sprite);
			}
			SpawnPrefabs.Register();
			ItemPrefabs.Register();
		}

		public static HUD Hud() {
			GameObject hud = Prefab("HUD", typeof(HUD));
			HUD component = hud.GetComponent<HUD>();
			component.hudName = "player1";
			component.entries = new[] {
				HudText(hud, "health"), HudText(hud, "armor"), HudText(hud, "ammo"),
				HudList(hud, "ammo_list", typeof(HUDList), (int)InventoryItem.CHAINSAW_BLOOD + 1,
					(list, i) => Child(list, ((InventoryItem)i).ToString(), typeof(Text), typeof(HUDTextValue)).GetComponent<HUDValue>()),
				HudList(hud, "item", typeof(HUDList), (int)InventoryItem.VIOLET_KEY + 1,
					(list, i) => i < (int)InventoryItem.BLUE_KEY ? null : Shown(list, Inventory.ItemToDisplayString((InventoryItem)i), typeof(Text))),
				HudList(hud, "wpn_avail", typeof(HUDList), hudWeapons.Length, (list, i) => Shown(list, hudWeapons[i], typeof(Image))),
				HudList(hud, "wpn_select", typeof(HUDEnableList), hudWeapons.Length, (list, i) => Shown(list, hudWeapons[i], typeof(Text)))
			};
			component.messageBox = Messages(hud, "Messages");
			component.largeMessageBox = Messages(hud, "LargeMessages");
			return component;
		}

		/// <summary>The boss's health bar (Boss1AI's HUD), shown from the boss's start.</summary>
		public static HUD BossHud() {
			GameObject hud = Prefab("BossHUD", typeof(HUD));
			HUD component = hud.GetComponent<HUD>();
			component.hudName = "boss";
			component.initEnabled = false;
			component.entries = new[] { HudText(hud, "health") };
			return component;
		}

		static HUDMessages Messages(GameObject hud, string name) {
			GameObject box = Child(hud, name, typeof(Text), typeof(HUDMessages));
			Set(box.GetComponent<HUDMessages>(), "messageContainer", box.GetComponent<Text>());
			return box.GetComponent<HUDMessages>();
		}

		static HUD.HUDEntry HudText(GameObject hud, string field) {
			return new HUD.HUDEntry { fieldName = field, values = new HUDValue[] { Child(hud, field, typeof(Text), typeof(HUDTextValue)).GetComponent<HUDValue>() } };
		}

		/// <summary>An entry whose list (HUDList, or HUDEnableList that shows one element at a time) passes each index's value to its element.</summary>
		static HUD.HUDEntry HudList(GameObject hud, string field, Type type, int count, Func<GameObject, int, HUDValue> element) {
			GameObject list = Child(hud, field, type);
			var values = new HUDValue[count];
			for (int i = 0; i < count; i++) values[i] = element(list, i);
			Set(list.GetComponent(type), "values", values);
			return new HUD.HUDEntry { fieldName = field, values = new[] { list.GetComponent<HUDValue>() } };
		}

		/// <summary>A caption (a text, or an icon) shown while its value is 1.</summary>
		static HUDValue Shown(GameObject list, string caption, Type graphic) {
			GameObject go = Child(list, caption, graphic, typeof(HUDEnableObject));
			if (graphic == typeof(Text)) go.GetComponent<Text>().text = caption;
			go.SetActive(false);
			return go.GetComponent<HUDValue>();
		}

		public static HideoutSlide HideoutSlide() {
			GameObject slide = Prefab("HideoutSlide", typeof(HideoutSlide));
			HideoutSlide component = slide.GetComponent<HideoutSlide>();
			Button name = MenuButton(slide, "HideoutName");
			Set(component, "hideoutNameButton", name);
			Set(component, "hideoutNameText", name.GetComponentInChildren<Text>());
			// The level buttons stand in a column below the hideout's name (HideoutSlide places them from the container down).
			GameObject buttons = Child(slide, "Buttons", typeof(RectTransform));
			buttons.transform.localPosition = new Vector3(0, -34, 0);
			Set(component, "buttonContainer", buttons.transform);
			Set(component, "inactiveLevel", Child(slide, "InactiveLevel", typeof(Image)));
			Set(component, "levelButtonPrefab", LevelButton());
			slide.SetActive(false);
			return component;
		}

		static LevelButton LevelButton() {
			GameObject button = Prefab("LevelButton", typeof(Image), typeof(MenuEventTriggers), typeof(ExposedButton), typeof(LevelButton));
			LevelButton component = button.GetComponent<LevelButton>();
			// A serialized string field, which Unity keeps empty, not null, in the prefab (OnEnable looks its level up as the slide makes it).
			component.levelName = "";
			Set(component, "levelBackground", Child(button, "Background", typeof(Image)).GetComponent<Image>());
			Set(component, "caption", Child(button, "Caption", typeof(Text)).GetComponent<Text>());
			Set(component, "nextLevel", Child(button, "NextLevel"));
			Set(component, "frame", button.GetComponent<Image>());
			GameObject skulls = Child(button, "Skulls", typeof(RectTransform));
			Set(component, "skullContainer", skulls);
			Set(component, "skullRect", skulls.GetComponent<RectTransform>());
			var skullBgs = new Image[MaxSkulls];
			var skullIcons = new Image[MaxSkulls];
			for (int i = 0; i < MaxSkulls; i++) {
				skullBgs[i] = SkullImage(skulls, "SkullBg" + i);
				skullIcons[i] = SkullImage(skullBgs[i].gameObject, "Skull");
			}
			Set(component, "skullBgs", skullBgs);
			Set(component, "skullIcons", skullIcons);
			return component;
		}

		// The most secrets a level button shows: a skull's background for each secret, the skull on it for each one found.
		const int MaxSkulls = 5;

		static Image SkullImage(GameObject parent, string name) {
			Image image = Child(parent, name, typeof(Image)).GetComponent<Image>();
			image.sprite = SpawnPrefabs.Blank(8, 8);
			return image;
		}

		public static Light2D Light() {
			GameObject light = Prefab("Light", typeof(SpriteRenderer), typeof(Light2D));
			light.tag = "LevelLight";
			return light.GetComponent<Light2D>();
		}

		public static Cutscene Intro() {
			GameObject intro = Prefab("Intro", typeof(Cutscene), typeof(BloodTitle));
			BloodTitle title = intro.GetComponent<BloodTitle>();
			GameObject logo = Child(intro, "MelrilixLogo", typeof(Image));
			Set(title, "melrilixLogo", logo);
			Set(title, "melrilixLogoImage", logo.GetComponent<Image>());
			GameObject burning = Child(intro, "BurningTitle", typeof(MeshRenderer));
			Set(title, "burningTitlePart", burning);
			Set(title, "burningTitlePaletteAnimation", burning.GetComponent<Renderer>());
			GameObject blood = Child(intro, "BloodTitle", typeof(MeshRenderer));
			Set(title, "bloodTitlePart", blood);
			Set(title, "bloodCurtainPaletteAnimation", blood.GetComponent<Renderer>());
			GameObject moving = Child(intro, "MovingTitle");
			Set(title, "movingTitlePart", moving);
			Set(title, "movingButcherTitle", Child(moving, "ButcherTitle", typeof(Image)).GetComponent<Image>());
			Set(title, "lightningFlash", Child(intro, "LightningFlash", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>());
			Set(title, "rain", Child(intro, "Rain", typeof(FMODAudioSource)).GetComponent<FMODAudioSource>());
			Set(title, "thunder", Child(intro, "Thunder", typeof(FMODAudioSource)).GetComponent<FMODAudioSource>());
			Set(title, "flameParticles", Child(intro, "Flames", typeof(ParticleSystem)).GetComponent<ParticleSystem>());
			Set(title, "bodyPartsParticles", Child(intro, "BodyParts", typeof(ParticleSystem)).GetComponent<ParticleSystem>());
			return intro.GetComponent<Cutscene>();
		}

		public static Cutscene GameIntro() {
			return Prefab("GameIntro", typeof(Cutscene), typeof(GameIntro)).GetComponent<Cutscene>();
		}

		public static Cutscene Outro() {
			GameObject outro = Prefab("Outro", typeof(Cutscene), typeof(OutroCredits));
			Set(outro.GetComponent<OutroCredits>(), "part1", Child(outro, "Part1"));
			Set(outro.GetComponent<OutroCredits>(), "part2", Child(outro, "Part2"));
			return outro.GetComponent<Cutscene>();
		}

		public static Intermission Intermission() {
			GameObject go = Prefab("Intermission", typeof(Canvas), typeof(Cutscene), typeof(Intermission));
			Intermission intermission = go.GetComponent<Intermission>();
			Set(intermission, "statsSounds", Child(go, "StatsSounds", typeof(FMODAudioSource)).GetComponent<FMODAudioSource>());
			Set(intermission, "nextLevelSounds", Child(go, "NextLevelSounds", typeof(FMODAudioSource)).GetComponent<FMODAudioSource>());
			Set(intermission, "background", Child(go, "Background", typeof(RawImage)).GetComponent<RawImage>());
			intermission.levelCompleted = Child(go, "LevelCompleted", typeof(Text));
			intermission.levelCompleted.GetComponent<Text>().text = "LEVEL COMPLETED";
			intermission.kills = Stat(go, "Kills");
			intermission.time = Stat(go, "Time");
			intermission.gameTime = Stat(go, "GameTime");
			intermission.secrets = Stat(go, "Secrets");
			return intermission;
		}

		// A stat's row: its caption and its value; Intermission hides the row and shows it again in turn.
		static Text Stat(GameObject intermission, string name) {
			GameObject row = Child(intermission, name + "Row");
			Child(row, "Caption", typeof(Text)).GetComponent<Text>().text = name.ToUpperInvariant();
			return Child(row, name, typeof(Text)).GetComponent<Text>();
		}
	}
}
