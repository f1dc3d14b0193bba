/*
 * Animates a dead body. It spins the visual in the air and sets it lying on a hard landing. It
 * bleeds and plays thud sounds when it lands hard or rides a moving platform. For a limited number
 * of frames it keeps an agony phase of walking animation, bleeding and occasional shouts.
 */
using UnityEngine;
using Butcher.Game.Actors;
using Butcher.Game.Animations;
using Butcher.Game.Level;
using Butcher.Game.Particles;
using Butcher.Core;

namespace Butcher.Game.Components
{
	[RequireComponent(typeof(ActorAnimation))]
	[RequireComponent(typeof(PlatformerActor))]
	[RequireComponent(typeof(Platformer))]
	public class Corpse : PausableMonoBehaviour
	{
		[SerializeField] private Transform rotationalVisual;
		[HideInInspector] public float lyingAngle = 0f;
		[SerializeField] private UnityShared.Sound.FMODAudioSource bodyCollisionSounds;
		private MultipleAudioClipSet deathSounds;
		private Platformer platformer;
		private PlatformerActor actor;
		private ActorAnimation animation;
		private Vector2 oldPosition;
		private float elevatorFuckUpTime = 0f;
		private float elevatorFuckUp = 1f;

		[SerializeField] private int bleedAmount = 1;
		/// <summary>
		/// Remaining agony frames. It reaches 0 when counted down, when the body is off-screen, or
		/// when the body is swimming, and it never rises again.
		/// </summary>
		[SerializeField] private int agonyTime = 600;
		[SerializeField] private int shoutDelay = 200;
		/// <summary>
		/// Random phase, so corpses created together do not shout in the same frame.
		/// </summary>
		private int agonyTimeOffset;
		[SerializeField] private float agonySoundsProbability = 1;
		private bool agonySounds;

		[SerializeField] private float agonyAnimationSpeed = 1;

		[HideInInspector] public bool rotateAirborne = true;

		public bool IsAgonizing()
		{
			return agonyTime > 0;
		}

		private void Awake()
		{
			platformer = GetComponent<Platformer>();
			actor = GetComponent<PlatformerActor>();
			animation = GetComponent<ActorAnimation>();
			agonyTimeOffset = Random.Range(0, shoutDelay);
		}

		private void Start()
		{
			deathSounds = actor.deathSounds;
			agonySounds = Random.value < agonySoundsProbability;
			oldPosition = transform.position;
		}

		private void OnBecameInvisible()
		{
			agonyTime = 0;
		}

		private void Update()
		{
			if (rotationalVisual != null)
			{
				// square magnitude is good enough because this is purely a visual check
				float velSqrMagnitude = ((Vector2)transform.position - oldPosition).sqrMagnitude;

				if (platformer.CurrentPlatform != null)
				{
					// On a platform, the check runs every 0.2 to 0.5 seconds. If the platform is
					// moving (squared speed over 0.1), the body bleeds 2 to 3 times bleedAmount
					// and makes a quiet thud.
					if (Time.time > elevatorFuckUpTime)
					{
						elevatorFuckUp = Random.Range(2f, 3f);
						Vector2 platformSpeed = Vector2.zero;
						platformer.CurrentPlatform.GetPlatformExactSpeed(ref platformSpeed);
						if (platformSpeed.sqrMagnitude > 0.1f)
						{
							Bleed((int)(bleedAmount * elevatorFuckUp));
							bodyCollisionSounds.PlayOneShot(actor.SightPosition3, Random.Range(0.1f, 0.2f));
						}
						elevatorFuckUpTime = Time.time + Random.Range(0.2f, 0.5f);
					}
				}
				else if (platformer.isGrounded > 0)
				{
					// A hard landing moves more than 0.5 units in one frame while grounded. Its
					// volume is the speed divided by 10, capped at 0.3, and the body bleeds ten
					// times bleedAmount.
					if (velSqrMagnitude > 0.25f && !actor.isHooked)
					{
						float velMagnitude = Mathf.Sqrt(velSqrMagnitude);

						bodyCollisionSounds.PlayOneShot(actor.SightPosition3, Mathf.Min(0.3f, velMagnitude / 10f));
						Bleed(bleedAmount * 10);

						SetCollidedLyingAngle();
					}
				}
				else if (platformer.isGrounded == 0 && rotateAirborne)
				{
					// Spins 10 degrees a frame against the horizontal velocity's sign, but only
					// 0.1 degrees while swimming.
					var boost = (platformer.isSwimming != 0 ? 0.1f : 10f);
					lyingAngle -= boost * Mathf.Sign(platformer.velocity.x);
				}

				// The angle is mirrored when the body faces left.
				rotationalVisual.rotation = Quaternion.Euler(0, 0,
					actor.Direction == CharacterDirection.RIGHT
						? lyingAngle
						: -lyingAngle);
			}

			if (platformer.velocity.y < 0)
			{
				// A downward-moving body is never treated as grounded by this component's next
				// checks.
				platformer.isGrounded = 0;
			}

			oldPosition = transform.position;

			if (agonyTime > 0 && platformer.isSwimming == 0)
			{
				agonyTime--;

				Bleed(bleedAmount);

				// Shouts once every shoutDelay frames. For example, with a delay of 200 and an
				// offset of 50, it shouts when agonyTime is 150, 350 and so on.
				if (agonySounds && deathSounds != null && (agonyTime + agonyTimeOffset) % shoutDelay == 0)
				{
					deathSounds["Agony"].PlayOneShot(actor.SightPosition3);
				}

				animation.Walking = true;
				animation.Speed = agonyAnimationSpeed;
			}
			else
			{
				agonyTime = 0;
				animation.Walking = false;
			}
		}

		private void SetCollidedLyingAngle()
		{
			if (platformer.velocity.x > 0)
			{
				// Moving right gives 270 degrees. Any other case, including zero speed, gives 90.
				lyingAngle = 270;
			}
			else
			{
				lyingAngle = 90;
			}
		}

		private void Bleed(int amount)
		{
			for (int i = 0; i < amount; i++)
			{
				// Whole degrees from 200 to 339 point downward. The drops also inherit the body's
				// velocity.
				float particleAngle = Random.Range(200, 340) * Mathf.Deg2Rad;
				PaintSystem.Current.Spawn(actor.SightPosition,
					                          new Vector2(Mathf.Cos(particleAngle), Mathf.Sin(particleAngle)) *
					                          Random.Range(0.1f, 0.3f) + platformer.velocity,
					Random.Range(50, 70), false, ConstSettingsManager.GetBloodColor(), 0, Random.value > 0.7f);
			}
		}
	}
}
