// Stand-in for UnityEngine.EventSystems.UIBehaviour (the engine is not here): the base of the UI components, whose engine
// messages are protected virtual methods that subclasses override.
namespace UnityEngine.EventSystems {
	public abstract class UIBehaviour : MonoBehaviour {
		protected virtual void Awake() {
		}

		protected virtual void OnEnable() {
		}

		protected virtual void Start() {
		}

		protected virtual void OnDisable() {
		}

		protected virtual void OnDestroy() {
		}

		/// <summary>Enabled and on an active object.</summary>
		public virtual bool IsActive() {
			return isActiveAndEnabled;
		}

		public bool IsDestroyed() {
			return this == null;
		}
	}
}
