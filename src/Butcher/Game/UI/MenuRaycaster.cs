/*
 * Replaces the pointer data with pixel-screen coordinates before the normal graphic raycast. This
 * keeps UI hit tests in line with the pixelated camera.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Butcher.CameraUtils;
using System.Collections.Generic;
using UnityShared.Input;

namespace Butcher.Game.UI
{
	public class MenuRaycaster : GraphicRaycaster
	{
		Vector2 oldPosition = Vector2.zero;

		public override void Raycast(UnityEngine.EventSystems.PointerEventData eventData, System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult> resultAppendList)
		{
			Pixelation pixelCamera = Pixelation.Instance;
			// The game-input mouse position is mapped through Pixelation and then floored.
			Vector2 unityMousePosition = pixelCamera.MenuScreenToPixelScreen(GameInput.mousePosition).Floor() ;
			eventData.position = unityMousePosition;
			// The press position is overwritten on every raycast, not only at press time.
			eventData.pressPosition = unityMousePosition;
			// The delta is measured against the previous raycast's floored position, which is
			// stored in oldPosition.
			eventData.delta = (eventData.position - oldPosition).Floor();
			oldPosition = eventData.position.Floor();

			base.Raycast(eventData, resultAppendList);
		}
	}
}
