/*
 * Randomly ties a corpse to a stretchable bowel sprite. The other end is either a non-lava
 * physics-danger collider found by a sphere cast, or a freshly spawned pair of severed legs.
 * Prepare is meant to run after Awake: it rolls embowelmentProbability, creates an attachment
 * transform and tries the collider first, falling back to legs through a deferred Invoke. While
 * isAttached is set, Update stretches and rotates the bowel toward the attachment, passes the
 * angle to the corpse and legs, and pulls them back once the bowel is longer than its sprite. The
 * bowel is hidden when the legs are killed or the attachment or its parent disappears.
 */
using System;
using Butcher.Game;
using Butcher.Game.Components;
using UnityShared.Common;
using UnityEngine;
using Butcher.Game.Level;
using Butcher.Core;
using Butcher.Game.Entities;
using Butcher.Game.Actions;
using Butcher.Game.Ai;
using Butcher.Game.Weapons;
using Butcher.Game.Level.Stack;
using Butcher.Game.Actions.Stack;
using Butcher.Game.Actions.Definitions;
using Butcher.Game.Ai.Behaviours;
using Butcher.Game.Actions.Variables;
using Butcher.Game.Weapons.Abstract;
using Butcher.Game.Actions.ActionObjects;
using Butcher.Game.Mechanics;

namespace Butcher.Game.Actors
{
    [RequireComponent(typeof(Platformer))]
    [RequireComponent(typeof(Corpse))]
    public class Emboweled : PausableMonoBehaviour
    {
        [SerializeField]
		private GameObject legs;
		
		[SerializeField]
		private GameObject rippedOffLegs;
		
		[SerializeField]
		private GameObject longBowel;
		
		[SerializeField]
		private Spawn legsPrefab;
		
		private PlatformerActor actor;
		
		private Platformer platformer;
		
		private Corpse corpse;
		
		private SpriteRenderer longBowelRenderer;
		
		private float spriteBowelLength;
		
		private string attachmentName;
		
		private Transform attachment;
		
		private LayerMask oneWayLayers;
		
		private LayerMask attachableObjectsMask;
		
		private bool isAttached = false;
		
		private bool isAttachedToLegs = false;
		
		[SerializeField]
		public float embowelmentProbability = 0.5f;
		
		private DeadLegs legsInstance;
		
		private Platformer legsInstancePlatformer;
		
		void Awake()
		{
			oneWayLayers = GameManager.levelOneWayMask;
			attachableObjectsMask = GameManager.physicsDangersMask;
			actor = GetComponent<PlatformerActor>();
			platformer = GetComponent<Platformer>();
			corpse = GetComponent<Corpse>();
			longBowelRenderer = longBowel.GetComponent<SpriteRenderer>();
			// Unscaled sprite height in world units, used both as the scale divisor in Update and
			// as the bowel's rest length.
			spriteBowelLength = longBowelRenderer.sprite.bounds.size.y;
			attachmentName = name + "_attachment";
		}	
		
		public void Prepare()
		{
			// Random.value never exceeds 1, so a probability of 1 always embowels the corpse.
			if (UnityEngine.Random.value <= embowelmentProbability)
			{
				GameObject obj = new GameObject(attachmentName);
				attachment = obj.transform;
				// The attachment starts under the corpse and is reparented by AttachBowelToObject
				// or DelayedLegAttachment.
				attachment.parent = transform;
				AttachBowelToObject();
				legs.SetActive(false);
				rippedOffLegs.SetActive(true);
				actor.platformer.hookOffset = new Vector2(0.0f, -4f);
				// No qualifying collider was hit, so the bowel is tied to spawned legs instead,
				// deferred through Invoke.
				if (!isAttached)
				{
					Invoke("DelayedLegAttachment", 0.0f);
				}
				else
				{
					longBowel.SetActive(true);
				}
				// Update drives corpse.lyingAngle from the bowel, so airborne rotation stays off
				// until OnLegsKill turns it back on.
				corpse.rotateAirborne = false;
			}
			else
			{
				PrepareNoBowel();
			}
		}
		
		public void PrepareNoBowel()
		{
			longBowel.SetActive(false);
		}
		
		void DelayedLegAttachment()
		{
			longBowel.SetActive(true);
			// Both flags are set before SpawnLegs because SpawnLegs ends with MeleeKicked, which
			// only pushes when both are true.
			isAttached = true;
			isAttachedToLegs = true;
			SpawnLegs();
			attachment.parent = legsInstance.transform;
			// The attachment sits at the corpse's position under the legs, so the bowel starts at
			// zero length and grows as they separate.
			attachment.position = transform.position;
		}
		
		void SpawnLegs()
		{
			// The legs copy the corpse's layer, tag, hostility, velocity and direction, so they
			// start out moving and colliding like the corpse.
			Spawn spawn = Spawner.SpawnCopy(legsPrefab, transform.position);
			PlatformerActor actor = spawn.GetComponent<PlatformerActor>();
			actor.gameObject.layer = gameObject.layer;
			actor.gameObject.tag = this.tag;
			actor.platformer.hookOffset = new Vector2(0.0f, -3f);
			actor.Hostility = this.actor.Hostility;
			actor.platformer.velocity = this.platformer.velocity; 
			actor.Direction = this.actor.Direction; 
			
			DeadLegs deadLegs = actor.GetComponent<DeadLegs>();
			deadLegs.legsSprite.sprite = legs.GetComponent<SpriteRenderer>().sprite;
			legsInstancePlatformer = actor.platformer;
			legsInstance = deadLegs;
				
			// When the legs are killed the bowel is dropped; OnDestroy removes this handler again.
			legsInstance.Events().On("kill", OnLegsKill);
			MeleeKicked();
		}
		
		void MeleeKicked()
		{
			if (isAttached && isAttachedToLegs)
			{
				// Each component is random in [-1.1, 1.1]. For example, values 0.75 and 0.25 give
				// (0.55, -0.55). The impulse is added to the legs and subtracted from the corpse,
				// pushing them apart.
				Vector2 impulse = new Vector2(-1f +
					UnityEngine.Random.value * 2.0f, -1f + UnityEngine.Random.value * 2.0f) * 1.1f;
					
				legsInstancePlatformer.velocity += impulse;
				platformer.velocity -= impulse;
			}
		}
		
		void OnLegsKill(EventObject sender, object data)
		{
 			// isAttachedToLegs stays true here, so OnDestroy still turns legs rotation back on and
 			// unsubscribes.
 			isAttached = false;
			attachment = null;
			corpse.rotateAirborne = true;
			longBowel.SetActive(false);
		}
		
		void OnDestroy()
		{
			if (legsInstance != null && isAttachedToLegs)
			{
			    legsInstance.rotateAirborne = true;
			    legsInstance.Events().Off("kill", OnLegsKill);
			}
			
			// After reparenting, the attachment is no longer a child of this corpse and would
			// outlive it, so it is destroyed explicitly.
			if (attachment != null)
			{
				Destroy(attachment.gameObject);
			}
		}
		
		void AttachBowelToObject()
		{
			// The ray starts 1000 units behind along z and is cast 2000 units forward with radius
			// 4, so it sweeps the corpse's x,y across both sides of its depth.
			Ray ray = new Ray(transform.position + Vector3.back * 1000f, Vector3.forward);

			RaycastHit[] hits = Physics.SphereCastAll(ray, 4f, 2000, attachableObjectsMask);
			// Reset so that Prepare sees false when no hit qualifies.
			isAttached = false;
			
			for (int i = 0; i < hits.Length; i++)
			{
				RaycastHit hit = hits[i];

				// Colliders using the lava physics material are never chosen as anchors.
				if (hit.collider.sharedMaterial == PhysicsManager.Instance.materials.lava)
				{
					continue;
				}

				attachment.parent = hit.collider.transform;
				attachment.position = hit.point;
				
				isAttached = true;
				
				// Once anchored, any one-way platform layers present in the corpse's collision
				// mask are subtracted from it.
				if ((actor.platformer.collisionLayer & oneWayLayers) > 0)
				{	
						actor.platformer.collisionLayer -= oneWayLayers;
				}
				
				break;
			}
		}
		
		void Update () 
		{
			if (isAttached)
			{
				// If the attachment is gone or its parent has been deactivated, the else branch
				// hides the bowel and stops tracking.
				if (attachment != null && attachment.gameObject && attachment.parent.gameObject.activeSelf)
				{
					Vector3 diff = attachment.position - transform.position;
					
					float magnitude = diff.magnitude;
					
					Vector2 pos = (Vector2)attachment.position;
					Vector2 tpos = (Vector2)transform.position;
					
					// The angle of the corpse-to-attachment vector plus 90 degrees. An attachment
					// directly to the right gives 90 degrees; one directly below gives 0.
					float tangent = Mathf.Atan2(diff.y, diff.x) + Mathf.PI / 2;

					Transform tform = longBowel.transform;
					
					float angle = tangent * Mathf.Rad2Deg;
					
					corpse.lyingAngle = angle;
					
					// The y scale makes the sprite span the exact distance: with a sprite length
					// of 2 and a distance of 3, the scale is 1.5.
					tform.localScale = new Vector3(1f, magnitude / spriteBowelLength, 1f);
					tform.rotation = Quaternion.Euler(0, 0, angle);
					
					if (isAttachedToLegs)
					{
						legsInstance.SetRotation(angle);
					}
					
					// The bowel is slack up to its rest length and only constrained beyond it. pos
					// and tpos are local copies, so only the velocity changes reach the
					// platformers. With legs, both velocities change; a collider anchor is held
					// fixed and only the corpse's velocity changes.
					if (magnitude > spriteBowelLength)
					{
						if (isAttachedToLegs)
						{
							MathExt.VerletDistance(ref pos, ref tpos, ref legsInstancePlatformer.velocity, ref platformer.velocity, spriteBowelLength, 1f, 0.3f);
						}
						else
						{
							MathExt.FixedVerletDistance(pos, ref tpos, ref platformer.velocity, spriteBowelLength, 1f, 0.3f);
						}
					}
				}
				else
				{
					longBowel.gameObject.SetActive(false);
					isAttached = false;
					if (attachment != null)
					{
						Destroy(attachment.gameObject);
					}
				}
			}
		}
    }
}
