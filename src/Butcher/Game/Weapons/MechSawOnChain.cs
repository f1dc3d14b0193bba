/*
 * Throws a saw on a chain at a target actor and pulls it back along a looping arc. ShootTo starts
 * a throw only when ready. Update moves the saw over maxShootTime and, once it is home, counts
 * loadTime frames before the next throw. The chain is aimed at the saw every frame. After each
 * hurt the saw stays harmless for 30 frames, and it is re-armed only while homed.
 */
using Butcher.Game.Actors;
using UnityEngine;
using UnityShared.Common;
using UnityShared.Sound;
using Butcher.Game.Components;
using Butcher.Game.Objects;
using Butcher.Core;

namespace Butcher.Game.Weapons
{
	public class MechSawOnChain : PausableMonoBehaviour
	{
		#region Inspector
		[SerializeField]
		private Chain chain;

		[SerializeField]
		private Saw saw;

		public bool IsHomed { get { return isHomed; } }

		[SerializeField]
		private PlatformerActor ownerActor;

		[SerializeField]
		private Vector2 homePosition = Vector2.zero;

		[SerializeField]
		private int loadTime = 30;

		[SerializeField]
		private float maxShootTime = 2f;

		[SerializeField]
		private FMODAudioSource shootSounds;

		[SerializeField]
		private FMODAudioSource homeSounds;
		#endregion

		#region Private Members
		private Vector2 target = Vector2.zero;
		private bool isReady = true;
		private bool isHomed = true;
		private int loadProgress;
		private int reactivationProgress;
		private float targetOrientation;
		private float shootTime;
		private Transform sawTransform;
		#endregion

		void Start () {
			sawTransform = saw.transform;
			saw.onHurt += OnHurt;
		}

		private void OnHurt () {
			saw.canHurt = false;
			reactivationProgress = 30;
		}

		public void ShootTo (PlatformerActor targetActor) {
			if (isReady) {
				target = targetActor.CenterPosition - transform.position;
				// Chooses which side the loop swings to from the target's motion across the line
				// to it. Mathf.Sign(0) is 1, so a still target gives -1.
				targetOrientation = -Mathf.Sign (MathExt.Cross2D (target, targetActor.platformer.velocity));
				shootTime = 0;
				loadProgress = loadTime;
				isReady = false;
				isHomed = false;
				Utils.SparksExplosion(transform.position);
				shootSounds.PlayOneShot(transform.position);
			}
		}

		private void ComputeTrajectory () {
			// d is the home-to-target line turned 90 degrees, scaled to 100. The outward term
			// peaks at the target halfway through the throw. The side term reaches 50 units at a
			// quarter, swaps sides after halfway and is 0 at both ends, so the saw ends exactly at
			// home.
			Vector2 d = new Vector2(target.y - homePosition.y, homePosition.x - target.x);
			d = d.normalized * 100 * targetOrientation;
			float sinusEffect = Mathf.Sin(shootTime / maxShootTime * Mathf.PI);
			float sinusOrientation = Mathf.Sin(2 * (shootTime / maxShootTime) * Mathf.PI) * 0.5f;
			Vector2 position = Vector2.zero;
			position.x = homePosition.x + (target.x - homePosition.x) * sinusEffect + d.x * sinusOrientation;
			position.y = homePosition.y + (target.y - homePosition.y) * sinusEffect + d.y * sinusOrientation;
			sawTransform.localPosition = position;
		}

		void Update ()
		{
			// Mirrors the home offset to the side the owner faces.
			homePosition.x = Mathf.Abs(homePosition.x) * (int)ownerActor.Direction;
			transform.localPosition = homePosition;
			if (reactivationProgress > 0)
				reactivationProgress--;
			if (isHomed && reactivationProgress == 0)
				saw.canHurt = true;
			if (!isHomed) {
				// The throw clock advances by the fixed timestep once per Update. With a 0.02 step
				// and maxShootTime 2, a throw takes 100 updates.
				shootTime += Time.fixedDeltaTime;
				ComputeTrajectory ();
				if (shootTime >= maxShootTime) {
					Utils.SparksExplosion (transform.position);
					homeSounds.PlayOneShot (transform.position);
					isHomed = true;
				}
			} else {
				sawTransform.localPosition = homePosition;
				// The reload count only runs once the saw is home.
				if (loadProgress > 0)
					loadProgress--;
				else
					isReady = true;
			}
			chain.targetPosition = sawTransform.position;
		}
	}
}
