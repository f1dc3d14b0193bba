// Stand-in for UnityEngine.ParticleSystem (the engine is not here): keeps its particles and moves them once a frame by their
// velocity until their lifetime runs out; emits by its rate while playing, and on Emit. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum ParticleSystemSimulationSpace {
		Local = 0,
		World = 1
	}

	public class ParticleSystem : Component {
		public struct Particle {
			// In the system's simulation space.
			public Vector3 position;
			public Vector3 velocity;
			// Degrees per second, and degrees.
			public float angularVelocity;
			public float rotation;
			public Vector3 axisOfRotation;
			public float startLifetime;
			// What is left of its lifetime, in seconds.
			public float lifetime;
			public Color32 color;
			public float size;
		}

		static List<ParticleSystem> all = new List<ParticleSystem>();
		// The system's own random numbers, apart from UnityEngine.Random that the game draws from.
		static System.Random random = new System.Random(1);
		// Unity's defaults for the start values of emitted particles (the game sets none of them).
		const float StartLifetime = 5f;
		const float StartSpeed = 5f;
		const float StartSize = 1f;

		// Particles per second while playing.
		public float emissionRate = 10f;
		public bool enableEmission = true;
		public Color startColor = Color.white;
		public int maxParticles = 1000;
		public ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;

		[NonSerialized] List<Particle> particles = new List<Particle>();
		// Plays from the start, as a system that plays on awake.
		[NonSerialized] bool playing = true;
		[NonSerialized] bool paused;
		[NonSerialized] float emissionDebt;

		public ParticleSystem() {
			all.Add(this);
		}

		// Copies the live particles into the array (as many as fit) and tells how many it copied.
		public int GetParticles(Particle[] buffer) {
			int count = Math.Min(buffer.Length, particles.Count);
			particles.CopyTo(0, buffer, 0, count);
			return count;
		}

		// The system's particles become the first size ones of the array.
		public void SetParticles(Particle[] buffer, int size) {
			particles.Clear();
			for (int i = 0; i < Math.Min(size, buffer.Length); i++) particles.Add(buffer[i]);
		}

		public void Emit(Particle particle) {
			if (particles.Count < maxParticles) particles.Add(particle);
		}

		// New particles at the emitter, moving out in random directions.
		public void Emit(int count) {
			for (int i = 0; i < count; i++) {
				double angle = random.NextDouble() * Math.PI * 2;
				Emit(new Particle {
					position = simulationSpace == ParticleSystemSimulationSpace.World ? transform.position : Vector3.zero,
					velocity = new Vector3((float)Math.Cos(angle), (float)Math.Sin(angle), 0f) * StartSpeed,
					axisOfRotation = Vector3.forward,
					startLifetime = StartLifetime,
					lifetime = StartLifetime,
					color = startColor,
					size = StartSize
				});
			}
		}

		public void Play() {
			foreach (ParticleSystem s in Family()) {
				s.playing = true;
				s.paused = false;
			}
		}

		// Stops emitting; the particles there live on.
		public void Stop() {
			foreach (ParticleSystem s in Family()) s.playing = false;
		}

		public void Clear() {
			foreach (ParticleSystem s in Family()) s.particles.Clear();
		}

		// Advances the system by t seconds at once (from the beginning when restart), and leaves it paused until Play.
		public void Simulate(float t, bool withChildren, bool restart) {
			foreach (ParticleSystem s in withChildren ? Family() : new[] { this }) {
				if (restart) {
					s.particles.Clear();
					s.emissionDebt = 0f;
				}
				s.Advance(t);
				s.paused = true;
			}
		}

		ParticleSystem[] Family() {
			return GetComponentsInChildren<ParticleSystem>(true);
		}

		void Advance(float dt) {
			for (int i = particles.Count - 1; i >= 0; i--) {
				Particle p = particles[i];
				p.lifetime -= dt;
				if (p.lifetime <= 0f) {
					particles.RemoveAt(i);
					continue;
				}
				p.position += p.velocity * dt;
				p.rotation += p.angularVelocity * dt;
				particles[i] = p;
			}
			if (playing && enableEmission && emissionRate > 0f) {
				emissionDebt += emissionRate * dt;
				int count = (int)emissionDebt;
				emissionDebt -= count;
				Emit(count);
			}
		}

		// Called once a frame (from Renderer.UpdateVisibility).
		internal static void StepAll(float dt) {
			all.RemoveAll(s => s.isDestroyed);
			foreach (ParticleSystem s in all.ToArray()) {
				if (!s.isDestroyed && !s.paused && !s.gameObject.isAsset && s.gameObject.activeInHierarchy) s.Advance(dt);
			}
		}
	}
}
