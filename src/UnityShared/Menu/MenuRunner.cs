/*
 * Base for the component GameMenu calls on Show, passing the top SubMenu and the caller's data,
 * and again on Hide.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UnityShared.Menu
{
  public abstract class MenuRunner : MonoBehaviour
  {
    public abstract void OnShow(SubMenu topLevel, object data);
    public abstract void OnHide();
  }
}
