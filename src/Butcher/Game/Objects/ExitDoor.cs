/*
 * Level exit door. When nextLevel is set, the wing slides open while the player stands in the
 * trigger, and the door loads that level once the player is within 4 units. It also drives a
 * pulsing light animation. With no name the door stays locked, shuts its wing and shows a dark
 * light. The trigger callbacks only track whether the player is inside; Update does all movement
 * and loading and is turned off while the door is off screen.
 */
using System;
using Butcher.Core;
using UnityEngine;
using Butcher.Game.Actors;
using Butcher.Game.Level;
using UnityShared.Sound;
using Random = UnityEngine.Random;

namespace Butcher.Game.Objects
{
	public class ExitDoor : PausableMonoBehaviour
	{
		/// <summary>
		/// Per-frame step limits for the wing; the locked door moves faster.
		/// </summary>
		private const float animationSpeed = 0.3f, lockedAnimationSpeed = 0.8f;

		#region Internals (Unity Editor variables)
		[SerializeField] GameObject exitSign;
		[SerializeField] Transform doorWing;
		[SerializeField] FMODAudioSource doorSound;
		[SerializeField] FMODAudioSource finishSound;
		[SerializeField] SpriteRenderer doorSprite;
		[SerializeField] SpriteRenderer doorBgSprite;
		[SerializeField] SpriteRenderer exitSprite;
		[SerializeField] ExitDoorVariant[] variants;

		[SerializeField] SpriteRenderer unlockedLightRenderer;
		[SerializeField] SpriteRenderer unlockedLight;
		private Color initialLightColor;
		[SerializeField] Sprite[] unlockedLightAnimation;

		[SerializeField] Vector2 openedOffset = Vector2.zero;
		[SerializeField] Vector2 closedOffset = Vector2.zero;
		#endregion Internals (Unity Editor variables)

		#region Privates
		bool exitSignHidden;
		int variant;
		PlatformerActor player;
		#endregion Privates

		#region Settables
		[Spawner("")] public string nextLevel;
		[Spawner(true)]
		public bool HasExitSign
		{
			get { return !exitSignHidden; }
			set
			{
				exitSign.SetActive(value);
				exitSignHidden = !value;
			}
		}

		[Spawner(0)]
		public int Variant
		{
			get { return variant; }
			set
			{
				// Out-of-range values are ignored entirely, keeping the previous variant and
				// sprites.
				if (value >= 0 && value < variants.Length)
				{
					var vr = variants[value];
					variant = value;
					doorSprite.sprite = vr.doorSprite;
					doorBgSprite.sprite = vr.doorBgSprite;
					exitSprite.sprite = vr.exitSprite;
					unlockedLightAnimation = vr.unlockedLightAnimation;
				}
			}
		}
		#endregion Settables

		void OnTriggerEnter(Collider collider)
		{
			// Only the current level's player is tracked; nothing is tracked before a level and
			// player exist.
			if (ScriptEnvironment.CurrentLevel == null || ScriptEnvironment.CurrentLevel.player == null) return;
			if (collider.attachedRigidbody != null &&
			    collider.attachedRigidbody.gameObject == ScriptEnvironment.CurrentLevel.player.gameObject)
			{
				player = ScriptEnvironment.CurrentLevel.player;
			}
		}

		void OnTriggerExit(Collider collider)
		{
			if (ScriptEnvironment.CurrentLevel == null || ScriptEnvironment.CurrentLevel.player == null) return;
			if (collider.attachedRigidbody != null &&
			    collider.attachedRigidbody.gameObject == ScriptEnvironment.CurrentLevel.player.gameObject)
			{
				player = null;
			}
		}

		void Start()
		{
			// A locked door starts with its wing open, and Update then slides it shut at the
			// locked speed.
			if (nextLevel.Length == 0)
			{
				doorWing.transform.localPosition = openedOffset;
			}
			initialLightColor = unlockedLight.color;
		}

		void OnBecameInvisible()
		{
			enabled = false; //performance hack
		}

		void OnBecameVisible()
		{
			enabled = true;
		}

		void Update()
		{
			var animationPosition = (Vector2) doorWing.transform.localPosition;
			if (nextLevel.Length > 0)
			{
				if (player != null)
				{
					MoveToPos(ref animationPosition, openedOffset);
					if ((player.transform.position - transform.position).magnitude < 4)
					{
						NextLevel();
					}
				}
				else
				{
					MoveToPos(ref animationPosition, closedOffset);
				}

				// PingPong over 0.5 times 2 sweeps 0 to 1 and back each second. It sets both
				// brightness and frame: with 5 frames and pulse 0.6 the frame is round(2.4) = 2.
				float pulse = Mathf.PingPong(Time.time, 0.5f)*2;
				unlockedLight.color = new Color(initialLightColor.r*pulse, initialLightColor.g*pulse,
					initialLightColor.b*pulse, 1);

				unlockedLightRenderer.sprite = unlockedLightAnimation[
					Mathf.RoundToInt((unlockedLightAnimation.Length - 1)*pulse)];
			}
			else
			{
				MoveToPos(ref animationPosition, closedOffset);

				unlockedLight.color = Color.black;
				unlockedLightRenderer.sprite = unlockedLightAnimation[0];
			}
			doorWing.transform.localPosition = animationPosition;
		}

		void NextLevel()
		{
			if (nextLevel.Length > 0)
			{
				ScriptEnvironment.CurrentLevel.NextLevel(nextLevel);
			}
		}

		void MoveToPos(ref Vector2 pos, Vector2 target)
		{
			// The step is clamped to the speed limit, and arrival means within about 0.32 units
			// (squared distance under 0.1). On arrival a playing loop stops and the finish sound
			// plays once; otherwise the loop starts if it is not already playing.
			pos = pos + Vector2.ClampMagnitude(target - pos, nextLevel.Length == 0 ? lockedAnimationSpeed : animationSpeed);
			if ((pos - target).sqrMagnitude < 0.1f)
			{
				if (doorSound.IsPlaying)
				{
					doorSound.Stop();
					finishSound.PlayOneShot(transform.position);
				}
			}
			else if (!doorSound.IsPlaying)
			{
				doorSound.Play();
			}
		}

		[Serializable]
		public class ExitDoorVariant
		{
			public Sprite doorSprite, exitSprite, doorBgSprite;
			public Sprite[] unlockedLightAnimation;
		}
	}
}
