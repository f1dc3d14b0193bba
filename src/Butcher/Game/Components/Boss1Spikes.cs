/*
 * Drives one spike head of the first boss. While it is free, the head floats on a damped spring
 * around its starting local position. When shot, it flies along a raycast to level geometry,
 * sticks there, and hurts killable actors it touches. Update computes a private world position and
 * LateUpdate writes it to the transform, then points the Chain at the spike edge. A shot usually
 * runs as ShootWithWarning, then the BeforeHit animation, then ShootAt and ShootInDirection.
 * Update moves the head along until it attaches, the coroutine waits the hold time, and Release
 * frees it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Butcher.Game.Actors;
using Butcher.Game.Level;
using UnityShared.Sound;
using UnityShared.Common;

namespace Butcher.Game.Components
{
	public class Boss1Spikes : Core.PausableMonoBehaviour
	{
		[SerializeField] private Vector2 direction;
		[SerializeField] private Vector2 rangeA = Vector2.one;
		[SerializeField] private Vector2 rangeB = Vector2.one;
		[SerializeField] private float floatTimeOffset;
		[SerializeField] private Transform spikesEdge;
		[SerializeField] private bool hasRange;
		[SerializeField] private GameObject laser;

		private float shotStartTime;
		private float shotEndTime;
		private Vector2 shotStartPosition;

		private Vector2 targetPosition;
		private Vector2 originalLocalPosition;
		public Vector2 velocity;
		/// <summary>
		/// The position this component owns. LateUpdate copies it onto the transform every frame,
		/// so an outside move of the transform is lost unless UpdatePosition is called first.
		/// </summary>
		private Vector2 position;

		private Animator ownAnimator;
		private Chain chain;
		private Boss1AI parent;
		private bool isAttached;
		private bool isReadyToShoot = true;
		private bool isShooting;
		/// <summary>
		/// Colliders that are currently inside the trigger, so a repeated enter for the same
		/// collider deals no extra damage until it has exited.
		/// </summary>
		private List<Collider> collidedObjects = new List<Collider>();
		/// <summary>
		/// Handle of the running warning-and-shoot coroutine, or null when none is running.
		/// </summary>
		private Coroutine warning;

		private void Awake()
		{
			parent = GetComponentInParent<Boss1AI>();
			ownAnimator = GetComponent<Animator>();
			chain = GetComponent<Chain>();
		}

		private void Start()
		{
			originalLocalPosition = (Vector2)transform.localPosition;
			position = (Vector2)transform.position;
		}

		public void UpdatePosition()
		{
			position = (Vector2)transform.position;
		}

		private void LateUpdate()
		{
			transform.position = position;
			if (chain != null)
			{
				if (spikesEdge != null)
					chain.targetPosition = spikesEdge.position;
				else
					chain.targetPosition = transform.position;
			}
		}

		private void Update()
		{
			if (!isAttached)
			{
				// flies around
				if (!isShooting)
				{
					// Applies last frame's velocity before the spring terms below change it.
					position += velocity;
					Vector2 toOriginalPos = originalLocalPosition - (Vector2)transform.localPosition;
					float distToOriginalPos = toOriginalPos.magnitude;
					if (isReadyToShoot)
					{
						// move around if enough closish
						const float minToOriginalPos = 3f;
						if (distToOriginalPos > minToOriginalPos)
						{
							// Hard leash: any distance beyond 3 units is removed at once. For
							// example, 5 units away moves the head 2 units toward home.
							position += Vector2.ClampMagnitude(toOriginalPos,
							                                               Mathf.Max(0, distToOriginalPos - minToOriginalPos));
						}

						// additional floating-wobbliness
						const float floatSpeed = 2f;
						const float floatIntensity = 0.3f;
						float floatTime = Time.time * floatSpeed + floatTimeOffset;

						// Adds a circular wobble; floatTimeOffset keeps the heads out of phase
						// with each other.
						velocity += new Vector2(Mathf.Sin(floatTime), Mathf.Cos(floatTime)) * floatIntensity;
					}
					else
					{
						// set ready to shoot in case spikes are close enough to the original position
						const float minToOriginalPos = 3f;
						// After a release the head goes home without wobbling, and is ready again
						// only once it is within 3 units.
						if (distToOriginalPos < minToOriginalPos)
						{
							isReadyToShoot = true;
						}
					}

					// Spring toward home, with speed capped at 4 and damped by 0.8 each frame.
					velocity += toOriginalPos * 0.1f;
					velocity = Vector2.ClampMagnitude(velocity, 4f);
					velocity *= 0.8f;
				}
				else
				{
					// shoot somewhere
					position = Vector2.Lerp(shotStartPosition, targetPosition,
						(Time.time - shotStartTime) / (shotEndTime - shotStartTime));

					// hit level?
					if (LevelManager.Instance.Foreground.CheckMask(position, GameManager.levelObstacleMask))
					{
						// Hitting solid foreground ends the shot where the head is now. The
						// negative-infinity end time makes the check below true at once.
						shotEndTime = float.NegativeInfinity;
						targetPosition = position;
					}

					// hit target?
					if (Time.time > shotEndTime)
					{
						CameraUtils.SideScroller.Instance.Shake(10);

						parent.onTargetHit.PlayOneShot(transform.position);
						parent.goreSound.PlayOneShot(transform.position);

						Utils.GoreExplosion((Vector2)transform.position, Vector2.zero, parent.gibParticle, 20, 20);

						isAttached = true;
						isShooting = false;
						position = targetPosition;
						velocity = Vector2.zero;
					}
				}
			}
			else
			{
				// While attached, the head is pinned to the impact point.
				position = targetPosition;
			}
		}

		public void Die()
		{
			GameManager.Instance.FlashExplosion(transform.position, 2, 1);
			Utils.GoreExplosion((Vector2)transform.position, Vector2.zero, parent.gibParticle, 70, 10);
			parent.goreSound.PlayOneShot(transform.position);

			if (chain != null)
				chain.Hide();

			// Setting enabled to false stops Update and LateUpdate for the rest of this frame,
			// before the object is destroyed.
			Destroy(gameObject, 0);
			enabled = false;
		}

		private void OnTriggerEnter(Collider c)
		{
			if (collidedObjects.Contains(c)) return;
			collidedObjects.Add(c);

			// A collider without a rigidbody is still recorded in the list but causes no damage.
			if (c.attachedRigidbody == null) return;

			// Checks whether the rigidbody's layer bit is in the boss's killableMask. Damage is
			// 80, pushed along the serialized direction.
			if (((1 << c.attachedRigidbody.gameObject.layer) & parent.killableMask) > 0)
			{
				PlatformerActor detectedActor = c.attachedRigidbody.GetComponent<PlatformerActor>();
				if (detectedActor != null)
				{
					parent.onWetTargetHit.PlayOneShot(transform.position);
					CameraUtils.SideScroller.Instance.Shake(5);
					detectedActor.HurtMessage(80, transform.position, direction);
				}
			}
		}

		private void OnTriggerExit(Collider c)
		{
			int remIndex = collidedObjects.IndexOf(c);
			if (remIndex >= 0) collidedObjects.RemoveAt(remIndex);
		}

		public bool IsShooting
		{
			get { return isShooting; }
		}

		public bool IsAttached
		{
			get { return isAttached; }
		}

		public bool IsPlayerDetected(Vector2 targetPos)
		{
			RaycastHit hit;
			Vector2 dir = GetRangedDirection(targetPos, direction);

			// A sphere of radius 32 is cast up to 1000 units from the current position, along the
			// aim GetRangedDirection would use.
			if (Physics.SphereCast(position, 32,
				dir, out hit, 1000, parent.playerMask))
			{
				return true;
			}
			return false;
		}

		public Coroutine ShootWithWarning(PlatformerActor followed, float time, float warningTime)
		{
			// A call made while the coroutine is running returns the existing coroutine, and its
			// own arguments are ignored.
			if (warning == null)
			{
				warning = StartCoroutine(ShootWithWarningCoroutine(followed, time, warningTime));
			}
			return warning;
		}

		private IEnumerator ShootWithWarningCoroutine(PlatformerActor followed, float time, float warningTime)
		{
			ownAnimator.SetBool("BeforeHit", true);
			yield return new WaitForSeconds(warningTime);
			ownAnimator.SetBool("BeforeHit", false);
			// With no target there is no shot, so isShooting stays false and the coroutine goes
			// straight to the hold wait and Release.
			if (followed != null)
			{
				ShootAt((Vector2)followed.CenterPosition);
			}
			while (isShooting)
			{
				yield return null;
			}
			yield return new WaitForSeconds(time);
			Release();
			warning = null;
		}

		public bool IsCoroutineActive
		{
			get
			{
				return warning != null;
			}
		}

		public void Shoot()
		{
			ShootInDirection(direction);
		}

		public void ShootAt(Vector2 position)
		{
			Vector2 d = GetRangedDirection(position, direction);
			ShootInDirection(d);
		}

		private Vector2 GetRangedDirection(Vector2 targetPos, Vector2 dir)
		{
			Vector2 toTarget = targetPos - position;
			// Aims at the target only when hasRange is set and the vector to the target lies
			// inside the non-reflex angle between rangeA and rangeB. Otherwise the given direction
			// is kept.
			if (hasRange && MathExt.IsVectorBetweenVectorsNonReflex(toTarget, rangeA, rangeB))
			{
				dir = toTarget;
			}
			return dir;
		}

		private void ShootInDirection(Vector2 direction)
		{
			// A zero direction does nothing at all. A nonzero one always plays the shoot sound,
			// even when the raycast then finds nothing and no shot starts.
			if (direction.magnitude == 0) return;

			parent.onShoot.PlayOneShot(transform.position);

			RaycastHit hit;
			if (Physics.Raycast(position,
				direction, out hit, 1000, GameManager.levelObstacleMask))
			{
				velocity = Vector2.zero;

				shotStartTime = Time.time;
				// Flight time is 0.8 seconds per 160 units. For example, a wall 400 units away
				// takes 2 seconds.
				shotEndTime = Time.time + 0.8f * (transform.position - hit.point).magnitude / 160;
				shotStartPosition = position;
				if (spikesEdge != null)
					targetPosition = (Vector2)(hit.point - spikesEdge.localPosition);
				else
					targetPosition = hit.point;
				isReadyToShoot = false;
				isShooting = true;
				isAttached = false;
			}
		}

		public void Release()
		{
			// The release sound plays only if the head was actually attached or flying.
			if (IsAttached || isShooting)
			{
				parent.onRelease.PlayOneShot(transform.position);
			}
			if (warning != null)
			{
				StopCoroutine(warning);
				warning = null;
			}
			// isReadyToShoot is left false here, so the head first returns home before it floats
			// again.
			isAttached = false;
			isShooting = false;
			ownAnimator.SetBool("BeforeHit", false);
		}

		private void OnDrawGizmos()
		{
			if (hasRange)
			{
				Color tmp = Gizmos.color;
				Gizmos.color = Color.green;
				// Draws the two boundary rays of the aiming range in the editor.
				Gizmos.DrawRay(transform.position, rangeA * 10000);

				Gizmos.DrawRay(transform.position, rangeB * 10000);
				Gizmos.color = tmp;
			}
		}
	}
}
