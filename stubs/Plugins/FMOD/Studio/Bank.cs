// Stand-in for FMOD Studio's Bank (FMOD is not here): a loaded bank file and the event descriptions it brings.
//
// Real banks are FMOD's binary files; the stand-in reads a text bank instead, one line for each event or snapshot
// that has more to it than "plays until stopped" ('#' starts a comment line):
//   event:/menu/main_menu stream length=96000 loop tempo=120 beats=4 markers=lightning_strike@21000,enter_menu@45000 parameters=intensity
// length: milliseconds, where the timeline ends (or starts again with loop); tempo: beats per minute, beats: beats per bar,
// for the TIMELINE_BEAT callbacks; markers: name@milliseconds for the TIMELINE_MARKER callbacks; parameters: the names, by index.
// A binary file (a real bank) loads but brings nothing the stand-in can read. Events that no bank describes are made on demand.
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace FMOD.Studio {
	public class Bank {
		readonly string path;
		internal readonly List<EventDescription> descriptions = new List<EventDescription>();

		Bank(string path) {
			this.path = path;
		}

		// null when a line does not read; error tells which.
		internal static Bank Read(System system, string path, out string error) {
			error = null;
			var bank = new Bank(path);
			string text = File.ReadAllText(path);
			if (text.IndexOf('\0') >= 0) {
				return bank;
			}
			string[] lines = text.Split('\n');
			for (int i = 0; i < lines.Length; i++) {
				string line = lines[i].Trim();
				if (line.Length == 0 || line[0] == '#') {
					continue;
				}
				EventDescription description = ReadLine(system, line);
				if (description == null) {
					error = path + ":" + (i + 1) + ": cannot read '" + line + "'";
					return null;
				}
				bank.descriptions.Add(description);
			}
			return bank;
		}

		static EventDescription ReadLine(System system, string line) {
			string[] words = line.Split((char[])null, global::System.StringSplitOptions.RemoveEmptyEntries);
			var description = new EventDescription(system, words[0]);
			for (int i = 1; i < words.Length; i++) {
				string word = words[i];
				int eq = word.IndexOf('=');
				string key = eq < 0 ? word : word.Substring(0, eq);
				string value = eq < 0 ? null : word.Substring(eq + 1);
				switch (key) {
					case "stream":
						description.stream = true;
						break;
					case "loop":
						description.loop = true;
						break;
					case "length":
						if (!ReadInt(value, out description.length) || description.length < 0) {
							return null;
						}
						break;
					case "beats":
						if (!ReadInt(value, out description.beatsPerBar) || description.beatsPerBar < 1) {
							return null;
						}
						break;
					case "tempo":
						if (value == null || !float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out description.tempo) || description.tempo < 0f) {
							return null;
						}
						break;
					case "markers":
						if (value == null) {
							return null;
						}
						foreach (string marker in value.Split(',')) {
							int at = marker.LastIndexOf('@');
							int position;
							if (at <= 0 || !ReadInt(marker.Substring(at + 1), out position)) {
								return null;
							}
							description.markers.Add(new EventDescription.Marker { name = marker.Substring(0, at), position = position });
						}
						break;
					case "parameters":
						if (value == null) {
							return null;
						}
						description.parameters.AddRange(value.Split(','));
						break;
					default:
						return null;
				}
			}
			return description;
		}

		static bool ReadInt(string s, out int value) {
			value = 0;
			return s != null && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
		}

		public override string ToString() {
			return path;
		}
	}
}
