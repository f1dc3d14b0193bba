/*
 * Plays one railgun shot. On reset it marches a ray through the foreground level mask one unit at
 * a time, losing strength in solid pixels, and records the strength left at each step in a
 * 240-texel alpha texture that the ray sprite's shader reads. It then sphere-casts along the
 * traced segment to damage actors, water and destructibles, handling each collider once and
 * scaling damage by the recorded strength at the hit distance. A coroutine fades the ray, muzzle
 * and light over 60*energy level frames and then deactivates the object. energy, owner and
 * direction must be set before the reset, because the trace, the masks and the fade all read them.
 */
using Butcher.Core;
using Butcher.Game.Actors;
using Butcher.Game.Level;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Butcher.Game.Actors.Influences;
using UnityShared.Sound;
using UnityShared.Steam;


namespace Butcher.Game.Particles
{
    public class RailgunBullet : PausableMonoBehaviour
    {
        [HideInInspector] public float energy = 1;
        /// <summary>
        /// Radius of both sphere casts in DetectCollisions.
        /// </summary>
        float rayThickness = 3;

        [SerializeField] LayerMask levelMask;
        [SerializeField] LayerMask destructionMask;
        LayerMask inGameMask;

        LevelLayer levelLayer;
        [HideInInspector] public PlatformerActor owner;
        [HideInInspector] public Vector2 direction;

        [SerializeField] SpriteRenderer raySprite;
        [SerializeField] SpriteRenderer lightSprite;
        [SerializeField] Transform muzzleSphere;

        /// <summary>
        /// Distance behind the transform where the ray starts. ShootRay, DetectCollisions and
        /// HurtSingleThing all measure from this same point.
        /// </summary>
        const float rayOffset = 8;
        Texture2D rayDamageTexture;
        /// <summary>
        /// One entry per ray step. Alpha holds the strength left at that step, and 0 where the ray
        /// had already stopped.
        /// </summary>
        Color[] rayDamageMap;

        const int maxLength = 240;
        public int maxLife = 100;
        public float hurtAmount = 0;

        bool isInWater = false;
        int killedCounter = 0;

        /// <summary>
        /// Speed at which the level will be hurt.
        /// </summary>
        [SerializeField] float hurtSpeed = 15;

        /// <summary>
        /// Speed at which the particles fly off.
        /// </summary>
        [SerializeField] float particleSpeed = 15;

        MaterialPropertyBlock propertyBlock;

        private Vector2 finalPosition;
        /// <summary>
        /// Colliders already handled in this shot, so a collider found by both casts is hurt only
        /// once.
        /// </summary>
        private Dictionary<Collider, bool> hitHistory = new Dictionary<Collider, bool>();

        private ParticleSystemData sparkParticles;
        private ParticleSystemData railgunMarkParticles;
        private ParticleSystemData railgunImpactParticles;
        private ParticleSystemData explosionSparkParticles;

        private void Awake()
        {
            this.sparkParticles = SharedParticleSystem.GetParticleSystem("Spark");
            this.railgunMarkParticles = SharedParticleSystem.GetParticleSystem("RailgunMark");
            this.railgunImpactParticles = SharedParticleSystem.GetParticleSystem("RailgunImpact");
            this.explosionSparkParticles = SharedParticleSystem.GetParticleSystem("ExplosionSpark");

            this.propertyBlock = new MaterialPropertyBlock();
            // A 240x1 single-channel texture with one texel per ray step, filled from
            // rayDamageMap.
            rayDamageTexture = new Texture2D(maxLength, 1, TextureFormat.Alpha8, false, true);
            rayDamageMap = new Color[maxLength];
            propertyBlock.SetTexture("_RayIntensityTex", rayDamageTexture);
            raySprite.SetPropertyBlock(propertyBlock);
        }

        void OnReset()
        {
            killedCounter = 0;
            hitHistory.Clear();
            levelLayer = LevelManager.Instance.Foreground;
            // Hits are filtered to the destruction layers plus whatever the owner is hostile to,
            // or the world's hostile layer when there is no owner.
            inGameMask = destructionMask | (this.owner == null ? (int) HostilityRelations.GetHostileLayer(HostilityClass.WORLD) : (int)this.owner.hostileLayer);
            // Restarting the coroutine makes a reused object play only the new shot.
            StopAllCoroutines();
            StartCoroutine(AfterEffects());
        }

        void OnRevive()
        {
            // Defaults for a reused shot: full energy, pointing right, out of water.
            energy = 1;
            direction = Vector2.right;
            isInWater = false;
        }

        IEnumerator AfterEffects()
        {
            var frame = new WaitForEndOfFrame();
            // Fade length in level frames: energy 1 gives 60 frames and energy 0.5 gives 30.
            int total = (int)(60 * energy);
            long frames = GameManager.LevelFrames + total;

            Color initColor = lightSprite.color;

            for (int i = 0; i < maxLength; i++)
                rayDamageMap[i] = new Color(0, 0, 0, 0);

            // ShootRay must run first, because DetectCollisions casts up to finalPosition and
            // reads the filled rayDamageMap.
            finalPosition = ShootRay();
            DetectCollisions();
            rayDamageTexture.SetPixels(rayDamageMap);
            rayDamageTexture.Apply();

            while(GameManager.LevelFrames < frames)
            {
                // Starts at energy and falls linearly toward 0. With energy 0.5 and 30 frames, 15
                // frames left gives 15/30*0.5 = 0.25.
                float progress = (float)(frames-GameManager.LevelFrames) / total * energy;

                raySprite.color = new Color(1, 1, 1, progress);
                raySprite.transform.localScale = new Vector3(raySprite.transform.localScale.x, progress, raySprite.transform.localScale.z);
                muzzleSphere.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, progress);

                propertyBlock.SetTexture("_MainTex", raySprite.sprite.texture);
                propertyBlock.SetFloat("_Progress", progress);
                raySprite.SetPropertyBlock(propertyBlock);

                lightSprite.color = Color.Lerp(Color.black, initColor, progress);

                SharedParticleSystem.Emit(sparkParticles, 2, transform.position, 400 * energy, 0.05f * energy, new Color(energy, 0, 0)); 

                yield return frame;
            }

            // Ends the shot. Deactivating the object also stops this coroutine.
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns the point where the ray ended. Each step moves by direction, so step i matches
        /// distance i from the start only when direction has length 1. The budget is maxLife*energy
        /// solid pixels: energy 1 passes through 100 solid pixels and energy 0.5 through 50.
        /// </summary>
        Vector2 ShootRay()
        {
            Vector2 pos = (Vector2)transform.position - direction * rayOffset;
            bool wasInWall = false;

            //Max length of the ray.
            int length = maxLength;

            //Max hit life of the ray.
            int lifeValue = maxLife;

            //Energy
            int life = (int) (lifeValue * energy);

            for (int i = 0; i < length && life > 0; i++)
            {
                // Each solid pixel costs 1 strength. A burst flies back out of the surface on the
                // first solid step after open space, and another goes forward at the step where
                // the ray leaves a wall.
                if (levelLayer.CheckMask(pos, levelMask))
                {
                    life--;

                    //Emit the railgun particles.
                    if (!wasInWall)
                        ShootParticles(pos, -direction * particleSpeed);

                    SharedParticleSystem.Emit(
                        this.railgunMarkParticles,
                        1,
                        pos, 0, 4
                    );

                    wasInWall = true;
                }
                else
                {
                    Vector2 particleVelocity = direction * particleSpeed;

                    //Emit the railgun particles.
                    if (wasInWall)
                        ShootParticles(pos, particleVelocity);

                    SharedParticleSystem.Emit(
                        this.railgunMarkParticles,
                        1,
                        pos,
                        2,
                        0.5f
                    );

                    // Open-space steps add extra glow particles: impact particles above energy
                    // 0.5, and explosion sparks as well above 0.9.
                    if (energy > 0.5f)
                        SharedParticleSystem.Emit(
                            this.railgunImpactParticles,
                            1,
                            pos,
                            ((UnityEngine.Random.value) * (particleVelocity * 0.04f + UnityEngine.Random.insideUnitCircle * 0.5f) / Time.fixedDeltaTime),
                            1,
                            UnityEngine.Random.value > 0.90f ? (1.0f) : ((0.2f) + UnityEngine.Random.value * (0.3f)),
                            new Color(1f, 0.8f, 0.4f, 1f)
                        );

                    if (energy > 0.9f)
                        SharedParticleSystem.Emit(
                            this.explosionSparkParticles,
                            1,
                            pos,
                            ((UnityEngine.Random.value) * (particleVelocity * 0.04f + UnityEngine.Random.insideUnitCircle * 0.5f) / Time.fixedDeltaTime),
                            1,
                            UnityEngine.Random.value > 0.90f ? (1.0f) : ((0.2f) + UnityEngine.Random.value * (0.3f)),
                            new Color(1f, 0.8f, 0.4f, 1f)
                        );

                    wasInWall = false;
                }

                // Strength left as a fraction of the full maxLife budget, not of the energy-scaled
                // one, so energy 0.5 starts the map at 0.5.
                float rayValue = (float)life / (float)lifeValue;

                // When strength runs out the loop ends before writing, which leaves the rest of
                // the map at 0 so later hits there do nothing.
                if (rayValue < 0.01)
                {
                    rayValue = 0;
                    break;
                }

                rayDamageMap[i].a = rayValue;

                pos += direction;
            }

            return pos;
        }

        void DetectCollisions()
        {
            // Same ray start point as ShootRay.
            Vector3 middlePos = transform.position - (Vector3)(direction * rayOffset);
            Vector2 realDestinyVector = finalPosition - (Vector2)middlePos;


            //Normal
            RaycastHit[] behindHits = Physics.SphereCastAll(middlePos + Vector3.back * 1000, this.rayThickness, Vector3.forward, 2000, inGameMask | GameManager.waterMask);
            // The first cast runs along z through the ray start, from 1000 units in front to 1000
            // behind, to catch colliders that already overlap the start. The second cast follows
            // the traced segment. Both casts include the water layer.
            ProcessHits(behindHits); 

            RaycastHit[] hits = Physics.SphereCastAll(middlePos, this.rayThickness, realDestinyVector, realDestinyVector.magnitude, inGameMask | GameManager.waterMask);
            ProcessHits(hits);

            // Cleared so the dictionary holds nothing between shots.
            hitHistory.Clear();
        }

        void ProcessHits(RaycastHit[] hits)
        {
            if (hits.Length > 0)
            {
                for (int i = 0; i < hits.Length; i++)
                {
                    var hit = hits[i];
                    if (!hitHistory.ContainsKey(hit.collider))
                    {
                        hitHistory[hit.collider] = true;
                        HurtSingleThing(hit.point, hit.collider);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the strength at the hit's distance from the ray start, clamped to 0..239. A
        /// zero there means the ray never reached that point, so nothing happens.
        /// </summary>
        void HurtSingleThing(Vector3 point, Collider collider)
        {
            int index = Mathf.Clamp(Mathf.RoundToInt((point - transform.position + (Vector3)(direction * rayOffset)).magnitude), 0, maxLength - 1);
            float value = rayDamageMap[index].a;

            if (value == 0)
                return;

            // A shield layer stops the whole shot by deactivating this object.
            if (((1 << collider.gameObject.layer) & Butcher.Game.GameManager.shieldMask) > 0)
            {
                this.gameObject.SetActive(false);
                return; //Collided a shield and destroy it.
            }

            // Strong hits push along the ray, scaled by strength; weak hits barely push. Value 0.8
            // with hurtSpeed 15 gives a push of 12 units, while value 0.5 gives only 0.1.
            Vector2 velocity = value > 0.7f ? this.hurtSpeed * direction * value : direction * 0.1f;

            // Water receives a destruction message with half the push.
            if (!isInWater && ((1 << collider.gameObject.layer) & Butcher.Game.GameManager.waterMask) > 0)
            {
                //If the collider is water, it should destroy it, not hurt it.
                HurtDestructible(point, collider, velocity * 0.5f, value);
                return;
            }

            // A character is a collider that has an attached rigidbody and the flesh physics
            // material.
            bool isCharacter = collider != null && collider.attachedRigidbody != null && collider.sharedMaterial == PhysicsManager.Instance.materials.flesh;

            //Determine if is a character.
            if (isCharacter)
            {
                PlatformerActor character = collider.attachedRigidbody.GetComponent<PlatformerActor>();

                // The shooter, and anyone the owner is not hostile to, are skipped. Shots with no
                // owner hurt every character.
                if (character == owner || (owner != null && !owner.IsHostile(character)))
                    return;

                character.KickMessage(velocity);
                // Damage is hurtAmount scaled by the character's railgunVulnerability and by the
                // ray strength at that point.
                character.HurtMessage(hurtAmount * character.railgunVulnerability * value, point, velocity.normalized);
                if (character.IsDead)
                {
                    killedCounter++;

                    // killedCounter counts kills within one shot and is reset in OnReset, so the
                    // achievement needs 10 kills from a single player shot.
                    if (killedCounter >= 10 && this.owner != null && this.owner.IsPlayer)
                    {
                        SteamWrapper.UnlockAchievement("railgun_10");
                    }
                }

            }
            else
            {
                //Destroy DestroyMessage
                HurtDestructible(point, collider, velocity * 0.5f, value);
            }

            this.ShootParticles(point, velocity);
        }

        /// <summary>
        /// Packs damage, attacker, point and push into DestructionData and sends it as
        /// DestroyMessage. Colliders without a handler are ignored.
        /// </summary>
        private void HurtDestructible(Vector3 point, Collider collider, Vector2 velocity, float damageMul)
        {
            var data = new DestructionData()
            {
                hurt = this.hurtAmount * damageMul,
                attacker = this.owner,
                point = point,
                force = velocity
            };

            collider.SendMessage("DestroyMessage", data, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Emits 20*energy impact particles, truncated: energy 0.5 gives 10, and energy below 0.05
        /// gives none. The direction parameter hides the field of the same name, so the burst
        /// follows the given vector: mostly along it, with a fifth of random spread, divided by
        /// Time.fixedDeltaTime and scaled by energy.
        /// </summary>
        private void ShootParticles(Vector2 position, Vector2 direction)
        {
            int particleMult = (int) (20f * this.energy);

            for(int i = 0; i < particleMult; i++)
            SharedParticleSystem.Emit(
                this.railgunImpactParticles,
                1,
                position,
                ((0.8f * direction.normalized * UnityEngine.Random.value + 0.2f * UnityEngine.Random.insideUnitCircle) / Time.fixedDeltaTime) * this.energy,
                1,
                (0.25f) + UnityEngine.Random.value * 2,
                new Color(1f, 0.8f, 0.4f, 1f)
            );
        }
    }
}
