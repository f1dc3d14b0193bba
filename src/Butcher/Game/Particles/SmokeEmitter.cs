/*
 * Emits smoke at the transform position each time the base emitter asks for a particle.
 */
using Butcher.Core;
using UnityEngine;

namespace Butcher.Game.Particles
{
    public class SmokeEmitter : BehaviorParticleEmitter
    {
        ParticleSystemData smokeParticles;
        ParticleSystemData persistentSmokeParticles;

        protected override void EmissionStart() { }
        protected override void EmitParticle()
        {
            // The shared particle systems are looked up on the first emission, not in
            // EmissionStart.
            if (this.smokeParticles == null)
            {
                this.smokeParticles = SharedParticleSystem.GetParticleSystem("Smoke");
                this.persistentSmokeParticles = SharedParticleSystem.GetParticleSystem("PersistentSmoke");
            }

            SharedParticleSystem.Emit(
                this.smokeParticles,
                1,
                this.transform.position
            );

            // About one emission in ten also adds a persistent smoke particle with alpha 180.
            if (UnityEngine.Random.value > 0.9f)
            SharedParticleSystem.Emit(
                this.persistentSmokeParticles,
                1,
                this.transform.position,
                0,
                5,
                new Color32(255, 255, 255, 180)
            );
        }

        protected override void EmissionStop() { }
    }
}
