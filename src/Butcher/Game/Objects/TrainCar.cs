/*
 * A train car and moving platform that drives toward -x. The uncoupled lead car accelerates to
 * maxSpeed, and coupled cars follow it inside a slack window. FixedUpdate moves the rigidbody to
 * the exact float position. LateUpdate records oldPos and then snaps the transform to whole units
 * for drawing.
 */
using Butcher.Game.Level;
using Butcher.Game.Actors;
using UnityEngine;

namespace Butcher.Game.Objects
{
	public class TrainCar : MonoBehaviour, IVelocityPlatform
	{
		private new Rigidbody rigidbody;

		[SerializeField]
		private Animator engineAnimator;
		[SerializeField]
		private GameObject[] variants;

		/// <summary>
		/// pos is the exact float position. oldPos is the transform position recorded just before
		/// the last snap.
		/// </summary>
		private Vector2 pos;
		private Vector2 oldPos;

		public float maxSpeed = 0.5f;

		private TrainCar parent;
		private float acceleration;

		private float speed;

		private float parentOffsetMin;
		private float parentOffsetMax;

		[Spawner(0)]
		public int Variant
		{
			get { return variant;}
			set
			{
				variants[variant].SetActive(false);
				variant = Mathf.Clamp(value, 0, variants.Length - 1);
				variants[variant].SetActive(true);
			}
		}

		private int variant;

		private void Awake()
		{
			rigidbody = GetComponent<Rigidbody>();

			for(int i = 0; i < variants.Length; i++)
			{
				variants[i].SetActive(false);
			}

			variants[variant].SetActive(true);
		}

		void UpdateAfterMove()
		{
			pos = transform.position;
			oldPos = transform.position;
		}

		private void Start()
		{
			pos = transform.position;
			oldPos = transform.position;
		}

		public void StartMoving()
		{
			// Speed grows by 0.001 per fixed step, so it reaches the default maxSpeed of 0.5 after
			// 500 steps.
			acceleration = 0.001f;
		}

		public void CoupleWith(TrainCar car)
		{
			car.parent = this;
			// The follower may drift 3 units either side of its offset at coupling. A car 20 units
			// to the right gets offsets from 17 to 23.
			car.parentOffsetMin = car.pos.x - pos.x - 3;
			car.parentOffsetMax = car.parentOffsetMin + 6;
		}

		private void FixedUpdate()
		{
			bool isMaster = parent == null;
			transform.position = oldPos;
			pos.x -= speed;

			if(isMaster)
			{
				if(acceleration != 0)
				{
					speed += acceleration;

					if(speed > maxSpeed)
					{
						speed = maxSpeed;
						acceleration = 0;
					}
				}
			}
			else
			{
				float globalMin = parent.pos.x + parentOffsetMin;
				float globalMax = parent.pos.x + parentOffsetMax;

				// Reaching either edge of the window pins the car there and copies the parent's
				// speed.
				if(pos.x < globalMin)
				{
					speed = parent.speed;
					pos.x = globalMin;
					MatchWithParent();
				}

				if(pos.x > globalMax)
				{
					speed = parent.speed;
					pos.x = globalMax;
					MatchWithParent();
				}
				
			}

			if(engineAnimator != null)
				engineAnimator.speed += (speed - engineAnimator.speed) * 0.1f;

			rigidbody.MovePosition(new Vector3(pos.x, pos.y, transform.position.z));
		}

		private void MatchWithParent()
		{
			// On every tenth level frame the position is rounded, here and up the chain of
			// parents.
			if(GameManager.LevelFrames % 10 == 0)
			{
				pos.x = Mathf.Round(pos.x);

				if(parent != null)
					parent.MatchWithParent();
			}
		}
		private void LateUpdate()
		{
			oldPos = transform.position;
			transform.position = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), transform.position.z);
		}

		public void GetPlatformExactSpeed(ref Vector2 speed)
		{
			speed.x = this.speed;
			speed.y = 0;
		}

		public void ApplyPlatformMovement(ref Vector2 pos)
		{
			// The rider moves by the difference of the rounded positions, which is the same
			// whole-unit step the drawn car takes.
			pos.x += Mathf.Round(this.pos.x) - Mathf.Round(oldPos.x);
			pos.y += Mathf.Round(this.pos.y) - Mathf.Round(oldPos.y);
		}
	}
}
