/*
 * Panel that shows an action name and its mapped key, each upper-cased, and hides itself on
 * request.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using UnityShared.IO;
using UnityShared.Input;

namespace UnityShared.Menu
{
public class JoystickConfirm : MonoBehaviour
{
  [SerializeField] Text actionName;
  [SerializeField] Text keyName;

  public void Show(string action, GameKeyCode mappedKey)
  {
    actionName.text = action.ToUpper();
    // Uses the enum member name of the key as the displayed label.
    keyName.text = mappedKey.ToString().ToUpper();
    gameObject.SetActive(true);
  }

  public void Hide()
  {
    gameObject.SetActive(false);
  }
}
}
