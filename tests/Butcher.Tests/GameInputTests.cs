/*
 * Checks the static GameInput helpers: mapping between generic joystick codes and each pad's own
 * codes, reading named axes past a dead zone, menu key groups fed by the keyboard and the first
 * pad, probes for the held key, and a pad mapping saved in generic codes and loaded for another
 * pad. Axes are driven with Input.SetAxis names such as j2_x and keys with Input.SetKey. Frames
 * advances the engine so the per-frame down and up states update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityShared.Input;
using UnityShared.IO;
using Xunit;

namespace Butcher.Tests {
	public class GameInputTests : EngineTest {
		[Fact]
		public void GenericJoystickCodesMapToEachPadsOwnCodesAndBack() {
			// Pad indexes count from 0, but the names count pads from 1, so index 2 is Joystick3.
			Assert.Equal(GameKeyCode.Joystick3Button3, GameInput.GetJoystickConcreteCode(GameKeyCode.JoystickButton3, 2));
			Assert.Equal(GameKeyCode.Joystick2Axis5Minus, GameInput.GetJoystickConcreteCode(GameKeyCode.JoystickAxis5Minus, 1));
			Assert.Equal(GameKeyCode.JoystickAxis5Minus, GameInput.GetJoystickGenericCode(GameKeyCode.Joystick2Axis5Minus));

			// every button and axis of any joystick, on each of the four pads, from the first code to the last
			for (var generic = GameKeyCode.JoystickButton0; generic <= GameKeyCode.JoystickAxis20Minus; generic++) {
				// Codes that lie in the enum between the last generic button and the first generic
				// axis are passed over.
				if (generic > GameKeyCode.JoystickButton19 && generic < GameKeyCode.JoystickAxisXPlus) continue;
				for (int pad = 0; pad < 4; pad++) {
					GameKeyCode concrete = GameInput.GetJoystickConcreteCode(generic, pad);
					// The pad's number goes right after "Joystick": JoystickAxis5Minus on index 1
					// becomes Joystick2Axis5Minus.
					Assert.Equal("Joystick" + (pad + 1) + generic.ToString().Substring("Joystick".Length), concrete.ToString());
					Assert.Equal(generic, GameInput.GetJoystickGenericCode(concrete));
				}
			}

			// keys, mouse buttons and the mouse wheel belong to no pad: both ways they stay as they are
			foreach (var code in new[] { GameKeyCode.A, GameKeyCode.Mouse0, GameKeyCode.MouseWheelPlus, GameKeyCode.MouseWheelMinus }) {
				Assert.Equal(code, GameInput.GetJoystickConcreteCode(code, 3));
				Assert.Equal(code, GameInput.GetJoystickGenericCode(code));
			}
		}

		[Fact]
		public void AxisCodesReadTheirNamedAxisInTheirDirectionPastTheDeadZone() {
			Assert.False(GameInput.IsAxis(GameKeyCode.Joystick4Button19));
			Assert.True(GameInput.IsAxis(GameKeyCode.JoystickAxisXPlus));
			for (var code = GameKeyCode.JoystickAxisXPlus; code <= GameKeyCode.MouseWheelMinus; code++) {
				Assert.True(GameInput.IsAxis(code));
				// Each code from the first generic axis through the mouse wheel counts as an axis,
				// and its direction comes from the Plus or Minus ending of its name.
				Assert.Equal(code.ToString().EndsWith("Plus"), GameInput.IsAxisPlus(code));
			}

			Input.SetAxis("j2_x", -0.5f);
			Assert.True(GameInput.IsPressed(GameKeyCode.Joystick2AxisXMinus));
			Assert.False(GameInput.IsPressed(GameKeyCode.Joystick2AxisXPlus));
			Assert.False(GameInput.IsPressed(GameKeyCode.Joystick1AxisXMinus));
			// The value is a positive size in the code's own direction: -0.5 reads 0.5 on the
			// minus code and 0 on the plus code. Only pad 2's code reacts to j2_x.
			Assert.Equal(0.5f, GameInput.GetAxisValue(GameKeyCode.Joystick2AxisXMinus));
			Assert.Equal(0f, GameInput.GetAxisValue(GameKeyCode.Joystick2AxisXPlus));
			Input.SetAxis("j2_x", -0.1f);
			// At 0.1 the axis still reports its value but no longer counts as pressed, so the dead
			// zone lies above 0.1 and at most 0.5.
			Assert.False(GameInput.IsPressed(GameKeyCode.Joystick2AxisXMinus));
			Assert.Equal(0.1f, GameInput.GetAxisValue(GameKeyCode.Joystick2AxisXMinus));

			// the first and the last names of the table
			Input.SetAxis("j_x", 1f);
			Input.SetAxis("j4_20", 1f);
			Input.SetAxis("mouse_wheel", -1f);
			// j_x carries no pad number and is read by the generic code JoystickAxisXPlus.
			Assert.True(GameInput.IsPressed(GameKeyCode.JoystickAxisXPlus));
			Assert.True(GameInput.IsPressed(GameKeyCode.Joystick4Axis20Plus));
			Assert.True(GameInput.IsPressed(GameKeyCode.MouseWheelMinus));
			Assert.False(GameInput.IsPressed(GameKeyCode.MouseWheelPlus));
		}

		/// <summary>
		/// Each frame, records in one string which of the menu and quit groups report down, pressed
		/// or up.
		/// </summary>
		class MenuProbe : MonoBehaviour {
			public readonly List<string> frames = new List<string>();

			void Update() {
				frames.Add((GameInput.IsGroupDown(GameInput.menuSubmit) ? "down " : "")
					+ (GameInput.IsGroupPressed(GameInput.menuSubmit) ? "pressed " : "")
					+ (GameInput.IsGroupUp(GameInput.menuSubmit) ? "up " : "")
					+ (GameInput.IsGroupPressed(GameInput.menuLeft) ? "left " : "")
					+ (GameInput.IsGroupDown(GameInput.menuCancel) ? "cancel " : "")
					+ (GameInput.IsGroupDown(GameInput.gameQuit) ? "quit" : "")
					+ (GameInput.IsGroupDown(GameInput.menuRight) ? "right " : "")
					+ (GameInput.IsGroupUp(GameInput.menuRight) ? "right-up" : ""));
			}
		}

		[Fact]
		public void MenuKeyGroupsHearTheKeyboardAndTheFirstPadInTheFrameOfThePress() {
			GameInput.SetupMenuNavigation();
			MenuProbe probe = new GameObject("Probe").AddComponent<MenuProbe>();
			Input.SetKey(KeyCode.Return, true);
			Frames(2);
			Input.SetKey(KeyCode.Return, false);
			Frames(1);
			Input.SetKey((KeyCode)GameKeyCode.Joystick1Button0, true);
			Frames(1);
			Input.SetKey((KeyCode)GameKeyCode.Joystick1Button0, false);
			Input.SetAxis("j1_6", -1f);
			Frames(1);
			Input.SetAxis("j1_6", 0f);
			Input.SetKey(KeyCode.Escape, true);
			Frames(1);
			Input.SetKey(KeyCode.Escape, false);
			// a stick held right steps the menu once, and is let go once
			Input.SetAxis("j1_x", 1f);
			Frames(3);
			Input.SetAxis("j1_x", 0f);
			Frames(2);
			// Return held for two frames gives down and pressed, then pressed alone, and its
			// release gives up. Pad 1's button 0 also submits, and axis 6 minus is left. Escape
			// counts as both cancel and quit. The stick held right steps right once and is let go
			// once.
			Assert.Equal(new[] { "down pressed ", "pressed ", "up ", "down pressed ", "up left ", "cancel quit",
				"right ", "", "", "right-up", "" }, probe.frames);

			GameInput.isEnabled = false;
			try {
				// With input disabled no group reads as pressed; isEnabled is turned back on even
				// when the assertion fails.
				Assert.False(GameInput.IsGroupPressed(GameInput.menuCancel));
			} finally {
				GameInput.isEnabled = true;
			}
		}

		[Fact]
		public void TheKeyProbeFindsTheHeldKeyAndThePadProbeOnlyThatPadsInputs() {
			Assert.Equal(GameKeyCode.None, GameInput.GetActiveKey());
			Input.SetKey(KeyCode.F, true);
			Input.SetAxis("j2_y", 1f);
			Frames(1);
			// The held F is found, and pad 2's stick, held at the same time, is not reported.
			Assert.Equal(GameKeyCode.F, GameInput.GetActiveKey());
			Input.SetKey(KeyCode.F, false);
			Frames(1);
			// a stick is no key
			Assert.Equal(GameKeyCode.None, GameInput.GetActiveKey());

			Assert.Equal(GameKeyCode.Joystick2AxisYPlus, GameInput.GetActiveGamepadKey(1));
			// Only the pad at the given index is probed, and index 0, which is pad 1, has nothing
			// held.
			Assert.Equal(GameKeyCode.None, GameInput.GetActiveGamepadKey(0));
			Input.SetKey((KeyCode)GameKeyCode.Joystick2Button7, true);
			Frames(1);
			// With the stick still held, the pad probe reports the button.
			Assert.Equal(GameKeyCode.Joystick2Button7, GameInput.GetActiveGamepadKey(1));
		}

		[Fact]
		public void APadsMappingIsSavedInGenericCodesAndLoadedAsAnotherPadsOwn() {
			var first = new JoystickConfig(0);
			Assert.Equal(GameKeyCode.Joystick1Button0, first.a.Value);
			first.a.Value = GameKeyCode.Joystick1Button3;
			// a trigger resting at one end, found by the calibration (GameMenu)
			first.ignoredInput.Value = "JoystickAxis3Plus, JoystickAxis3Minus";
			ConfigIO.Save(first, "pad");
			string text = File.ReadAllText(Path.Combine(Application.persistentDataPath, "pad.json"));
			Assert.Contains("\"JoystickButton3\"", text);
			Assert.DoesNotContain("Joystick1", text);
			// Only generic names are written, and b, left at its default, does not appear under
			// its own name.
			Assert.DoesNotContain("\"b\"", text);

			var third = new JoystickConfig(2);
			Assert.True(ConfigIO.Load(third, "pad", ConfigIOMode.NONE));
			// Loaded for index 2, the saved a becomes pad 3's button 3, and b and dPadLeft keep
			// their defaults in pad 3's codes. The two ignored names become two pad 3 keys in the
			// map.
			Assert.Equal(GameKeyCode.Joystick3Button3, third.a.Value);
			Assert.Equal(GameKeyCode.Joystick3Button1, third.b.Value);
			Assert.Equal(GameKeyCode.Joystick3Axis6Minus, third.dPadLeft.Value);
			Assert.Equal(2, third.ignoredInput.map.Count);
			Assert.True(third.ignoredInput.map.ContainsKey(GameKeyCode.Joystick3Axis3Plus));

			// the pad probe passes over the ignored trigger
			Input.SetAxis("j3_3", 1f);
			Assert.Equal(GameKeyCode.Joystick3Axis3Plus, GameInput.GetActiveGamepadKey(2));
			// Given the ignored map, the probe finds nothing else held on pad 3.
			Assert.Equal(GameKeyCode.None, GameInput.GetActiveGamepadKey(2, third.ignoredInput.map));
		}
	}
}
