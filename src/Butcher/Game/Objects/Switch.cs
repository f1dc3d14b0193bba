/*
 * An interactable circuit switch. An actor standing in its trigger can call Interact to toggle the
 * signal between ON and OFF, and when RequireItem is set the actor must hold the item mapped from
 * SpriteVariant. Each real state change updates the sprites, broadcasts to connected elements and
 * fires "change_state", whether the change came from a player or from an incoming signal. IsActive
 * gates interaction, and DeactivateAfterUse clears it after one toggle.
 */
using Butcher.Core;
using Butcher.Game.Actors;
using Butcher.Game.Components;
using Butcher.Game.Level;
using UnityEngine;
using UnityShared.Sound;
using Color = UnityEngine.Color;

namespace Butcher.Game.Objects
{
	[RequireComponent(typeof(Collider))]
	[RequireComponent(typeof(SpriteAnimation))]
	public class Switch : CircuitElement, IInteractable
	{
		[SerializeField] private Sprite[] activeOnSprites;
		[SerializeField] private Sprite[] activeOffSprites;
		[SerializeField] private Sprite[] inactiveSprites;
		[SerializeField] private Color[] highlightColors;
		[SerializeField] private FMODAudioSource hoverSounds;
		[SerializeField] private FMODAudioSource actionSounds;
		[SerializeField] private SpriteRenderer hint;

		private SpriteAnimation spriteAnimation;

		[SerializeField] public bool RequireItem;

		[Spawner(0)]
		public int SpriteVariant;

		/// <summary>
		/// Counts actors inside the trigger while the switch is active. Zero makes the hint pulse.
		/// </summary>
		private int possibleInteractions;

		[SerializeField] private LayerMask actorLayer = 0;

		[SerializeField]
		public InventoryItem[] spriteVariantsToItems = new InventoryItem[0];

		private bool isActive;
		private InventoryItem requiredItem;

		[Spawner(true)]
		public bool DeactivateAfterUse = true;

		[Spawner(true)]
		public bool IsActive
		{
			get { return isActive; }
			set
			{
				isActive = value;
				hint.enabled = value;

				// Exits are only subtracted while active, so actors counted before deactivation
				// would otherwise stay counted.
				if(!isActive)
					possibleInteractions = 0;

				UpdateSprites();
			}
		}

		[Spawner(CircuitSignal.OFF)]
		public CircuitSignal State
		{
			get { return state; }
			set { SwitchToState(value); }
		}
		public virtual void Interact(PlatformerActor user)
		{
			if(!IsActive)
				return;

			if(RequireItem)
			{
				if(user.inventory == null)
				{
					DisplayFailMesssageForPlayer(user);	
					return;
				}

				// requiredItem is only assigned in Start, so this check relies on Start having
				// run.
				int amount = user.inventory[requiredItem];	
				if(amount == 0)
				{
					DisplayFailMesssageForPlayer(user);	
					return;
				}
			}

			SwitchToState(state == CircuitSignal.ON ? CircuitSignal.OFF : CircuitSignal.ON);
			if(DeactivateAfterUse)
				IsActive = false;

			actionSounds.PlayOneShot(transform.position);
		}

		private void DisplayFailMesssageForPlayer(PlatformerActor actor)
		{
			if(actor.connectedHud != null)
			{
				actor.connectedHud.SetMessage(Inventory.ItemToDisplayString(requiredItem) + " is required");
			}
		}

		private void OnTriggerEnter(Collider c)
		{
			// The rigidbody's layer is shifted into a bit and tested against the mask. For
			// example, layer 9 becomes 512, which must be set in actorLayer.
			if((1 << c.attachedRigidbody.gameObject.layer & actorLayer) > 0)
			{
				c.attachedRigidbody.SendMessage("EnterInteractiveObject", this);
				if(IsActive)
				{
					possibleInteractions += 1;
					hoverSounds.PlayOneShot(transform.position);
				}
			}
		}

		private void OnTriggerExit(Collider c)
		{
			if((1 << c.attachedRigidbody.gameObject.layer & actorLayer) > 0)
			{
				c.attachedRigidbody.SendMessage("ExitInteractiveObject", this);
				if(IsActive && possibleInteractions > 0)
					possibleInteractions -= 1;
			}
		}

		private void Start()
		{
			spriteAnimation = GetComponent<SpriteAnimation>();
			UpdateSprites();

			if(RequireItem)
			{
				requiredItem = spriteVariantsToItems[SpriteVariant];
			}
		}

		private void SwitchToState(CircuitSignal state)
		{
			// A signal equal to the current state is ignored, so it neither rebroadcasts nor fires
			// the event again.
			if(this.state != state)
			{
				this.state = state;
				UpdateSprites();
				BroadcastSignal(state);

				var evt = GetComponent<EventObject>();
				if(evt != null)
					evt.Trigger("change_state", state);
			}
		}

		private void Update()
		{
			if(isActive)
			{
				hint.enabled = true;
				// Colours are paired per two animation frames. Frame 3 gives (3 & ~1) = 2, so ON
				// uses index 2 and OFF uses index 3.
				Color color = highlightColors[(spriteAnimation.animationFrame & ~1) + (state == CircuitSignal.ON ? 0 : 1)];

				if(possibleInteractions == 0)
				{
					// PingPong over 0.2 s times 5 sweeps t from 0 to 1 and back every 0.4 s, which
					// dims the colour rhythmically.
					float t = Mathf.PingPong(Time.time, 0.2f) * 5f;
					color.r *= t;
					color.g *= t;
					color.b *= t;
				}

				hint.color = color;
			}
			else
			{
				hint.enabled = false;
			}
		}

		private void UpdateSprites()
		{
			// This returns early until Start assigns spriteAnimation. Start then calls it again,
			// so the initial state is still shown.
			if(spriteAnimation == null)
				return;
			
			if(IsActive)
			{
				// Active sprites come in pairs per variant, so variant 2 plays frames 4 and 5.
				// Inactive sprites have one frame per variant.
				spriteAnimation.SetFrames(state == CircuitSignal.ON ? activeOnSprites : activeOffSprites, SpriteVariant * 2, 2);
			}
			else
			{
				spriteAnimation.SetFrames(inactiveSprites, SpriteVariant, 1);
			}
		}

		protected override void ProcessSignal(CircuitSignal signal)
		{
			SwitchToState(signal);
		}

		public bool CanInteract()
		{
			return isActive;
		}
	}
}
