/*
 * Starts the ParticleSystem on this object every time the component is enabled.
 */
using UnityEngine;
namespace Butcher.Game.Components
{
	public class ParticleDelayAwake : MonoBehaviour
	{
		private void OnEnable()
		{
			GetComponent<ParticleSystem>().Play();
		}
	}
}
