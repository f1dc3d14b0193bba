/*
 * Spawns smoke from the vehicle's exhaust points and mutes the engine sound while the vehicle is
 * off screen. Exhaust refills a fixed pool of ten particle definitions with randomised speed and
 * lifetime, adds the vehicle's own velocity, and sends them all in one bulk emit.
 */
using UnityEngine;
using Butcher.Game.Particles;
using Butcher.Core;

namespace Butcher.Game.Components
{
public class VehicleEngines : PausableMonoBehaviour
{
	[SerializeField]
	Vehicle parent;
	[SerializeField]
	Transform[] exhausts;
	[SerializeField]
	Vector2[] exhaustVelocities;
	[SerializeField]
	UnityShared.Sound.FMODAudioSource engineSound;
	/// <summary>
	/// Ten definitions reused on every Exhaust call; Awake fills each slot so none is null when
	/// EmitBulk reads them.
	/// </summary>
	ParticleDefinition[] particles = new ParticleDefinition[10];
	
	void Awake()
	{
		for(int i=0; i<particles.Length; i++)
			particles[i] = new ParticleDefinition();
	}

	void OnBecameInvisible()
	{
		if(engineSound != null)
			engineSound.enabled = false;
	}

	void OnBecameVisible()
	{
		if(engineSound != null)
			engineSound.enabled = true;
	}
	
	void Exhaust(int index)
	{
		Vector3 position = exhausts[index].position;
		// exhausts and exhaustVelocities are parallel arrays, so both must hold an entry at the
		// same index.
		Vector2 dir = exhaustVelocities[index];
		for(int i=0; i<particles.Length; i++)
		{
			ParticleDefinition particle = particles[i];
			particle.generalVelocity = dir * Random.Range(0.5f, 1.0f) + parent.Velocity;
			particle.position = (Vector2)position;
			particle.lifeMul = Random.Range(0.1f, 0.4f);
			particle.color = Color.white;
		}
		SharedParticleSystem.EmitBulk("Smoke", particles);
	}
}

}
