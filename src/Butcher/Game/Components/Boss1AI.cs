/*
 * Runs a three-phase boss fight against the level's player. An ON circuit signal starts Phases,
 * which runs Phase1, Phase2 and Phase3 in turn as health falls past minHPInPhase. Each phase
 * starts a stalking loop (SlowlyFollow) and an attack loop, either spike shots or a saw-aiming
 * light with pooled saws. The phase keeps both loops in followCoroutine and spikesCoroutine so the
 * next phase can stop them. DestroyMessage takes damage, updates the HUD, limits hurt effects to
 * one burst per 0.1 s and, at zero health, starts Dying. Start calls SetAnimParameter, so it
 * depends on the animators that Awake caches.
 */
using System;
using System.Collections;
using Butcher.CameraUtils;
using Butcher.Core;
using Butcher.Game.Actors;
using Butcher.Game.Actors.Props;
using Butcher.Game.Level;
using Butcher.Game.Objects;
using Butcher.Game.Particles;
using Butcher.Game.UI;
using UnityEngine;
using UnityShared.Common;
using UnityShared.DataConatiners;
using UnityShared.Sound;
using Random = UnityEngine.Random;

namespace Butcher.Game.Components {
    public class Boss1AI : CircuitElement {
        [SerializeField] private string hudName = "boss";

        /// <summary>
        /// Starting health, and the divisor for the HUD percentage in UpdateHP.
        /// </summary>
        private const float initHP = 50_000;
        /// <summary>
        /// Damage each phase may take before Phases moves on. From full health Phase1 ends below
        /// 50000 - 16660 = 33340. Later thresholds count from the health at each phase's start, so
        /// an overshooting hit shifts them.
        /// </summary>
        private const float maxHurtInOneSession = 16660f;

        [SerializeField] private Boss1Spikes[] spikes;
        [SerializeField] private Boss1Spikes leftArmor;
        [SerializeField] private Boss1Spikes rightArmor;
        [SerializeField] public LayerMask playerMask;

        [SerializeField] public LayerMask killableMask;

        private float health;
        private float minHPInPhase;
        private PlatformerActor target;

        [SerializeField] public FMODAudioSource onTargetHit;
        [SerializeField] public FMODAudioSource onShoot;
        [SerializeField] public FMODAudioSource onRelease;
        [SerializeField] public FMODAudioSource onGetHit;
        [SerializeField] public FMODAudioSource onWetTargetHit;
        [SerializeField] private GameObject alarm;

        [SerializeField] private Boss1Gib[] bigGibs;

        private float startAngle;

        private Animator[] spikesAnimators;
        private Animator leftArmorAnimator;
        private Animator rightArmorAnimator;

        [SerializeField] private FMODAudioSource engine;
        [SerializeField] private Animator deckAnimator;
        [SerializeField] private GameObject deathLight;

        private HUD connectedHUD;

        private Rigidbody ownRigidbody;

        private Collider[] colliders;

        private EventObject eventObj;

        private Vector2 oldPos;
        private Vector2 backingOffPos;

        [SerializeField] public PersistentShit gibParticle;

        [SerializeField] public FMODAudioSource goreSound;
        [SerializeField] public FMODAudioSource deathCrySound;
        [SerializeField] public FMODAudioSource crySound;

        [SerializeField] private Boss1EyeFollower[] eyeFollowers;
        [SerializeField] private GameObject core;

        private Vector2 center;

        [SerializeField] private Saw sawPrefab;
        [SerializeField] private GameObject sawLight;
        /// <summary>
        /// Pool of saws filled in Awake and reused in turn by SpawnSaws. A const field may be used
        /// before its declaration, so maxSaws works here.
        /// </summary>
        private Saw[] sawInstances = new Saw[maxSaws];
        /// <summary>
        /// Boss1Saw components added to the pooled saws, kept at the same index as their Saw.
        /// </summary>
        private Boss1Saw[] bossSawInstance = new Boss1Saw[maxSaws];

        private const int maxSaws = 5;

        private Coroutine spikesCoroutine;
        private Coroutine followCoroutine;
        private Coroutine phaseCoroutine;

        private ParticleSystemData railgunImpactParticles;

        /// <summary>
        /// Starts at negative infinity so the very first hit always passes the 0.1 s effect limit
        /// in DestroyMessage.
        /// </summary>
        private float lastHurtTime = float.NegativeInfinity;

        private bool isDying;

        private bool isAttacking;
        /// <summary>
        /// Frames left during which the saw light keeps its old aim. SpawnSaws sets it to 30 and
        /// SawLightFollowPlayer counts it down.
        /// </summary>
        private int sawLightFollowCurrentSaw;

        /// <summary>
        /// Pool index, increased before use, so the first spawned saw is index 1.
        /// </summary>
        private int currentSaw;

        /// <summary>
        /// Phases sets this to 0, then to 1 when Phase2 starts, and leaves it there for Phase3.
        /// </summary>
        public int Iteration { get; private set; }

        private void Awake() {
            railgunImpactParticles = SharedParticleSystem.GetParticleSystem("RailgunImpact");

            spikesAnimators = new Animator[spikes.Length];
            for (int t = 0; t < spikes.Length; t++) {
                spikesAnimators[t] = spikes[t].GetComponent<Animator>();
            }

            leftArmorAnimator = leftArmor.GetComponent<Animator>();
            rightArmorAnimator = rightArmor.GetComponent<Animator>();

            ownRigidbody = GetComponent<Rigidbody>();

            colliders = GetComponentsInChildren<Collider>();

            // Makes maxSaws inactive saws under the level's objects container, each with a
            // Boss1Saw, so Phase3 only reuses them and never creates saws.
            for (int t = 0; t < maxSaws; t++) {
                var saw = Utils.Create(sawPrefab, LevelManager.Instance.ObjectsContainer);
                saw.name = "boss_saw";
                saw.gameObject.SetActive(false);
                bossSawInstance[t] = saw.gameObject.AddComponent<Boss1Saw>();
                sawInstances[t] = saw;
            }

            eventObj = this.Events();

            Iteration = 0;
        }

        private void Start() {
            connectedHUD = HUD.Get(hudName);

            health = initHP;

            if (connectedHUD != null) {
                connectedHUD.Enable();
            }

            UpdateHP();

            oldPos = transform.position;

            SetAnimParameter("Shield", 1f);
            SetAnimParameter("HP", 0f);

            center = transform.position;

            alarm.SetActive(false);

            // The boss starts 320 units above center; Phase1 brings it down to center.
            transform.position += Vector3.up * 320f;

            // Spike positions are refreshed after the move upward.
            for (int t = 0; t < spikes.Length; t++) {
                spikes[t].UpdatePosition();
            }

            sawLight.SetActive(false);
        }

        private void UpdateHP() {
            if (connectedHUD != null) {
                // Percentage rounded up. For example, 33340 of 50000 is 66.68, shown as 67, and a
                // small negative health shows 0.
                connectedHUD.UpdateValue("health", Mathf.CeilToInt(100f * (health / initHP)));
            }
        }

        private void Update() {
            var speed = (Vector2) transform.position - oldPos;
            // Sound parameter rises with distance moved since last frame: 0.5 when still, 0.9 at
            // one unit per frame.
            engine.SetParameter(0, 0.5f + 0.4f * speed.magnitude);

            oldPos = transform.position;

            if (target != null) {
                for (int t = 0; t < eyeFollowers.Length; t++) {
                    eyeFollowers[t].Follow(target.CenterPosition);
                }
            }

            // While attacking, keeps the boss within 160 units horizontally and 100 vertically of
            // the target's center. For example, boss x 500 and target x 300 gives diffX 200, so x
            // is pulled to 460.
            if (!isDying && isAttacking && target != null) {
                var targetPos = target.CenterPosition;
                var selfPos = transform.position;

                float diffX = selfPos.x - targetPos.x;
                float diffY = selfPos.y - targetPos.y;

                if (diffX > 160) {
                    selfPos.x = targetPos.x + 160;
                }

                if (diffX < -160) {
                    selfPos.x = targetPos.x - 160;
                }

                if (diffY > 100) {
                    selfPos.y = targetPos.y + 100;
                }

                if (diffY < -100) {
                    selfPos.y = targetPos.y - 100;
                }

                transform.position = selfPos;
            }
        }


        protected override void ProcessSignal(CircuitSignal signal) {
            if (signal == CircuitSignal.ON) {
                target = ScriptEnvironment.CurrentLevel.player;
                // The listener is removed in Dying. Until then, a player kill stops the fight.
                Events.OnEvent(target, "kill", OnPlayerKill);

                StartCoroutine(Phases());
            }
        }

        private void OnPlayerKill(EventObject owner, object data) {
            Debug.Log("player killed");
            // Stops every coroutine on this component, Phases and the phase loops included. Update
            // keeps clamping and eye-following.
            StopAllCoroutines();
        }

        private IEnumerator Phases() {
            var waitForFrame = new WaitForEndOfFrame();

            Iteration = 0;

            // StartCoroutine runs Phase1 up to its first yield right away, so minHPInPhase is set
            // before the loop below tests it.
            phaseCoroutine = StartCoroutine(Phase1());

            while (health > minHPInPhase) {
                yield return waitForFrame;
            }

            Iteration++;
            // Stops only the phase coroutine. The follow and spike loops it started keep running
            // until Phase2 stops them.
            StopCoroutine(phaseCoroutine);
            phaseCoroutine = StartCoroutine(Phase2());

            while (health > minHPInPhase) {
                yield return waitForFrame;
            }

            StopCoroutine(phaseCoroutine);
            // No wait follows Phase3. Phases ends here, and the fight then ends only through death
            // in DestroyMessage.
            phaseCoroutine = StartCoroutine(Phase3());

            yield return null;
        }


        private IEnumerator Phase1() {
            minHPInPhase = health - maxHurtInOneSession;

            SetAnimParameter("Shield", 1f);
            SetAnimParameter("HP", 0f);

            crySound.PlayOneShot(transform.position);

            var frame = new WaitForEndOfFrame();
            float firstTime = Time.time;

            Vector2 startPos = transform.position;

            // Eases from the raised start to center over 2 seconds, the fraction going from 0 to
            // 1.
            while (Time.time < firstTime + 2f) {
                transform.position = Vector3.Slerp(startPos, center, (Time.time - firstTime) / 2f);
                yield return frame;
            }

            yield return new WaitForSeconds(0.3f);

            // Turns on the distance clamp in Update.
            isAttacking = true;

            eventObj.Trigger("phase1");
            eventObj.Trigger("phase1_chase");
            spikesCoroutine = StartCoroutine(SingleSpike(0.1f, 1f));

            followCoroutine = StartCoroutine(SlowlyFollow(new Vector2(2, 1), 0.8f, 0.3f, 1f, null));

            // SlowlyFollow only ends when target is null, so this phase normally waits until
            // Phases stops it.
            yield return followCoroutine;
        }


        private IEnumerator Phase2() {
            // These loops were started by the previous phase and are separate coroutines, so they
            // must be stopped here or they would keep running.
            if (followCoroutine != null) {
                StopCoroutine(followCoroutine);
            }

            if (spikesCoroutine != null) {
                StopCoroutine(spikesCoroutine);
            }

            alarm.gameObject.SetActive(true);

            minHPInPhase = health - maxHurtInOneSession;

            SetAnimParameter("Shield", 1f);
            SetAnimParameter("HP", 1f);

            crySound.PlayOneShot(transform.position);

            eventObj.Trigger("phase2");

            ReleaseAllSpikes();

            yield return new WaitForSeconds(0.5f);

            eventObj.Trigger("phase2_chase");
            // Same spike attack as Phase1, but with a 0.7 s delay instead of 1 s.
            spikesCoroutine = StartCoroutine(SingleSpike(0.1f, 0.7f));

            // Faster stalking than Phase1 (3, 1.5 versus 2, 1) with a shorter longest lunge.
            followCoroutine = StartCoroutine(SlowlyFollow(new Vector2(3, 1.5f), 0.8f, 0.3f, 0.8f, null));

            yield return followCoroutine;
        }

        private IEnumerator Phase3() {
            sawLight.SetActive(true);

            if (followCoroutine != null) {
                StopCoroutine(followCoroutine);
            }

            if (spikesCoroutine != null) {
                StopCoroutine(spikesCoroutine);
            }

            alarm.gameObject.SetActive(true);

            minHPInPhase = health - maxHurtInOneSession;

            SetAnimParameter("Shield", 1f);
            SetAnimParameter("HP", 1f);

            crySound.PlayOneShot(transform.position);

            eventObj.Trigger("phase3");

            ReleaseAllSpikes();

            yield return new WaitForSeconds(0.5f);

            eventObj.Trigger("phase3_chase");

            // The saw light takes the attack slot, so the next phase change or death stops it like
            // the spikes.
            spikesCoroutine = StartCoroutine(SawLightFollowPlayer());

            // SpawnSaws is passed as onStop, so one saw is launched at the start of every stalking
            // cycle, just before the 0.8 s pause.
            followCoroutine = StartCoroutine(SlowlyFollow(new Vector2(2.4f, 1.2f), 0.8f, 0.3f, 0.8f, SpawnSaws));

            yield return followCoroutine;
        }

        private IEnumerator SawLightFollowPlayer() {
            var waitFrame = new WaitForEndOfFrame();

            Vector3 fluidTargetPos = target.CenterPosition;
            Vector3 targetPos = target.CenterPosition;
            while (true) {
                // Right after a saw spawns, the aim point stays frozen for the remaining countdown
                // frames.
                if (sawLightFollowCurrentSaw > 0) {
                    sawLightFollowCurrentSaw--;
                } else {
                    targetPos = target.CenterPosition;
                }

                // Moves 20% of the way to the aim point each frame, so the light turns smoothly.
                fluidTargetPos = Vector3.Lerp(fluidTargetPos, targetPos, 0.2f);

                // Rotates the light about Z to point from the boss to the eased point, in degrees.
                sawLight.transform.eulerAngles =
                    new Vector3(0, 0, Mathf.Atan2(fluidTargetPos.y - transform.position.y,
                            fluidTargetPos.x - transform.position.x) *
                        Mathf.Rad2Deg);

                yield return waitFrame;
            }
        }


        /// <summary>
        /// Repeats until target is null: take direction and distance to the target, call onStop,
        /// pause breakTime, then lunge along that fixed direction for a time that grows with
        /// distance.
        /// </summary>
        private IEnumerator SlowlyFollow(Vector2 speed, float breakTime, float minAttackTime, float maxAttackTime,
            Action onStop) {
            var waitFrame = new WaitForEndOfFrame();

            float waitTime = Time.time;
            while (target != null) {
                var targetPos = target.CenterPosition;
                var diff = targetPos - transform.position;
                var mag = diff.magnitude;
                // A zero distance leaves diff invalid; the mag > 0 check below skips moving in
                // that case.
                diff /= mag;

                if (onStop != null) {
                    onStop();
                }

                waitTime = Time.time;
                while (Time.time < waitTime + breakTime) {
                    yield return waitFrame;
                }

                // mag / 120 is clamped by Lerp. For example, distance 60 with 0.3..1 gives 0.65 s,
                // and 120 or more gives 1 s.
                float attackTime = Mathf.Lerp(minAttackTime, maxAttackTime, mag / 120f);

                waitTime = Time.time;
                while (Time.time < waitTime + attackTime) {
                    if (mag > 0f) {
                        // Weights speed by axis. A purely horizontal direction with speed (2, 1)
                        // moves 2 units per frame; a vertical one moves 1.
                        float targetSpeed = diff.x * diff.x * speed.x + diff.y * diff.y * speed.y;

                        // The step is capped at the starting distance. mag is not lowered while
                        // moving, so the cap limits each frame's step, not the total travel.
                        transform.position += diff * Mathf.Min(targetSpeed, mag);
                    }

                    yield return waitFrame;

                    // Adds a short extra wait for each frame while the game is paused.
                    if (GameManager.IsPaused) {
                        yield return new WaitForSeconds(0.001f);
                    }
                }

                yield return null;
            }
        }


        private IEnumerator SingleSpike(float time, float delayTime) {
            while (true) {
                // Scans spikes in order. The first one that detects the target fires, and the scan
                // waits until its shot finishes, so only one spike is active at a time.
                for (int t = 0; t < spikes.Length; t++) {
                    var spike = spikes[t];

                    if (spike.IsPlayerDetected(target.CenterPosition)) {
                        spike.ShootWithWarning(target, time, delayTime);

                        while (spike.IsCoroutineActive) {
                            yield return null;
                        }
                    }
                }

                yield return null;
            }
        }

        private void SpawnSaws() {
            sawLightFollowCurrentSaw = 30;

            // Reuses the pool round-robin, overwriting the oldest saw.
            currentSaw = (currentSaw + 1) % maxSaws;

            sawInstances[currentSaw].transform.position = transform.position;
            bossSawInstance[currentSaw].target = target;
            // Aims the saw at the target's current position before showing it.
            bossSawInstance[currentSaw].Reset();

            sawInstances[currentSaw].gameObject.SetActive(true);
        }

        private void DestroyMessage(DestructionData data) {
            // Hits are ignored once dying and when they do no damage.
            if (isDying) {
                return;
            }

            if (data.hurt == 0f) {
                return;
            }

            // Health always drops. Only the sound, particles and animation are limited to once per
            // 0.1 s.
            health -= data.hurt;

            if (Time.time > lastHurtTime + 0.1f) {
                crySound.PlayOneShot(transform.position);
                for (int t = 0; t < 40; t++) {
                    // Forty sparks scattered within 32 units of the hit. Their velocity comes from
                    // the hit force divided by the fixed time step.
                    SharedParticleSystem.Emit(railgunImpactParticles, 1,
                        data.point + Random.insideUnitCircle * 32f,
                        (data.force * 0.8f * Random.value + Random.insideUnitCircle * 2f) / Time.fixedDeltaTime,
                        1f, 0.25f + Random.value * 2f, new Color(1, 0.8f, 0.4f, 1));
                }

                TriggerHurtAnimation();

                onGetHit.PlayOneShot(transform.position);
                lastHurtTime = Time.time;
            }


            UpdateHP();

            if (health <= 0f) {
                // Set before stopping coroutines so later hits return early. Dying is started
                // after StopAllCoroutines so that call does not stop it.
                isDying = true;
                StopAllCoroutines();
                alarm.SetActive(false);
                engine.Stop();
                StartCoroutine(Dying());
            }
        }

        private void SpawnBigGibs(Vector2 pos) {
            // Each gib prefab is spawned twice at the position, with random push and spin.
            for (int t = 0; t < 2; t++) {
                for (int i = 0; i < bigGibs.Length; i++) {
                    var gib = Utils.Create(bigGibs[i], LevelManager.Instance.ObjectsContainer);
                    gib.transform.position = pos;

                    var rigidbody = gib.GetComponent<Rigidbody>();
                    rigidbody.AddForce(Random.insideUnitCircle * 1.2f);
                    rigidbody.AddTorque(Vector3.forward * Random.Range(-1f, 1f));
                }
            }
        }

        /// <summary>
        /// Fires the same Hurt trigger on every spike, both armors and the deck.
        /// </summary>
        private void TriggerHurtAnimation() {
            for (int t = 0; t < spikesAnimators.Length; t++) {
                spikesAnimators[t].SetTrigger("Hurt");
            }

            leftArmorAnimator.SetTrigger("Hurt");
            rightArmorAnimator.SetTrigger("Hurt");

            deckAnimator.SetTrigger("Hurt");
        }

        /// <summary>
        /// Sets one float on every spike, both armors and the deck so they stay in step.
        /// </summary>
        private void SetAnimParameter(string param, float weight) {
            for (int t = 0; t < spikesAnimators.Length; t++) {
                spikesAnimators[t].SetFloat(param, weight);
            }

            leftArmorAnimator.SetFloat(param, weight);
            rightArmorAnimator.SetFloat(param, weight);

            deckAnimator.SetFloat(param, weight);
        }

        private IEnumerator Dying() {
            core.SetActive(false);

            sawLight.SetActive(false);

            deathLight.gameObject.SetActive(true);

            ReleaseAllSpikes();

            if (target != null) {
                Events.OffEvent(target, "kill", OnPlayerKill);
            }

            eventObj.Trigger("kill");

            deathCrySound.PlayOneShot(transform.position);

            // Turns off every child collider, including any trigger on Boss1HurtArea children, so
            // the wreck no longer takes hits or deals contact damage.
            for (int t = 0; t < colliders.Length; t++) {
                colliders[t].enabled = false;
            }

            // Breaks the spikes one at a time, 0.2 s apart, then the left and right armor.
            for (int t = 0; t < spikes.Length; t++) {
                SpawnBigGibs(spikes[t].transform.position);
                spikes[t].Die();
                yield return new WaitForSeconds(0.2f);
            }

            leftArmor.Die();
            SpawnBigGibs(leftArmor.transform.position);
            yield return new WaitForSeconds(0.2f);

            rightArmor.Die();
            SpawnBigGibs(rightArmor.transform.position);
            yield return new WaitForSeconds(1f);

            ownRigidbody.isKinematic = false;

            // Unity destroys the object at the end of the frame, so the kill_end event below still
            // fires.
            Destroy(gameObject);

            eventObj.Trigger("kill_end");
        }

        /// <summary>
        /// Called at each phase change and at death.
        /// </summary>
        private void ReleaseAllSpikes() {
            for (int t = 0; t < spikes.Length; t++) {
                spikes[t].Release();
            }
        }
    }
}
