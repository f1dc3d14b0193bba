/*
 * Shows or hides decalObject once at Awake, according to Config.visualDecals. Later changes to the
 * setting do not reach it.
 */
using UnityEngine;

namespace Butcher.Game.Components
{
	public class Decal : MonoBehaviour
	{
		[SerializeField] private GameObject decalObject;

		private void Awake()
		{
			OnDecalEnable(Config.visualDecals.Value);
		}

		private void OnDecalEnable(bool value)
		{
			decalObject.SetActive(value);
		}
	}
}
