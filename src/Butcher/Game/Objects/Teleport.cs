/*
 * A teleporter pad that starts a 60-step coroutine when a Player-tagged body enters while it is
 * inactive. The coroutine pulls the player to the pad's centre while the lights crossfade, the
 * camera shake grows and blood sprays harder. The player is then deactivated, a flash, gore burst
 * and sound play, and "teleport_player_kill" fires, followed two seconds later by "teleport_end".
 * SetState sets the idle look and is applied from startActive in Start.
 */
using System.Collections;
using Butcher.CameraUtils;
using Butcher.Core;
using Butcher.Game.Actors;
using Butcher.Game.Components;
using Butcher.Game.Level;
using Butcher.Game.Particles;
using UnityEngine;
using UnityShared.Sound;
using EventObject = Butcher.Core.EventObject;

namespace Butcher.Game.Objects
{
	public class Teleport : MonoBehaviour
	{
		[SerializeField]
		private FMODAudioSource teleportSounds;

		[SerializeField]
		private FMODAudioSource goreSounds;

		[SerializeField]
		private FMODAudioSource teleportActive;

		[SerializeField]
		private SpriteRenderer checkedLight;

		[SerializeField]
		private SpriteRenderer uncheckedLight;

		[SerializeField]
		private SpriteAnimation activeAnimation;

		[SerializeField]
		private PersistentShit gibParticle;

		private SpriteRenderer animationSpriteRenderer;

		[SerializeField]
		private Color inactiveColor;
		[SerializeField]
		private Color activeColor;

		[HideInInspector]
		[Spawner(false)]
		public bool startActive;

		private SpriteRenderer ownRenderer;
		private bool isActive;

		private void Awake()
		{
			animationSpriteRenderer = activeAnimation.GetComponent<SpriteRenderer>();
			ownRenderer = GetComponent<SpriteRenderer>();
		}

		private void Start()
		{
			SetState(startActive);
		}

		public void SetState(bool state)
		{
			animationSpriteRenderer.enabled = state;
			checkedLight.enabled = state;
			uncheckedLight.enabled = !state;

			teleportActive.Volume = 1;
			teleportActive.gameObject.SetActive(state);
			// A Lerp factor of exactly 0 or 1 simply picks inactiveColor or activeColor.
			ownRenderer.color = Color.Lerp(inactiveColor, activeColor, state ? 1 : 0);

			isActive = state;
			// Writing startActive back keeps the spawner field matching the current state.
			startActive = state;
		}

		private IEnumerator TurnOn(GameObject user)
		{
			// t falls from 1 to 1/60 over 60 steps, so everything driven by 1 - t ramps up but
			// stops just short of full.
			int frames = 60;
			teleportSounds.Play();

			checkedLight.enabled = true;

			animationSpriteRenderer.enabled = true;
			teleportActive.gameObject.SetActive(true);

			// The current volume is read as the fade-in target before it is zeroed.
			float maxVolume = teleportActive.Volume;
			teleportActive.Volume = 0f;

			user.GetComponent<MovementController>().enabled = false;

			var actor = user.GetComponent<PlatformerActor>();
			Vector2 originalPos = actor.platformer.position;

			while(frames > 0)
			{
				float t = frames / 60f;
				frames--;

				actor.platformer.position = Vector2.Lerp(originalPos, transform.position, 1 - t);
				actor.platformer.isGrounded = 0;
				SideScroller.Instance.Shake((1 - t) * 5); 

				Color c = checkedLight.color;
				c.a = 1-t;
				checkedLight.color = c;

				c = uncheckedLight.color;
				c.a = t;
				uncheckedLight.color = c;

				// The number of blood drops per step grows from 0 to 9. For example, t = 0.5 gives
				// (int)5.
				BloodExplosion((int)(10*(1-t)));
				ownRenderer.color = Color.Lerp(activeColor, inactiveColor, t);
				teleportActive.Volume = maxVolume*(1 - t);

				yield return new WaitForEndOfFrame();

				// While GameManager reports a pause, an extra WaitForSeconds is yielded after the
				// end-of-frame wait.
				if(GameManager.IsPaused)
					yield return new WaitForSeconds(0.001f);
			}

			// The player object is removed from play before the flash and gore spawn at the pad.
			user.SetActive(false);
			GameManager.Instance.FlashExplosion(transform.position, 10, 2);
			goreSounds.Play();

			GoreExplosion();
			this.Events().Trigger("teleport_player_kill");

			uncheckedLight.enabled = false;

			yield return new WaitForSeconds(2);
			this.Events().Trigger("teleport_end");
		}

		private void OnTriggerEnter(Collider c)
		{
			if(isActive)
				return;

			if(!c.attachedRigidbody.CompareTag("Player"))
				return;

			StartCoroutine(TurnOn(c.attachedRigidbody.gameObject));
		}

		private void GoreExplosion()
		{
			BloodExplosion(150);

			for (int i = 0; i < 15; i++)
			{
				int angle = Random.Range(0, 360);

				// Each of the 15 gibs is taken from the pool, placed at the centre with a random
				// speed of 1.5 to 5 and a random spin, and then passed to Done.
				var shit = ObjectPool.Next(gibParticle);
				shit.unityPhysical.RealPosition = transform.position;
				shit.unityPhysical.Velocity = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * Random.Range(1.5f, 5);
				shit.transform.rotation = Quaternion.Euler(0, 0, Random.Range(0, 360));
				ObjectPool.Done(shit);
			}
		}

		private void BloodExplosion(int amount)
		{
			for(int i = 0; i < amount; i++)
			{
				float angle = Random.Range(0, 360);
				// Random.value above 0.7 sends roughly 30% of the drops to the background.
				PaintSystem.Current.Spawn(
					transform.position,
					new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * Random.Range(2f, 5f),
					Random.Range(50, 70),
					true,
					ConstSettingsManager.GetBloodColor(),
					background: Random.value > 0.7f);
			}
		}
	}
}
