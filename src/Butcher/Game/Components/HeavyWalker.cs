/*
 * Handles step and landing callbacks for a heavy walker. A step moves the actor stepMovementAmount
 * in the facing direction. Finishing a step while not shooting, or landing, shakes the camera and
 * plays the step sound, but only when the camera is within 160 units.
 */
using UnityEngine;
using UnityShared.Sound;
using Butcher.Game.Actors;
using Butcher.CameraUtils;

namespace Butcher.Game.Components
{
	public class HeavyWalker : MonoBehaviour
	{
		private const float radius = 160;
		[SerializeField] private FMODAudioSource steps;
		[SerializeField] private PlatformerActor actor;
		public float stepMovementAmount = 5;

		public void OnStep()
		{
			actor.platformer.Move(stepMovementAmount * (int)actor.Direction);
		}

		public void OnFinishStep()
		{
			if (!actor.Feed.shoot && CanShake())
			{
				SideScroller.Instance.Shake(6);
				steps.PlayOneShot(transform.position);
			}
		}

		public void OnLand()
		{
			if (CanShake())
			{
				SideScroller.Instance.Shake(8);
				steps.PlayOneShot(transform.position, 1f);
			}
		}

		private bool CanShake()
		{
			return (SideScroller.Instance.Position - (Vector2)transform.position).magnitude < radius;
		}
	}
}
