// Stand-in for FMOD Studio's Bus (FMOD is not here): a mixer bus that keeps its fader level; nothing sounds.
namespace FMOD.Studio {
	public class Bus {
		readonly string path;
		float faderLevel = 1f;

		internal Bus(string path) {
			this.path = path;
		}

		public RESULT setFaderLevel(float level) {
			faderLevel = level;
			return RESULT.OK;
		}

		public override string ToString() {
			return path + " (fader " + faderLevel + ")";
		}
	}
}
