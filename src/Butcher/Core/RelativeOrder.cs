/*
 * Sets this renderer's sorting order as an offset from a parent ComplexObject's order and copies
 * that parent's sorting layer.
 */
using UnityEngine;


namespace Butcher.Core
{
	public class RelativeOrder : MonoBehaviour {
		public int order = 0;
		public int additionalOffset = 0;

		[HideInInspector] public ComplexObject parent = null;
		[HideInInspector] public Renderer renderer = null;

		int relativeOrder;

		void Awake() {
			renderer = GetComponent<Renderer>();
		}

		void Start() {
			// A parent assigned beforehand is kept; otherwise one is searched for upward from this
			// object.
			if(parent == null) parent = GetComponentInParent<ComplexObject>();
			UpdateOrder(); 
		}

		public void SetRelativeOrder(int newOrder) {
			// Without a parent or renderer this does nothing, and the stored relative order stays
			// unchanged.
			if(parent != null && renderer != null) {
				relativeOrder = newOrder;
				// If Order is 100 and PartStep is 10, order 2 with offset 1 gives 100 + 3 * 10 =
				// 130.
				renderer.sortingOrder = parent.Order + (relativeOrder + additionalOffset) * ComplexObject.PartStep;
				renderer.sortingLayerName = parent.SortingLayerName;
			}
		}

		public int getRelativeOrder() {
			return relativeOrder;
		}

		public void UpdateOrder() {
			SetRelativeOrder(order);
		}
	}
}
