/*
 * Plays a shock sound when its actor is staggered, then sprays spark particles from the actor's
 * center for shockTime frames.
 */
using Butcher.Game.Actors;
using Butcher.Game.Particles;
using UnityEngine;
using UnityShared.Sound;

namespace Butcher.Game.Components
{
	[RequireComponent(typeof(PlatformerActor))]
	public class Shock : MonoBehaviour
	{
		[SerializeField]
		private FMODAudioSource shockSounds;

		[SerializeField]
		private PlatformerActor actor;
		
		[SerializeField]
		private int shockTime = 60;
		
		private int shockProgress;
		private ParticleSystemData sparkParticles;
		
		private void Awake()
		{
			sparkParticles = SharedParticleSystem.GetParticleSystem("Spark");
			// Replaces any actor assigned in the inspector with the PlatformerActor on this
			// object.
			actor = GetComponent<PlatformerActor>();
		}

		private void OnStagger()
		{
			shockSounds.PlayOneShot(actor.CenterPosition);
			// A new stagger restarts the countdown rather than adding to it; Update emits three
			// sparks per frame until it reaches zero.
			shockProgress = shockTime;
		}

		private void Update()
		{
			if (shockProgress > 0)
			{
				shockProgress--;
				Flames();
			}
		}

		private void Flames()
		{
			for (int i = 0; i < 3; i++)
			{
				SharedParticleSystem.Emit(sparkParticles, 1, actor.CenterPosition, Random.value * 300, Random.value * 0.05f);
			}
		}

	}
}
