/*
 * Relays squeeze callbacks from a door's child collider to the Door found above it in Awake,
 * passing each callback's side as the opposite direction.
 */
using UnityEngine;
using Butcher.Game.Actors;

namespace Butcher.Game.Objects
{
	/// <summary>
	///     Behaviour of door collider and attached rigidbody(to support collisions)
	/// </summary>
	public class DoorCollider : MonoBehaviour
	{
		Door parent;

		void Awake()
		{
			parent = GetComponentInParent<Door>();
		}

		/// <summary>
		/// The opposite direction is what SqueezeObject's dot test expects.
		/// </summary>
		void OnSqueezeObjectUp(GameObject obj)
		{
			parent.SqueezeObject(obj, Vector2.down);
		}

		void OnSqueezeObjectDown(GameObject obj)
		{
			parent.SqueezeObject(obj, Vector2.up);
		}

		void OnSqueezeObjectRight(GameObject obj)
		{
			parent.SqueezeObject(obj, Vector2.left);
		}

		void OnSqueezeObjectLeft(GameObject obj)
		{
			parent.SqueezeObject(obj, Vector2.right);
		}

		void OnTriggerEnter(Collider collider)
		{
			Debug.Log(collider);
		}
	}
}
