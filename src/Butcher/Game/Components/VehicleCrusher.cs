/*
 * Hurts and kicks actors that enter the vehicle's trigger, skipping its passengers, when the
 * vehicle's velocity relative to the actor points toward them and is fast enough.
 */
using UnityEngine;
using Butcher.Game.Actors;
using Butcher.Core;

namespace Butcher.Game.Components
{
public class VehicleCrusher : PausableMonoBehaviour
{
	Vehicle vehicle;
	Rigidbody ownRigidbody;
	
	void Awake()
	{
		vehicle = GetComponentInParent<Vehicle>();
		ownRigidbody = GetComponentInParent<Rigidbody>();
	}

	public void RoadKill(GameObject obj)
	{
		PlatformerActor actor = obj.GetComponent<PlatformerActor>();
		if(vehicle.IsPassenger(actor))
			return;
		if(actor != null)
		{
			// Rigidbody velocity is scaled by the fixed time step before the actor's platformer
			// velocity is subtracted.
			Vector2 moveVel = ((Vector2)ownRigidbody.velocity) * Time.fixedDeltaTime - actor.platformer.velocity;
			
			Vector3 dir = (actor.CenterPosition - transform.position).normalized;
			float dot = Vector2.Dot(dir, moveVel.normalized);

			// A positive dot means the relative motion heads at the actor; for example, magnitude
			// 0.5 passes the 0.3 threshold and deals 40 damage.
			if( dot > 0.0f && moveVel.magnitude > 0.3f )
			{
				actor.HurtMessage(moveVel.magnitude * 80, actor.CenterPosition, dir*dot);
				actor.KickMessage(dir*dot);
			}
		}
	}
	
	void OnTriggerEnter(Collider c)
	{
		if(c.attachedRigidbody != null)
			RoadKill(c.attachedRigidbody.gameObject);
	}
}

}
