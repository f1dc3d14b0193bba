/*
 * Drives a directional flame jet that is wired into a circuit. Start copies InitState into the
 * circuit state and caches the modulator, sound and sprite, and Update passes that state through
 * the SignalModulator every frame. While the result is ON, the trap plays its sound and first runs
 * a warm-up of one spark per frame. After that it launches a pooled ExplosionPart flame at a fixed
 * interval. An OFF result stops the sound and re-arms the warm-up, and incoming signals or
 * Open/Close only change the stored state that Update reads.
 */
using Butcher.Core;
using UnityEngine;
using UnityShared.Sound;
using Butcher.Game.Particles;
using Butcher.Game.Level;

namespace Butcher.Game.Objects {
    /// <summary>
    /// Values run counter-clockwise in 45-degree steps starting from RIGHT, and the integer value
    /// also indexes the sprites array.
    /// </summary>
    public enum FlameTrapDirection {
        RIGHT,
        UP_RIGHT,
        UP,
        UP_LEFT,
        LEFT,
        DOWN_LEFT,
        DOWN,
        DOWN_RIGHT
    }

    public class FlameTrap : CircuitElement {
        /// <summary>
        /// Number of spark-only frames after the trap turns on, before real flames are launched.
        /// </summary>
        private const int maxInitDelay = 30;

        [Spawner(FlameTrapDirection.UP)]
        public FlameTrapDirection Direction;

        [Spawner(CircuitSignal.OFF)]
        public CircuitSignal InitState;

        private int delay;

        [SerializeField]
        private ExplosionPart particlePrefab;

        [SerializeField]
        private Sprite[] sprites;

        private SignalModulator modulator;

        private FMODAudioSource burningSound;
        private ParticleSystemData explosionSparkParticles;
        private float flameSpeed = 4;
        private int minLife = 20;
        private int maxLife = 25;
        private int flameDelay = 5;
        /// <summary>
        /// Counts down during warm-up and is reset to maxInitDelay only when the trap turns off
        /// while its sound is playing.
        /// </summary>
        private int initDelay = maxInitDelay;

        public void Open() {
            // Sets the state directly, so unlike ProcessSignal it leaves the modulator timer
            // alone.
            state = CircuitSignal.ON;
        }

        public void Close() {
            state = CircuitSignal.OFF;
        }

        private void Start() {
            explosionSparkParticles = SharedParticleSystem.GetParticleSystem("ExplosionSpark");

            state = InitState;
            modulator = GetComponent<SignalModulator>();
            burningSound = GetComponent<FMODAudioSource>();
            // The sprites array needs one entry per direction, in enum order, or this lookup goes
            // out of range.
            GetComponent<SpriteRenderer>().sprite = sprites[(int)Direction];
        }

        private void Update() {
            CircuitSignal signal = modulator.ModulateInput(state);

            if (signal == CircuitSignal.ON) {
                if (!burningSound.IsPlaying) {
                    burningSound.Play();
                }

                // Turns the enum index into radians: for example UP is 2, giving 2 * 2π / 8 = π/2
                // and the vector (0, 1).
                float angle = ((int)(Direction)) * Mathf.PI * 2 / 8;

                if (initDelay > 0) {
                    initDelay--;
                    // Holding delay at flameDelay makes the first check after warm-up succeed at
                    // once, so the first flame fires on the first frame after the sparks stop.
                    delay = flameDelay;
                    // Sparks get up to ±4 degrees of jitter, while the real flames below use the
                    // exact angle.
                    angle += Random.Range(-4f, 4f) * Mathf.Deg2Rad;

                    SharedParticleSystem.Emit(
                        explosionSparkParticles, 1, transform.position,
                        new Vector2(Mathf.Cos(angle), Mathf.Sin(angle))
                        * flameSpeed / Time.deltaTime, 12, 0.4f
                    );

                    return;
                }

                // After the first flame delay restarts at 0, so the compare is true every sixth
                // frame (0 through 5).
                bool emitFlame = (delay++ == flameDelay);

                if (emitFlame) {
                    ExplosionPart part = ObjectPool.Next(particlePrefab);

                    part.owner = null;
                    part.physical.angularVelocity = 0;
                    // With gravity zeroed and no spin, the flame moves in a straight line along
                    // the jet.
                    part.physical.gravity.y = 0;
                    // The integer overload of Random.Range excludes the max, so life is 20 to 24.
                    part.life = Random.Range(minLife, maxLife);
                    part.warmingDelay = 10;
                    part.actorBurnDamage = 40;
                    part.deathOnCollision = false;
                    part.flameParticleLifeMul = 0.2f;
                    part.childFlameParticleLifeMul = 0.8f;
                    part.flameInterval = 2;
                    part.childFlameInterval = 4;
                    part.physical.RealPosition = transform.position;
                    part.physical.velocity = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * flameSpeed;

                    ObjectPool.Done(part);

                    delay = 0;
                }
            } else if (burningSound.IsPlaying) {
                burningSound.Stop();
                initDelay = maxInitDelay;
            }
        }

        protected override void ProcessSignal(CircuitSignal signal) {
            state = signal;

            if (state == CircuitSignal.ON) {
                // A rising ON signal restarts the modulator's timing, so it starts from the same
                // point on each activation.
                modulator.ResetTimer();
            }
        }
    }
}
