/*
 * Shows hits on a shield with sparks, a flash, an animation and a sound, and drives its on/off
 * animation state.
 */
using Butcher.Game.Particles;
using UnityEngine;
using UnityShared.Sound;
using Butcher.Core;


namespace Butcher.Game.Components
{
	public class Shield : MonoBehaviour
	{
		[SerializeField]
		private FMODAudioSource ohHitSound;
		[SerializeField]
		private Animator animator;

		int hitHash = Animator.StringToHash("Hit");
		int isOnHash = Animator.StringToHash("IsOn");
		ParticleSystemData gunSparkParticles;

		private void Awake()
		{
			gunSparkParticles = SharedParticleSystem.GetParticleSystem("GunSpark");
		}

		/// <summary>
		/// On a hit, emits four sparks moving along the force direction at speed 4, flashes and
		/// plays the hit sound at the hit point, and triggers the Hit animation.
		/// </summary>
		public void DestroyMessage(DestructionData dd)
		{
			SharedParticleSystem.Emit(gunSparkParticles, 4, dd.point, dd.force.normalized*4);
			GameManager.Instance.FlashExplosion(dd.point, 5f, 1f);
			animator.SetTrigger(hitHash);
			ohHitSound.PlayOneShot(dd.point);
		}

		public void SetState(bool isOn)
		{
			animator.SetBool(isOnHash, isOn);
		}
	}
}
