/*
 * Base component for respawn visuals, with three no-op hooks that subclasses override for the
 * start, the progress and the end of a respawn.
 */
using UnityEngine;

namespace Butcher.Game.SpawnEffects {
    public class SpawnEffect : MonoBehaviour {
        public virtual void StartRespawn(Vector2 position) { }
        public virtual void FinishRespawn(Vector2 position) { }
        public virtual void ProcessRespawn(Vector2 position, float t) { }

    }
}
