/*
 * Turns an eye toward a point by picking one of several sprites for that direction. Boss1AI calls
 * Follow every frame with the target's center.
 */
using UnityEngine;

namespace Butcher.Game.Components {
    public class Boss1EyeFollower : MonoBehaviour {
        [SerializeField] private Sprite[] angles;
        private SpriteRenderer spriteRenderer;

        private void Awake() {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        public void Follow(Vector2 position) {
            if (angles.Length > 0) {
                var p = transform.position;

                // The angle divided by 2π is a fraction of a turn between -0.5 and 0.5. Adding the
                // count keeps the value positive before the modulo. With 8 sprites, straight up
                // gives 8 + 2 = 10, index 2; left gives 12, index 4.
                int index = Mathf.RoundToInt(angles.Length +
                                             Mathf.Atan2(position.y - p.y, position.x - p.x) / (2f * Mathf.PI) *
                                             angles.Length) % angles.Length;
                spriteRenderer.sprite = angles[index];
            }
        }
    }
}
