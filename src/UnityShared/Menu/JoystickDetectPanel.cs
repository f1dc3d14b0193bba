/*
 * Panel for GameMenu's ignored-input calibration, showing the joystick name with its confirmation
 * line kept hidden until ShowConfirmation.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using UnityShared.IO;
using UnityShared.Input;

namespace UnityShared.Menu
{
public class JoystickDetectPanel : MonoBehaviour
{
  [SerializeField] Text joystickName;
  [SerializeField] Text confirmation;

  string originalNumberText;

  public void Show(string name, int number)
  {
    // GameMenu.MainMenu dereferences the current menu, so a menu must already be shown.
    joystickName.text = GameMenu.MainMenu.CurrentStyle.StylizeText(name);

    confirmation.gameObject.SetActive(false);

    gameObject.SetActive(true);
  }

  public void ShowConfirmation()
  {
    confirmation.gameObject.SetActive(true);

  }
  
  public void Hide()
  {
    gameObject.SetActive(false);
  }
}
}
