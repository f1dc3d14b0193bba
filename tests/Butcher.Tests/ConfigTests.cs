/*
 * Tests the static Config settings: how they are saved to settings.json in the persistent data
 * path, loaded again, and reported when they change, and how the menu handlers step a setting and
 * show it. Every assignment goes through the setting and writes the file at once. Load feeds the
 * file's values through the same settings without writing. Config outlives a single test, so each
 * test starts and ends with every setting put back to its default, which leaves no file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Butcher.Game;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityShared.Input;
using UnityShared.IO;
using UnityShared.Menu;
using Xunit;

namespace Butcher.Tests {
	public class ConfigTests : EngineTest {
		readonly string settingsPath;

		/// <summary>
		/// xUnit makes a new instance for each test, so this reset runs before every test.
		/// </summary>
		public ConfigTests() {
			settingsPath = Path.Combine(Application.persistentDataPath, "settings.json");
			ResetToDefaults();
		}

		// Config is static: put every setting back to its default, as a fresh start of the game has them
		// (through the setting, so the file of this test's folder follows: all defaults, no file).
		static void ResetToDefaults() {
			// Only public static fields holding an ISetting pass the null check. Each one gets its
			// private defaultValue written back through BoxedValue, the same path a change takes.
			foreach (FieldInfo field in typeof(Config).GetFields(BindingFlags.Public | BindingFlags.Static)) {
				ISetting setting = field.GetValue(null) as ISetting;
				if (setting == null) continue;
				FieldInfo defaultValue = setting.GetType().GetField("defaultValue", BindingFlags.NonPublic | BindingFlags.Instance);
				setting.BoxedValue = defaultValue.GetValue(setting);
			}
		}

		/// <summary>
		/// Records the argument of each OnSettingsChanged message sent to its object.
		/// </summary>
		class SettingsListener : MonoBehaviour {
			public readonly List<object> heard = new List<object>();

			void OnSettingsChanged(object what) {
				heard.Add(what);
			}
		}

		[Fact]
		public void SettingsChangedThroughConfigAreSavedToSettingsJsonAndLoadedAgain() {
			SettingsListener listener = new GameObject("Listener").AddComponent<SettingsListener>();
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// a decimal comma where the player lives: the file is the same everywhere
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try {
				// Three settings are moved off their defaults; each assignment saves, so the file
				// can be read right away.
				Config.audioVolume.Value = 0.35f;
				Config.playerJump.Value = GameKeyCode.UpArrow;
				Config.windowed.Value = true;
				string saved = File.ReadAllText(settingsPath);
				Assert.Contains("0.35", saved);

				// The reset removes the file. Writing the saved text back and loading it restores
				// the three values, while untouched settings keep their defaults (music 0.7, walk
				// left A).
				ResetToDefaults();
				Assert.False(File.Exists(settingsPath));
				File.WriteAllText(settingsPath, saved);
				Config.Load();

				Assert.Equal(0.35f, Config.audioVolume.Value);
				Assert.Equal(GameKeyCode.UpArrow, Config.playerJump.Value);
				Assert.True(Config.windowed.Value);
				Assert.Equal(0.7f, Config.musicVolume.Value);
				Assert.Equal(GameKeyCode.A, Config.playerWalkLeft.Value);
				// each loaded value goes through its setting, whose change saves: not while loading
				Assert.Equal(saved, File.ReadAllText(settingsPath));
				// Across the assignments, the reset and the load, the listener hears exactly one
				// message, "all".
				Assert.Equal(new object[] { "all" }, listener.heard);
			} finally {
				// The culture belongs to the thread, so it is restored even when an assertion
				// fails.
				Thread.CurrentThread.CurrentCulture = culture;
				ResetToDefaults();
			}
		}

		[Fact]
		public void LoadKeepsTheDefaultsWhenTheFileIsMissingOrBroken() {
			// With no file, Load keeps the defaults and creates no file.
			Config.Load();
			Assert.Equal(1f, Config.audioVolume.Value);
			Assert.False(File.Exists(settingsPath));

			// An empty file, a cut-off object and an unknown key name each leave every setting at
			// its default (volume 1, jump W).
			foreach (string broken in new[] { "", "{\"audioVolume\": \"0.5\", ", "{\"playerJump\": \"NoSuchKey\"}" }) {
				File.WriteAllText(settingsPath, broken);
				Config.Load();
				Assert.Equal(1f, Config.audioVolume.Value);
				Assert.Equal(GameKeyCode.W, Config.playerJump.Value);
			}

			// after the failures a good file loads (the loader is not left busy); what it lacks keeps its value
			File.WriteAllText(settingsPath, "{\"musicVolume\": \"0.25\", \"noSuchSetting\": \"1\"}");
			Config.Load();
			Assert.Equal(0.25f, Config.musicVolume.Value);
			// A setting the file lacks keeps its value, and an unknown name is ignored.
			Assert.Equal(1f, Config.audioVolume.Value);
			ResetToDefaults();
		}

		[Fact]
		public void OnChangeHearsRealChangesAndOnlySettingsOffTheirDefaultAreWritten() {
			var heard = new List<object>();
			Action<object> listener = value => heard.Add(value);
			Config.musicVolume.onChange += listener;
			try {
				// Assigning the value already held (0.7, the default) is not a change: the
				// listener is not called and no file is written.
				Config.musicVolume.Value = 0.7f;
				Assert.Empty(heard);
				Assert.False(File.Exists(settingsPath));

				// A real change calls the listener with the new value, and the file holds only the
				// settings that are off their default.
				Config.musicVolume.Value = 0.4f;
				Assert.Equal(new object[] { 0.4f }, heard);
				string text = File.ReadAllText(settingsPath);
				Assert.Contains("musicVolume", text);
				Assert.DoesNotContain("audioVolume", text);

				// a loaded value is a change too: the menus showing it follow
				File.WriteAllText(settingsPath, "{\"musicVolume\": \"0.1\"}");
				Config.Load();
				Assert.Equal(new object[] { 0.4f, 0.1f }, heard);

				// all back at their defaults: the file goes
				Config.musicVolume.Value = 0.7f;
				Assert.False(File.Exists(settingsPath));
			} finally {
				Config.musicVolume.onChange -= listener;
				ResetToDefaults();
			}
		}

		/// <summary>
		/// A settings class of its own for ConfigIO.Save; "unset" is never given a value.
		/// </summary>
		class TextSettings {
			public ConfigIO.GenericSetting<string> name = new ConfigIO.GenericSetting<string>();
			public ConfigIO.GenericSetting<string> unset = new ConfigIO.GenericSetting<string>();
		}

		[Fact]
		public void ASettingOfTextWithNoStartValueTakesAValueAndIsSaved() {
			var settings = new TextSettings();
			settings.name.Value = "Perry";
			Assert.Equal("Perry", settings.name.Value);
			// Saved under the name "text", so it goes to text.json. A setting that has no value is
			// left out of the file.
			ConfigIO.Save(settings, "text");
			string text = File.ReadAllText(Path.Combine(Application.persistentDataPath, "text.json"));
			Assert.Contains("\"Perry\"", text);
			Assert.DoesNotContain("unset", text);
		}

		/// <summary>
		/// Builds an item of the shape the handlers attach to: a Button with MenuEventTriggers,
		/// plus a child whose Text, ValueElement and Toggle show the value.
		/// </summary>
		static GameObject MenuItem(string name) {
			var item = new GameObject(name);
			item.AddComponent<Button>();
			item.AddComponent<MenuEventTriggers>();
			var value = new GameObject("Value");
			value.transform.SetParent(item.transform, false);
			value.AddComponent<Text>();
			value.AddComponent<ValueElement>();
			value.AddComponent<Toggle>();
			return item;
		}

		[Fact]
		public void MenuHandlersStepTheirSettingAndShowItsChanges() {
			GameObject volumeItem = MenuItem("Volume");
			var volume = new NormalizedSetting(Config.audioVolume, 0.01f);
			volume.AttachTo(volumeItem.GetComponent<Button>());
			Text shown = volumeItem.GetComponentInChildren<Text>();
			Assert.Equal("100", shown.text);
			var triggers = volumeItem.GetComponent<MenuEventTriggers>();

			// past 100 it wraps to 0, below 0 to 100, in steps of 5
			triggers.OnSubmit(new BaseEventData(null));
			Assert.Equal(0f, Config.audioVolume.Value);
			Assert.Equal("0", shown.text);
			Assert.True(File.Exists(settingsPath));
			// Traced from the default of 1, shown as 100: Submit steps past 100 and wraps to 0.
			// The first right click wraps 0 to 100, and the second steps down to 95, which is
			// 0.95.
			var right = new PointerEventData(null) { button = PointerEventData.InputButton.Right };
			triggers.OnPointerClick(right);
			triggers.OnPointerClick(right);
			Assert.Equal(0.95f, Config.audioVolume.Value, 4);
			Assert.Equal("95", shown.text);
			// A change made outside the menu still reaches the shown text: 0.5 is shown as 50.
			Config.audioVolume.Value = 0.5f;
			Assert.Equal("50", shown.text);
			volume.CleanUp();

			GameObject crtItem = MenuItem("CRT");
			// A BoolSetting shows its value on the child Toggle. Submit flips crtEffect from false
			// to true, and the Toggle follows both that change and a direct assignment.
			var crt = new BoolSetting(Config.crtEffect);
			crt.AttachTo(crtItem.GetComponent<Button>());
			Toggle toggle = crtItem.GetComponentInChildren<Toggle>();
			Assert.False(toggle.isOn);
			crtItem.GetComponent<MenuEventTriggers>().OnSubmit(new BaseEventData(null));
			Assert.True(Config.crtEffect.Value);
			Assert.True(toggle.isOn);
			Config.crtEffect.Value = false;
			Assert.False(toggle.isOn);
			crt.CleanUp();
			ResetToDefaults();
		}
	}
}
