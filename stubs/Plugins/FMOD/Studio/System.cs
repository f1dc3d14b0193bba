// Stand-in for FMOD Studio's System (FMOD is not here): loads banks, hands out event descriptions and buses, and moves the timelines
// of the playing instances on each update (firing their beat and marker callbacks); nothing sounds. Bank.cs tells what a bank file holds here.
using System.Collections.Generic;
using System.IO;

namespace FMOD.Studio {
	public class System {
		readonly Dictionary<string, Bank> banks = new Dictionary<string, Bank>();
		readonly Dictionary<string, EventDescription> descriptions = new Dictionary<string, EventDescription>();
		readonly Dictionary<string, Bus> buses = new Dictionary<string, Bus>();
		readonly List<EventInstance> playing = new List<EventInstance>();
		int nextHandle = 1;

		internal System() {
		}

		public RESULT loadBankFile(string filename, LOAD_BANK_FLAGS flags, out Bank bank) {
			if (banks.TryGetValue(filename, out bank)) {
				return RESULT.OK;
			}
			if (!File.Exists(filename)) {
				UnityEngine.Debug.LogWarning("FMOD: no bank file " + filename);
				return RESULT.ERR_FILE_NOTFOUND;
			}
			string error;
			bank = Bank.Read(this, filename, out error);
			if (bank == null) {
				UnityEngine.Debug.LogError("FMOD: " + error);
				return RESULT.ERR_FILE_BAD;
			}
			banks[filename] = bank;
			foreach (EventDescription description in bank.descriptions) {
				descriptions[description.path] = description;
			}
			return RESULT.OK;
		}

		// Mixer buses need no bank here: any path names one, and the same one each time.
		public RESULT getBus(string path, out Bus bus) {
			if (!buses.TryGetValue(path, out bus)) {
				bus = new Bus(path);
				buses[path] = bus;
			}
			return RESULT.OK;
		}

		// The bank's description, or one made on demand for an event no bank describes (plays until stopped, no parameters).
		internal EventDescription GetEvent(string path) {
			EventDescription description;
			if (!descriptions.TryGetValue(path, out description)) {
				description = new EventDescription(this, path);
				descriptions[path] = description;
			}
			return description;
		}

		internal global::System.IntPtr NextHandle() {
			return new global::System.IntPtr(nextHandle++);
		}

		internal void SetPlaying(EventInstance instance, bool isPlaying) {
			if (isPlaying) {
				if (!playing.Contains(instance)) {
					playing.Add(instance);
				}
			} else {
				playing.Remove(instance);
			}
		}

		// Moves the timeline of every playing, unpaused instance by that many seconds.
		internal void Update(float seconds) {
			if (seconds <= 0f) {
				return;
			}
			foreach (EventInstance instance in playing.ToArray()) {
				instance.Advance(seconds * 1000.0);
			}
		}
	}
}
