/*
 * Applies the inspector sorting layer name and order to the Renderer, once, at Start.
 */
using UnityEngine;
using Butcher.Core;

namespace Butcher.Core
{
	public class SortingLayer : MonoBehaviour {
		public int orderInLayer = 0;
		public string sortingLayer = "Default";

		void Start () {
			GetComponent<Renderer> ().sortingLayerName = sortingLayer;
			GetComponent<Renderer> ().sortingOrder = orderInLayer;
		}
	}
}
