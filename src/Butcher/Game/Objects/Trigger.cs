/*
 * A box-shaped circuit input that sends ON when an object on a masked layer enters and OFF when
 * one leaves, with "change_state" fired on each real change. Its size lives directly in the
 * BoxCollider. With DeactivateAfterUse set, the whole object switches itself off after its first
 * change until Activate is called.
 */
using Butcher.Game.Components;
using Butcher.Game.Level;
using UnityEngine;
using UnityShared.Common;
using EventObject = Butcher.Core.EventObject;

namespace Butcher.Game.Objects
{
	[RequireComponent(typeof(BoxCollider))]
	public class Trigger : CircuitElement
	{
		[Spawner(128)]
		public float Width
		{
			get { return GetComponent<BoxCollider>().size.x; }
			set
			{
				var collider = GetComponent<BoxCollider>();
				collider.size = new Vector3(value, collider.size.y, collider.size.z);
			}
		}

		[Spawner(128)]
		public float Height
		{
			get { return GetComponent<BoxCollider>().size.y; }
			set
			{
				var collider = GetComponent<BoxCollider>();
				collider.size = new Vector3(collider.size.x, value, collider.size.z);
			}
		}

		[Spawner(true)]
		public bool DeactivateAfterUse { get; set; }

		[Spawner(CircuitSignal.OFF)]
		public CircuitSignal State
		{
			get { return state; }
			set { SwitchToState(value); }
		}

		[SerializeField]
		private LayerMask actorMask = 0;

		private EventObject eventObject;

		private void Awake()
		{
			eventObject = GetComponent<EventObject>();
		}

		private void SwitchToState(CircuitSignal state)
		{
			if(this.state != state)
			{
				this.state = state;
				BroadcastSignal(state);
				// Needs an EventObject on the same GameObject, cached in Awake.
				eventObject.Trigger("change_state", state);

				if(DeactivateAfterUse)
					gameObject.SetActive(false);
			}
		}

		public void Activate()
		{
			gameObject.SetActive(true);
		}

		private void OnTriggerEnter(Collider c)
		{
			// This tests the collider's own layer. Any masked exit turns the signal OFF, even if
			// another masked object is still inside.
			if((1 << c.gameObject.layer & actorMask) != 0)
			{
				SwitchToState(CircuitSignal.ON);
			}
		}

		private void OnTriggerExit(Collider c)
		{
			if((1 << c.gameObject.layer & actorMask) != 0)
			{
				SwitchToState(CircuitSignal.OFF);
			}
		}

		public void DrawGizmo()
		{
			UnityShared.Common.Utils.DrawAreaGizmo(transform.position, new Vector2(Width, Height), new Color(0, 1, 0, 0.7f));
		}

		protected override void ProcessSignal(CircuitSignal signal)
		{
		}
	}
}
