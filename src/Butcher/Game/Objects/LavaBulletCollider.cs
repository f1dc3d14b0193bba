/*
 * Turns hits on the lava into splashes and keeps its own box slightly shorter than the lava's
 * trigger.
 */
using Butcher.Core;
using UnityEngine;

namespace Butcher.Game.Objects {
    [RequireComponent(typeof(Collider))]
    public class LavaBulletCollider : MonoBehaviour {
        [SerializeField]
        private BoxCollider ownCollider;

        [SerializeField]
        private Lava parentLava;

        public void DestroyMessage(DestructionData dd) {
            // The splash amount grows with damage, one per 20 hurt, at least 1: hurt 60 gives 3.
            // Splash flips the Y of the force direction.
            parentLava.Splash(dd.point, dd.force.normalized * 0.8f, Mathf.Max(1, (int)(dd.hurt * 0.05f)), 1);
        }

        public void ResetSize(Vector3 size) {
            // Drops the box height by 2 below the lava trigger size.
            size.y -= 2;
            ownCollider.size = size;
        }
    }
}
