/*
 * Hangs hookCore Length units below this transform, anchors it here and sets its maximum hinge
 * length. UpdateAfterMove resets all of that, while UpdateLength changes only the length.
 */
using UnityEngine;
using Butcher.Game.Level;

namespace Butcher.Game.Components
{
	public class Hook : MonoBehaviour
	{
		[Spawner(16)] public int Length;

		[SerializeField] private HookCore hookCore;

		private void Start()
		{
			hookCore.fix = transform;
			hookCore.velocity = Vector2.zero;
			hookCore.maxHingeLength = Length;
			// The velocity is cleared above, so the reset core starts at rest.
			hookCore.transform.position = hookCore.position = transform.position + Vector3.down * Length;
		}

		public void UpdateLength()
		{
			hookCore.maxHingeLength = Length;
		}

		private void UpdateAfterMove()
		{
			Start();
		}
	}
}
