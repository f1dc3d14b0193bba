/*
 * Calls the actor's platformer Step when a step finishes.
 */
using UnityEngine;
using Butcher.Game.Actors;

namespace Butcher.Game.Components
{
public class Walker : MonoBehaviour
{
	[SerializeField]
	PlatformerActor actor;
	
	public void OnFinishStep()
	{
		actor.platformer.Step();
	}
}

}
