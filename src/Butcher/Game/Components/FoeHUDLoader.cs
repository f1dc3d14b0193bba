/*
 * Creates the HUD prefab as a child placed at offset during Awake, and hands it to this object's
 * PlatformerActor as connectedHud.
 */
using UnityEngine;
using Butcher.Game.UI;
using Butcher.Game.Actors;
using UnityShared.Common;

namespace Butcher.Game.Components
{
	[RequireComponent(typeof(PlatformerActor))]
	public class FoeHUDLoader : MonoBehaviour
	{
		[SerializeField] private HUD hudPrefab;
		[SerializeField] private Vector2 offset;

		private HUD hud;

		private void Awake()
		{
			hud = Utils.Create(hudPrefab, transform);
			hud.transform.localPosition = offset;
			GetComponent<PlatformerActor>().connectedHud = hud;
		}
	}
}
