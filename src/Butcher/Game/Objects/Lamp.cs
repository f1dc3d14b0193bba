/*
 * A circuit-driven lamp made of a base sprite, a lamp sprite and a Light2D. ProcessSignal switches
 * it with SetState and passes the signal on to connected elements. Damage comes through
 * DestroyMessage and wears down life, and at zero the lamp is marked destroyed, which keeps the
 * lamp sprite and light hidden even when powered. RefreshLight snaps the light onto the lamp
 * sprite's centre and is called after variant changes, moves and respawns. Awake caches the
 * components and starts the lamp ON.
 */
using UnityEngine;
using UnityShared.Sound;
using Butcher.Game.Level;
using Butcher.Core;


namespace Butcher.Game.Objects {
    [RequireComponent(typeof(SpriteRenderer))]
    [RequireComponent(typeof(FMODAudioSource))]
    [RequireComponent(typeof(Collider))]
    public class Lamp : CircuitElement {
        private SpriteRenderer ownSpriteRenderer;

        private FMODAudioSource audioClip;
        [SerializeField]
        private SpriteRenderer lampSpriteRenderer;
        [SerializeField]
        private Light2D light;
        
        [SerializeField]
        private Sprite[] visualVariants;
        [SerializeField]
        private Sprite[] lampVariants;

        private new Collider collider;

        private int variant;

        private bool isDestroyed;
        [SerializeField]
        public bool changeSpriteColor = true;

        /// <summary>
        /// Kept separately from the light so the getter returns the last colour set, even when
        /// changeSpriteColor leaves the sprite untinted.
        /// </summary>
        private Color color = Color.white;

        /// <summary>
        /// Hit points; damage is subtracted in DestroyMessage after rounding to a whole number.
        /// </summary>
        public int life = 20;

        [Spawner]
        public Color OutsideLightColor {
            get {
                return color;
            }
            set {
                // Alpha is forced to 1 before being applied to both the light and the stored
                // colour.
                value.a = 1;

                light.Color = value;

                color = value;

                if (changeSpriteColor) {
                    lampSpriteRenderer.color = color;
                }
            }
        }

        [Spawner(128)]
        public float LightDiameter {
            get {
                // The light is kept square, so the width alone stands for the diameter.
                return light.Width;
            }
            set {
                light.Width = value;
                light.Height = value;
            }
        }

        [Spawner(1)]
        public float Intensity {
            get {
                return light.Intensity;
            }
            set {
                light.Intensity = value;
            }
        }

        [Spawner(0)]
        public int Variant {
            get {
                return variant;
            }
            set {
                variant = value;
                // lampVariants needs at least as many entries as visualVariants, and the setter
                // relies on ownSpriteRenderer, which Awake fills in.
                if (variant >= 0 && variant < visualVariants.Length) {
                    ownSpriteRenderer.sprite = visualVariants[variant];
                    lampSpriteRenderer.sprite = lampVariants[variant];
                    // A new variant can move the lamp sprite's bounds, so the light is moved to
                    // match.
                    RefreshLight();
                }
            }
        }

        [Spawner(false)]
        public bool Destroyable {
            get {
                return collider.enabled;
            }
            set {
                collider.enabled = value;
            }
        }

        [Spawner(false)]
        public bool CastShadows {
            get {
                return light.CastShadows;
            }
            set {
                light.CastShadows = value;
            }
        }

        private void UpdateAfterMove() {
            RefreshLight();
        }

        private void DestroyMessage(DestructionData data) {
            // Once life is at or below zero, later hits are ignored, so the destruction sound
            // plays only once.
            if (life > 0) {
                // Example: with life 20, a hit of 12.6 rounds to 13 and leaves 7, and a later hit
                // of 7.4 rounds to 7 and leaves 0, which destroys the lamp.
                life -= Mathf.RoundToInt(data.hurt);

                if (life <= 0) {
                    isDestroyed = true;
                    // Reapplying the current state with isDestroyed set hides the lamp sprite and
                    // light without changing the circuit state.
                    SetState(state);
                    audioClip.PlayOneShot(transform.position);
                }
            }
        }

        public void SetState(CircuitSignal state) {
            this.state = state;
            if (state == CircuitSignal.ON) {
                // While ON, the lamp glows only if it is not destroyed; OFF hides it in either
                // case.
                lampSpriteRenderer.gameObject.SetActive(!isDestroyed);
                light.gameObject.SetActive(!isDestroyed);
            } else {
                lampSpriteRenderer.gameObject.SetActive(false);
                light.gameObject.SetActive(false);
            }
        }

        private void Awake() {
            // Starts the lamp sprite with the default white colour before any OutsideLightColor is
            // set.
            lampSpriteRenderer.color = color;
            collider = GetComponent<Collider>();
            ownSpriteRenderer = GetComponent<SpriteRenderer>();
            audioClip = GetComponent<FMODAudioSource>();

            state = CircuitSignal.ON;
        }

        private void Respawn() {
            RefreshLight();
        }

        void RefreshLight() {
            // The light is placed on whole-unit coordinates by flooring the lamp sprite's centre.
            light.transform.position = new Vector2(
                Mathf.Floor(lampSpriteRenderer.bounds.center.x),
                Mathf.Floor(lampSpriteRenderer.bounds.center.y)
            );
            
            // DontRequireReceiver keeps this from logging an error when nothing on the light
            // handles the message.
            light.SendMessage("OnForceShadowUpdate", SendMessageOptions.DontRequireReceiver);
            light.UpdateSortingOrder();
        }

        protected override void ProcessSignal(CircuitSignal signal) {
            SetState(signal);
            // After updating itself, the lamp passes the same signal on, so lamps can be chained.
            BroadcastSignal(signal);
        }
    }
}
