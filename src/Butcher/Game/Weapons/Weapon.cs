using System;
using Butcher.Game.Actors;
using Butcher.Game.Components;
using UnityEngine;

namespace Butcher.Game.Weapons
{
	/// <summary>
	/// A gun in an actor's (or a vehicle's) hand. The owner pulls the trigger every frame it wants to shoot, giving its aim angle;
	/// the weapon fires when it is loaded and ready, counts the ammo in the owner's inventory and lets the weapon script on the same
	/// object (BulletShooter, GrenadeLauncher, Chainsaw...) make the bullets through shootingCallback.
	/// A NORMAL weapon keeps firing while the trigger is held (the Railgun charges and the Flamethrower burns that way), a BURST one
	/// fires at most burstLength shots a pull (the AI pulses its trigger); both wait shotDelay frames between shots.
	/// </summary>
	public class Weapon : MonoBehaviour {
		/// <summary>
		/// Where a homing bullet flies: the target's transform and an offset from its position. Sent with "OnSetHomingTarget".
		/// </summary>
		public class HomingTarget {
			public Transform transform;
			public Vector2 offset;
		}

		[HideInInspector]
		public PlatformerActor owner;
		public WeaponName weaponName;
		public InventoryItem ammoType;
		public Transform muzzle;
		public Texture2D crosshair;
		public float bulletHurt = 10f;
		/// <summary>Frames a bullet lives.</summary>
		public int bulletLife = 60;
		/// <summary>Extra frames of life for the bullets at the edges of a spread shot.</summary>
		public int bulletLifeRange;
		/// <summary>Ammo given with the weapon when it is picked up.</summary>
		public int defaultAmmoBonus = 10;
		public bool consumeAmmo = true;
		public Sprite[] pickUpFrames;
		public FireMode fireMode = FireMode.NORMAL;

		/// <summary>
		/// Makes one bullet: its velocity, the position it starts from (the owner's sight), its index in the shot and where it lies
		/// in the spread (0 to 1, 0.5 in the middle). Returns the bullet, or null when the script made none.
		/// </summary>
		[NonSerialized]
		public Func<Vector2, Vector3, int, float, MonoBehaviour> shootingCallback;

		/// <summary>Whether the owner may switch away when the weapon runs dry; null means always.</summary>
		[NonSerialized]
		public Func<bool> canAutoSwitch;

		[SerializeField]
		private int bulletsPerShot = 1;
		/// <summary>Degrees between the first and the last bullet of a shot.</summary>
		[SerializeField]
		private float spread;
		/// <summary>Units a frame.</summary>
		[SerializeField]
		private float bulletSpeed = 8f;
		/// <summary>Frames between two shots.</summary>
		[SerializeField]
		private int shotDelay = 8;
		/// <summary>Shots of a BURST weapon a pull of the trigger.</summary>
		[SerializeField]
		private int burstLength = 3;
		[SerializeField]
		private int ammoPerShot = 1;
		/// <summary>Length of the kickback vector a shot gives back to the owner.</summary>
		[SerializeField]
		private float kickbackStrength = 10f;

		protected bool isTriggerPulled;

		// World angle in degrees (0 = right, 90 = up) of the last pull of the trigger.
		private float aimAngle;
		private bool hasShot;
		private int burstShots;
		private int lastShotFrame;
		private HomingTarget homingTarget;

		public bool IsTriggerPulled {
			get {
				return isTriggerPulled;
			}
		}

		/// <summary>
		/// Pulls the trigger with the owner's aim: degrees from straight up towards the way the owner faces (90 is straight ahead).
		/// Fires when it can; kickback is then the push of the shot along the aim (zero when it did not fire).
		/// </summary>
		public virtual bool PullTrigger(float weaponAngle, out Vector2 kickback) {
			kickback = Vector2.zero;
			aimAngle = CorrectAimAngle(weaponAngle);

			bool canShoot = CanShoot();
			if (!isTriggerPulled) {
				isTriggerPulled = true;
				burstShots = 0;
				SendMessage("OnTriggerPull", SendMessageOptions.DontRequireReceiver);
			}
			if (!canShoot) {
				return false;
			}

			Shoot();
			kickback = AimDirection * kickbackStrength;
			return true;
		}

		public void ReleaseTrigger() {
			if (isTriggerPulled) {
				isTriggerPulled = false;
				SendMessage("OnTriggerRelease", SendMessageOptions.DontRequireReceiver);
			}
		}

		/// <summary>
		/// Loaded and ready: not waiting for the shot delay, and a BURST weapon has not fired its burst since the trigger was pulled.
		/// </summary>
		public bool CanShoot() {
			if (!isWeaponLoaded()) {
				return false;
			}
			if (fireMode == FireMode.BURST && isTriggerPulled && burstShots >= burstLength) {
				return false;
			}
			if (hasShot && Time.frameCount - lastShotFrame < shotDelay) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Has ammo for a shot; a weapon that does not consume ammo, or whose owner has no inventory, always has.
		/// </summary>
		public bool isWeaponLoaded() {
			Inventory inventory = OwnerInventory;
			if (!consumeAmmo || inventory == null) {
				return true;
			}
			return inventory[ammoType] >= Mathf.Max(1, ammoPerShot);
		}

		/// <summary>
		/// Ammo of this weapon's kind in the owner's inventory; int.MaxValue when there is no inventory (no limit).
		/// </summary>
		public int GetAmmo() {
			Inventory inventory = OwnerInventory;
			return inventory != null ? inventory[ammoType] : int.MaxValue;
		}

		public void SetAmmo(int amount) {
			Inventory inventory = OwnerInventory;
			if (inventory != null) {
				inventory[ammoType] = amount;
			}
		}

		/// <summary>
		/// The owner's aim angle (degrees from up towards the way it faces) as a world angle: degrees from the right, counterclockwise.
		/// </summary>
		public float CorrectAimAngle(float weaponAngle) {
			int direction = owner != null ? (int)owner.Direction : 1;
			return 90f - direction * weaponAngle;
		}

		/// <summary>
		/// Velocity of a bullet fired along the last aim.
		/// </summary>
		public Vector2 ComputeBulletVelocity() {
			return AimDirection * bulletSpeed;
		}

		/// <summary>
		/// Makes the bullets of the next shots home on that target (sent to them as "OnSetHomingTarget").
		/// </summary>
		public void SetHomingTarget(Transform target, Vector2 offset) {
			homingTarget = new HomingTarget {
				transform = target,
				offset = offset
			};
		}

		private Vector2 AimDirection {
			get {
				return AngleToDirection(aimAngle);
			}
		}

		private static Vector2 AngleToDirection(float angle) {
			float radians = angle * Mathf.Deg2Rad;
			return new Vector2(Mathf.Cos(radians), Mathf.Sin(radians));
		}

		private Inventory OwnerInventory {
			get {
				return owner != null ? owner.inventory : null;
			}
		}

		// Bullets start from the owner's sight; a passenger's sight is inside the vehicle, so theirs start at the muzzle.
		private Vector3 SightPosition {
			get {
				if (owner != null && !owner.IsPassenger) {
					return owner.SightPosition3;
				}
				return muzzle != null ? muzzle.position : transform.position;
			}
		}

		private void Shoot() {
			hasShot = true;
			lastShotFrame = Time.frameCount;
			burstShots++;

			if (shootingCallback != null) {
				Vector3 sightPosition = SightPosition;
				int count = Mathf.Max(1, bulletsPerShot);
				for (int i = 0; i < count; i++) {
					float distribution = count > 1 ? (float)i / (count - 1) : 0.5f;
					Vector2 velocity = AngleToDirection(aimAngle + spread * (distribution - 0.5f)) * bulletSpeed;
					MonoBehaviour bullet = shootingCallback(velocity, sightPosition, i, distribution);
					if (bullet != null && homingTarget != null && homingTarget.transform != null) {
						bullet.SendMessage("OnSetHomingTarget", homingTarget, SendMessageOptions.DontRequireReceiver);
					}
				}
			}

			// After the callback: a script may switch consumeAmmo for this very shot (Railgun).
			Inventory inventory = OwnerInventory;
			if (consumeAmmo && inventory != null) {
				inventory[ammoType] -= ammoPerShot;
			}
		}
	}
}
