/*
 * Runs a rideable, destructible vehicle whose first passenger drives it. FixedUpdate turns that
 * passenger's input feed into rigidbody forces, Update handles exits and engine effects, and
 * ProcessWeapon aims and fires the mounted weapon from the driver's aim. GetIn and GetOut keep the
 * passengers list and seat order in step, so a passenger's seat index equals their list position.
 * Damage arrives through DestroyMessage and lowers hp, shown on a HUD; at zero, Death spawns
 * debris, ejects the passengers one by one and destroys the vehicle.
 */
using System.Collections.Generic;
using Butcher.Game.Actors;
using Butcher.Game.Level;
using Butcher.Game.Objects;
using Butcher.Game.UI;
using UnityEngine;
using UnityShared.Common;
using UnityShared.Sound;
using System.Collections;
using System.Text.RegularExpressions;
using Butcher.Core;
using Butcher.Game.Weapons;

namespace Butcher.Game.Components
{
	public class Vehicle : PausableMonoBehaviour
	{
		const float
			maxThrustPitch = 1.4f,
			maxThrustVolume = .6f,
			minThrustPitch = 0.7f,
			minThrustVolume = .1f;

		[SerializeField]
		private float initHP = 2000f;
		[SerializeField]
		private HUD hudPrefab;
		[SerializeField]
		private Vector2 offset;
		[SerializeField]
		private GameObject healthyVariant;
		[SerializeField]
		private Transform[] sittingPlaces;
		[SerializeField]
		private Transform doorPosition;
		[SerializeField]
		private CharacterDirection direction = CharacterDirection.RIGHT;
		[SerializeField]
		public Transform visuals, rotation;
		[SerializeField]
		private Transform weaponAim;
		[SerializeField]
		private GameObject crushCollider;
		[SerializeField]
		private Spawn destroyedVariants;
		[SerializeField]
		private Weapon weapon;
		[SerializeField]
		private Animator engineAnimator;
		[SerializeField]
		private Collider playerPickUpArea;

		/// <summary>
		/// Semicolon-separated regex patterns naming spawners whose actors are seated at start.
		/// </summary>
		[Spawner("")]
		public string autoMount;

		int thrustHash = Animator.StringToHash("Thrust");

		Collider ownCollider;

		/// <summary>
		/// thrusting is set each FixedUpdate from driver input and drives the engine animation and
		/// sound pitch.
		/// </summary>
		float hp, thrusting = 0;

		Rigidbody ownRigidbody;
		
		private HUD hud;

		float enginePitch = 1;

        [SerializeField]
        private FMODAudioSource engineSound, damageSound, sirenSound;

		[Spawner(CharacterDirection.RIGHT)]
		public CharacterDirection Direction
		{
			get { return direction; }
			set
			{
				if (value != direction)
				{
					direction = value;
					// The direction's integer value becomes the x scale, mirroring the rotation
					// child.
					rotation.localScale = new Vector3((int) value, 1, 1);
				}
			}
		}

		public Vector2 Velocity
		{
			// Rigidbody velocity scaled by the fixed timestep, which is the displacement over one
			// physics step.
			get { return (Vector2)ownRigidbody.velocity * Time.fixedDeltaTime; }
		}

		public Weapon Weapon
		{
			get
			{
				return weapon;
			}
		}

		public bool IsDead
		{
			get
			{
				return hp <= 0;
			}
		}

		private List<PlatformerActor> passengers = new List<PlatformerActor>();

		private void Awake()
		{
			ownRigidbody = GetComponent<Rigidbody>();
			ownCollider = GetComponent<Collider>();
			
			// The HUD hangs under visuals, so it follows the pixel-snapped position set in
			// LateUpdate.
			hud = Utils.Create(hudPrefab, visuals);
			hud.transform.localPosition = offset;
			hp = initHP;
			UpdateHUD();
		}

		private void Start()
		{
			// Skipped when autoMount is empty or in editor mode.
			if (autoMount.Length > 0 && !InGameEditor.EditorManager.Instance.IsEditorMode)
			{
				var spawnerNames = autoMount.Split(new[]{';'});
				var list = new List<PlatformerActor>();
				
				for (int i = 0; i < spawnerNames.Length; i++)
				{
					// Each name is used as a regular expression; names matching no spawner are
					// skipped.
					Spawner spawner = LevelManager.Instance.FindSpawner(new Regex(spawnerNames[i]));

					if (spawner != null)
					{
						PlatformerActor actor = spawner.SpawnNow<PlatformerActor>();

						if (actor != null)
						{
							list.Add(actor);
						}
						else
						{
							Debug.LogError("Vehicle can't mount non-PlatformerActor objects.");
							if (actor != null) Destroy(actor.gameObject);
						}
					}
				}
				
				// Seating is deferred to a coroutine so each spawned actor can become ready first.
				StartCoroutine(MountLater(list.ToArray()));
			}
		}

		private IEnumerator MountLater(PlatformerActor[] actors)
		{
			var frame = new WaitForEndOfFrame();
			for (int i = 0; i < actors.Length; i++)
			{
				// Waits frame by frame until this actor is ready, so actors are seated in list
				// order; GetIn ignores any beyond the free seats.
				while(!actors[i].IsReady)
					yield return frame;

				GetIn(actors[i]);
			}
		}

		private void DestroyMessage(DestructionData data)
		{
			if (IsDead)
			{
				return;
			}

			// Hits from the vehicle's own passengers do nothing.
			if (IsPassenger(data.attacker))
			{
				return;
			}

			// force holds the squared magnitude, used both for the push test and as sound volume.
			var force = data.force.sqrMagnitude;

			if (force > 0)
			{
				ownRigidbody.AddForce(data.force / Time.fixedDeltaTime, ForceMode.Impulse);
			}

			hp -= data.hurt;

			SendMessage("OnStagger", SendMessageOptions.DontRequireReceiver);
			// Volume is twice the squared force; for example, force (3,4) gives 50.
			damageSound.PlayOneShot(data.point, Mathf.Abs(force) * 2);

			UpdateHUD();
			// At zero hp the vehicle stops colliding and hides its intact visuals, crush collider
			// and HUD; later hits return early through IsDead.
			if (hp <= 0)
			{
				ownCollider.enabled = false;
				healthyVariant.SetActive(false);
				crushCollider.SetActive(false);
				hud.gameObject.SetActive(false);
				StartCoroutine(Death());
			}
		}

		private void OnCollisionEnter(Collision c)
		{
			var impact = c.relativeVelocity.magnitude;
			// Impacts faster than 20 play the damage sound at volume (impact - 20) / 10; for
			// example, 35 gives 1.5.
			if (impact > 20)
			{
				damageSound.PlayOneShot(c.contacts[0].point, (impact - 20)/10);
			}
		}

		private IEnumerator Death()
		{
			WaitForSeconds wait = new WaitForSeconds(0.1f);
			ownRigidbody.velocity = Vector3.zero;
			Vector3 deathPos = ownCollider.bounds.center;

			GameManager.Instance.Explosion(deathPos, 0.3f, 24f);
			

			// Four debris pieces at 135, 225, 315 and 405 degrees, spawned 16 units from the
			// center and thrown outward at speed 60, each with its own Variant and a random spin
			// between -2.5 and 2.5.
			for (int i = 0; i < 4; i++)
			{
				float angle = Mathf.Deg2Rad * (135 + i*90);
				var normal = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
				var destroyed = Spawner.SpawnCopy(destroyedVariants, (Vector2)deathPos + normal * 16).GetComponent<Destructible>();
				destroyed.Variant = i;
				var rigid = destroyed.GetComponent<Rigidbody>();
				rigid.velocity = normal * 60;
				rigid.angularVelocity = new Vector3(0, 0, Random.value * 5 - 2.5f);
			}

			
			
			// Copied before waiting because GetOut removes entries from passengers.
			var pass = passengers.ToArray();
			yield return wait;
			
			// Passengers leave 0.1 seconds apart, each staggered, before the vehicle object is
			// destroyed.
			for (int i = 0; i < pass.Length; i++)
			{
				GetOut(pass[i]);
				pass[i].SendMessage("OnStagger", SendMessageOptions.DontRequireReceiver);
				yield return wait;
			}
			
			Destroy(gameObject);
		}

		private void UpdateHUD()
		{
			// Health as a floored percentage; for example, 1234 of 2000 shows 61.
			hud.UpdateValue("health", Mathf.FloorToInt(hp / initHP * 100));
		}

		/// <summary>
		/// amount is a fraction of initHP, capped at full health; 0.25 with initHP 2000 adds 500.
		/// The HUD refreshes only when hp changes.
		/// </summary>
		public void HealMessageFraction(float amount)
		{
			var newHp = Mathf.Min(hp + amount * initHP, initHP);

			if (hp != newHp)
			{
				hp = newHp;
				UpdateHUD();
			}
		}

		private void Update()
		{
			if (IsDead)
			{
				return;
			}

			if (passengers.Count > 0)
			{
				engineAnimator.gameObject.SetActive(true);
				for (int i = 0; i < passengers.Count; i++)
				{
					// The exit waits until the end of the frame, so passengers is not changed
					// while this loop and ProcessWeapon still use it.
					if (passengers[i].Feed.interact)
					{
						StartCoroutine(FreeActorDelayed(passengers[i]));
					}
				}

				ProcessWeapon();
			}
			else
			{
				// Without passengers the engine visual stays on until the vehicle has nearly
				// stopped, and the weapon has no owner.
				if (ownRigidbody.velocity.sqrMagnitude < 0.02f)
				{
					engineAnimator.gameObject.SetActive(false);
				}

				weapon.owner = null;
			}

			if (engineAnimator.gameObject.activeSelf)
			{
				engineAnimator.SetFloat(thrustHash, thrusting);
			}

			// Pitch eases 30 percent per frame toward thrusting clamped to 0..1; FixedUpdate keeps
			// thrusting between 0.25 and 1.25.
			enginePitch = Mathf.Lerp(enginePitch, Mathf.Lerp(0f, 1f, thrusting), 0.3f);
			engineSound.SetParameter(0, enginePitch);
        }
		
		public PlatformerActor DriverActor
		{
			get
			{
				return passengers.Count > 0 ? passengers[0] : null;
			}
		}

		public bool IsWeaponClear(Vector3 target)
		{
			var difference = target - weaponAim.position;
			// True when no level obstacle lies between the weapon aim point and the target.
			return !Physics.Raycast(weaponAim.position, difference, difference.magnitude, GameManager.levelObstacleMask);
		}

		private void ProcessWeapon()
		{
			var feed = passengers[0].Feed;
			// Refreshes the driver's aim before it is read below.
			passengers[0].ForceUpdateAim();
			weapon.owner = passengers[0];
			var aim = feed.aim;
			// Absolute aim, which PlayerController sets for passengers, is made relative to the
			// weapon aim point.
			if (feed.isAbsoluteAim)
			{
				aim -= (Vector2) weaponAim.position;
			}
			// The angle is taken in facing-relative space and offset by -90; facing right, aim
			// (1,0) gives -90 and aim (0,1) gives 0.
			var angle = Mathf.Atan2(aim.y, (int) Direction * aim.x) * Mathf.Rad2Deg - 90;
			weapon.transform.rotation = Quaternion.Euler(0f, 0f, angle);
			if (feed.shoot)
			{
				Vector2 hit;
				// The trigger angle is mirrored by the facing direction.
				weapon.PullTrigger(-(int)Direction * angle, out hit);
			}
			else if (weapon.IsTriggerPulled)
			{
				weapon.ReleaseTrigger();
			}
			if (aim.x < 0)
			{
				Direction = CharacterDirection.LEFT;
			}
			else if (aim.x > 0)
			{
				Direction = CharacterDirection.RIGHT;
			}

			if (feed.melee)
			{
                Siren();
			}
		}

        public void Siren()
        {
            // Stopping first restarts the siren from the beginning on each melee press.
            sirenSound.Stop();
            sirenSound.Play();
        }

		private void FixedUpdate()
		{
			if (IsDead)
			{
				return;
			}

			var playerControled = DriverActor != null ? DriverActor.IsPlayer : false;

			// A player driver pushes at 20000 per second of acceleration and any other driver at
			// 8000, scaled by the fixed step.
			var playerMultiplier = playerControled ? 20000 : 8000;
			var push = playerMultiplier * Time.fixedDeltaTime;
			var gravity = 1000 * Time.fixedDeltaTime;
			var neutral = true;
			if (passengers.Count > 0)
			{
				var feed = passengers[0].Feed;
				// Left is checked before right and up before down, so each pair gives at most one
				// force.
				thrusting = 0.5f;
				if (feed.moveLeft)
				{
					ownRigidbody.AddForce(Vector3.left * push, ForceMode.Acceleration);
					thrusting += 0.25f;

					neutral = false;
				}
				else if (feed.moveRight)
				{
					ownRigidbody.AddForce(Vector3.right * push, ForceMode.Acceleration);
					thrusting += 0.25f;
					neutral = false;
				}

				
				if (feed.jump)
				{
					ownRigidbody.AddForce(Vector3.up * push, ForceMode.Acceleration);
					thrusting += 0.5f;
					neutral = false;
				}
				else if (feed.jumpOff)
				{
					ownRigidbody.AddForce(Vector3.down * push, ForceMode.Acceleration);
					thrusting -= 0.25f;
					neutral = false;
				}
			}
			// The downward pull applies only when no input was given, including when the vehicle
			// is empty.
			if (neutral)
			{
				thrusting = 0.5f;
				ownRigidbody.AddForce(Vector3.down * gravity, ForceMode.Acceleration);
			}

			// Tilt grows with horizontal speed, but atan keeps it under 10 degrees; vx 100 gives
			// -5 degrees.
			rotation.localRotation = Quaternion.Euler(0, 0, -Mathf.Atan(ownRigidbody.velocity.x*0.01f)/ Mathf.PI*20);

			// The crush collider is on only while speed is at least 20.
			crushCollider.SetActive(!CanHurt);
		}

		public bool IsPassenger(PlatformerActor actor)
		{
			return passengers.IndexOf(actor) != -1;
		}

		private IEnumerator FreeActorDelayed(PlatformerActor actor)
		{
			yield return new WaitForEndOfFrame();
			GetOut(actor);
		}

		private void GetOut(PlatformerActor actor)
		{
			// Reparenting keeps the world position; the actor is then moved to the door and its
			// scale and rotation are reset.
			actor.transform.SetParent(LevelManager.Instance.ObjectsContainer, true);
			actor.transform.position = doorPosition.position;
			actor.transform.localScale = Vector3.one;
			actor.transform.localRotation = Quaternion.identity;
			// If this player carried the pickup area, it goes back to the vehicle, disabled.
			if (actor.IsPlayer && playerPickUpArea.transform.parent == actor.transform)
			{
				playerPickUpArea.transform.SetParent(transform, true);
				playerPickUpArea.transform.localPosition = Vector3.zero;
				playerPickUpArea.gameObject.SetActive(false);
			}

			actor.GetOutVehicle();
			passengers.Remove(actor);
			// Reseats the remaining passengers so seat i holds passengers[i], which GetIn relies
			// on.
			SetupPassengerPositions();
		}

		public void GetIn(PlatformerActor actor)
		{
			if (!CanGetIn)
			{
				return;
			}

			// The next seat is the current count, valid because CanGetIn requires a free seat.
			var idx = passengers.Count;
			var seat = sittingPlaces[idx];
			actor.transform.SetParent(seat, true);
			actor.transform.position = seat.position;
			if (actor.IsPlayer)
			{
				// A seated player carries the pickup area with them.
				playerPickUpArea.transform.SetParent(actor.transform, true);
				playerPickUpArea.gameObject.SetActive(true);
			}
			actor.GetInVehicle(this);

			passengers.Add(actor);
		}

		public bool CanHurt {
			get {
				return ownRigidbody.velocity.magnitude < 20;
			}
		}

		public bool CanGetIn
		{
			get
			{
				return passengers.Count < sittingPlaces.Length && hp > 0;
			}
		}

		private void SetupPassengerPositions()
		{
			for (int i = 0; i < passengers.Count; i++)
			{
				passengers[i].transform.position = sittingPlaces[i].position;
			}
		}

		private bool HasEnemyPassenger()
		{
			for (int i = 0; i < passengers.Count; i++)
			{
				if (!passengers[i].IsPlayer)
				{
					return true;
				}
			}
			return false;
		}

		private void LateUpdate()
		{
			var trans = transform.position;
			// Visuals snap to whole units while the physics body moves freely.
			visuals.transform.position = new Vector3(Mathf.Round(trans.x), Mathf.Round(trans.y), trans.z);
		}
	}
}
