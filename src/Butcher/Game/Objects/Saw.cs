/*
 * Spinning saw that hurts whatever stays in its trigger on each physics step. HurtCollider handles
 * cases in turn: actors on actorLayer are pushed, damaged and bloodied, with a 0.1 s cooldown per
 * actor. Then non-kinematic bodies get a tangential impulse, and destroyable colliders receive
 * DestroyMessage. Update spins the blade and feeds the engine animator with the direction of
 * travel. Visibility toggles enabled, which pauses Update.
 */
using UnityEngine;
using Butcher.Core;
using Butcher.Game.Actors;
using Butcher.Game.Level;
using UnityShared.Common;
using UnityShared.Sound;
using UnityShared.Steam;

namespace Butcher.Game.Objects
{
	public class Saw : PausableMonoBehaviour
	{
		[SerializeField]
		private LayerMask actorLayer = LayerMask.GetMask(new string[]{"Player", "Enemy", "Animal"});
		[SerializeField]
		private FMODAudioSource cutSounds;
		[SerializeField]
		private Animator engineAnimator;
		[SerializeField]
		private Rigidbody rigidbody;
		
		[HideInInspector]
		public Butcher.Game.Actors.PlatformerActor owner;
		
		[Spawner(SawDirection.CW)]
		public SawDirection SawDirection = SawDirection.CW;
		
		public System.Action onHurt;

		private float radius;

		/// <summary>
		/// My paintable object
		/// </summary>
		[SerializeField]
		private PaintableObject paintableObject;
		
		/// <summary>
		/// Paintable object
		/// </summary>
		public PaintableObject PaintableObject {
			get {
				return paintableObject;
			}
		}

		/// <summary>
		/// Player player force
		/// </summary>
		private float playerForce = 2.0f;
		
		[HideInInspector]
		public bool canDestroyDestroyable = true;

		[HideInInspector]
		public bool canHurt = true;
		
		[Spawner(80)]
		[SerializeField]
		private float HurtAmount = 80.0f;
		
		private void Awake () {
			// Half the sprite width, used to place blood at 0.9 of the radius toward the victim.
			radius = paintableObject.OriginalSprite.rect.width * 0.5f;
		}
		
		private void OnBecameVisible () {
			enabled = true;
		}

		private void OnBecameInvisible () {
			enabled = false;
		}
		
		public void HurtCollider (Collider collider) {
			Vector2 toCollider = ((Vector2)collider.transform.position - (Vector2)transform.position).normalized;
			// The force is tangent to the blade; for example toCollider (1,0) gives (0,1) times
			// the SawDirection value.
			Vector2 force = new Vector2(-toCollider.y, toCollider.x) * (int)SawDirection;
			// << binds tighter than &, so this tests the collider's layer bit against the mask.
			if((1 << collider.gameObject.layer & actorLayer) > 0){
				PlatformerActor actor = collider.attachedRigidbody.GetComponent<PlatformerActor>();
				if(actor != null){
					if(actor == owner){
						return;
					}
					// OnTriggerStay repeats every physics step, so each actor is hurt at most once
					// per 0.1 s.
					if(Time.time < actor.lastSawHurtTime + 0.1f){
						return;
					}
					if(actor.canBeMovedBySaw){
						actor.platformer.velocity += force * playerForce;
					}
					actor.HurtMessage(HurtAmount, transform.position, Vector2.up);
					GameManager.Instance.FlashExplosion(transform.position, 5.0f, 0.0f);
					paintableObject.PaintBlood((Vector2)transform.position + toCollider * radius * 0.9f);
					cutSounds.PlayOneShot(transform.position);
					actor.lastSawHurtTime = Time.time;
					// The stat counts only non-player actors that the hit left dead.
					if(!actor.IsPlayer && actor.IsDead){
						SteamWrapper.GrowStat("mauled_by_saw", 1);
					}
					if(onHurt != null){
						onHurt();
					}
				}
			}
			if(collider.attachedRigidbody != null && !collider.attachedRigidbody.isKinematic){
				// Dividing by deltaTime makes the impulse larger as the frame time gets shorter.
				collider.attachedRigidbody.AddForce(force * playerForce / Time.deltaTime, ForceMode.Impulse);
				// Gib add blood
				if(collider.sharedMaterial == PhysicsManager.Instance.materials.gib && GameManager.LevelFrames % 10 == 0){
					paintableObject.PaintBlood((Vector2)transform.position + toCollider * radius * 0.9f);
				}
			}
			if(canDestroyDestroyable && (1 << collider.gameObject.layer & GameManager.destroyableMask) > 0){
				// Colliders without a handler ignore the message.
				collider.SendMessage("DestroyMessage", new DestructionData() {
					hurt = HurtAmount,
					force = force,
					point = collider.transform.position
				}, SendMessageOptions.DontRequireReceiver);
			}
		}
		
		private void OnTriggerStay (Collider collider) {
			if(canHurt){
				HurtCollider(collider);
			}
		}

		/// <summary>
		/// Rotate
		/// </summary>
		void Update () {
			if(canHurt){
				// The blade turns 10 degrees per rendered frame, with the sign taken from
				// SawDirection.
				paintableObject.transform.rotation = Quaternion.Euler(0.0f, 0.0f, (int)SawDirection * Time.frameCount * 10);
			}
			if(engineAnimator == null){
				return;
			}
			// Movement since the last Update; the animator gets the unit direction and a speed of
			// world units per frame, kept just above zero.
			Vector2 delta = (Vector2)transform.position - oldPosition;
			float speed = delta.magnitude;
			
			if(speed == 0.0f){
				engineAnimator.SetFloat(speedXHash, 0.0f);
				engineAnimator.SetFloat(speedYHash, 0.0f);
			} else {
				engineAnimator.SetFloat(speedXHash, delta.x / speed);
				engineAnimator.SetFloat(speedYHash, delta.y / speed);
			}
			
			engineAnimator.speed = Mathf.Max(0.00001f, speed);
			
			oldPosition = transform.position;
		}
		
		private int speedXHash = Animator.StringToHash("SpeedX");
		private int speedYHash = Animator.StringToHash("SpeedY");
		
		/// <summary>
		/// Starts at zero, so the first delta is the whole position.
		/// </summary>
		private Vector2 oldPosition = Vector2.zero;
	}
}
