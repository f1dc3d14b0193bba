/*
 * Prompt panel that GameMenu shows while waiting for a key press. It displays the action name
 * upper-cased and is hidden again when probing ends.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using UnityShared.IO;
using UnityShared.Input;

namespace UnityShared.Menu
{
public class ProbeKeyPanel : MonoBehaviour
{
  [SerializeField] Text actionName;

  public void Show(string action)
  {
    actionName.text = action.ToUpper();
    gameObject.SetActive(true);
  }

  public void Hide()
  {
    gameObject.SetActive(false);
  }
}
}
