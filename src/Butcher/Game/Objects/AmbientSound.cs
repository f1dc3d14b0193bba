using Butcher.CameraUtils;
using Butcher.Game.Level;
using UnityEngine;
using UnityShared.Sound;

namespace Butcher.Game.Objects
{
	/// <summary>
	/// Ambiant sound that will play depending on the camera position.
	/// </summary>
	/// <para>
	/// Spawner properties:
	/// type: Type of the sound source. See AmbientSound.AmbientSoundType for details.
	/// Fade: Spatial size of the fade around the Area.
	/// width: Half width of the area.
	/// height: Half height of the area. Optional.
	/// </para>
	public class AmbientSound : MonoBehaviour
	{
		public enum AmbientSoundType
		{
			/// <summary>
			/// Default value when using 'type'
			/// </summary>
			UNUSED = -1,
			/// <summary>
			/// Nothing
			/// </summary>
			NONE,
			/// <summary>
			/// Low Frequeny Hummings.
			/// </summary>
			LOW_FREQUENCY_HUMMING,
			/// <summary>
			/// Radio Signal.
			/// </summary>
			RADIO_SIGNAL,
			/// <summary>
			/// Metal Bending.
			/// </summary>
			METAL_BENDING,
			/// <summary>
			/// Jungle Sounds.
			/// </summary>
			JUNGLE,
			/// <summary>
			/// Rain.
			/// </summary>
			RAIN,
			/// <summary>
			/// Wind.
			/// </summary>
			WIND
		}

		private const string soundDir = "Sounds/Ambient";
		
		[Spawner(32)]
		[SpawnerOldName("Fade")]
		public float fade;

		[SpawnerOldName("radius")]
		[Spawner(128)]
		[SpawnerOldName("Radius")]
		public float width;

		[Spawner(-1)]
		public float height;

		private FMODAudioSource source;

		[Spawner(1)]
		private float volume = 1;
		private string fileName = string.Empty;

		public void DrawGizmo()
		{
			// Uses GUI calls, so this must run from an OnGUI pass.
			float scl = Pixelation.Instance.Scale;
			Vector2 pos = Pixelation.Instance.GameWorldToScreen(transform.position);
			Color bak = GUI.color;
			GUI.color = new Color(1, 0, 0, 0.2f);
			DrawBox(scl, pos, width, height);
			GUI.color = new Color(1, 0, 0, 0.2f);
			DrawBox(scl, pos, width + fade, height + fade);
			GUI.color = bak;
		}

		private void DrawBox(float scale, Vector2 pos, float w, float h)
		{
			// w and h are half extents, so the box spans 2w by 2h, scaled, centred on pos.
			GUI.Box(new Rect(-w * scale + pos.x, -h * scale + pos.y, w * scale * 2, h * scale * 2), string.Empty);
		}

		[SpawnerOldName("type")]
		[SpawnerConverter("TypeToSoundFileName", "SoundFileName")]
		[System.Obsolete("Use SoundFileName instead.")]
		[Spawner(AmbientSoundType.UNUSED)]
		public AmbientSoundType Type {
			get {
				// Always reports UNUSED, and writes are discarded.
				return AmbientSoundType.UNUSED;
			}
			set {
			}
		}

		public bool TypeToSoundFileName(object value, out object value2) {
			// value must be a boxed int or int-based enum; any other boxed type throws on
			// unboxing.
			switch ((AmbientSoundType) (int) value) {
				case AmbientSoundType.JUNGLE:
					value2 = "jungle";
					return true;
				
				case AmbientSoundType.LOW_FREQUENCY_HUMMING:
					value2 = "humming";
					return true;
				
				case AmbientSoundType.METAL_BENDING:
					value2 = "metal";
					return true;
				
				case AmbientSoundType.RADIO_SIGNAL:
					value2 = "radio";
					return true;
				
				case AmbientSoundType.RAIN:
					value2 = "rain";
					return true;
				
				case AmbientSoundType.WIND:
					value2 = "wind";
					return true;

				// NONE, UNUSED and unknown values map to no file and return false.
				default:
					value2 = null;
					return false;
			}
		}

		[Spawner("")]
		public string SoundFileName {
			get {
				return fileName;
			}
			set {
				this.fileName = value;
				// Every assignment reloads and restarts playback, so source must already be set by
				// Awake. For example, "rain" loads event:/sounds/ambient/rain.
				this.source.LoadFromPath("event:/sounds/ambient/" + fileName);
				this.source.Play();
			}
		}

		void Awake()
        {
			source = GetComponent<FMODAudioSource>();
		}
		
		void Start()
		{
			// Silent until Update computes the distance-based volume.
			source.Volume = 0;
			// A negative height means unset and falls back to width, giving a square area.
			if (height < 0) {
				height = width;
			}
		}
		
		void Update()
		{
			Vector2 ambPos = transform.position;
			Vector2 camPos = SideScroller.Instance.transform.position;
			// The axis furthest outside the box decides. With width 128 and fade 32, a camera 144
			// away gives (144-128)/32 = 0.5, so volume is halved. Inside the box the value is
			// negative and clamps to full volume.
			float distX = (Mathf.Abs(camPos.x - ambPos.x) - width) / fade;
			float distY = (Mathf.Abs(camPos.y - ambPos.y) - height) / fade;
			float dist = 1.0f - Mathf.Clamp01(Mathf.Max(distX, distY));

			source.Volume = dist * volume;
		}
	}
}
