/*
 * Plain data record for one menu item, holding its caption, UI element, action handler and parent.
 * It also has two flags, both on by default, for automatic positioning and text changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UnityShared.Menu
{
public class MenuItemInfo
{
  public string caption = string.Empty;
  public UIBehaviour element;
  public IMenuActionHandler actionHandler;
  public bool autoPosition = true;
  public bool autoChangeText = true;
  public UIBehaviour parent;
}
}
