// Part of the Unity engine stand-in: the device. A script of commands, one a line, stands in for the keyboard, the mouse and the
// screen (README.md, "The device"); the frames pass only when the script says so.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine {
	public static class Device {
		/// <summary>Runs the script: each line is one command. At its end the game quits as if the window were closed.</summary>
		public static void Run(TextReader script, TextWriter screen) {
			string line;
			while (!Host.QuitRequested && (line = script.ReadLine()) != null) {
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				int space = line.IndexOf(' ');
				string command = space < 0 ? line : line.Substring(0, space);
				string argument = space < 0 ? "" : line.Substring(space + 1).Trim();
				switch (command) {
					case "press":
					case "release":
						Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), argument, true), command == "press");
						break;
					case "mouse":
						string[] xy = argument.Split(' ');
						Input.MoveMouse(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[xy.Length - 1], CultureInfo.InvariantCulture));
						break;
					case "click":
						Input.Click(argument);
						break;
					case "type":
						Input.Type(argument);
						break;
					case "scroll":
						Input.Scroll(float.Parse(argument, CultureInfo.InvariantCulture));
						break;
					case "wait":
						int frames = argument.Length == 0 ? 1 : int.Parse(argument);
						for (int i = 0; i < frames && !Host.QuitRequested; i++) Host.Step();
						break;
					case "screen":
						screen.Write(Print());
						screen.Flush();
						break;
					case "quit":
						Host.Quit();
						break;
					default:
						Console.Error.WriteLine("Device: unknown command '" + line + "'");
						break;
				}
			}
			if (!Host.QuitRequested) Host.Quit();
		}

		/// <summary>The screen as text: the texts on it, then the active objects of the game's scripts with their positions.</summary>
		public static string Print() {
			var text = new StringBuilder();
			text.AppendFormat(CultureInfo.InvariantCulture, "--- screen: frame {0}, time {1:0.00} ---\n", Time.frameCount, Time.time);
			foreach (string t in ScreenTexts()) text.Append("text: ").Append(t).Append('\n');
			foreach (GameObject go in Host.AllObjects()) {
				if (!go.activeInHierarchy || !HasScript(go)) continue;
				Vector3 p = go.transform.position;
				text.AppendFormat(CultureInfo.InvariantCulture, "object: {0} ({1:0.##}, {2:0.##})\n", go.name, p.x, p.y);
			}
			return text.ToString();
		}

		static bool HasScript(GameObject go) {
			foreach (Component c in go.components) {
				if (c is MonoBehaviour && c.GetType().Assembly != typeof(Device).Assembly) return true;
			}
			return false;
		}

		static List<string> ScreenTexts() {
			return UnityEngine.UI.UIScreen.Lines();
		}
	}
}
