using UnityEngine.EventSystems;

namespace UnityShared.Menu {
    /// <summary>
    /// The action behind a menu element: attached to the element, run, and detached again.
    /// </summary>
    public interface IMenuActionHandler {
        void AttachTo(UIBehaviour element);

        void Execute();

        void CleanUp();
    }
}
