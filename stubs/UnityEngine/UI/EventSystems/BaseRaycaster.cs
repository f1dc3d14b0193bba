// Stand-in for UnityEngine.EventSystems.BaseRaycaster (the engine is not here): finds what is under the pointer; the EventSystem
// asks every enabled one.
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
	public abstract class BaseRaycaster : UIBehaviour {
		internal static List<BaseRaycaster> all = new List<BaseRaycaster>();

		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

		public abstract Camera eventCamera { get; }

		protected override void OnEnable() {
			base.OnEnable();
			if (!all.Contains(this)) all.Add(this);
		}

		protected override void OnDisable() {
			all.Remove(this);
			base.OnDisable();
		}

		public override string ToString() {
			return "Name: " + gameObject + "\neventCamera: " + eventCamera;
		}
	}
}
