/*
 * Lets a player actor get into the vehicle and tells actors on the chosen layers when they enter
 * or leave its trigger.
 */
using UnityEngine;
using Butcher.Game.Objects;
using Butcher.Game.Actors;
using Butcher.Core;

namespace Butcher.Game.Components
{
public class VehicleInteraction : PausableMonoBehaviour, IInteractable
{
	[SerializeField]
	Vehicle parent;
	
	[SerializeField]
	LayerMask actorLayer;

	public bool CanInteract()
	{
		return parent.CanGetIn;
	}

	public void Interact(PlatformerActor user)
	{
		parent.GetIn(user);
	}
	
	void OnTriggerEnter(Collider c)
	{		
		if(c.attachedRigidbody == null)
			return;
		
		// Shifts 1 by the object's layer index to get its bit and tests that bit against the layer
		// mask.
		if( ( (1<<c.attachedRigidbody.gameObject.layer) & actorLayer) > 0)
			c.attachedRigidbody.SendMessage("EnterInteractiveObject", this);
	}

	void OnTriggerExit(Collider c) 
	{		
		if(c.attachedRigidbody == null)
			return;
		
		if( ( (1<<c.attachedRigidbody.gameObject.layer) & actorLayer) > 0)
			c.attachedRigidbody.SendMessage("ExitInteractiveObject", this);
	}
}

}
