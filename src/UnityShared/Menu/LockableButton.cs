/*
 * Locks or unlocks a menu button by showing the optional lock icon and switching the Selectable's
 * interactable flag.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UnityShared.Menu 
{
public class LockableButton : MonoBehaviour
{
  public Image lockImage;

  public void SetLocked(bool locked)
  {
    if (lockImage != null)
    {
      var text = GetComponentInChildren<Text>();
      if (text != null)
      {
        // Puts the icon half the label's preferred width to the left of the local origin; a
        // 120-wide label gives x = -60.
        lockImage.transform.localPosition = new Vector3(-text.preferredWidth * 0.5f, 0);
      }
      lockImage.gameObject.SetActive(locked);
    }
    GetComponent<Selectable>().interactable = !locked;
  }
}
}
