/*
 * Drops a pickup for the configured inventory item where its actor dies. On the actor's kill event
 * it creates an ItemPickUp copy under the level's objects container, assigns the item and moves
 * the pickup to the actor's sight position.
 */
using UnityEngine;
using Butcher.Game.Level.Data;
using Butcher.Game.Level;
using Butcher.Game.Weapons.Loader;
using Butcher.Game.Level.Stack;
using UnityShared.Common;
using Butcher.Game.Data;
using Butcher.Game;
using Butcher.Game.Components;
using Butcher.Game.PickUps;
using Butcher.Core;

namespace Butcher.Game.Actors
{
	[RequireComponent(typeof(PlatformerActor))]
	public class ItemDrop : MonoBehaviour
	{
		[SpawnerAttribute]
		[SerializeField]
		private InventoryItem Item = InventoryItem.BLUE_KEY;
		
		[SerializeField]
		private ItemPickUp itemPickUp;
		
		private PlatformerActor actor;
		
		void Awake()
		{
			actor = GetComponent<PlatformerActor>();
			// Subscribing in Awake puts the handler in place before the actor can be killed.
			actor.eventObject.On("kill", OnKill);
		}
		
		private void OnKill(EventObject sender, object data)
		{
			ItemPickUp itemObj = Utils.Create(itemPickUp, LevelManager.Instance.ObjectsContainer);
            itemObj.Item = Item;
			// Only x and y come from the sight position; the pickup keeps its own z depth.
			itemObj.transform.position = new Vector3(actor.SightPosition.x, actor.SightPosition.y,
				itemObj.transform.position.z);
		}
	}
}
