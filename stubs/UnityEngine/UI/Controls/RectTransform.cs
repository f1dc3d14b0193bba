// Stand-in for UnityEngine.RectTransform (the engine is not here): a Transform with a rectangle laid out in its parent's rectangle by
// anchors, pivot and size delta. The local position stays the one truth: anchoredPosition is read from it and written to it.
namespace UnityEngine {
	public sealed class RectTransform : Transform {
		public enum Axis {
			Horizontal = 0,
			Vertical = 1
		}

		Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
		Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
		Vector2 pivotValue = new Vector2(0.5f, 0.5f);
		Vector2 sizeDeltaValue = new Vector2(100, 100);

		public Vector2 anchorMin {
			get { return anchorMinValue; }
			set { anchorMinValue = value; }
		}

		public Vector2 anchorMax {
			get { return anchorMaxValue; }
			set { anchorMaxValue = value; }
		}

		public Vector2 pivot {
			get { return pivotValue; }
			set { pivotValue = value; }
		}

		/// <summary>The size beyond what the anchors span of the parent's rectangle.</summary>
		public Vector2 sizeDelta {
			get { return sizeDeltaValue; }
			set { sizeDeltaValue = value; }
		}

		// The parent's rectangle (zero without a RectTransform parent); a root overlay Canvas spans the screen.
		Rect ParentRect() {
			RectTransform parentRect = parent as RectTransform;
			if (parentRect != null) return parentRect.rect;
			return new Rect(0, 0, 0, 0);
		}

		Vector2 Size() {
			Canvas canvas = gameObject.GetComponent<Canvas>();
			if (canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay && !(parent is RectTransform)) {
				return new Vector2(Screen.width, Screen.height);
			}
			Rect p = ParentRect();
			return new Vector2(sizeDeltaValue.x + p.width * (anchorMaxValue.x - anchorMinValue.x),
				sizeDeltaValue.y + p.height * (anchorMaxValue.y - anchorMinValue.y));
		}

		/// <summary>The rectangle in its own local space: the pivot is at the origin.</summary>
		public Rect rect {
			get {
				Vector2 size = Size();
				return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
			}
		}

		// Where the anchors put the pivot in the parent's local space when anchoredPosition is zero.
		Vector2 AnchorReference() {
			Rect p = ParentRect();
			float ax = anchorMinValue.x + (anchorMaxValue.x - anchorMinValue.x) * pivotValue.x;
			float ay = anchorMinValue.y + (anchorMaxValue.y - anchorMinValue.y) * pivotValue.y;
			return new Vector2(p.x + p.width * ax, p.y + p.height * ay);
		}

		/// <summary>The pivot's position from the anchors' reference point.</summary>
		public Vector2 anchoredPosition {
			get {
				Vector3 local = localPosition;
				Vector2 reference = AnchorReference();
				return new Vector2(local.x - reference.x, local.y - reference.y);
			}
			set {
				Vector2 reference = AnchorReference();
				localPosition = new Vector3(reference.x + value.x, reference.y + value.y, localPosition.z);
			}
		}

		/// <summary>Sets the size along the axis, keeping the anchors.</summary>
		public void SetSizeWithCurrentAnchors(Axis axis, float size) {
			Rect p = ParentRect();
			if (axis == Axis.Horizontal) {
				sizeDeltaValue.x = size - p.width * (anchorMaxValue.x - anchorMinValue.x);
			} else {
				sizeDeltaValue.y = size - p.height * (anchorMaxValue.y - anchorMinValue.y);
			}
		}

		/// <summary>The corners of the rectangle in world space: bottom left, top left, top right, bottom right.</summary>
		public void GetWorldCorners(Vector3[] fourCornersArray) {
			if (fourCornersArray == null || fourCornersArray.Length < 4) {
				Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
				return;
			}
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0));
		}
	}
}
