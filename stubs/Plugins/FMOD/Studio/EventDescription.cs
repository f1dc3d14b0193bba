// Stand-in for FMOD Studio's EventDescription (FMOD is not here): what a bank says of one event or snapshot; instances are made from it.
using System.Collections.Generic;

namespace FMOD.Studio {
	public class EventDescription {
		internal struct Marker {
			public string name;
			public int position;
		}

		internal readonly string path;
		internal readonly System system;
		// Milliseconds; 0: no end, the instance plays until it is stopped.
		internal int length;
		internal bool loop;
		internal bool stream;
		// Beats per minute (0: no beats) and beats per bar.
		internal float tempo;
		internal int beatsPerBar = 4;
		internal readonly List<Marker> markers = new List<Marker>();
		internal readonly List<string> parameters = new List<string>();

		internal EventDescription(System system, string path) {
			this.system = system;
			this.path = path;
		}

		public RESULT isStream(out bool isStream) {
			isStream = stream;
			return RESULT.OK;
		}

		internal EventInstance CreateInstance() {
			return new EventInstance(this);
		}

		public override string ToString() {
			return path;
		}
	}
}
