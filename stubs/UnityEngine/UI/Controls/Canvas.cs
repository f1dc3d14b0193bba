// Stand-in for UnityEngine.Canvas and RenderMode (the engine is not here): the root of a UI; it keeps how it is shown (overlay on the
// screen, or in the world seen by a camera) and its sorting. When it is disabled its texts are not on the screen.
namespace UnityEngine {
	public enum RenderMode {
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour {
		[SerializeField] RenderMode renderModeValue = RenderMode.ScreenSpaceOverlay;
		[SerializeField] Camera worldCameraValue;
		[SerializeField] string sortingLayerNameValue = "Default";
		[SerializeField] int sortingOrderValue;

		public RenderMode renderMode {
			get { return renderModeValue; }
			set { renderModeValue = value; }
		}

		public Camera worldCamera {
			get { return worldCameraValue; }
			set { worldCameraValue = value; }
		}

		public string sortingLayerName {
			get { return sortingLayerNameValue; }
			set { sortingLayerNameValue = value ?? "Default"; }
		}

		public int sortingOrder {
			get { return sortingOrderValue; }
			set { sortingOrderValue = value; }
		}

		/// <summary>No Canvas above it.</summary>
		public bool isRootCanvas {
			get {
				Transform parent = transform.parent;
				return parent == null || parent.GetComponentInParent<Canvas>() == null;
			}
		}
	}
}
