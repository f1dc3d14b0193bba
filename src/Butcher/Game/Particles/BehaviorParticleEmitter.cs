/*
 * A base for particle emitters that carries the fractional remainder of particlesPerFrame from one
 * frame to the next. With a positive emissionFrames, it fades the rate over the last third of the
 * run, then calls EmissionStop and disables itself.
 */
using Butcher.Core;
using Butcher.Game.Components;
using UnityEngine;
using UnityShared.Common;
using UnityShared.GameObjects;

namespace Butcher.Game.Particles
{
	public abstract class BehaviorParticleEmitter : PausableMonoBehaviour
	{
		public float particlesPerFrame = 3;
		public int emissionFrames = -1;

		private int maxEmissionFrames;
		private float particleCounter;
		private float maxParticlesPerFrame;
		
		protected abstract void EmitParticle();
		protected abstract void EmissionStart();
		protected abstract void EmissionStop();

		private void Awake()
		{
			maxParticlesPerFrame = particlesPerFrame;
			maxEmissionFrames = emissionFrames;
		}

		private void Start()
		{
			EmissionStart();
		}

		private void Update()
		{
			// Zero or negative emissionFrames never count down, so emission never stops.
			if(emissionFrames > 0)
			{
				emissionFrames--;
				// With 90 frames in total, 15 remaining gives min(1, 45/90) = 0.5 of the full
				// rate.
				particlesPerFrame = maxParticlesPerFrame * Mathf.Min(1, 3 * emissionFrames / (float)maxEmissionFrames);

				if(emissionFrames == 0)
				{
					EmissionStop();
					enabled = false;
				}
			}

			// A rate of 0.5 emits one particle every second frame.
			particleCounter += particlesPerFrame;

			int intPart = (int)particleCounter;

			for(int i = 0; i < intPart; i++)
			{
				EmitParticle();
			}

			particleCounter -= intPart;
		}
	}
}
