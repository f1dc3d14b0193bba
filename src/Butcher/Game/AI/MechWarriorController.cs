/*
 * Drives a mech enemy through a timed cycle of attacking, following and patrolling. Sensing a
 * victim stores it in lastTarget and starts a coroutine that sets ATTACK until one shot is
 * counted, then FOLLOWING for 1 to 4 seconds, then WAYPOINTS for 0.5 to 2 seconds, and repeats.
 * Losing the victim stops the coroutine and sets WAYPOINTS. Update reads aiState every frame to
 * produce movement and fire inputs, with melee taking over at close range, and UpdateAim points at
 * lastTarget's center. Turning and weapon switches are rate-limited by timestamps.
 */
using UnityEngine;
using System.Collections;
using Butcher.Game.Actors;
using Butcher.Game.Components;
using Butcher.Game.Weapons;
using Butcher.Core;

namespace Butcher.Game.AI {
    public class MechWarriorController : MovementController {
        enum AIState {
            FOLLOWING, WAYPOINTS, ATTACK
        }

        /// <summary>
        /// Frames in ATTACK between shots; movement stops at 25, so the last 15 frames before
        /// firing are spent standing.
        /// </summary>
        const int shootDelay = 40;
        const int shootTele = 15;

        /// <summary>
        /// Minimum seconds between weapon switches and between direction changes.
        /// </summary>
        const float weaponSwitchDelay = 0.2f;
        const float directionSwitchDelay = 1f;

        [SerializeField]
        HeavyWalker heavyWalker;

        PlatformerActor guardActor;
        WaypointFollower follower;
        PlatformerActor lastTarget;
        AIUtils aiUtils;
        int shots = 0;
        int shootTime = 0;

        [HideInInspector]
        public bool suspended;

        AIState aiState = AIState.WAYPOINTS;

        Coroutine aiStatesCoroutine;

        LayerMask enemyLayer;

        Vector2 ownPos, targetPos;
        float distance;
        bool isTargetVisible;

        System.Collections.IEnumerator aiStates;

        void Awake() {
            guardActor = GetComponent<PlatformerActor>();
            follower = GetComponent<WaypointFollower>();
            aiUtils = GetComponent<AIUtils>();
            enemyLayer = LayerMask.GetMask("Enemy");

            feed.isAbsoluteAim = true;
            feed.interact = false;

            shots = 0;
            shootTime = 0;
            aiState = AIState.WAYPOINTS;

            // Reacts to a "kill" event on its own actor by exploding the body.
            Events.OnEvent(guardActor, "kill", OnKill);

            // The missile launcher is given and equipped by its rank here, so a weapon is in hand
            // before Start adds the flamer.
            guardActor.GiveWeapon(WeaponName.SPECIAL_MECH_MISSILE);
            guardActor.SwitchToWeapon(WeaponManager.GetWeaponRank(WeaponName.SPECIAL_MECH_MISSILE));
        }

        void OnKill(EventObject sender, object data) {
            guardActor.ExplodeTheBody();
        }

        void OnEnable() {
            aiUtils.SenseVictim(OnSenseNewVictim, OnLoseVictim, 0.1f);
        }

        void Start() {
            guardActor.GiveWeapon(WeaponName.SPECIAL_MECH_FLAMER);
            guardActor.GiveWeapon(WeaponName.SPECIAL_MECH_MISSILE);
        }

        void OnSenseNewVictim(PlatformerActor newVictim) {
            // The target is kept after the victim is lost; OnLoseVictim resets only the coroutine
            // and the state.
            lastTarget = newVictim;

            // A running coroutine is not restarted, so a new victim joins the current cycle.
            if(aiStatesCoroutine == null) {
                aiStatesCoroutine = StartCoroutine(AIStatesCoroutine());
            }
        }

        void OnLoseVictim() {
            if(aiStatesCoroutine != null) {
                StopCoroutine(aiStatesCoroutine);
                aiStatesCoroutine = null;
            }

            aiState = AIState.WAYPOINTS;
        }

        void OnStagger() {
        }

        public override void Update() {
            feed.shoot = false;
            feed.melee = false;

            feed.moveLeft = false;
            feed.moveRight = false;
            feed.jump = false;
            feed.jumpOff = false;

            // Inputs are cleared before this check, so a suspended mech stands idle.
            if(suspended) {
                return;
            }

            bool hasTarget = lastTarget != null;
            ownPos = (Vector2)guardActor.CenterPosition;
            targetPos = Vector2.zero;
            // Defaults for the no-target case: infinite distance and not visible, so the turn
            // check at the end does nothing.
            distance = float.PositiveInfinity;
            isTargetVisible = false;

            if(aiState == AIState.WAYPOINTS) {
                // In WAYPOINTS the mech stays about 8 units horizontally from the current
                // waypoint; see KeepDistance.
                follower.UseWaypoints();

                if(follower.CurrentWaypoint != null) {
                    KeepDistance(follower.CurrentWaypoint.Position, 8f);
                }
            }

            if(hasTarget) {
                targetPos = (Vector2)lastTarget.CenterPosition;
                distance = (targetPos - ownPos).magnitude;

                // The target counts as visible when no level obstacle or Enemy-layer collider lies
                // on the 3D ray between the two centers.
                isTargetVisible = !Physics.Raycast(ownPos, targetPos - ownPos, distance, GameManager.levelObstacleMask | enemyLayer);

                // Within 12 units, melee replaces every state's behaviour.
                if(distance < 12f) {
                    feed.melee = true;
                    feed.shoot = false;
                } else {
                    switch(aiState) {
                    case AIState.WAYPOINTS:
                        break;
                    case AIState.FOLLOWING: {
                        if(isTargetVisible) {
                            KeepDistance(targetPos, 4f);
                        }
                        break;
                    }
                    case AIState.ATTACK: {
                        // Beyond 32 units shootTime counts frames: below 25 the mech keeps a
                        // 40-unit horizontal gap, from 25 to 39 it stands still, and at 40 it
                        // fires if the target is visible. Starting from 0 it moves for 25 frames,
                        // holds for 15 and fires on the 41st.
                        if(distance > 32f) {
                            if(shootTime >= 25) {
                                if(shootTime >= shootDelay) {
                                    feed.shoot = isTargetVisible;
                                    // The attempt is counted even when the target is hidden and no
                                    // fire input is sent, which lets the coroutine leave ATTACK.
                                    shots++;
                                    shootTime = 0;
                                }
                            } else {
                                KeepDistance(targetPos, 40f);
                            }

                            // This also runs after a shot, so the next count starts at 1.
                            shootTime++;
                        } else {
                            KeepDistance(targetPos, 40f);
                            // Inside 32 units the count is capped at 25, so once the target is
                            // farther away again the mech goes straight to the standing phase.
                            shootTime = System.Math.Min(25, shootTime);
                        }
                        break;
                    }
                    }
                }
            }

            // While the target is visible the mech turns to face it, subject to the one-second
            // turn delay.
            if(isTargetVisible) {
                if(targetPos.x < guardActor.SightPosition.x) {
                    SwitchDirection(CharacterDirection.LEFT);
                } else if(targetPos.x > guardActor.SightPosition.x) {
                    SwitchDirection(CharacterDirection.RIGHT);
                }
            }
        }

        /// <summary>
        /// Keeps a horizontal gap of about rangeX from targetPos, using this frame's ownPos: beyond
        /// rangeX it moves toward the target, and within rangeX it moves away. With rangeX 40 and
        /// the target at x 100, a mech at x 50 moves right and one at x 80 moves left; at equal x
        /// it does not move.
        /// </summary>
        void KeepDistance(Vector2 targetPos, float rangeX) {
            if(Mathf.Abs(targetPos.x - ownPos.x) > rangeX) {
                if(ownPos.x < targetPos.x - rangeX) {
                    feed.moveRight = true;

                    // Dont' switch direction when target is visible - fixes problem with getting away from enemy's line of sight
                    if(!isTargetVisible) {
                        SwitchDirection(CharacterDirection.RIGHT);
                    }
                }

                if(ownPos.x > targetPos.x + rangeX) {
                    feed.moveLeft = true;

                    // Dont' switch direction when target is visible - fixes problem with getting away from enemy's line of sight
                    if(!isTargetVisible) {
                        SwitchDirection(CharacterDirection.LEFT);
                    }
                }
            } else {
                // Within range the mech backs away from targetPos.
                if(ownPos.x < targetPos.x) {
                    feed.moveLeft = true;

                    if(!isTargetVisible) {
                        SwitchDirection(CharacterDirection.LEFT);
                    }
                }

                if(ownPos.x > targetPos.x) {
                    feed.moveRight = true;

                    if(!isTargetVisible) {
                        SwitchDirection(CharacterDirection.RIGHT);
                    }
                }
            }
        }

        IEnumerator AIStatesCoroutine() {
            while(true) {
                // Each cycle equips the missile again; SwitchToMissile skips this if a switch
                // happened within the last 0.2 seconds.
                SwitchToMissile();

                if(lastTarget != null) {
                    // Homing aims at the victim's transform, offset from its pivot to its sight
                    // point.
                    guardActor.weapon.SetHomingTarget(lastTarget.transform, lastTarget.SightPosition3 - lastTarget.transform.position);
                }

                shootTime = 0;
                shots = 0;
                aiState = AIState.ATTACK;

                // Waits frame by frame until Update counts one shot in ATTACK.
                while(shots < 1) {
                    yield return null;
                }

                aiState = AIState.FOLLOWING;
                yield return new WaitForSeconds(Random.Range(1f, 4f));

                aiState = AIState.WAYPOINTS;
                yield return new WaitForSeconds(Random.Range(0.5f, 2f));
            }
        }

        bool IsFacingForward() {
            return lastTarget != null && (int)guardActor.Direction * Mathf.Abs(lastTarget.SightPosition.x - guardActor.SightPosition.x) > 0;
        }

        float lastWeaponSwitchTime = float.NegativeInfinity;
        float lastDirectionSwitchTime = float.NegativeInfinity;

        void SwitchDirection(CharacterDirection newDir) {
            // Ignores requests within one second of the last turn and requests for the current
            // direction, so only real turns reset the timer.
            if(Time.time > lastDirectionSwitchTime + directionSwitchDelay && guardActor.Direction != newDir) {
                guardActor.Direction = newDir;
                lastDirectionSwitchTime = Time.time;
            }
        }

        void SwitchToMissile() {
            // Within 0.2 seconds of the last switch the request is dropped, not queued.
            if(Time.time < lastWeaponSwitchTime + weaponSwitchDelay) {
                return;
            }

            if(guardActor.weapon.weaponName == WeaponName.SPECIAL_MECH_FLAMER) {
                guardActor.SwitchToWeapon(WeaponManager.GetWeaponRank(WeaponName.SPECIAL_MECH_MISSILE));
                // Resetting shootTime makes ATTACK wait the full delay after a switch.
                shootTime = 0;
                lastWeaponSwitchTime = Time.time;
            }
        }

        void SwitchToFlamer() {
            if(Time.time < lastWeaponSwitchTime + weaponSwitchDelay) {
                return;
            }

            if(guardActor.weapon.weaponName == WeaponName.SPECIAL_MECH_MISSILE) {
                guardActor.SwitchToWeapon(WeaponManager.GetWeaponRank(WeaponName.SPECIAL_MECH_FLAMER));
                shootTime = 0;
                lastWeaponSwitchTime = Time.time;
            }
        }

        void OnGround() {
            heavyWalker.OnLand();
        }

        public override void UpdateAim() {
            if(lastTarget != null) {
                feed.aim = (Vector2)lastTarget.CenterPosition;
            } else {
                // Without a target it aims 16 units ahead along the facing direction, in world
                // space, since Awake sets absolute aim.
                feed.aim = (Vector2)guardActor.CenterPosition + 16f * Vector2.right * (int)guardActor.Direction;
            }
        }
    }
}
