/*
 * Decorative grass that shows one of several sprite variants. It plays a rustle animation and a
 * positional one-shot sound whenever any collider enters its trigger. The Animator and audio
 * source are cached in Awake and used on each trigger enter.
 */
using UnityEngine;
using UnityShared.Sound;
using Butcher.Game.Level;

namespace Butcher.Game.Objects {
    [RequireComponent(typeof(Collider))]
    [RequireComponent(typeof(FMODAudioSource))]
    public class Grass : MonoBehaviour {
        [SerializeField]
        private SpriteRenderer ownSpriteRenderer;

        private FMODAudioSource audioClip;
        [SerializeField]
        private Sprite[] visualVariants;

        private Animator animator;

        private int variant;

        /// <summary>
        /// The animator parameter is hashed once so that trigger calls avoid string lookups.
        /// </summary>
        private int moveAnimation = Animator.StringToHash("Move");

        [Spawner(0)]
        public int Variant {
            get {
                return variant;
            }
            set {
                // Out-of-range values are still stored and returned by the getter, but they leave
                // the current sprite unchanged.
                variant = value;
                if (variant >= 0 && variant < visualVariants.Length ) {
                    ownSpriteRenderer.sprite = visualVariants[variant];
                }
            }
        }

        private void Awake() {
            animator = GetComponent<Animator>();
            audioClip = GetComponent<FMODAudioSource>();
        }

        private void OnTriggerEnter(Collider c) {
            animator.SetTrigger(moveAnimation);
            // The sound is played at the grass position rather than at the collider that entered.
            audioClip.PlayOneShot(transform.position);
        }
    }
}
