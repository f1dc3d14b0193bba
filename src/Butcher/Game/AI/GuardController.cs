/*
 * Drives a ranged guard enemy by filling the movement controller's feed each frame: Update decides
 * firing and movement, and UpdateAim turns the smoothed target position into an aim point. Victim
 * detection is delegated to AIUtils through callbacks registered in OnEnable, and stagger messages
 * clear the victim and register them again. A static shootingGuard field, shared by every
 * instance, lets one guard at a time fire; a guard takes it when it starts shooting and releases
 * it after its burst, on stagger, or when it has no victim. Firing alternates between a random
 * pause countdown and a random burst length, held in shootingProcess and shootingLimit.
 */
using UnityEngine;
using Butcher.Game.Actors;
using Butcher.Game.Components;
using Butcher.Game.Weapons;
using Butcher.Core;

namespace Butcher.Game.AI {
    [RequireComponent(typeof(WaypointFollower))]
    public class GuardController: MovementController {

        /// <summary>
        /// Distance kept from the victim while riding a vehicle, passed to FloatToTarget.
        /// </summary>
        const float vehicleDistanceToEnemy = 70f;
        const int lockTargetFramesDelay = 6;
        /// <summary>
        /// Starting amplitude factor of the aim wobble in UpdateAim; it drops by 0.1 per aim
        /// update, so a full reset lasts 60 updates.
        /// </summary>
        const float shootingRandomMax = 6f;
        /// <summary>
        /// Frames the guard keeps its last aim after losing its victim, before UpdateAim falls back
        /// to aiming along its facing direction.
        /// </summary>
        const int maxLoosingTargetCooloff = 40;

        WaypointFollower guard;
        PlatformerActor guardActor;
        AIUtils aiUtils;

        /// <summary>
        /// Burst length bounds in frames; integer Random.Range excludes the upper bound, so 5 and
        /// 20 draw a limit of 5 to 19.
        /// </summary>
        [SerializeField]
        int shootingTime = 5;
        [SerializeField]
        int shootingTimeRandom = 20;
        /// <summary>
        /// Pause bounds in frames before the next burst, drawn the same way (40 to 399 with these
        /// values).
        /// </summary>
        [SerializeField]
        int shootingPause = 40;
        [SerializeField]
        int shootingPauseRandom = 400;

        /// <summary>
        /// Half-extents of the elliptical firing range: Update divides the offset to the victim by
        /// these, and the victim is in range when the scaled offset has length at most 1.
        /// </summary>
        float maxShootingDistanceX = 140f;
        float maxShootingDistanceY = 94f;
        [SerializeField]
        float minDistanceToEnemy = 40f;
        [SerializeField]
        Fear fear;
        [SerializeField]
        OthersDetector others;
        [SerializeField]
        bool disableStandingOnVictim;
        [SerializeField]
        bool floatToTarget;

        float lastLaughter = 0f;
        float shootingRandom = shootingRandomMax;
        float shootingRandomOffset;
        float targetDistance;

        PlatformerActor oldVictim;

        Vector2 targetPosition = Vector2.zero;

        Transform debugAim;

        static GuardController shootingGuard = null;

        int shootingProcess = 0;
        int shootingLimit;
        /// <summary>
        /// Per-frame Lerp factor pulling targetPosition toward the victim; lower values make the
        /// aim trail further behind a moving victim.
        /// </summary>
        float targetLaziness = 0.13f;

        int loosingTargetCooloff = 0;

        void Awake() {
            guard = GetComponent<WaypointFollower>();
            guard.isFloating = floatToTarget;
            guardActor = GetComponent<PlatformerActor>();
            fear = GetComponent<Fear>();
            aiUtils = GetComponent<AIUtils>();

            feed.isAbsoluteAim = true;
            feed.interact = false;

            // Random phase so the aim wobble of different guards is out of step.
            shootingRandomOffset = 2f * Mathf.PI * Random.value;
            shootingProcess = Random.Range(shootingPause, shootingPauseRandom);
            shootingLimit = Random.Range(shootingTime, shootingTimeRandom);
        }

        void Start() {
            if(guardActor.DefaultWeapon == WeaponName.RAILGUN) {
                // Railgun guards get fixed timing: with equal bounds, integer Random.Range returns
                // that value, so every later reroll also yields a 90-frame burst limit and a
                // 30-frame pause.
                shootingLimit = shootingTime = shootingTimeRandom = 90;
                shootingProcess = shootingPause = shootingPauseRandom = 30;
                targetLaziness = 0.07f;
            }
        }

        void OnEnable() {
            aiUtils.SenseVictim(OnSenseNewVictim, OnLoseVictim, 0.1f);
        }

        void OnSenseNewVictim(PlatformerActor newVictim) {
            // The sensing helper may delay losing the victim unless a flamethrower is equipped;
            // with no weapon at all it may delay.
            aiUtils.canDelayLosing = guardActor.weapon == null || guardActor.weapon.weaponName != WeaponName.FLAMETHROWER;
            // A new victim restarts the pause countdown and the full aim wobble, so the first shot
            // waits for a freshly drawn pause.
            shootingProcess = Random.Range(shootingPause, shootingPauseRandom);
            guard.ClearMemory();
            shootingRandom = shootingRandomMax;
            if(disableStandingOnVictim) {
                guard.Standing = false;
            }
        }

        void OnLoseVictim() {
        }

        /// <summary>
        /// Stagger drops the victim, registers sensing again with a different interval argument,
        /// releases the shared firing slot and forwards the stagger to the weapon.
        /// </summary>
        void OnStagger() {
            shootingRandom = shootingRandomMax;
            aiUtils.currentVictim = null;
            aiUtils.SenseVictim(OnSenseNewVictim, OnLoseVictim, 0.8f);

            if(shootingGuard == this) {
                shootingGuard = null;
            }

            InterruptWeapon();
        }

        /// <summary>
        /// Same reset as OnStagger, for burn staggers.
        /// </summary>
        void OnBurnStagger() {
            shootingRandom = shootingRandomMax;
            aiUtils.currentVictim = null;
            aiUtils.SenseVictim(OnSenseNewVictim, OnLoseVictim, 0.8f);

            if(shootingGuard == this) {
                shootingGuard = null;
            }

            InterruptWeapon();
        }

        void InterruptWeapon() {
            // DontRequireReceiver keeps weapons without an OnStagger handler from raising an
            // error.
            guardActor.weapon.SendMessage("OnStagger", SendMessageOptions.DontRequireReceiver);
        }

        public override void Update() {
            // Attack inputs are cleared every frame and set again below only when the firing
            // conditions hold.
            feed.shoot = false;
            feed.melee = false;

            if(aiUtils.currentVictim != null) {
                // Reloads the lose-target countdown on every frame a victim is held.
                loosingTargetCooloff = maxLoosingTargetCooloff;

                // oldVictim holds the previous frame's victim, so a passenger presses melee only
                // on the first frame a victim is held.
                if(guardActor.IsPassenger && oldVictim == null) {
                    feed.melee = true;
                }

                Vector2 anchor = guardActor.SightPosition - aiUtils.currentVictim.SightPosition;

                anchor.x /= maxShootingDistanceX;
                anchor.y /= maxShootingDistanceY;

                // For example, an offset of (70, 47) scales to (0.5, 0.5), length about 0.71,
                // which is in range; (150, 0) gives about 1.07, and the guard does not fire.
                targetDistance = anchor.magnitude;

                if(targetDistance <= 1f) {
                    // Passengers snap straight to the victim; others close 13% of the gap per
                    // frame, or 7% with a railgun.
                    targetPosition = Vector2.Lerp(targetPosition, aiUtils.currentVictim.SightPosition, guardActor.IsPassenger ? 1f : targetLaziness);

                    // The shared slot counts as free when nobody holds it, when this guard holds
                    // it, or when its holder's actor is disabled or dead; otherwise this guard's
                    // countdown stays frozen.
                    if(shootingGuard == null || shootingGuard == this || !shootingGuard.guardActor.enabled || shootingGuard.guardActor.IsDead) {
                        shootingProcess--;

                        // Fires while the countdown is at or below zero: with shootingLimit 10 it
                        // fires at 0 through -11 (12 frames), and then the check below rerolls
                        // pause and limit and frees the slot.
                        if(shootingProcess <= 0) {
                            // Passengers fire the vehicle's weapon, not their own.
                            Weapon weapon = guardActor.IsPassenger ? guardActor.vehicle.Weapon : guardActor.weapon;
                            // AK special case
                            if(weapon.fireMode == FireMode.BURST) {
                                // The trigger is pressed only on even level frames, so the input
                                // toggles every frame.
                                feed.shoot = (GameManager.LevelFrames % 2L == 0L);
                            } else {
                                // Is it safe to fire?
                                feed.shoot = !guardActor.IsPassenger || guardActor.vehicle.IsWeaponClear(aiUtils.currentVictim.CenterPosition);
                            }

                            shootingGuard = this;
                        }
                        if(shootingProcess < -shootingLimit) {
                            shootingProcess = Random.Range(shootingPause, shootingPauseRandom);
                            shootingLimit = Random.Range(shootingTime, shootingTimeRandom);
                            shootingGuard = null;
                        }
                    }
                }
            } else {
                if(shootingGuard == this) {
                    shootingGuard = null;
                }

                // The countdown only advances while the weapon has no canAutoSwitch check or the
                // check passes, so UpdateAim holds the old aim until then.
                if(loosingTargetCooloff > 0) {
                    if(guardActor.weapon.canAutoSwitch == null || guardActor.weapon.canAutoSwitch()) {
                        loosingTargetCooloff--;
                    }
                }
            }

            feed.moveLeft = false;
            feed.moveRight = false;
            feed.jump = false;
            feed.jumpOff = false;

            // Fear rewrites the feed and returns early, which skips the dead-victim check and the
            // oldVictim update at the end for this frame.
            if(fear != null && fear.isFear) {
                fear.ChangeFeed(ref feed);
                return;
            } else {
                if(guardActor.IsPassenger) {
                    // Vehicle riders follow the SPECIAL_ENEMY waypoint group and float toward the
                    // victim, or toward the waypoint when there is no victim.
                    guard.UseWaypoints(WaypointManager.GroupType.SPECIAL_ENEMY, 30f);
                    if(guard.CurrentWaypoint != null) {
                        if(aiUtils.currentVictim != null) {
                            aiUtils.FloatToTarget(feed, aiUtils.currentVictim.SightPosition, vehicleDistanceToEnemy);
                        } else {
                            aiUtils.FloatToTarget(feed, guard.CurrentWaypoint.Position, 0);
                        }
                    }

                    // Riders get no aim wobble.
                    shootingRandom = 0f;
                } else {
                    if(!guard.Standing) {
                        guard.UseWaypoints();
                    }

                    // A chainsaw guard chases a held victim even while standing or without a
                    // waypoint.
                    bool noticeTheChainsaw = aiUtils.currentVictim != null && guardActor.weapon.weaponName == WeaponName.CHAINSAW;
                    if(noticeTheChainsaw || (!guard.Standing && (guard.CurrentWaypoint != null))) {
                        if(aiUtils.currentVictim != null) {
                            if(floatToTarget) {
                                aiUtils.FloatToTarget(feed, aiUtils.currentVictim.SightPosition, minDistanceToEnemy);
                            } else {
                                aiUtils.WalkToTarget(feed, aiUtils.currentVictim.SightPosition, minDistanceToEnemy);
                            }

                            if(others != null && others.IsNearSomeoneElse()) {
                                others.Repel(feed);
                            }
                        } else {
                            if(floatToTarget) {
                                aiUtils.FloatToTarget(feed, guard.CurrentWaypoint.Position, 0);
                            } else {
                                aiUtils.JumpToTarget(feed, guard.CurrentWaypoint.Position);
                                aiUtils.WalkToTarget(feed, guard.CurrentWaypoint.Position, 0);
                            }
                        }
                    }
                }
            }

            // ReferenceEquals bypasses Unity's overloaded null check, so a victim whose object was
            // destroyed still reaches the IsDead test and gets cleared.
            if((!ReferenceEquals(aiUtils.currentVictim, null)) && aiUtils.currentVictim.IsDead) {
                // Laughs at most once every 2 seconds, and then only with a 20% chance per frame.
                if(Time.time - lastLaughter > 2f && Random.value > 0.8f) {
                    guardActor.Laugh();
                    lastLaughter = Time.time;
                }

                aiUtils.currentVictim = null;
            }

            oldVictim = aiUtils.currentVictim;
        }

        /// <summary>
        /// Aims at the lagged targetPosition plus a lead and a decaying wobble while a victim is
        /// held; once the lose-target countdown hits zero it switches to relative aim along the
        /// facing direction.
        /// </summary>
        public override void UpdateAim() {
            if(aiUtils.currentVictim != null) {
                feed.isAbsoluteAim = true;
                feed.aim = targetPosition;

                // Hack to predict victim movement
                const float aimInTheFuture = 6f;
                // Leads the victim by six times its platform velocity.
                feed.aim += aiUtils.currentVictim.platformer.PlatformVelocity * aimInTheFuture;

                if(shootingRandom > 0f) {
                    Vector2 anchor = targetPosition - guardActor.SightPosition;
                    // perpDot is how far the lagged targetPosition sits from the victim across the
                    // line of fire; the wobble is reduced by that amount so lag and wobble do not
                    // add up.
                    float perpDot = Mathf.Abs(Vector2.Dot(new Vector2(anchor.y, -anchor.x).normalized, targetPosition - aiUtils.currentVictim.SightPosition));

                    // The wobble grows with distance: shootingRandom 6 at targetDistance 0.5 gives
                    // 3 before perpDot is subtracted, and Max keeps it from going below 0.
                    float perpMult = shootingRandom * targetDistance;
                    // The offset traces a Lissajous-like curve with angular rates of 10 and 13
                    // radians per second.
                    feed.aim += new Vector2(Mathf.Cos(Time.time * 10f + shootingRandomOffset), Mathf.Sin(1.3f * (Time.time * 10f + shootingRandomOffset))) * 
                        Mathf.Max(0, perpMult - perpDot);

                    shootingRandom -= 0.1f;
                    if(shootingRandom <= 0f) {
                        shootingRandom = 0f;
                    }
                }

                // Only guards on foot turn to face the aim point; an exact tie keeps the current
                // direction.
                if(guardActor.vehicle == null) {
                    if(feed.aim.x < guardActor.SightPosition.x) {
                        guardActor.Direction = CharacterDirection.LEFT;
                    } else if(feed.aim.x > guardActor.SightPosition.x) {
                        guardActor.Direction = CharacterDirection.RIGHT;
                    }
                }
            } else if(loosingTargetCooloff == 0) { // Loosing target cooloff
                // Relative aim: the aim set below is a direction, not a world point.
                feed.isAbsoluteAim = false;

                if(guardActor.vehicle == null) {
                    if(feed.moveLeft) {
                        aiUtils.UpdateDirection(CharacterDirection.LEFT);
                    }

                    if(feed.moveRight) {
                        aiUtils.UpdateDirection(CharacterDirection.RIGHT);
                    }
                } else {
                    guardActor.Direction = guardActor.vehicle.Direction;
                }

                if(loosingTargetCooloff == 0) { // Second if because of the chaining above
                    // Aims along Vector2.right scaled by the direction's integer value;
                    // targetPosition is placed at that offset from the sight point, so the Lerp
                    // starts from there when a victim is next held.
                    feed.aim = Vector2.right * (int)guardActor.Direction;
                    targetPosition = guardActor.SightPosition + feed.aim;
                }
            }
        }
    }
}
