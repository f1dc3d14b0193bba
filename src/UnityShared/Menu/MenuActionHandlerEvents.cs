/*
 * Ties an action handler to this GameObject's lifetime, calling CleanUp on the handler set by
 * SetHandler when the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UnityShared.Menu
{
public class MenuActionHandlerEvents : MonoBehaviour
{
  IMenuActionHandler menuActionHandler;

  public void SetHandler(IMenuActionHandler handler)
  {
    this.menuActionHandler = handler;
  }

  void OnDestroy()
  {
    menuActionHandler.CleanUp();
  }
}
}
