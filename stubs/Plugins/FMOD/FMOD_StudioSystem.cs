// Stand-in for FMOD_StudioSystem of FMOD's legacy Unity integration (FMOD is not here): the one Studio system of the game, on an
// object of its own that it makes when first asked; each frame moves the timelines of the playing events by the frame time (unscaled: FMOD does not follow Time.timeScale); nothing sounds.
using UnityEngine;

public class FMOD_StudioSystem : MonoBehaviour {
	static FMOD_StudioSystem current;

	readonly FMOD.Studio.System system = new FMOD.Studio.System();

	public static FMOD_StudioSystem instance {
		get {
			if (current == null) {
				var go = new GameObject("FMOD_StudioSystem");
				DontDestroyOnLoad(go);
				current = go.AddComponent<FMOD_StudioSystem>();
			}
			return current;
		}
	}

	public FMOD.Studio.System System {
		get { return system; }
	}

	// A new instance of the event or snapshot at that path ("event:/...", "snapshot:/..."); null for no path.
	public FMOD.Studio.EventInstance GetEvent(string path) {
		if (string.IsNullOrEmpty(path)) {
			Debug.LogError("FMOD: no event path");
			return null;
		}
		return system.GetEvent(path).CreateInstance();
	}

	public FMOD.Studio.EventInstance GetEvent(FMODAsset asset) {
		if (asset == null) {
			Debug.LogError("FMOD: no event asset");
			return null;
		}
		return GetEvent(asset.path);
	}

	void Update() {
		system.Update(Time.unscaledDeltaTime);
	}
}
