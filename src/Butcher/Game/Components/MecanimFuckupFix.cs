/*
 * Almost stops the Animator on pause messages and restores normal speed on unpause.
 */
using UnityEngine;
namespace Butcher.Game.Components
{
	public class MecanimFuckupFix : MonoBehaviour
	{
		private Animator animator;

		private void Awake()
		{
			animator = GetComponent<Animator>();
		}

		private void OnPauseGame()
		{
			animator.speed = 0.0001f;
		}

		private void OnUnpauseGame()
		{
			animator.speed = 1f;
		}
	}
}
