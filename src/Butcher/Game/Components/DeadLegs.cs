/*
 * Spins severed legs in the air. It turns off Corpse's own airborne spin and writes its angle back
 * into corpse.lyingAngle, so Corpse's landing and mirroring logic keeps working with the same
 * angle.
 */
using UnityEngine;
using Butcher.Game.Actors;

namespace Butcher.Game.Components
{
	public class DeadLegs : MonoBehaviour
	{
		[SerializeField] private Transform rotatingPart;
		public SpriteRenderer legsSprite;

		private Platformer platformer;
		private PlatformerActor actor;
		private Corpse corpse;

		[HideInInspector] public bool rotateAirborne = false;

		private void Awake()
		{
			platformer = GetComponent<Platformer>();
			actor = GetComponent<PlatformerActor>();
			corpse = GetComponent<Corpse>();
			// Needs Corpse on the same object, or Awake throws.
			corpse.rotateAirborne = false;
		}

		public void SetRotation(float angle)
		{
			corpse.lyingAngle = angle;
			rotatingPart.rotation = Quaternion.Euler(0, 0,
				actor.Direction == CharacterDirection.RIGHT
					? angle
					: -angle
			);
		}

		private void Update()
		{
			// Turns 2 degrees a frame against the horizontal motion, but only while squared speed
			// is over 1.
			if (rotateAirborne && platformer.velocity.sqrMagnitude > 1)
			{
				SetRotation(corpse.lyingAngle - Mathf.Sign(platformer.velocity.x) * 2f);
			}
		}
	}
}
