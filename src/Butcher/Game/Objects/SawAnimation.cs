/*
 * Two parameterless methods, callable by name, play one of two movement sounds at the object's
 * position.
 */
using UnityEngine;
using UnityShared.Sound;

namespace Butcher.Game.Objects
{
	public class SawAnimation : MonoBehaviour
	{
		[SerializeField]
		private FMODAudioSource movementSounds1;
		[SerializeField]
		private FMODAudioSource movementSounds2;
		
		private void MovementSound1 () {
			movementSounds1.PlayOneShot(transform.position);
		}
		
		private void MovementSound2 () {
			movementSounds2.PlayOneShot(transform.position);
		}
	}
}
