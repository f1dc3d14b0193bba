using FMOD.Studio;
using UnityEngine;

namespace UnityShared.Sound {
	/// <summary>
	/// Plays the FMOD event of its asset: as a sound of its own that lasts until stopped (Play, Stop, Volume, SetParameter,
	/// IsPlaying; it follows the object and pauses while the component is disabled), or as one-shots placed in the world.
	/// </summary>
	public class FMODAudioSource : MonoBehaviour {
		[SerializeField]
		private FMODAsset asset;

		[SerializeField]
		private float volume = 1f;

		/// <summary>
		/// Start the sound of its own whenever the component is enabled (engines, jetpacks, ambient loops).
		/// </summary>
		[SerializeField]
		private bool playOnEnable;

		private EventInstance instance;
		private float[] parameters = new float[0];
		private bool pausedByDisable;
		private bool warnedNoAsset;

		public FMODAsset Asset {
			get {
				return asset;
			}
			set {
				if (value != asset) {
					ReleaseInstance();
					asset = value;
				}
			}
		}

		/// <summary>
		/// Volume of its own sound and of its one-shots, 0 to 1.
		/// </summary>
		public float Volume {
			get {
				return volume;
			}
			set {
				volume = value;
				if (instance != null) {
					instance.setVolume(volume);
				}
			}
		}

		public bool IsPlaying {
			get {
				if (instance == null) {
					return false;
				}
				PLAYBACK_STATE state;
				return instance.getPlaybackState(out state) == FMOD.RESULT.OK && state == PLAYBACK_STATE.PLAYING;
			}
		}

		/// <summary>
		/// Plays the event at that path ("event:/...") from now on.
		/// </summary>
		public void LoadFromPath(string path) {
			FMODAsset loaded = new FMODAsset();
			loaded.name = path;
			loaded.path = path;
			Asset = loaded;
		}

		/// <summary>
		/// Starts its own sound from the beginning.
		/// </summary>
		public void Play() {
			if (instance == null) {
				instance = CreateInstance(transform.position);
				if (instance == null) {
					return;
				}
			}
			pausedByDisable = false;
			instance.setPaused(false);
			instance.start();
		}

		public void Stop() {
			pausedByDisable = false;
			if (instance != null) {
				instance.stop(STOP_MODE.ALLOWFADEOUT);
			}
		}

		/// <summary>
		/// Sets a parameter of its own sound and of the one-shots made from now on.
		/// </summary>
		public void SetParameter(int index, float value) {
			if (index >= parameters.Length) {
				System.Array.Resize(ref parameters, index + 1);
			}
			parameters[index] = value;
			if (instance != null) {
				instance.setParameterValueByIndex(index, value);
			}
		}

		public void PlayOneShot() {
			PlayOneShot(transform.position, 1f);
		}

		public void PlayOneShot(Vector3 position) {
			PlayOneShot(position, 1f);
		}

		/// <summary>
		/// Plays the event once at that position, volume relative to Volume.
		/// </summary>
		public void PlayOneShot(Vector3 position, float volume) {
			EventInstance shot = CreateOneShot(position);
			if (shot == null) {
				return;
			}
			shot.setVolume(this.volume * volume);
			shot.start();
			shot.release();
		}

		/// <summary>
		/// A new instance of the event at that position, with this source's volume and parameters, not started: the caller starts and releases it.
		/// Null when the source has no event.
		/// </summary>
		public EventInstance CreateOneShot(Vector3 position) {
			return CreateInstance(position);
		}

		private EventInstance CreateInstance(Vector3 position) {
			if (asset == null || string.IsNullOrEmpty(asset.path)) {
				if (!warnedNoAsset) {
					warnedNoAsset = true;
					Debug.LogWarning("FMODAudioSource " + name + " has no event to play.");
				}
				return null;
			}
			EventInstance created = FMOD_StudioSystem.instance.GetEvent(asset);
			if (created == null) {
				return null;
			}
			created.set3DAttributes(Attributes(position));
			created.setVolume(volume);
			for (int i = 0; i < parameters.Length; i++) {
				created.setParameterValueByIndex(i, parameters[i]);
			}
			return created;
		}

		private static ATTRIBUTES_3D Attributes(Vector3 position) {
			return new ATTRIBUTES_3D {
				position = new FMOD.VECTOR { x = position.x, y = position.y, z = position.z },
				velocity = new FMOD.VECTOR(),
				forward = new FMOD.VECTOR { z = 1 },
				up = new FMOD.VECTOR { y = 1 }
			};
		}

		private void ReleaseInstance() {
			if (instance != null) {
				instance.stop(STOP_MODE.IMMEDIATE);
				instance.release();
				instance = null;
			}
			pausedByDisable = false;
		}

		private void OnEnable() {
			if (pausedByDisable) {
				pausedByDisable = false;
				instance.setPaused(false);
			} else if (playOnEnable && !IsPlaying) {
				Play();
			}
		}

		private void OnDisable() {
			if (IsPlaying) {
				bool paused;
				instance.getPaused(out paused);
				if (!paused) {
					instance.setPaused(true);
					pausedByDisable = true;
				}
			}
		}

		private void Update() {
			if (IsPlaying) {
				instance.set3DAttributes(Attributes(transform.position));
			}
		}

		private void OnDestroy() {
			ReleaseInstance();
		}
	}
}
