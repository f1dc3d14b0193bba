// Stand-in for UnityEngine.UI.GraphicRaycaster (the engine is not here): finds the Graphics of its Canvas whose rectangle holds the
// pointer. An overlay Canvas's rectangle is the screen; a camera or world Canvas is seen through its camera (else the main one).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster {
		Canvas Canvas {
			get { return GetComponent<Canvas>(); }
		}

		public override Camera eventCamera {
			get {
				Canvas canvas = Canvas;
				if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay) return null;
				return canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
			}
		}

		/// <summary>Appends the raycast targets under eventData.position (screen pixels), the last drawn (topmost) first.</summary>
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) {
			Canvas canvas = Canvas;
			if (canvas == null || !canvas.enabled) return;
			Camera camera = eventCamera;
			if (canvas.renderMode != RenderMode.ScreenSpaceOverlay && camera == null) return;
			Graphic[] graphics = canvas.GetComponentsInChildren<Graphic>();
			var corners = new Vector3[4];
			for (int depth = graphics.Length - 1; depth >= 0; depth--) {
				Graphic graphic = graphics[depth];
				if (!graphic.isActiveAndEnabled || !graphic.raycastTarget || graphic.rectTransform == null) continue;
				graphic.rectTransform.GetWorldCorners(corners);
				float xMin = float.PositiveInfinity, yMin = float.PositiveInfinity, xMax = float.NegativeInfinity, yMax = float.NegativeInfinity;
				foreach (Vector3 corner in corners) {
					Vector2 screen = ToScreen(canvas, camera, corner);
					xMin = Mathf.Min(xMin, screen.x);
					yMin = Mathf.Min(yMin, screen.y);
					xMax = Mathf.Max(xMax, screen.x);
					yMax = Mathf.Max(yMax, screen.y);
				}
				Vector2 p = eventData.position;
				if (p.x < xMin || p.x > xMax || p.y < yMin || p.y > yMax) continue;
				resultAppendList.Add(new RaycastResult {
					gameObject = graphic.gameObject,
					module = this,
					depth = depth,
					sortingOrder = canvas.sortingOrder,
					screenPosition = p,
					distance = camera == null ? 0 : Vector3.Dot(graphic.transform.position - camera.transform.position, camera.transform.forward)
				});
			}
		}

		// A world point to screen pixels: through the camera, or for an overlay Canvas its place in the Canvas's rectangle.
		static Vector2 ToScreen(Canvas canvas, Camera camera, Vector3 world) {
			if (camera != null) return camera.WorldToScreenPoint(world);
			RectTransform canvasRect = canvas.transform as RectTransform;
			Vector3 local = canvas.transform.InverseTransformPoint(world);
			Rect r = canvasRect != null ? canvasRect.rect : new Rect(0, 0, 0, 0);
			return new Vector2(local.x - r.x, local.y - r.y);
		}
	}
}
