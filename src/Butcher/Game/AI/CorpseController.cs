/*
 * Movement controller for a corpse that issues no movement. It aims a 16-unit relative vector that
 * sweeps forward between up and down while the Corpse is agonizing, and points straight ahead
 * otherwise.
 */
using UnityEngine;
using Butcher.Game.Components;
using Butcher.Game.Actors;
using Butcher.Game.Level;

namespace Butcher.Game.AI {
	[RequireComponent(typeof(PlatformerActor))]
	[RequireComponent(typeof(Corpse))]
	public class CorpseController : MovementController {
		
		private Corpse corpse;
		
		void Awake() {
			corpse = GetComponent<Corpse>();
			feed.isAbsoluteAim = false;
		}
		
		public override void Update() {
			
		}
		
		public override void UpdateAim() {
			if (corpse.IsAgonizing()) {
				feed.aim = new Vector2(Mathf.Abs(Mathf.Cos(Time.time)), Mathf.Sin(Time.time)) * 16;
			} else {
				feed.aim = new Vector2(16, 0);
			}
		}
		
	}
}
