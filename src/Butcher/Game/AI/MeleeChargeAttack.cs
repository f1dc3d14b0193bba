/*
 * Performs a telegraphed dash of an actor at a target. ChargeAt starts it only while the renderer
 * is visible, cancelling any charge in progress. The coroutine disables the movement controller,
 * turns toward the target, switches gravity off and holds still for 15 frames while flashing the
 * charge material, then computes an intercepting velocity and dashes. Becoming visible or
 * invisible runs StopCharging, which restores gravity, materials and the controller, and
 * ChangeFeed turns the current charge velocity into movement inputs.
 */
using System.Collections;
using Butcher.Game.Actors;
using Butcher.Game.Components;
using UnityEngine;
using Butcher.Core;
using UnityShared.Common;

namespace Butcher.Game.AI {
    public class MeleeChargeAttack : PausableMonoBehaviour {
        [SerializeField]
        float chargeSpeed = 1f;

        [SerializeField]
        Material chargeMaterial;
        [SerializeField]
        Material originalMaterial;
        [SerializeField]
        SpriteRenderer[] chargeRenderers;

        PlatformerActor ownActor;
        Platformer platformer;
        MovementController controller;

        Vector2 chargeVel;

        bool visible = false;
        bool isAttacking = false;
        float gravity;

        void Awake() {
            ownActor = GetComponent<PlatformerActor>();
            platformer = GetComponent<Platformer>();
            controller = GetComponent<MovementController>();

            // Gravity is cached so that StopCharging and the end of a charge can restore it after
            // the charge sets it to zero.
            gravity = platformer.gravity;
        }

        public void ChargeAt(PlatformerActor actor) {
            if(visible) {
                StopAllCoroutines();
                StartCoroutine(ChargeTimeout(actor));
            }
        }

        public void StopCharging() {
            StopAllCoroutines();

            SetMaterial(originalMaterial);

            platformer.gravity = gravity;
            // StopCharging marks the actor visible; OnBecameInvisible sets it back to false after
            // calling it.
            visible = true;
            isAttacking = false;
            controller.enabled = true;
            platformer.dashing = false;
        }

        void OnBecameVisible() {
            StopCharging();
        }

        void OnBecameInvisible() {
            StopCharging();
            visible = false;
        }

        public bool IsAttacking() {
            return isAttacking;
        }

        public void ChangeFeed(MovementController.Feed feed) {
            if(chargeVel.x < 0f) {
                feed.moveLeft = true;
            }

            if(chargeVel.x > 0f) {
                feed.moveRight = true;
            }

            // Jump and jumpOff are set to true on even level frames and to false on odd ones.
            if(chargeVel.y > 0f) {
                feed.jump = GameManager.LevelFrames % 2L == 0L;
            }

            if(chargeVel.y < 0f) {
                feed.jumpOff = GameManager.LevelFrames % 2L == 0L;
            }
        }

        IEnumerator ChargeTimeout(PlatformerActor actor) {
            isAttacking = true;

            const int telegraph = 15;
            // The telegraph ends at an absolute level frame 15 frames ahead.
            long frames = GameManager.LevelFrames + telegraph;

            WaitForEndOfFrame frame = new WaitForEndOfFrame();

            controller.enabled = false;
            ownActor.Direction = actor.CenterPosition.x > ownActor.CenterPosition.x ? CharacterDirection.RIGHT : CharacterDirection.LEFT;

            platformer.gravity = 0f;

            // Telegraph (hold still with no gravity)
            while(frames > GameManager.LevelFrames) {
                platformer.velocity = Vector2.zero;
                // Halving the remaining frames and taking the result mod 2 flashes the material
                // every two frames: 15 and 14 remaining give 7, so the original material shows; 13
                // and 12 give 6, so the charge material shows.
                SetMaterial((frames - GameManager.LevelFrames) / 2L % 2L == 0L ? chargeMaterial : originalMaterial);
                yield return frame;
            }

            SetMaterial(originalMaterial);
            // The controller is handed back after the telegraph only while still visible.
            if(visible) {
                controller.enabled = true;
            }

            if(actor != null) {
                // Could be static or platformer
                Vector2 targetVelocity = actor.platformer.TotalVelocity + actor.platformer.PlatformVelocity;
                Vector3 targetPos = actor.CenterPosition;
                float chargeFrames;
                // If no intercept is found there is no dash, and gravity is simply restored.
                if(MathExt.AimProjectileAtMovingTarget(chargeSpeed, ownActor.CenterPosition, targetPos, targetVelocity, out chargeVel, out chargeFrames)) {
                    const int chargeMax = 120;
                    // Dash length is capped at 120 frames.
                    if(chargeFrames > chargeMax) {
                        chargeFrames = chargeMax;
                    }

                    frames = GameManager.LevelFrames + (int)chargeFrames;
                    platformer.dashing = true;

                    // Keep dashing until the victim is reached
                    while(frames > GameManager.LevelFrames && (actor == null || ((Vector2)actor.CenterPosition - platformer.position).magnitude > 8f)) {
                        platformer.velocity = chargeVel;
                        yield return frame;
                    }

                    // On arrival the actor takes on the target's platform velocity, or stops if
                    // the target is gone.
                    platformer.velocity = actor != null ? actor.platformer.PlatformVelocity : Vector2.zero;
                }
            }

            platformer.gravity = gravity;
            platformer.dashing = false;
            isAttacking = false;
        }

        void SetMaterial(Material mat) {
            for(int i = 0; i < chargeRenderers.Length; i++) {
                chargeRenderers[i].material = mat;
            }
        }
    }
}
