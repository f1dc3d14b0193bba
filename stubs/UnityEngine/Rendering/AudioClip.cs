// Stand-in for UnityEngine.AudioClip (the engine is not here): a named clip; there is no sound.
using System;

namespace UnityEngine {
	public class AudioClip : Object {
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
			if (lengthSamples < 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("AudioClip.Create needs samples, channels and frequency");
			var clip = new AudioClip();
			clip.name = name;
			return clip;
		}
	}
}
