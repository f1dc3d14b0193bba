/*
 * Re-raises EventSystem callbacks on this object as C# events. Most are forwarded only while the
 * attached Selectable is interactable, or when there is none. Deselect is forwarded whatever the
 * interactable state. Pointer click, down, enter and up are dropped while the application lacks
 * focus, but exit and scroll are not.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UnityShared.Menu
{
public class MenuEventTriggers : MonoBehaviour, 
  IPointerClickHandler,
  IPointerDownHandler,
  IPointerExitHandler,
  IPointerEnterHandler,
  IPointerUpHandler,
  ISelectHandler,
  IDeselectHandler,
  IMoveHandler,
  ISubmitHandler,
  ICancelHandler,
  IScrollHandler
{
  Selectable selectable;
  /// <summary>
  /// Starts true and follows OnApplicationFocus, which gates the pointer handlers.
  /// </summary>
  private bool isFocused = true;

  void Awake()
  {
    selectable = GetComponent<Selectable>();
  }

  /// <summary>
  /// An object without a Selectable counts as interactable, so its events always pass this check.
  /// </summary>
  bool Interactable { get { return selectable == null || selectable.interactable; } }

  public event System.Action<BaseEventData> onCancel;
  public event System.Action<BaseEventData> onDeselect;
  public event System.Action<BaseEventData> onPointerClick;
  public event System.Action<BaseEventData> onPointerDown;
  public event System.Action<BaseEventData> onPointerEnter;
  public event System.Action<BaseEventData> onPointerExit;
  public event System.Action<BaseEventData> onPointerUp;
  public event System.Action<BaseEventData> onScroll;
  public event System.Action<BaseEventData> onSelect;
  public event System.Action<BaseEventData> onSubmit;
  public event System.Action<BaseEventData> onMove;

  private void OnApplicationFocus(bool focusStatus)
  {
    isFocused = focusStatus;
  }

  public void OnCancel(BaseEventData eventData)
  {
    if ((onCancel != null) && Interactable)
      onCancel(eventData);
  }

  public void OnDeselect(BaseEventData eventData)
  {
    // Not gated by Interactable, so a control disabled while selected still reports losing
    // selection.
    if (onDeselect != null)
      onDeselect(eventData);
  }

  public void OnPointerClick(PointerEventData eventData)
  {
    if (!isFocused)
      return;
    if ((onPointerClick != null) && Interactable)
      onPointerClick(eventData);
  }

  public void OnPointerDown(PointerEventData eventData)
  {
    if (!isFocused)
      return;
    if ((onPointerDown != null) && Interactable)
      onPointerDown(eventData);
  }

  public void OnPointerEnter(PointerEventData eventData)
  {
    if (!isFocused)
      return;
    if ((onPointerEnter != null) && Interactable)
      onPointerEnter(eventData);
  }

  public void OnPointerExit(PointerEventData eventData)
  {
    // Not gated by focus, so a listener that saw an enter event still receives the matching exit
    // after focus is lost.
    if ((onPointerExit != null) && Interactable)
      onPointerExit(eventData);
  }

  public void OnPointerUp(PointerEventData eventData)
  {
    if (!isFocused)
      return;
    if ((onPointerUp != null) && Interactable)
      onPointerUp(eventData);
  }

  public void OnScroll(PointerEventData eventData)
  {
    if ((onScroll != null) && Interactable)
      onScroll(eventData);
  }

  public void OnSelect(BaseEventData eventData)
  {
    if ((onSelect != null) && Interactable)
      onSelect(eventData);
  }

  public void OnSubmit(BaseEventData eventData)
  {
    if ((onSubmit != null) && Interactable)
      onSubmit(eventData);
  }

  /// <summary>
  /// Move events carry axis data, and listeners receive it typed as BaseEventData.
  /// </summary>
  public void OnMove(AxisEventData eventData)
  {
    if ((onMove != null) && Interactable)
      onMove(eventData);
  }
}
}
