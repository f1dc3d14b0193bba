/*
 * Respawn visual for humans: a sound at the start, sparks tinted (0.5, 1, 1) during the respawn,
 * and a burst of small particles at the end. Both particle systems are looked up by name in Awake.
 */
using Butcher.Game.Particles;
using UnityEngine;
using UnityShared.Sound;

namespace Butcher.Game.SpawnEffects {
	public class HumanSpawnEffect : SpawnEffect {
		[SerializeField]
		private FMODAudioSource audioClip;

		private ParticleSystemData smallParticles;
		private ParticleSystemData sparkParticles;
        
		private float respawnAmount;

		void Awake() {
			smallParticles = SharedParticleSystem.GetParticleSystem("Small");
			sparkParticles = SharedParticleSystem.GetParticleSystem("Spark");
		}
        
		public override void FinishRespawn(Vector2 position) {
			SharedParticleSystem.Emit(smallParticles, 20, position, 50, 0.2f);
		}
        
		public override void StartRespawn(Vector2 position) {
			respawnAmount = 0;
			audioClip.PlayOneShot(position);
		}
        
		public override void ProcessRespawn(Vector2 position, float t) {
			// Accumulates fractional spark counts and emits only whole ones, keeping the
			// remainder. With t = 0.8 the total goes 0.4, 0.8, 1.2, so the third call emits one
			// spark and keeps 0.2.
			respawnAmount += t * 0.5f;
			if (Mathf.Floor(respawnAmount) > 0) {
				SharedParticleSystem.Emit(sparkParticles, (int)respawnAmount, position, (1f - t) * 100f, 0.05f * (2f - t), new Color(0.5f, 1f, 1f));
				respawnAmount -= Mathf.Floor(respawnAmount);
			}
		}
	}
}
