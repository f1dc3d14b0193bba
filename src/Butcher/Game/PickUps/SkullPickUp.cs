/*
 * Represents a secret skull identified by skullGUID. When the level script runs, it waits until
 * frame end and registers its secret with the current level; outside editor mode, it removes
 * itself if the save already records the skull as taken, resolving the secret silently. Picking up
 * resolves the secret, fires the EventObject's picked_up event, plays the sound and destroys the
 * skull.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Actor = Butcher.Game.Actors.PlatformerActor;
using Butcher.Game.Components;
using Butcher.Game.Level;
using Butcher.InGameEditor;
using Butcher.Core;
using UnityShared.Sound;

namespace Butcher.Game.PickUps
{
	[RequireComponent(typeof(Collider))]
	[RequireComponent(typeof(SpriteAnimation))]
	public class SkullPickUp : GenericPickUp
	{
		[SerializeField] private FMODAudioSource pickUpSound;
		private WeaponName weapon;

		[Spawner(-1), HideInInspector]
		public int OverrideAmmoBonus;

		[Spawner, ReadOnly, HideInInspector]
		public Guid skullGUID = Guid.Empty;
		private EventObject eo = null;
		private bool isBeingDestroyed = false;

		private void Awake()
		{
			eo = GetComponent<EventObject>();
		}

		private void OnRunLevelScript()
		{
			// OnDestroy sets this flag, so a skull already destroyed starts no registration
			// coroutine.
			if (isBeingDestroyed)
				return;

			StartCoroutine(RegisterSecretInNextFrame());
		}

		private IEnumerator RegisterSecretInNextFrame()
		{
			yield return new WaitForEndOfFrame();

			var level = ScriptEnvironment.CurrentLevel;

			bool canSpawn = EditorManager.Instance.IsEditorMode || (!SaveGame.saveData.IsSkullTaken(skullGUID));

			// Registration happens even for a skull about to be removed, so the level still counts
			// this secret.
			level.RegisterSecret(skullGUID);

			if (!canSpawn)
			{
				level.ResolveSecretSilently(skullGUID);
				Destroy(gameObject);
			}
		}

		private void OnDestroy()
		{
			isBeingDestroyed = true;
		}

		protected override bool PickUp(Actor actor)
		{
			if (actor != null)
			{
				if (ScriptEnvironment.CurrentLevel != null)
					ScriptEnvironment.CurrentLevel.ResolveSecret(skullGUID);

				eo.Trigger("picked_up");
				Debug.Log("Took skull: " + skullGUID.ToString());
				// notify player
				if (pickUpSound != null)
					pickUpSound.PlayOneShot(transform.position);
			}

			Destroy(gameObject);
			return true;
		}
	}
}
