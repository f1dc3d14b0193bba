/*
 * Emitter attached to an actor that spawns pooled flames at a fixed offset from its transform.
 * Each flame gets a random prefab, a random spin direction, a little extra gravity and a life of
 * 20 to 29 frames. Starting and stopping emission need no work.
 */
using UnityEngine;
using Butcher.Game.Actors;
using Butcher.Core;

namespace Butcher.Game.Particles
{
	[RequireComponent(typeof(PlatformerActor))]
	public class FlameEmitter : BehaviorParticleEmitter
	{
		public Vector2 offset;
		public Flame[] flameParticlePrefabs;

		void OnDrawGizmos()
		{
			// Marks the emission point with a small X in the editor.
			Vector3 pos = transform.position + (Vector3)offset;
			Gizmos.DrawLine(pos - new Vector3(1, 1), pos + new Vector3(1, 1));
			Gizmos.DrawLine(pos - new Vector3(1, -1), pos + new Vector3(1, -1));
		}

		protected override void EmissionStart()
		{
			
		}

		protected override void EmitParticle()
		{
			var flamePrefab = flameParticlePrefabs[UnityEngine.Random.Range(0, flameParticlePrefabs.Length)];
			// All setup happens between Next and Done. Velocity is zeroed so the flame starts at
			// rest and moves only under its gravity and spin.
			var flame = ObjectPool.Next(flamePrefab);
			flame.physical.angularVelocity = UnityEngine.Random.value > 0.5f ? 5 : -5;
			flame.physical.gravity.y += UnityEngine.Random.value * 0.02f;
			flame.life = UnityEngine.Random.Range(20, 30);
			flame.physical.RealPosition = (Vector2)transform.position + offset;
			flame.physical.velocity = Vector2.zero;
			flame.stopOnBody = false;
			ObjectPool.Done(flame);
		}

		protected override void EmissionStop()
		{
			
		}
	}
}
