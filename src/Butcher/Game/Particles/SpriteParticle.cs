/*
 * Plays the sprites array once as a flip-book over maxLife updates, then deactivates the object.
 */
using UnityEngine;
using Butcher.Core;
using Butcher.Game.Particles.CommonComponents;

namespace Butcher.Game.Particles
{
    public class SpriteParticle : PausableMonoBehaviour
    {
        [HideInInspector]
        public PhysicalComponent physical;

        [SerializeField] SpriteRenderer spriteRenderer;

        public Sprite[] sprites;
        public int maxLife = 4;
        public int life;

        private int currentFrame = -1;

        void Awake()
        {
            this.physical = GetComponent<PhysicalComponent>();
        }

        /// <summary>
        /// Restarts the animation at the first sprite with a full life.
        /// </summary>
        void OnRevive()
        {
            life = maxLife;
            if (spriteRenderer == null)
                spriteRenderer = GetComponent<SpriteRenderer>();
            spriteRenderer.sprite = sprites[0];
        }

        void Update()
        {
            // The check uses the value before the decrement, so the object shows frames for
            // maxLife updates and turns off on the next one.
            if (life-- == 0)
            {
                gameObject.SetActive(false);
                return;
            }

            // The frame index grows as life drains. With maxLife 4 and 4 sprites, life 3 gives
            // frame 1, and life 0 gives 4, which is clamped to 3.
            int nextFrame = (int)((1 - ((float)life/maxLife)) * sprites.Length);

            if (currentFrame != nextFrame)
            {
                spriteRenderer.sprite = sprites[Mathf.Clamp(nextFrame, 0, sprites.Length - 1)];
                currentFrame = nextFrame;
            }
        }
    }
}
