/*
 * Impales flesh actors that touch the hook's trigger and holds up to three of them. It also swings
 * the hook as a pendulum when it hangs from a fixed point. A corpse is attached directly. A living
 * actor is attached only when killAll is set or it was melee-kicked; it is killed first and its
 * spawned corpse is attached. For a non-stationary hook, Update integrates the `position` field
 * and then constrains it to `fix`. PositionPlatformer couples a hanging body to that point, and
 * LateUpdate writes the result to the transform.
 */
using Butcher.Game.Actors;
using UnityEngine;
using System.Collections.Generic;
using UnityShared.Steam;
namespace Butcher.Game.Components
{
	public class HookCore : Butcher.Core.PausableMonoBehaviour
	{
		/// <summary>
		/// Scratch list shared by every HookCore instance; MakeNonSparse clears it before each use,
		/// so it holds nothing between calls.
		/// </summary>
		private static List<LinkedListNode<PlatformerActor>> actorsToRemove = new List<LinkedListNode<PlatformerActor>>();

		private SpriteRenderer spriteRenderer;
		/// <summary>
		/// Attach order is kept: the first node is the oldest actor and the first one evicted.
		/// </summary>
		private LinkedList<PlatformerActor> attachedActors = new LinkedList<PlatformerActor>();

		[SerializeField]
		private Vector2 gravity = new Vector2(0f, -0.081f);

		[SerializeField]
		public Sprite bloodSprite;

		[SerializeField]
		private string statName = string.Empty;

		[HideInInspector]
		public Transform fix;

		[HideInInspector]
		public float maxHingeLength;

		[HideInInspector]
		public Vector2 position;

		[HideInInspector]
		public Vector2 velocity;

		[SerializeField]
		public bool killAll;

		[SerializeField]
		public bool isArea;

		[SerializeField]
		public bool isStationary;

		[SerializeField]
		private bool steamStat;

		[SerializeField]
		private UnityShared.Sound.FMODAudioSource hitSound;

		private void Awake()
		{
			spriteRenderer = GetComponent<SpriteRenderer>();
		}

		private void Start()
		{
			// From here on `position` is the hook's own state; LateUpdate copies it back to the
			// transform only when the hook is not stationary.
			position = (Vector2)base.transform.position;
		}

		private void OnTriggerEnter(Collider c)
		{
			// Only flesh-material colliders that have a rigidbody can be impaled.
			if (c.sharedMaterial != PhysicsManager.Instance.materials.flesh || c.attachedRigidbody == null)
			{
				return;
			}
			PlatformerActor actor = c.attachedRigidbody.GetComponent<PlatformerActor>();
			// Already-hooked actors are skipped, so one actor cannot be attached twice. killAll
			// lets actors through even when they cannot normally be hooked, but canBeSpiked is
			// always required.
			if (actor != null && !actor.isHooked && (actor.canBeHooked || killAll) && actor.canBeSpiked)
			{
				if (actor.IsCorpse)
				{
					AttachCorpse(actor);
				}
				else if (killAll || actor.isMeleeKicked)
				{
					if (steamStat)
					{
						SteamWrapper.GrowStat(statName, 1);
					}
					// Set to 1 before KillMessage so the kill asks for a corpse; spawnedCorpse is
					// still null-checked below.
					actor.corpseProbability = 1f;
					actor.KillMessage(Vector2.up);
					if (actor.spawnedCorpse != null)
					{
						AttachCorpse(actor.spawnedCorpse);
					}
				}
			}
		}

		private void Update()
		{
			if (fix != null && !isStationary)
			{
				// Velocity is updated before position, and then the point is pulled back to at
				// most maxHingeLength from `fix`.
				velocity += gravity;
				position += velocity;
				UnityShared.Common.MathExt.FixedVerletDistance((Vector2)fix.position, ref position, ref velocity, maxHingeLength, 1f, 1f);
			}
		}

		public void PositionPlatformer(Platformer p)
		{
			// hookOffset is where the body hangs relative to the hook point.
			Vector2 hangPosition = position + p.hookOffset;
			if (isStationary)
			{
				// A stationary hook only pulls the body toward the hang point, and the hook itself
				// never moves.
				UnityShared.Common.MathExt.FixedVerlet(hangPosition, ref p.position, ref p.velocity, 1f, 0.5f);
				return;
			}
			// Otherwise body and hook point constrain each other. The hook position is then
			// rebuilt from the moved hang point, so a heavy swing drags the hook along.
			UnityShared.Common.MathExt.Verlet(ref p.position, ref hangPosition, ref p.velocity, ref velocity, 1f, 1f);
			position = hangPosition - p.hookOffset;
		}

		private void LateUpdate()
		{
			if (!isStationary)
			{
				base.transform.position = position;
			}
		}

		public void AttachCorpse(PlatformerActor pa)
		{
			if (isArea)
			{
				// An area hook keeps the corpse where it touched, storing its offset from the hook
				// instead of snapping it to the hang point.
				pa.platformer.hookOffset = (Vector2)(pa.transform.position - base.transform.position);
			}
			else
			{
				Vector2 hangPosition = position + pa.platformer.hookOffset;
				pa.transform.position = hangPosition;
				pa.platformer.position = hangPosition;
			}
			pa.platformer.hook = this;
			pa.isHooked = true;
			Corpse corpse = pa.GetComponent<Corpse>();
			if (corpse != null)
			{
				corpse.rotateAirborne = false;
			}
			// Destroyed entries are purged first so they do not count toward the limit of three.
			MakeNonSparse();
			attachedActors.AddLast(pa);
			// For example, a fourth attach kills the oldest actor and drops it, leaving three.
			if (attachedActors.Count > 3)
			{
				attachedActors.First.Value.KillMessage(Vector2.up);
				attachedActors.RemoveFirst();
			}
			if (spriteRenderer != null && bloodSprite != null)
			{
				spriteRenderer.sprite = bloodSprite;
			}
			if (hitSound != null)
			{
				hitSound.PlayOneShot(base.transform.position);
			}
		}

		private void MakeNonSparse()
		{
			LinkedListNode<PlatformerActor> linkedListNode = attachedActors.First;
			actorsToRemove.Clear();
			while (linkedListNode != null)
			{
				// A destroyed Unity object compares equal to null, so this catches actors
				// destroyed while hooked.
				if (linkedListNode.Value == null)
				{
					actorsToRemove.Add(linkedListNode);
				}
				linkedListNode = linkedListNode.Next;
			}
			// Removal is deferred until after the walk, so the list is not changed while it is
			// being traversed.
			for (int i = 0; i < actorsToRemove.Count; i++)
			{
				attachedActors.Remove(actorsToRemove[i]);
			}
		}
	}
}
