/*
 * Turns particle hits into burn damage: when a particle from this object's system hits something
 * with a PlatformerActor in its parent chain, that actor gets BurnMessage with hurtAmount.
 */
using UnityEngine;
using Butcher.Game.Actors;
using Butcher.Game.Actors.Components;

namespace Butcher.Game.Particles
{
    public class HurtingFlames : MonoBehaviour
    {
        [SerializeField] int hurtAmount = 10;

        void OnParticleCollision(GameObject other)
        {
            PlatformerActor actor = other.GetComponentInParent<PlatformerActor>();

            if (actor != null)
            {
                actor.BurnMessage(hurtAmount);
            }
        }
    }
}
