/*
 * Emits shared particle effects, each a loaded ParticleSystemData instance kept in a static
 * dictionary under its prefab name. Initialize must run first: it loads every ParticleSystemData
 * under the shared Resources path, copies each into the scene and registers it, and until then
 * every name-based call finds nothing and does nothing. Each Emit overload funnels into one taking
 * a ParticleSystemData, which makes room with PurgeOldestIfNeeded and then emits particles one by
 * one through EmitNewParticle. EmitBulk does the same for a batch of per-particle definitions, and
 * ClearAll wipes live particles from every registered system.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Butcher.Game.Particles
{
	/// <description>
	/// Particle data is attached to GameObjects at their prefab stage. Here's how a prefab is structured:
	/// Prefabs
	/// |--Particles
	/// |  |--Shared (all shared particles are located here)
	/// |     |-ParticleSystem1 (object's name is used as an identifier)
	/// |     |  |- ParticleSystem (Unity's particle system component)
	/// |     |  |- ParticleSystemData (an object containing settings for a particle system)
	/// |     |-ParticleSystem2 ..
	/// </description>
	public static class SharedParticleSystem
	{
		private static string sharedParticleSystemsPath = "Prefabs/Particles/Shared";

		/// <summary>
		/// Static scratch buffers shared by every purge: oldParticles receives the live particles
		/// and newParticles the survivors.
		/// </summary>
		private static ParticleSystem.Particle[] oldParticles = new ParticleSystem.Particle[1000];
		private static ParticleSystem.Particle[] newParticles = new ParticleSystem.Particle[1000];

		private static Dictionary<string, ParticleSystemData> systems = new Dictionary<string, ParticleSystemData>(); // addressed with a prefab object's name aka type

		/// <summary>
		/// Returns null for a name Initialize never registered, so callers that keep the result
		/// must check it.
		/// </summary>
		public static ParticleSystemData GetParticleSystem(string type)
		{
			ParticleSystemData prefab;
			if (systems.TryGetValue(type, out prefab))
				return prefab;

			return null;
		}

		public static void Emit(string type, int count, Vector2 position, float speedMul, float lifeMul, Color32 color)
		{
			Emit(type, count, position, Vector2.zero, speedMul, lifeMul, color);
		}

		public static void Emit(ParticleSystemData s, int count, Vector2 position, float speedMul, float lifeMul, Color32 color)
		{
			Emit(s, count, position, Vector2.zero, speedMul, lifeMul, color);
		}

		public static void Emit(string type, int count, Vector2 position, float speedMul, float lifeMul)
		{
			Emit(type, count, position, Vector2.zero, speedMul, lifeMul);
		}

		public static void Emit(ParticleSystemData s, int count, Vector2 position, float speedMul, float lifeMul)
		{
			Emit(s, count, position, Vector2.zero, speedMul, lifeMul);
		}

		public static void Emit(string type, int count, Vector2 position)
		{
			Emit(type, count, position, Vector2.zero);
		}

		public static void Emit(ParticleSystemData s, int count, Vector2 position)
		{
			Emit(s, count, position, Vector2.zero);
		}

		/// <summary>
		/// Name-based overloads look the system up and silently do nothing when the name is
		/// unregistered.
		/// </summary>
		public static void Emit(string type, int count, Vector2 position, Vector2 generalVelocity)
		{
			ParticleSystemData psd;
			if (systems.TryGetValue(type, out psd))
				Emit(psd, count, position, generalVelocity);
		}

		/// <summary>
		/// Unlike the overloads taking speedMul and lifeMul, this passes factors of 1 unscaled, so
		/// the data's StartSpeed and StartLifetime apply as they are.
		/// </summary>
		public static void Emit(ParticleSystemData s, int count, Vector2 position, Vector2 generalVelocity)
		{
			PurgeOldestIfNeeded(s.system, count);

			for (int i = 0; i < count; ++i)
				EmitNewParticle(s, position, generalVelocity, 1f, 1f, s.StartColor);
		}

		public static void Emit(string type, int count, Vector2 position, Vector2 generalVelocity, float speedMul, float lifeMul)
		{
			ParticleSystemData psd;
			if (systems.TryGetValue(type, out psd))
				Emit(psd, count, position, generalVelocity, speedMul, lifeMul);
		}

		public static void Emit(ParticleSystemData s, int count, Vector2 position, Vector2 generalVelocity, float speedMul, float lifeMul)
		{
			PurgeOldestIfNeeded(s.system, count);

			// The caller's multiplier is divided by the system's maximum before EmitNewParticle
			// multiplies it by StartSpeed: speedMul 2 with startSpeedMax 4 gives a factor of 0.5.
			// A zero maximum gives factor 0, so particles move only with generalVelocity, and a
			// zero lifetime maximum gives a start lifetime of 0.
			float startSpeedMul = s.startSpeedMax != 0f ? speedMul / s.startSpeedMax : 0f;
			float startLifeMul = s.startLifetimeMax != 0f ? lifeMul / s.startLifetimeMax : 0f;

			for (int i = 0; i < count; ++i)
				EmitNewParticle(s, position, generalVelocity, startSpeedMul, startLifeMul, s.StartColor);
		}

		public static void Emit(string type, int count, Vector2 position, Vector2 generalVelocity, float speedMul, float lifeMul, Color color)
		{
			ParticleSystemData psd;
			if (systems.TryGetValue(type, out psd))
				Emit(psd, count, position, generalVelocity, speedMul, lifeMul, color);
		}

		public static void Emit(ParticleSystemData s, int count, Vector2 position, Vector2 generalVelocity, float speedMul, float lifeMul, Color color)
		{
			PurgeOldestIfNeeded(s.system, count);

			float startSpeedMul = s.startSpeedMax != 0f ? speedMul / s.startSpeedMax : 0f;
			float startLifeMul = s.startLifetimeMax != 0f ? lifeMul / s.startLifetimeMax : 0f;

			// StartColor is multiplied by color per channel, so a white StartColor with (1, 0, 0,
			// 1) yields red; the result converts back to Color32 for EmitNewParticle.
			for (int i = 0; i < count; ++i)
				EmitNewParticle(s, position, generalVelocity, startSpeedMul, startLifeMul, (Color) s.StartColor * color);
		}

		public static void EmitBulk(string type, ParticleDefinition[] particles)
		{
			ParticleSystemData psd;
			if (systems.TryGetValue(type, out psd))
				EmitBulk(psd, particles);
		}

		public static void EmitBulk(ParticleSystemData s, ParticleDefinition[] particles)
		{
			// Room is made once for the whole batch before any particle is emitted; each
			// definition's position plus offset is its spawn point.
			PurgeOldestIfNeeded(s.system, particles.Length);

			for (int i = 0; i < particles.Length; ++i)
			{
				ParticleDefinition particle = particles[i];
				float startSpeedMul = s.startSpeedMax != 0f ? particle.speedMul / s.startSpeedMax : 0f;
				float startLifeMul = s.startLifetimeMax != 0f ? particle.lifeMul / s.startLifetimeMax : 0f;

				EmitNewParticle(s, particle.position + particle.offset, particle.generalVelocity, startSpeedMul, startLifeMul, (Color) s.StartColor * particle.color);
			}
		}

		// color is "multiplied" with ParticleSystemData.StartColor
		private static void EmitNewParticle(ParticleSystemData psd, Vector2 position, Vector2 generalVelocity, float speedMul, float lifeMul, Color32 color)
		{
			ParticleSystem.Particle particle = new ParticleSystem.Particle();

			particle.angularVelocity = psd.AngularVelocity;
			particle.rotation = psd.StartRotation;
			particle.axisOfRotation = Vector2.zero;
			particle.startLifetime = psd.StartLifetime * lifeMul;
			// Remaining lifetime starts equal to the full lifetime, so the particle begins fresh.
			particle.lifetime = particle.startLifetime;

			// insideUnitCircle gives a random direction with length 0 to 1, so each particle's own
			// speed ranges from 0 up to StartSpeed times speedMul, added on top of
			// generalVelocity.
			var velocity = UnityEngine.Random.insideUnitCircle;
			particle.velocity = generalVelocity + velocity * psd.StartSpeed * speedMul;

			particle.position = position;
			particle.color = color;

			particle.size = psd.StartSize;

			psd.system.Emit(particle);
		}

		private static void PurgeOldestIfNeeded(ParticleSystem sys, int count)
		{
			int particlesCount = sys.GetParticles(oldParticles);

			// If the new particles would overflow maxParticles, the excess is dropped from the
			// front of the array GetParticles filled and the rest is written back. Example:
			// maxParticles 100, 95 live, count 10 gives futureCount 105 and purged 5; entries 5 to
			// 94 move to 0 to 89, and 90 remain, leaving room for 10.
			int futureCount = particlesCount + count;
			if (futureCount > sys.maxParticles)
			{
				int purged = futureCount - sys.maxParticles;

				for (int i = purged; i < particlesCount; ++i)
					newParticles[i - purged] = oldParticles[i];

				sys.SetParticles(newParticles, particlesCount - purged);
			}
		}

		public static void Initialize()
		{
			// Each loaded asset is instantiated rather than used directly, Load runs on the copy,
			// and the copy is parented under GameManager's transform, so GameManager.Instance must
			// exist by now.
			ParticleSystemData[] shared = Resources.LoadAll<ParticleSystemData>(sharedParticleSystemsPath);

			for (int i = 0; i < shared.Length; ++i)
			{
				ParticleSystemData psd = UnityEngine.Object.Instantiate(shared[i]);
				psd.Load();

				psd.transform.parent = GameManager.Instance.transform;
				// Keyed by the asset's name rather than the copy's, since Instantiate appends
				// (Clone) to the copy's name; a later asset with the same name replaces the
				// earlier entry.
				systems[shared[i].name] = psd;
			}
		}
		
		public static void ClearAll()
		{
			foreach (ParticleSystemData psd in systems.Values)
				psd.system.Clear();
		}
	}
}
