/*
 * Sends a detached jetpack flying on its own. Each frame it pushes along its part's rotation and
 * spins by 24 degrees in a random direction. After 5 harmless frames it looks for world-hostile
 * colliders within 8 units. It burns on touching anything that is neither a corpse nor itself, and
 * burns anyway on the 20th frame. A kick aligns the part with the velocity and caps the speed at
 * 2.
 */
using UnityEngine;
using Butcher.Game.Actors;
using UnityShared.Common;

namespace Butcher.Game.Components
{
	public class DeadJetpack : MonoBehaviour
	{
		/// <summary>
		/// Overwritten in Awake with the component on this object.
		/// </summary>
		public PlatformerActor actor;
		[SerializeField] private Transform rotatingPart;

		private Platformer platformer;

		[HideInInspector] public bool rotateAirborne = false;

		private LayerMask hostileLayer;

		private float thrust = 0.1f;
		private float speed = 2;
		private float rotationSpeed = 24;
		private int life = 20;
		/// <summary>
		/// Number of frames before proximity checks begin, so the jetpack does not burn on whatever
		/// it has just left.
		/// </summary>
		private int harmless = 5;

		private void Awake()
		{
			platformer = GetComponent<Platformer>();
			actor = GetComponent<PlatformerActor>();
			rotationSpeed = Random.value > 0.5f ? rotationSpeed : -rotationSpeed;
			hostileLayer = HostilityRelations.GetHostileLayer(HostilityClass.WORLD);
		}

		private void Start()
		{
			Kicked();
		}

		public void SetRotation(float angle)
		{
			rotatingPart.rotation = Quaternion.Euler(0, 0, angle);
		}

		private void MeleeKicked()
		{
			Kicked();
		}

		private void Kicked()
		{
			// Takes the velocity angle minus 90 degrees. For example, a velocity pointing straight
			// up gives 0 degrees.
			SetRotation(Mathf.Atan2(platformer.velocity.y, platformer.velocity.x) * Mathf.Rad2Deg - 90);
			if (platformer.velocity.magnitude > speed)
			{
				platformer.velocity = platformer.velocity.normalized * speed;
			}
		}

		private bool OnCollision(Vector2 normal, Vector2 position, Collider collider)
		{
			Corpse c = collider.GetComponent<Corpse>();
			if (c == null && collider.gameObject != gameObject)
			{
				actor.BurnToDeathMessage(actor.platformer.velocity.normalized);
				return true;
			}
			return false;
		}

		private bool ProximitySieveTest(Collider c)
		{
			// Only colliders with the flesh physics material, or whose layer equals
			// GameManager.physicalNoOneWayMask, are passed to OnCollision.
			return c.sharedMaterial == PhysicsManager.Instance.materials.flesh
			       || c.gameObject.layer == GameManager.physicalNoOneWayMask;
		}

		private void Update()
		{
			float angle = rotatingPart.rotation.eulerAngles.z;
			float radians = angle * Mathf.Deg2Rad;
			// Thrust follows the part's current z angle, so the spinning curls the path.
			platformer.velocity += new Vector2(Mathf.Cos(radians), Mathf.Sin(radians)) * thrust;
			SetRotation(angle + rotationSpeed);

			if (harmless == 0)
			{
				Utils.TestProximity(platformer.position, 8f, hostileLayer, ProximitySieveTest, OnCollision);
			}
			else
			{
				harmless--;
			}

			life--;
			// The check is for exactly zero, so burning happens once, on frame 20.
			if (life == 0)
			{
				actor.BurnToDeathMessage(actor.platformer.velocity.normalized);
			}
		}
	}
}
