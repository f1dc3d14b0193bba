/*
 * A circuit element that runs a timed pump cycle when ON arrives while it is ready. ON signals
 * during a cycle are ignored. After 5.5 s, DelayFinishJob makes it ready again, stops the engine
 * and fires "finished_job". Each SinglePump call raises the temperature's rise speed, and Update
 * turns that into a temperature capped at 0.6. The temperature shows as sprite alpha and sets the
 * spark count on close.
 */
using Butcher.Core;
using Butcher.Game.Level;
using Butcher.Game.Particles;
using Butcher.CameraUtils;
using UnityShared.Common;
using UnityShared.Sound;
using UnityEngine;

namespace Butcher.Game.Objects
{
	public class SmelterPump : CircuitElement
	{
		#region Model references
		[SerializeField]
		private Renderer lavaRenderer;
		[SerializeField]
		private Animator pumpAnimator;
		[SerializeField]
		private Transform smokeEmitPos;
		[SerializeField]
		private Transform sparkEmitPos;
		[SerializeField]
		private SpriteRenderer[] temperatureSprites;
		[SerializeField]
		private FMODAudioSource pumpEngine;
		[SerializeField]
		private FMODAudioSource steamSound;
		[SerializeField]
		private FMODAudioSource closeSound;
		#endregion
	
		private int pumpHash = Animator.StringToHash("Operation");
		private bool isReady = true;
		private const float maxTemperature = 0.6f;
		private const float minTemperature = 0.0f;
		private ParticleSystemData explosionSparkParticles;
		private ParticleSystemData persistentSmokeParticles;
		private float temperature;
		private float temperatureRiseSpeed;
		
		private Color color = Color.white;
		[Spawner]
		public Color Color {
			get {
				return color;
			}
			set {
				color = value;
				// Alpha is forced to 1 whatever is passed in.
				color.a = 1.0f;
				lavaRenderer.material.SetColor("_Color", color);
			}
		}
		
		public bool IsReady {
			get {
				return isReady;
			}
		}
		
		protected override void ProcessSignal (CircuitSignal signal) {
			if(signal == CircuitSignal.ON && isReady){
				isReady = false;
				pumpAnimator.SetTrigger(pumpHash);
				pumpEngine.Play();
				Invoke("DelayFinishJob", 5.5f);
			}
		}
		
		private void Awake () {
			explosionSparkParticles = SharedParticleSystem.GetParticleSystem("ExplosionSpark");
			persistentSmokeParticles = SharedParticleSystem.GetParticleSystem("PersistentSmoke");
		}
		
		private void SinglePump () {
			temperatureRiseSpeed += 0.01f;
		}
		
		private void SteamSound () {
			steamSound.PlayOneShot(smokeEmitPos.position);
		}
		
		private void CloseSound () {
			closeSound.PlayOneShot(smokeEmitPos.position);
			float dist = (SideScroller.Instance.transform.position - sparkEmitPos.position).magnitude;
			// Camera shake falls with distance: 8 at 0, 4 at 250, and none from 500 on.
			SideScroller.Instance.Shake(8.0f * (1.0f - Mathf.Min(1.0f, dist/500.0f)));
			// Sparks appear only above 0.3, numbering 20 times the temperature, so 12 at the 0.6
			// cap.
			if(temperature > 0.3f){
				SharedParticleSystem.Emit(explosionSparkParticles, (int)(20 * temperature), sparkEmitPos.position, 500.0f, 5.0f);
			}
		}
		
		private void SpawnSmoke () {
			SharedParticleSystem.Emit(persistentSmokeParticles, 8, smokeEmitPos.position, 0.0f, 5.0f);
		}
		
		private void Update () {
			for(int i = 0; i < temperatureSprites.Length; i ++){
				Color color = temperatureSprites[i].color;
				temperatureSprites[i].color = new Color(color.r, color.g, color.b, temperature);
			}
			// The rise speed decays 1% per frame, so one pump adds at most about 0.01 / 0.01 = 1.0
			// in total, clipped at the 0.6 cap. The temperature also relaxes 0.1% per frame toward
			// zero. The sprites above show the previous frame's value.
			temperature = Mathf.Min(temperature + temperatureRiseSpeed, maxTemperature);
			temperature += (minTemperature - temperature) * 0.001f;
			temperatureRiseSpeed *= 0.99f;
		}
		
		private void DelayFinishJob () {
			isReady = true;
			pumpEngine.Stop();
			this.Events().Trigger("finished_job");
		}
	}
}
