/*
 * Contact damage zone on a boss child. A live PlatformerActor whose body is on the boss's
 * killableMask takes 80 damage pushed upward, with a sound and camera shake.
 */
using Butcher.CameraUtils;
using Butcher.Game.Actors;
using UnityEngine;

namespace Butcher.Game.Components {
    public class Boss1HurtArea : MonoBehaviour {
        private Boss1AI parent;

        private void Awake() {
            parent = GetComponentInParent<Boss1AI>();
        }

        private void OnTriggerEnter(Collider c) {
            if (c.attachedRigidbody == null) {
                return;
            }

            // Tests the entering body's layer bit against the mask; only colliders with a
            // rigidbody get this far.
            if (((1 << c.attachedRigidbody.gameObject.layer) & parent.killableMask) > 0) {
                var target = c.attachedRigidbody.GetComponent<PlatformerActor>();

                if (target != null && !target.IsCorpse) {
                    parent.onWetTargetHit.PlayOneShot(transform.position);
                    SideScroller.Instance.Shake(5f);
                    target.HurtMessage(80f, transform.position, Vector2.up);
                }
            }
        }
    }
}
