/*
 * Plays the sibling FMOD audio source every time this GameObject becomes active, so toggling it
 * off and on replays the sound.
 */
using Butcher;
using UnityEngine;
using UnityShared.Sound;

namespace Butcher.Game.UI.HUDElements
{
	public class HUDEnabledSound : MonoBehaviour
	{
		private FMODAudioSource source;

		private void Awake()
		{
			source = this.GetComponent<FMODAudioSource>();
		}

		private void OnEnable()
		{
			source.Play();
		}
	}
}
