/*
 * Adds an empty mesh whose bounds are a cube of side amount centered at offset, plus a
 * MeshRenderer. The object's render bounds therefore cover that cube, and the editor draws the
 * same cube as a gizmo.
 */
using UnityEngine;

namespace Butcher.Game.Components
{
	public class ExtraBounds : MonoBehaviour
	{
		[SerializeField] private int amount = 24;
		[SerializeField] private Vector3 offset = Vector3.zero;

		private void Awake()
		{
			var newMesh = new Mesh();
			newMesh.bounds = new Bounds(offset, Vector3.one * amount);
			MeshFilter mf = gameObject.AddComponent<MeshFilter>();
			mf.mesh = newMesh;
			gameObject.AddComponent<MeshRenderer>();
		}

		private void OnDrawGizmos()
		{
			Color org = Gizmos.color;
			Gizmos.color = Color.cyan;
			Gizmos.DrawWireCube(transform.position + offset, Vector3.one * amount);
			Gizmos.color = org;
		}
	}
}
