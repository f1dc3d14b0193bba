/*
 * Each frame, while the platformer is enabled, adds vertical acceleration to its velocity from the
 * movement controller's feed. Jump pushes up and jumpOff pushes down, and the push is scaled by
 * runMultiplier while running. The jetpack sound is enabled only while the object's renderer is
 * visible.
 */
using Butcher.Core;
using Butcher.Game.Actors;
using UnityEngine;
namespace Butcher.Game.Components
{
	[RequireComponent(typeof(Platformer))]
	[RequireComponent(typeof(MovementController))]
	public class Jetpack : PausableMonoBehaviour
	{
		private Platformer platformer;

		private MovementController controller;

		[SerializeField]
		private float verticalAcceleration;

		[SerializeField]
		private float runMultiplier = 1f;

		[SerializeField]
		private UnityShared.Sound.FMODAudioSource jetpackSound;

		private void Awake()
		{
			platformer = GetComponent<Platformer>();
			controller = GetComponent<MovementController>();
		}

		private void OnBecameInvisible()
		{
			if (jetpackSound != null)
			{
				jetpackSound.enabled = false;
			}
		}

		private void OnBecameVisible()
		{
			if (jetpackSound != null)
			{
				jetpackSound.enabled = true;
			}
		}

		private void Update()
		{
			if (!platformer.enabled)
			{
				return;
			}
			float acceleration = verticalAcceleration;
			if (controller.feed.run)
			{
				acceleration *= runMultiplier;
			}
			if (controller.feed.jump)
			{
				// The acceleration is applied every frame without delta time. If jump and jumpOff
				// are both held, the two pushes cancel out.
				platformer.velocity.y += acceleration;
			}
			if (controller.feed.jumpOff)
			{
				platformer.velocity.y -= acceleration;
			}
		}
	}
}
