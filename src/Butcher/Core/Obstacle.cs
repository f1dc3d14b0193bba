/*
 * At Start, adds a child that draws this object's sprite with obstacleMaterial on the
 * FluidObstacle layer.
 */
using UnityEngine;

namespace Butcher.Core
{
	public class Obstacle : MonoBehaviour {
		public Material obstacleMaterial;

		void Start () {
			GameObject go = new GameObject();
			go.transform.parent = this.transform;
			SpriteRenderer spriteRenderer = go.AddComponent<SpriteRenderer>();
			spriteRenderer.sprite = GetComponent<SpriteRenderer>().sprite;
			spriteRenderer.material = obstacleMaterial;
			go.layer = LayerMask.NameToLayer("FluidObstacle");
		}
	}
}
