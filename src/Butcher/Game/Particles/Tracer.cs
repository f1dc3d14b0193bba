/*
 * Stretches and rotates a sprite along its physical body's movement each frame, after a short
 * warmup during which it stays hidden.
 */
using UnityEngine;
using Butcher.Core;
using Butcher.Game.Particles.CommonComponents;

namespace Butcher.Game.Particles
{
    [RequireComponent(typeof(PhysicalComponent))]
    public class Tracer : PausableMonoBehaviour
    {
        [HideInInspector]
        public PhysicalComponent physical;

        [SerializeField] float minWidth;
        [SerializeField] SpriteRenderer spriteRenderer;

        public float maxVelocity = 40;
        [SerializeField] int initialWarmup = 1;
        [HideInInspector] public int warmup = 1;

        void Awake()
        {
            this.physical = GetComponent<PhysicalComponent>();
            if (spriteRenderer == null)
                spriteRenderer = GetComponent<SpriteRenderer>();
        }

        /// <summary>
        /// Hides the sprite and restarts the warmup count for a reused tracer.
        /// </summary>
        void OnRevive()
        {
            spriteRenderer.enabled = false;
            warmup = initialWarmup;
        }

        void Update()
        {
            // After warmup, the sprite points along the last step's displacement, and its x scale
            // is that step's length divided by maxVelocity, never below minWidth. A 20-unit step
            // with maxVelocity 40 gives a scale of 0.5.
            if (warmup == 0)
            {
                transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(physical.velocity.y, physical.velocity.x) * Mathf.Rad2Deg);
                Vector2 diff = physical.RealPosition - physical.OldPosition;
                float velocity = diff.magnitude;

                float size = velocity / maxVelocity;

                transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg);

                transform.localScale = new Vector3(Mathf.Max(minWidth, size), 1, 1);
            }
            else
            {
                // During warmup the sprite has zero width. The renderer is enabled on the update
                // where warmup reaches 0, and stretching starts on the update after that.
                transform.localScale = new Vector3(0, 1, 1);
                if (--warmup == 0)
                {
                    spriteRenderer.enabled = true;
                }
            }
        }
    }
}
