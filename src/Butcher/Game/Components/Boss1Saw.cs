/*
 * Moves a pooled boss saw in a straight line toward where its target was at Reset, and switches it
 * off after 240 frames. SpawnSaws sets target and calls Reset before turning the saw on.
 */
using Butcher.Core;
using Butcher.Game.Actors;
using Butcher.Game.Objects;
using UnityEngine;

namespace Butcher.Game.Components {
    public class Boss1Saw : PausableMonoBehaviour {
        private Saw saw;

        private Vector3 velocity;

        private int frames;

        public PlatformerActor target;

        private void Awake() {
            saw = GetComponent<Saw>();
            saw.canDestroyDestroyable = false;
        }

        public void Reset() {
            // Speed is 2.5 units per frame, not per second, so 240 frames cover 600 units.
            velocity = (target.CenterPosition - transform.position).normalized * 2.5f;
            frames = 0;
        }

        private void Update() {
            transform.position += velocity;

            frames++;

            // Deactivates rather than destroys, so SpawnSaws can reuse the saw.
            if (frames > 240) {
                gameObject.SetActive(false);
            }
        }
    }
}
