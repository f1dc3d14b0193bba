/*
 * A resizable pool of lava. It burns platformer actors while they are inside it, destroys
 * checkpoints that fall in, and throws splash particles when things enter, leave or shoot it.
 * Trigger enter and exit share one 0.1-second splash throttle and go through SpawnRipples to
 * Splash. Width and Height keep the trigger box, the visual transform, the edge particle emitter
 * and the LavaBulletCollider the same size. The top-layer shader value is held in a property block
 * that LateUpdate applies every frame.
 */
using UnityEngine;
using UnityShared.Sound;
using Butcher.Game.Level;
using Butcher.Game.Particles;
using Butcher.Game.Actors;

namespace Butcher.Game.Objects {
    [RequireComponent(typeof(Collider))]
    public class Lava : MonoBehaviour {
        /// <summary>
        /// Minimum time in seconds between splashes, shared by enter and exit events.
        /// </summary>
        private const float triggerSplashDelay = 0.1f;

        [SerializeField]
        private Renderer lavaRenderer;

        [SerializeField]
        private Transform lavaTransform;

        [SerializeField]
        private BoxCollider lavaCollider;

        [SerializeField]
        private FMODAudioSource liquidSound;

        [SerializeField]
        private ParticleSystem edgeParticles;

        private MaterialPropertyBlock lavaPropertyBlock;

        [SerializeField]
        private LavaBulletCollider lavaBulletCollider;

        [SerializeField]
        private float particleSystemYOffset;

        private Color color = Color.white;

        /// <summary>
        /// Edge particle emission per unit of width; Awake measures it, and it stays 1 if Width is
        /// set before Awake.
        /// </summary>
        private float emissionRateRatio = 1;

        private float nextTriggerSplashTime;

        [SerializeField]
        private bool harmful = true;

        [SerializeField]
        private bool changeParticleSystemColor = true;

        [HideInInspector]
        [Spawner(true)]
        public bool generateSplash;

        [SerializeField]
        private string childParticles = "ChildLava";

        private ParticleSystemData ripplesParticles, childParticlesSystem;

        [Spawner]
        public Color Color {
            get {
                return color;
            }
            set {
                color = value;

                // Reading Renderer.material gives this renderer its own material instance, so the
                // colour change affects only this pool.
                lavaRenderer.material.SetColor("_Color", color);

                if (edgeParticles != null && changeParticleSystemColor) {
                    edgeParticles.startColor = color;
                }
            }
        }

        private void OnTriggerEnter(Collider collider) {
            // Burning applies only to colliders with a rigidbody; a checkpoint is checked only
            // when no PlatformerActor is found.
            if (harmful && collider.attachedRigidbody != null) {
                PlatformerActor platformerActor = collider.attachedRigidbody.GetComponent<PlatformerActor>();

                if (platformerActor != null) {
                    platformerActor.StartLavaBurn();
                } else {
                    Checkpoint checkpoint = collider.attachedRigidbody.GetComponent<Checkpoint>();

                    if (checkpoint != null) {
                        checkpoint.Destroy();
                    }
                }
            }

            // Throttle: a splash is only allowed once the previous one is more than
            // triggerSplashDelay old.
            if (Time.time > nextTriggerSplashTime) {
                nextTriggerSplashTime = Time.time + triggerSplashDelay;
                SpawnRipples(collider.bounds);
            }
        }

        private void OnTriggerExit(Collider collider) {
            if (harmful && collider.attachedRigidbody != null) {
                PlatformerActor platformerActor = collider.attachedRigidbody.GetComponent<PlatformerActor>();

                if (platformerActor != null) {
                    platformerActor.EndLavaBurn();
                }
            }

            if (Time.time > nextTriggerSplashTime) {
                nextTriggerSplashTime = Time.time + triggerSplashDelay;
                SpawnRipples(collider.bounds);
            }
        }

        private void SpawnRipples(Bounds bounds) {
            if (!generateSplash) {
                return;
            }

            var center = bounds.center;
            var size = bounds.size;
            var boxBounds = lavaCollider.bounds;

            // Objects whose centre is more than 8 units below the lava surface make no splash or
            // sound.
            if (center.y < boxBounds.max.y - 8) {
                return;
            }

            liquidSound.PlayOneShot(center);

            // Splashes start 1 unit above the surface, at the object's horizontal position.
            center.y = boxBounds.max.y + 1;

            // Splash flips the Y direction, so this down vector throws droplets upward.
            Splash(center, Vector2.down, 1, 0.4f);

            // Wider objects add angled splashes at both edges; for example, width 10 centred at x
            // = 50 gives splashes at x = 45 and x = 55.
            if (size.x > 4) {
                center.x -= size.x * 0.5f;
                Splash(center, new Vector2(-1, -1), 1, 0.2f);
                center.x += size.x;
                Splash(center, new Vector2(1, -1), 1, 0.2f);
            }
        }

        public void Splash(Vector2 point, Vector2 direction, int amount, float speedMod) {
            SharedParticleSystem.Emit(ripplesParticles, amount, point);

            // The Y flip turns a downward impact direction into upward droplets.
            direction.y *= -1;

            // Each unit of amount gives four droplets at speed 60 to 120 times speedMod plus up to
            // 20 of random scatter; for example, amount 1 and speedMod 0.4 give four droplets at
            // 24 to 48.
            for (int i = 0; i < (4 * amount); ++i) {
                SharedParticleSystem.Emit(
                    childParticlesSystem, 1, point + Vector2.up * 2,
                    direction.normalized * Random.Range(60f, 120f) * speedMod + Random.insideUnitCircle * 20,
                    1, 1, color*0.9f
                );
            }
        }

        private void Awake() {
            ripplesParticles = SharedParticleSystem.GetParticleSystem("Ripples");
            childParticlesSystem = SharedParticleSystem.GetParticleSystem(childParticles);

            if (edgeParticles != null) {
                // Records emission per unit of width so later Width changes keep the same density:
                // a rate of 64 at width 32 gives 2, so width 48 then gets 96.
                emissionRateRatio = edgeParticles.emissionRate / Width;
            }

            lavaPropertyBlock = new MaterialPropertyBlock();
            // Starts the top layer at 0; the Height setter later replaces it.
            lavaPropertyBlock.AddFloat("_TopLayer", 0);
        }

        [Spawner(32)]
        public float Width {
            get {
                return lavaCollider.size.x;
            }
            set {
                if (edgeParticles != null) {
                    edgeParticles.transform.localScale = new Vector3(value, 1, 1);
                    // Scales emission to the new width using the ratio measured in Awake.
                    edgeParticles.emissionRate = emissionRateRatio * value;
                    // The emitter object is switched off and on, and RepairParticles is scheduled
                    // 0.1 seconds later to restart the simulation.
                    edgeParticles.gameObject.SetActive(false);
                    edgeParticles.gameObject.SetActive(true);
                    Invoke("RepairParticles", 0.1f);
                }

                lavaCollider.size = new Vector3(value, lavaCollider.size.y, lavaCollider.size.z);
                // The bullet collider is kept in step, and ResetSize makes it 2 units shorter.
                lavaBulletCollider.ResetSize(lavaCollider.size);
                lavaTransform.localScale = new Vector3(value, lavaTransform.localScale.y, lavaTransform.localScale.z);
            }
        }

        private void RepairParticles() {
            // Restarts the system from time zero and clears its particles before playing it again.
            edgeParticles.Simulate(0, true, true);
            edgeParticles.Play();
        }

        private void LateUpdate() {
            // Applied every frame so the _TopLayer value from Height stays on the renderer.
            lavaRenderer.SetPropertyBlock(lavaPropertyBlock);
        }

        [Spawner(32)]
        public float Height {
            get {
                return lavaCollider.size.y;
            }
            set {
                if (edgeParticles != null) {
                    // Places the edge emitter at the top surface plus the configured offset; for
                    // example, height 32 puts it at 16 + particleSystemYOffset.
                    edgeParticles.transform.localPosition = new Vector3(0, value * 0.5f + particleSystemYOffset, 0);
                }

                lavaCollider.size = new Vector3(lavaCollider.size.x, value, lavaCollider.size.z);
                lavaBulletCollider.ResetSize(lavaCollider.size);
                // The visual is 4 units taller than the collider; for example, height 32 draws 36.
                lavaTransform.localScale = new Vector3(lavaTransform.localScale.x, value + 4, lavaTransform.localScale.z);

                // Example: height 32 gives a top-layer value of 32 * 0.5 - 2 = 14.
                lavaPropertyBlock.AddFloat("_TopLayer", value * 0.5f - 2);
            }
        }
    }
}
