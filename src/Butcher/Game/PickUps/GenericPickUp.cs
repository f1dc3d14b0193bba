/*
 * Serves as the base for pick-ups: trigger callbacks keep a list of actors found on the entering
 * colliders' rigidbodies, and each Update offers the pick-up to them in order through the
 * subclass's PickUp, stopping at the first success. ScheduleDestroy removes the object after a
 * delay, blinking its sprite at the end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Butcher.Game.Actors;

namespace Butcher.Game.PickUps
{
    public abstract class GenericPickUp : MonoBehaviour
    {
        private List<PlatformerActor> triggeringActors = new List<PlatformerActor>();

        private void OnTriggerEnter(Collider collider)
        {
            // Enter adds once per collider and exit removes one occurrence per collider, so an
            // actor with several colliders stays listed until all of them have left.
            var actor = collider.attachedRigidbody != null ? collider.attachedRigidbody.GetComponent<PlatformerActor>() : null;
            if (actor != null)
                triggeringActors.Add(actor);
        }

        private void OnTriggerExit(Collider collider)
        {
            if (collider.attachedRigidbody != null)
                triggeringActors.Remove(collider.attachedRigidbody.GetComponent<PlatformerActor>());
        }

		public void ScheduleDestroy(float seconds)
		{
			StartCoroutine(ScheduleDestroyCoroutine(seconds));
		}

		IEnumerator ScheduleDestroyCoroutine(float seconds)
		{
			var spriteRenderer = GetComponent<Butcher.Game.Components.SpriteAnimation>().SpriteRenderer;

			// The last 2 seconds blink, toggling every 0.1 s: seconds 5 waits 3 s and then blinks,
			// while anything below 2 still blinks the full 2 s.
			float noBlinkTime = seconds - 2f;
			if (noBlinkTime > 0f)
				yield return new WaitForSeconds(noBlinkTime);

			var waitBlink = new WaitForSeconds(0.1f);

			float targetTime = Time.time + 2f;
			while (Time.time < targetTime)
			{
				spriteRenderer.enabled = !spriteRenderer.enabled;
				yield return waitBlink;
			}

			Destroy(gameObject);
		}

		private void Update()
		{
			for (int i = 0; i < triggeringActors.Count; ++i)
			{
				var actor = triggeringActors[i];
				if (PickUp(actor))
				{
					// NOTE: a pickup was successfully done (one may argue this won't pick up for another actor in this update)
					break;
				}
			}
		}
		
		protected abstract bool PickUp(PlatformerActor actor);
	}
}
