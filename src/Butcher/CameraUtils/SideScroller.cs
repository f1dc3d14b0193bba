/*
 * Moves the camera to track a followed transform, adding a random shake and a decaying directional
 * push. The result is rounded to whole world units so the picture stays on the pixel grid. Shake
 * and DirectionalShake set values that Update eases linearly back to zero every frame. The
 * horizontal offset set by UpdateOffset shifts gameView the opposite way, and Pixelation reads it
 * when converting between mouse and world positions. The last instance to Awake is exposed as
 * Instance.
 */
using Butcher.Core.GameMath;
using UnityEngine;

namespace Butcher.CameraUtils {
    public class SideScroller : MonoBehaviour {
        public const int leftHUD = -24;
        public const int rightHUD = 24;

        static SideScroller current;
        public static SideScroller Instance {
            get {
                return current;
            }
        }

        public Camera attachedCamera;

        Transform following;
        public Transform Following {
            set {
                following = value;
            }
            get {
                return following;
            }
        }
        [SerializeField] Transform gameView;
        public Vector2 Position {
            // Z is replaced by the Z captured in Awake, so callers control only x and y.
            set {
                position = new Vector3(value.x, value.y, originalZ);
                transform.position = position;
            }
            get {
                return position;
            }
        }
        public Vector2 targetOffset = Vector2.zero;
        [SerializeField] public Vector2 offset = Vector2.zero;
        Vector3 oldPosition;
        Vector3 position;
        LazyVector2 directionalShake = new LazyVector2(Vector2.zero, 40);
        LazyFloat shake = new LazyFloat(0, 35);
        Vector2 shakeOffset = Vector2.zero;
        float shakeAngle;
        float shakeRnd;
        float originalZ;
        /// <summary>
        /// Only offset.x changes; gameView moves by −offset.x so content shifts opposite to the
        /// offset, and its y is set to the unchanged offset.y.
        /// </summary>
        public void UpdateOffset(int newXOffset = 0)
        {
            offset.x = newXOffset;
            Vector3 localPosition = gameView.transform.localPosition;
            localPosition.x = -offset.x;
            localPosition.y = offset.y;
            gameView.transform.localPosition = localPosition;
        }
        void Awake()
        {
            current = this;
            attachedCamera = GetComponent<Camera>();
            originalZ = transform.position.z;
        }
        private void Start()
        {
            oldPosition = transform.position;
            position = oldPosition;
        }

        public void DirectionalShake(Vector2 amount) {
            // Adds to any push still decaying but caps the length at the new amount's length:
            // current (3,0) plus (0,4) gives (3,4), length 5, clamped to (2.4,3.2).
            directionalShake.Value = (Vector2.ClampMagnitude(amount + directionalShake.Value, amount.magnitude));
            directionalShake.target = Vector2.zero;
        }
        public void Shake(float amount) {

            // A weaker shake never cuts a stronger one short.
            shake.Value = Mathf.Max(shake.Value, amount);
            shake.target = 0;
        }
        void Update()
        {
            // Called from Update but stepped by fixedDeltaTime, so the decay per frame is
            // constant: at 0.02 s, shake falls by 35 × 0.02 = 0.7 each frame.
            directionalShake.ProcessLinearFixed();
            shake.ProcessLinearFixed();
            if (shake.Value > 0) {
                // A new random direction and radius (at most 10) is picked every second frame; in
                // between, the offset keeps easing halfway toward the same point each frame.
                if (Time.frameCount % 2 == 0) {
                    shakeAngle = Random.Range(0, Mathf.PI * 2);
                    shakeRnd = Random.Range(0, Mathf.Min(10, shake.Value));
                }
                shakeOffset += (new Vector2(Mathf.Cos(shakeAngle), Mathf.Sin(shakeAngle)) * shakeRnd - shakeOffset) * 0.5f;
            }
            else {
                shakeOffset = Vector2.zero;
            }
            if (directionalShake.Value.sqrMagnitude > 0) {
                shakeOffset += directionalShake.Value;
            }
            // Restores the stored position first, so without a followed target the camera stays
            // put.
            transform.position = position;
            // Rounding to whole units lands on exact pixels, since Pixelation sets one unit per
            // pixel.
            if (following) transform.position = position = new Vector3(Mathf.Round(following.position.x + shakeOffset.x + targetOffset.x), Mathf.Round(following.position.y + shakeOffset.y + targetOffset.y), originalZ);
        }
    }
}
