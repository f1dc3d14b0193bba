/*
 * A large chunk thrown out when the boss dies. It leaves blood marks as it moves and bursts into
 * gore once damage takes its health below zero.
 */
using System;
using Butcher.Core;
using Butcher.Game.Particles;
using UnityEngine;
using UnityShared.Common;

namespace Butcher.Game.Components {
    public class Boss1Gib : PausableMonoBehaviour {
        [SerializeField] private PersistentShit realGibParticle;
        [SerializeField] private float health = 100f;

        private void DestroyMessage(DestructionData dd) {
            // Hits are ignored once health is at or below -1.
            if (health <= -1) {
                return;
            }

            health -= dd.hurt;
            if (health < 0) {
                Destroy(gameObject);

                // Uses the last hit's force to throw 70 and 10 as the counts passed to
                // GoreExplosion.
                Utils.GoreExplosion(transform.position, dd.force, realGibParticle, 70, 10);
            }
        }

        private void Update() {
            // Every tenth level frame, paints a blood mark of random size 40 to 50 at the chunk's
            // position.
            if (GameManager.LevelFrames % 10 == 0) {
                PaintSystem.Current.Spawn(transform.position, UnityEngine.Random.insideUnitCircle * 0.1f,
                    UnityEngine.Random.Range(40, 50), true,
                    ConstSettingsManager.GetBloodColor(), 0, UnityEngine.Random.value > 0.5f);
            }
        }
    }
}
