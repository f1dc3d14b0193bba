/*
 * Runs a 2D platformer body each frame: it adds velocity to a stored position vector and resolves
 * collisions with raycasts against layer masks. While a hook is attached, the hook places the body
 * and no collision runs. Otherwise Update applies gravity, friction or buoyancy, moves the body,
 * casts against ceiling, walls and floor, reports squeezes, guards against tunneling, then writes
 * the position to the transform. Public calls such as Move, Jump, JumpOff and Kick only change
 * velocity and counters that the next Update reads. Fields like isGrounded, jumped, isJumpingOff
 * and the squeezing colliders carry state between frames, and LateUpdate rounds the transform to
 * whole units.
 */
using UnityEngine;
using System;
using Butcher.Core;
using System.Collections.Generic;
using Butcher.Game.Objects;
using Butcher.CameraUtils;
using Butcher.Game.Level;

namespace Butcher.Game.Components
{
	public class Platformer : PausableMonoBehaviour
	{
		public const int maxDashing = 30;
		/// <summary>
		/// Also the number of frames TurnOff waits before the body may disable itself.
		/// </summary>
		public const int maxDashCooldown = 30;

		[SerializeField] bool magnetizeToSlopes = true;
		/// <summary>
		/// Height above position where the ceiling, floor and tunneling casts start. While grounded
		/// it is also how far below the feet the floor rays reach.
		/// </summary>
		[SerializeField] float slopeHeight = 4f;
		/// <summary>
		/// Half-width used for the side rays. The ceiling pushes the body down by twice this value.
		/// </summary>
		[SerializeField] float wallWidth = 4f;
		[SerializeField] float feetRange = 3f;
		[SerializeField] float ceilingHeight = 5f;
		[SerializeField] float terminalSpeed = 400f;
		[SerializeField] int maxJumpHeight = 15;
		[SerializeField] int jumpingOffTime = 10;
		/// <summary>
		/// isGrounded is set to this on landing and drops by one in every floor pass, so the body
		/// still counts as grounded for that many frames after leaving the ground.
		/// </summary>
		[SerializeField] int maxGroundedFrames = 2;
		[SerializeField] float unitJumpForce = 1.54f;
		[SerializeField] float unitJumpOffVelocity = -0.5f;
		[SerializeField] float slopeSlowDown = 0.8f;
		[SerializeField] float slopeDownSlowDown = 1f;
		[SerializeField] float groundedFriction = 0.87f;
		[SerializeField] Vector2 friction = new Vector2(0.98f, 0.999f);
		/// <summary>
		/// Move picks this when its input adds no speed, for example at the speed cap, and picks
		/// friction when it accelerates.
		/// </summary>
		[SerializeField] Vector2 lowFriction = new Vector2(0.999f, 0.999f);
		[SerializeField] float highSpeedCollisionRadius = 1.5f;
		[SerializeField] float highSpeedCollisionMinVelocity = 3f;
		[SerializeField] float runMultiplier = 1.5f;
		[SerializeField] float liquidMultiplier = 3f;
		
		[SerializeField] float maxHorizontalSpeed = 1.2f;
		[SerializeField] float maxAirHorizontalSpeed = 1.1f;
		[SerializeField] float maxLiquidHorizontalSpeed = 1.5f;
		[SerializeField] public float gravity = 0.071f;
		[SerializeField] float liftoffSpeed = 1f;
		[SerializeField] float jumpOffUnitSpeed;
		[SerializeField] public UnityEngine.LayerMask collisionLayer;
		[SerializeField] LayerMask jumpingOffLayer;
		[SerializeField] LayerMask oneWayOnlyLayer;
		[SerializeField] bool emitOnGround;
		
		[SerializeField] public Vector2 hookOffset = new Vector2(0f, -8f);
		[SerializeField] Vector2 submergedOffset = new Vector2(0f, 4f);
		[SerializeField] CapsuleCollider sweepCollider;
		[SerializeField] UnityShared.Sound.FMODAudioSource stepSound;
		[SerializeField] FMODAsset jumpSound;
		[SerializeField] float stepParameter = 0f;
		
		private Vector3 startColliderPos;
		
		/// <summary>
		/// Cached ray data. CollideWithWalls reads downOrigin before CollideWithPlatforms sets it,
		/// so the wall probes use the previous frame's foot origin.
		/// </summary>
		private Vector2 upOrigin, upDirection, downOrigin, downDirection, downLeftOrigin, downLeftDirection, downRightOrigin, downRightDirection, leftOrigin, leftDirection, rightOrigin, rightDirection;
		RaycastHit raycastHit;
		private Collider oldSqueezingObjectDown;
		private float speedMultiplier = 1;
		private IVelocityPlatform currentPlatform;

		[HideInInspector] public bool IsDisabledPermanently { get; private set; }

		private Vector2 oldPosition;
		public Vector2 position;
		public Vector2 velocity;
		/// <summary>
		/// Returns the body's own velocity only; platform motion is not included.
		/// </summary>
		public Vector2 TotalVelocity { get { return velocity; } }
		public Vector2 PlatformVelocity {
			get {
				Vector2 ret = Vector2.zero;
				if (currentPlatform != null) currentPlatform.GetPlatformExactSpeed(ref ret);
				return ret;
			}
		}
		public bool IsJumpHold { get { return isJumpHold; } }
		public IVelocityPlatform CurrentPlatform { get { return currentPlatform; } }
		/// <summary>
		/// 0 when not jumping, 1 right after take-off, then +1 for each held Jump call. Once it
		/// passes maxJumpHeight, Jump does nothing. Ceiling and tunneling hits set it above the
		/// limit to end the hold.
		/// </summary>
		int jumped;
		[HideInInspector] public float fallVelocity;
		[HideInInspector] public HookCore hook;
		bool isJumping;
		/// <summary>
		/// Countdown of frames during which the body drops through one-way platforms and collision
		/// uses jumpingOffLayer.
		/// </summary>
		int isJumpingOff;
		bool isJumpHold;
		bool isSlopeUp;
		bool isSlopeDown;
		bool isOneWay;
		float gravityFactor;
		float slopeCompensation;
		bool xSqueezeHurt, ySqueezeHurt;
		/// <summary>
		/// Heights of the current ceiling and floor hits. They are +/- infinity when nothing was
		/// hit, which makes ySqueeze infinite.
		/// </summary>
		float upSqueezePoint, downSqueezePoint;
		float xSqueeze, ySqueeze;
		int oldXSqueeze, oldYSqueeze;
		Collider squeezingObjectLeft, squeezingObjectRight, squeezingObjectUp, squeezingObjectDown;
		public void ResetPhysics() {
			oldPosition = position = transform.position;
			velocity = Vector2.zero;
		}

		/// <summary>
		/// True if any overlapping Buoyancy reports the point at position + submergedOffset as
		/// submerged.
		/// </summary>
		public bool IsSubmergedInLiquid {
			get {
				if(collidedBuoyances.Count > 0) {
					for(int i = 0; i < collidedBuoyances.Count; i++) {
						Buoyancy buoyancy = collidedBuoyances[i];
						if(buoyancy.IsSubmerged(position + submergedOffset)) return true;
					}
					return false;
				} else return false;
			}
		}
		
		public void SetColliderLayer(LayerMask layer)
		{
			if (sweepCollider != null)
			{
				sweepCollider.gameObject.layer = (int)layer;
			}
		}
		
		Vector2 currentFriction;
		
		bool isTurningOff;
		int turningOffCoolDown;
		/// <summary>
		/// 1/sqrt(2) ≈ 0.7071, used to scale slopeCompensation.
		/// </summary>
		private static float invSqr = 1f / Mathf.Sqrt(2f);
		void Awake() {
			IsDisabledPermanently = false;
			gravityFactor = gravity;
			currentFriction = friction;
			oldXSqueeze = 0;
			oldYSqueeze = 0;
			if (sweepCollider != null)
			{
				startColliderPos = sweepCollider.transform.localPosition;
			}
		}

		public void DisablePermanently() {
			IsDisabledPermanently = true;
			enabled = false;
		}

		/// <summary>
		/// A body that is permanently disabled fires onDeactivate at once. Otherwise this arms a
		/// countdown that Update finishes once the body is grounded, or gravity is zero, and
		/// canTurnOff allows it.
		/// </summary>
		public void TurnOff() {
			if(IsDisabledPermanently) {
				if(onDeactivate != null) onDeactivate();
				return;
			}
			isTurningOff = true;
			turningOffCoolDown = maxDashCooldown;
		}
		
		/// <summary>
		/// Cancels a pending TurnOff and re-enables the component, unless it is permanently
		/// disabled.
		/// </summary>
		public void TurnOn() {
			if(IsDisabledPermanently) return;
			isTurningOff = false;
			this.enabled = true;
		}

        /// <summary>
        /// Plays a footstep only while grounded and within 160 units of
        /// SideScroller.Instance.Position. The surface material is sampled 1 unit below the feet on
        /// one-way platforms and 3 units below otherwise.
        /// </summary>
        public void Step()
        {
            if (stepSound != null && isGrounded > 0)
            {
                if ((position - SideScroller.Instance.Position).magnitude < 160)
                {
                    LevelLayer.LayerMaterial mat = LevelManager.Instance.Foreground.GetMaterial(new Vector2(position.x, position.y - (isOneWay ? 1 : 3)));
                    if (mat != null)
                        PlayStepSound(mat.stepSound);
                }
            }
        }

		void Start() {
			oldPosition = position = transform.position;
		}

		public System.Action onDeactivate;
		public System.Action onInsideWall;
		public bool dashing;
		[HideInInspector] public int isGrounded;
		public int isSwimming;
		public bool canTurnOff = true;

		List<Buoyancy> collidedBuoyances = new List<Buoyancy>();

		/// <summary>
		/// The Contains check ignores repeat entries, so isSwimming stays equal to the number of
		/// distinct liquids the body is in.
		/// </summary>
		void OnLiquidEnter(Buoyancy buoyancy) {
			if(!collidedBuoyances.Contains(buoyancy)) {
				isSwimming ++;
				collidedBuoyances.Add(buoyancy);
			}
		}

		void OnLiquidExit(Buoyancy buoyancy) {
			if(collidedBuoyances.Contains(buoyancy)) {
				isSwimming --;
				collidedBuoyances.Remove(buoyancy);
			}
		}
		bool oldIsBounced, oldIsCeiling;
		void Update() {
			// Captured before platform carry and velocity are applied, so the delta used by
			// UpdateColliders and ProtectFromTunneling includes both.
			oldPosition = position;
			ComputePlatformSpeed();
			
			fallVelocity = velocity.y;
			velocity = Vector2.ClampMagnitude(velocity, terminalSpeed);
			
			// With a hook attached, collision is skipped and the body counts as grounded. The
			// early return also skips the turn-off countdown and the landing and ceiling sounds.
			if (hook != null) {
				velocity.y -= gravityFactor;

				isGrounded = 2;
				ProcessHook();
				UpdateBodyParams();
				UpdateColliders();
				transform.position = position;
				return;
			} else {
				// Order matters: the casts need the moved position, Squeeze needs the squeeze
				// points just computed, and ProtectFromTunneling compares the result with
				// oldPosition.
				ApplyExternalPhysics();
				UpdateBodyParams();
                RaycastCollisionDetection();
				Squeeze();
				ProtectFromTunneling();
                
                transform.position = position;
				// Sets gravityFactor for the next frame from this frame's held-jump flag.
				ProcessJumping();
				UpdateColliders();
			}
			fallVelocity -= velocity.y;

				if (isTurningOff)
				{
  					if (turningOffCoolDown > 0) {
						turningOffCoolDown --;
					} else {
						if(isGrounded != 0 || gravity == 0) {
							if(canTurnOff) {
								isTurningOff = false;
								this.enabled = false;
								if(onDeactivate != null) onDeactivate();
							}
						}
					}
				}
			
			// Landing and ceiling sounds fire only on the frame the state changes from false to
			// true, tracked with oldIsBounced and oldIsCeiling.
			if(stepSound != null) {
				bool curGrounded = isGrounded > 0;
				bool curCeiling = squeezingObjectUp != null;
				if((position - SideScroller.Instance.Position).magnitude < 160) {
					if(curGrounded && !oldIsBounced) {
						LevelLayer.LayerMaterial mat = LevelManager.Instance.Foreground.GetMaterial(new Vector2(position.x, position.y - (isOneWay ? 1 : 3)));
                        if (mat != null)
                            PlayStepSound(mat.bounceSound);
					}
					if(curCeiling && !oldIsCeiling) {
						// Samples the material just above the head: slopeHeight + ceilingHeight +
						// 2 units up.
						LevelLayer.LayerMaterial mat = LevelManager.Instance.Foreground.GetMaterial(new Vector2(position.x, position.y + ceilingHeight + slopeHeight + 2));
						if(mat != null) PlayStepSound(mat.ceilingSound);
					}
				}
				oldIsBounced = curGrounded;
				oldIsCeiling = curCeiling;
			}
		}
		/// <summary>
		/// Parameter 0 gets stepParameter and parameter 1 gets the current speed. Releasing right
		/// after start lets FMOD free the instance once it finishes playing.
		/// </summary>
		private void PlayStepSound(FMODAsset asset)
		{
			stepSound.Asset = asset;
			FMOD.Studio.EventInstance instance = stepSound.CreateOneShot(position);
			instance.setParameterValueByIndex(0, stepParameter);
			instance.setParameterValueByIndex(1, velocity.magnitude);
			instance.start();
				instance.release();
		}
		/// <summary>
		/// The ceiling pass runs first and reads squeezingObjectDown, which still holds the
		/// previous frame's floor collider.
		/// </summary>
		void RaycastCollisionDetection()
		{
			CollideWithCeiling();
            CollideWithWalls();
			CollideWithPlatforms();
		}
		void ProcessHook() {
			hook.PositionPlatformer(this);
		}
		/// <summary>
		/// In liquid, velocity is damped by 0.8 and only the strongest buoyancy force is added;
		/// forces are not summed. Out of liquid, friction applies, and groundedFriction is added on
		/// the ground. Example: x velocity 1 while grounded becomes 1 × 0.98 × 0.87 ≈ 0.853.
		/// </summary>
		void ApplyExternalPhysics() {
			velocity.y -= gravityFactor;
			if(isSwimming > 0) {
				//WATER SLOW DOWN
				velocity.x *= .8f;
				velocity.y *= .8f;

				//WATER BUOYANCY
				float buoyancyForce = 0;
				for(int i = 0; i < collidedBuoyances.Count; i++) {
					buoyancyForce = Mathf.Max(buoyancyForce, collidedBuoyances[i].GetBuoyancyForce(position));
				}
				velocity.y += buoyancyForce;
			} else {
				velocity.x *= currentFriction.x;
				velocity.y *= currentFriction.y;

				//GROUNDED FRICTION
				velocity.x *= (isGrounded > 0) ? groundedFriction : 1;
			}
		}

		/// <summary>
		/// With defaults the thresholds are 7 (width) and 8 (height). A squeeze counts only when
		/// both this frame and the previous frame are below the threshold. The crushing colliders
		/// get a message with this gameObject, and DontRequireReceiver avoids errors when they have
		/// no handler.
		/// </summary>
		void Squeeze() {
			float widthSqueeze = wallWidth * 2 - 1;
			float heightSqueeze = slopeHeight + ceilingHeight - 1;

			ySqueeze = upSqueezePoint - downSqueezePoint;
			xSqueezeHurt = xSqueeze < widthSqueeze && oldXSqueeze < widthSqueeze;
			ySqueezeHurt = ySqueeze < heightSqueeze && oldYSqueeze < heightSqueeze;

			if(xSqueezeHurt) {
				if(squeezingObjectLeft != null) squeezingObjectLeft.SendMessage("OnSqueezeObjectLeft", gameObject, SendMessageOptions.DontRequireReceiver);
				if(squeezingObjectRight != null) squeezingObjectRight.SendMessage("OnSqueezeObjectRight", gameObject, SendMessageOptions.DontRequireReceiver);
			}

			if(ySqueezeHurt) {
				if(squeezingObjectUp != null) squeezingObjectUp.SendMessage("OnSqueezeObjectUp", gameObject, SendMessageOptions.DontRequireReceiver);
				if(squeezingObjectDown != null) squeezingObjectDown.SendMessage("OnSqueezeObjectDown", gameObject, SendMessageOptions.DontRequireReceiver);
			}
			oldXSqueeze = (int)xSqueeze;
			oldYSqueeze = (int)ySqueeze;
		}

		/// <summary>
		/// Looks up IVelocityPlatform only when the floor collider changes and caches the result.
		/// The platform then moves position while the body is grounded, before velocity is applied.
		/// </summary>
		void ComputePlatformSpeed() {
			if(squeezingObjectDown != oldSqueezingObjectDown) {
				if(squeezingObjectDown != null) {
					if(squeezingObjectDown.attachedRigidbody != null) {
						currentPlatform = squeezingObjectDown.attachedRigidbody.GetComponent<IVelocityPlatform>();
					} else {
						currentPlatform = null;
					}
				}
				else if(currentPlatform != null) {
					currentPlatform = null;
				}

				oldSqueezingObjectDown = squeezingObjectDown;
			}

			if(currentPlatform != null && isGrounded > 0) currentPlatform.ApplyPlatformMovement(ref position);
		}
		/// <summary>
		/// slopeCompensation comes from the previous floor pass and adds extra vertical travel on
		/// slopes.
		/// </summary>
		void UpdateBodyParams() {
			Vector2 newPos = velocity;
			newPos.y += slopeCompensation;
			position += newPos;
		} 
		/// <summary>
		/// Stretches the sweep capsule over this frame's travel. Example: a move of (3,4) makes
		/// height = 2·radius + 5 and rotates it about 53.13° about Z. The capsule is also shifted
		/// back from its rest position by the delta.
		/// </summary>
		void UpdateColliders() {
			if (sweepCollider == null)
				return;
			
			Vector2 delta = position - oldPosition;
			float angle = Mathf.Atan2(delta.y, delta.x);
			float magnitude = delta.magnitude;
			sweepCollider.height = sweepCollider.radius * 2 + magnitude;
			
			Transform colliderTransform = sweepCollider.transform;
			colliderTransform.rotation = Quaternion.Euler(0f, 0f, angle * Mathf.Rad2Deg);
			colliderTransform.localPosition = startColliderPos - (Vector3)delta;
		}

		/// <summary>
		/// If the point slopeHeight above the feet is inside a wall, the body goes back to
		/// oldPosition with zero velocity. onInsideWall fires only if it is still inside after
		/// that.
		/// </summary>
		void ProtectFromTunneling() {
			if(isInsideWall(position + Vector2.up * slopeHeight)) {
				velocity.x = 0;
				velocity.y = 0;
				position = oldPosition;
				if(onInsideWall != null) if(isInsideWall(position + Vector2.up * slopeHeight)) onInsideWall();
			}
			Vector2 bodyMovement = position - oldPosition;
			float length = bodyMovement.magnitude;
			// For moves longer than highSpeedCollisionMinVelocity, a sphere is cast from the old
			// position, backed up by up to 4 units. On a hit the body is placed radius + 0.5 off
			// the surface, the ray passes run again, and the jump hold ends.
			if(length > highSpeedCollisionMinVelocity) {
				Vector2 dir = length == 0 ? Vector2.zero : bodyMovement / length;
				Vector2 compensation = -dir * Mathf.Min(length, 4f);
				if(Physics.SphereCast(new Ray(oldPosition + (Vector2.up * slopeHeight) + compensation , dir), highSpeedCollisionRadius, out raycastHit, length, isJumpingOff > 0 ? jumpingOffLayer : collisionLayer)) {
					position = raycastHit.point + raycastHit.normal * (highSpeedCollisionRadius + 0.5f) - Vector3.up * slopeHeight;
					if(length < highSpeedCollisionMinVelocity) {
						if(Mathf.Abs(raycastHit.normal.y) > .3f) velocity.y = 0f;
						else velocity.x = 0f;
					} else {
						RaycastCollisionDetection();
					}
					jumped = maxJumpHeight + 1;
				}
			}
		}

		/// <summary>
		/// Reports a hit when the foreground mask check at the raised body position succeeds. It
		/// also reports one when a ray fired along +Z, starting 1000 units in front of pos and 2000
		/// units long, hits jumpingOffLayer.
		/// </summary>
		bool isInsideWall(Vector2 pos) {
			return LevelManager.Instance.Foreground.CheckMask(position + Vector2.up * slopeHeight, jumpingOffLayer) || Physics.Raycast((Vector3)pos + Vector3.back * 1000, Vector3.forward, 2000, jumpingOffLayer);
		}
		void CollideWithWalls()
		{
			// With defaults centerHeight is 4 + 2.5 = 6.5, so the side rays start 5.5 units above
			// the feet.
			float centerHeight = slopeHeight + ceilingHeight*0.5f;
			float minX = 0;
			float maxX = 0;
			float heightOffset = centerHeight-1;
			
			{
			// TO THE LEFT
			leftOrigin = position + Vector2.up * heightOffset;
			leftDirection = (position + Vector2.left * wallWidth + Vector2.up * heightOffset) - leftOrigin;
			float leftLength = leftDirection.magnitude;
			// The second ray, half as long from the foot origin, catches low walls the mid-height
			// ray misses. Only hits whose normal does not point down push the body out and stop
			// velocity into the wall.
			if(Physics.Raycast(leftOrigin, leftDirection, out raycastHit, leftLength, jumpingOffLayer) || Physics.Raycast(downOrigin, leftDirection, out raycastHit, leftLength * .5f, jumpingOffLayer)) {
					if(raycastHit.normal.y >= 0) {
					position.x = Mathf.Max(position.x, Mathf.Round(raycastHit.point.x + wallWidth));
					if(velocity.x < 0) velocity.x = 0;
					minX = raycastHit.point.x;
					squeezingObjectLeft = raycastHit.collider;
					}
				} else {
					minX = float.NegativeInfinity;
					squeezingObjectLeft = null;
				}
			}

			{
			// TO THE RIGHT
			rightOrigin = position + Vector2.up * heightOffset;
			rightDirection = (position + Vector2.right * wallWidth + Vector2.up * heightOffset) - rightOrigin;
			float rightLength = rightDirection.magnitude;
			if(Physics.Raycast(rightOrigin, rightDirection, out raycastHit, rightLength, jumpingOffLayer) || Physics.Raycast(downOrigin, rightDirection, out raycastHit, rightLength * .5f, jumpingOffLayer)) {
					if(raycastHit.normal.y >= 0) {
					if(squeezingObjectLeft != null) {
						// When a wall was also found on the left, the right clamp is averaged with
						// the current x instead of replacing it.
						position.x = Mathf.RoundToInt((position.x + Mathf.Min(position.x, Mathf.Round(raycastHit.point.x - wallWidth))) * .5f);
					} else {
						position.x = Mathf.Min(position.x, Mathf.Round(raycastHit.point.x - wallWidth));
					}
					if(velocity.x > 0) velocity.x = 0;
					maxX = raycastHit.point.x;
					squeezingObjectRight = raycastHit.collider;
					}
				} else {
					maxX = float.PositiveInfinity;
					squeezingObjectRight = null;
				}
			}
			// With walls on both sides the body is centred between them. Example: walls at x = 10
			// and 20 give x = 15 and xSqueeze = 10. With a side open, xSqueeze is infinite.
			if(squeezingObjectLeft != null && squeezingObjectRight != null) position.x = (maxX + minX) * .5f;
			xSqueeze = maxX - minX;
		}
		
		public bool IsCollidingWithWall()
		{
			return squeezingObjectLeft != null || squeezingObjectRight != null;
			
		}
		
		public bool IsCollidingWithCeiling()
		{
			return squeezingObjectUp != null;
		}
		/// <summary>
		/// Casts three rays down from slopeHeight above the feet: one at the centre and one
		/// feetRange to each side. The highest acceptable hit becomes the floor. Rays reach
		/// slopeHeight below the feet while grounded but stop at the feet when airborne, so a
		/// grounded body follows steps and slopes down.
		/// </summary>
		void CollideWithPlatforms()
		{
			if(isGrounded > 0) {
				isGrounded --;
			}
			Vector3 surfaceNormal = Vector3.zero;
			Vector3 collisionPoint = new Vector3(0, float.NegativeInfinity);
			int platformMask = (int)collisionLayer;
				
			float detectionRange = isGrounded > 0 ? slopeHeight : 0;
			bool isGroundedNow = false;
			Rigidbody groundBody = null;

			downOrigin = position + Vector2.up * slopeHeight;
			downLeftOrigin = downOrigin + Vector2.left * feetRange;
			downRightOrigin = downOrigin + Vector2.right * feetRange;
			downDirection = position + Vector2.down * detectionRange - downOrigin;
			downLeftDirection = position + Vector2.left * feetRange + Vector2.down * detectionRange - downLeftOrigin;
			downRightDirection = position + Vector2.right * feetRange + Vector2.down * detectionRange - downRightOrigin;
			downSqueezePoint = float.NegativeInfinity;

			bool slopeSlidesLeft = false;
			bool slopeSlidesRight = false;
			bool underLeftSlope = false;
			bool underRightSlope = false;
			float slopeThreshold = 0.4f;

			isOneWay = false;
			squeezingObjectDown = null;

			if(Physics.Raycast(downOrigin, downDirection, out raycastHit, downDirection.magnitude, platformMask)) {
				//CENTER
				isGroundedNow = true;
				collisionPoint = raycastHit.point;
				surfaceNormal = raycastHit.normal;
				// Bit test of the hit collider's layer against oneWayOnlyLayer.
				isOneWay = ((1 << raycastHit.collider.gameObject.layer) & oneWayOnlyLayer.value) != 0;

				// True when both normal components exceed 0.5, i.e. slopes between 30° and 60°.
				// Example: normal (0.6, 0.8) is about 36.9°. A right-facing slope skips the left
				// ray, and a left-facing one skips the right ray.
				slopeSlidesLeft = surfaceNormal.y > 0.5f && Mathf.Abs(surfaceNormal.x) > 0.5f;
				slopeSlidesRight = slopeSlidesLeft && surfaceNormal.x > 0;
				underLeftSlope = slopeSlidesLeft && surfaceNormal.x < 0;

				groundBody = raycastHit.collider.attachedRigidbody;
				squeezingObjectDown = raycastHit.collider;

				downSqueezePoint = collisionPoint.y;

				// After a centre hit, side rays need a near-flat normal (y > 0.9) to count.
				slopeThreshold = 0.9f;
			}

			//LEFT
			if(!slopeSlidesRight && Physics.Raycast(downLeftOrigin, downLeftDirection, out raycastHit, downLeftDirection.magnitude, platformMask)) {
				// Stays true only if the hits that came before were one-way too, or there were
				// none.
				isOneWay = (isOneWay || !isGroundedNow) && ((1 << raycastHit.collider.gameObject.layer) & oneWayOnlyLayer.value) != 0;
				var left = (Vector2)raycastHit.point;
				if(raycastHit.normal.y > slopeThreshold) {
					//FIX LEFT DETECTONS ON SLOPES
					if(raycastHit.normal.x > 0) {
						if(raycastHit.normal.y < 1 && !isGroundedNow) {
							// Lowers a side hit on an upward slope by detectionRange · |normal.x|.
							// Example: normal.y 0.8 and range 4 give 4 × 0.6 = 2.4.
							left.y -= detectionRange * Mathf.Sqrt(1 - raycastHit.normal.y * raycastHit.normal.y);
						}
					}
					if(left.y > collisionPoint.y || !isGroundedNow) {
						surfaceNormal = raycastHit.normal;
						collisionPoint = left;
						isGroundedNow = true;
						squeezingObjectDown = raycastHit.collider;
						downSqueezePoint = collisionPoint.y;
						if(raycastHit.collider.attachedRigidbody != null) groundBody = raycastHit.collider.attachedRigidbody;
					}
				}
			}
			
			//RIGHT
			if(!underLeftSlope && Physics.Raycast(downRightOrigin, downRightDirection, out raycastHit, downRightDirection.magnitude, platformMask)) {
				isOneWay = (isOneWay || !isGroundedNow) && ((1 << raycastHit.collider.gameObject.layer) & oneWayOnlyLayer.value) != 0;
				var right = (Vector2)raycastHit.point;
				if(raycastHit.normal.y > slopeThreshold) {
					//FIX RIGHT DETECTONS ON SLOPES
					if(raycastHit.normal.x < 0) {
						if(raycastHit.normal.y < 1 && !isGroundedNow) {
							right.y -= detectionRange * Mathf.Sqrt(1 - raycastHit.normal.y * raycastHit.normal.y);
						}
					}
					if(right.y > collisionPoint.y || !isGroundedNow) {
						surfaceNormal = raycastHit.normal;
						collisionPoint = right;
						isGroundedNow = true;
						squeezingObjectDown = raycastHit.collider;
						downSqueezePoint = collisionPoint.y;
						if(raycastHit.collider.attachedRigidbody != null) groundBody = raycastHit.collider.attachedRigidbody;
					}
				}
			}
			isSlopeUp = false;
			isSlopeDown = false;
			slopeCompensation = 0;
			// While dropping through a one-way platform the body is not snapped. Once at or below
			// the surface it keeps the grounded count, gets unitJumpOffVelocity downward, and uses
			// up one frame of the countdown.
			if (isOneWay && isJumpingOff > 0)
			{
				if(position.y <= collisionPoint.y) {
					isGrounded = maxGroundedFrames;
					velocity.y = unitJumpOffVelocity;
					isJumpingOff --;
				}
				return;
			} 
			else if(isJumpingOff > 0) isJumpingOff --;
			// Surfaces with |normal.x| ≥ 0.8 are never treated as floor.
			if(isGroundedNow && Mathf.Abs(surfaceNormal.x) < 0.8f) {
				Vector2 relativeVelocity = Vector2.zero;
				Vector2 movementChange = velocity;
				
				if(groundBody != null) {
					// A rigidbody's velocity times the fixed step gives its per-step motion.
					// Subtracting it makes the dot test use motion relative to a moving platform.
					relativeVelocity =  (Vector2)(groundBody.velocity * Time.fixedDeltaTime);
				}
				
				movementChange -= relativeVelocity;
				var dotAngle = Vector3.Dot(movementChange.normalized, surfaceNormal);
				// Lands only when already grounded or moving into the surface.
				if(isGrounded > 0 || dotAngle < 0) {
					collisionPoint.y = Mathf.Round(collisionPoint.y);
					// Snaps onto the surface when magnetizing while grounded, not dashing and not
					// swimming. Otherwise the body is only pushed up out of the surface.
					position.y = magnetizeToSlopes && !dashing && isSwimming == 0 && isGrounded > 0? collisionPoint.y : Mathf.Max(position.y, collisionPoint.y);
					// ON SLOPE
					isSlopeUp = slopeSlidesLeft && dotAngle < 0;
					isSlopeDown = slopeSlidesLeft && dotAngle > 0;
					// On a downhill slope the body is lowered by its horizontal speed so it stays
					// attached.
					if(isSlopeDown && isSwimming == 0) position.y -= Mathf.Abs(velocity.x);

					// Example: velocity.x 1 on a normal with x = -0.6 gives 0.6 × 0.7071 ≈ 0.42
					// extra rise, applied in the next UpdateBodyParams.
					slopeCompensation = -velocity.x * surfaceNormal.x * invSqr;
					
					// Sends OnGround only on the first frame of landing, while isGrounded was
					// still 0.
					if(emitOnGround && isGrounded == 0) this.SendMessage("OnGround");

					if(magnetizeToSlopes && isSwimming == 0) velocity.y = 0;
					else velocity.y = Mathf.Max(velocity.y, 0f);

					isGrounded = maxGroundedFrames;
					jumped = 0;
				}
			}
		}
		/// <summary>
		/// Casts ceilingHeight upward from the same raised origin. On a hit the body is held
		/// 2·wallWidth below the hit, and velocity into the surface is removed. Grounded bodies
		/// moving against a sloped ceiling are bounced back at unit speed.
		/// </summary>
		void CollideWithCeiling()
		{
			
			upOrigin = position + Vector2.up * slopeHeight;
			upDirection = position + Vector2.up * slopeHeight + Vector2.up * ceilingHeight - upOrigin;
			upSqueezePoint = float.PositiveInfinity;

			if(Physics.Raycast(upOrigin, upDirection.normalized, out raycastHit, upDirection.magnitude, jumpingOffLayer)) {
				position.y = Mathf.Min(position.y, Mathf.Round(raycastHit.point.y - wallWidth * 2));
				upSqueezePoint = raycastHit.point.y;
				if(Vector2.Dot(raycastHit.normal, velocity) < 0) ZeroVelocity(raycastHit.normal);
				if(squeezingObjectDown != null) {
					if((velocity.x > 0 && raycastHit.normal.x < 0) || (velocity.x < 0 && raycastHit.normal.x > 0)) {
						velocity.x = -Mathf.Sign(velocity.x);
					}
				} 
				jumped = maxJumpHeight + 1;
				squeezingObjectUp = raycastHit.collider;
			} else {
				upSqueezePoint = float.PositiveInfinity;
				squeezingObjectUp = null;
			}
		}

		/// <summary>
		/// Removes the velocity part along the normal. Example: normal (0,-1) and velocity (1,2)
		/// give a dot of -2 and a result of (1,0).
		/// </summary>
		void ZeroVelocity(Vector2 normal) {
			velocity -= (Vector2.Dot(normal, velocity) * normal) ;
		}


		/// <summary>
		/// Each held Jump call sets isJumping, which turns off gravity for exactly the next frame.
		/// </summary>
		void ProcessJumping() {
			if(isJumping) {
				gravityFactor = 0f;
				isJumping = false;
			} else {
				gravityFactor = gravity;
			}
		}
		public void SetRunning(bool running) {
			speedMultiplier = (running ? runMultiplier : 1);
		}
		/// <summary>
		/// The cap depends on state: ground speed reduced on slopes, liquid speed with input ×3, or
		/// air speed. speedMultiplier scales both the cap and the input. Example: running on the
		/// ground gives a cap of 1.2 × 1.5 = 1.8, so amount 0.2 at x velocity 1.7 gives 1.8. Input
		/// never slows speed that is already past the cap.
		/// </summary>
		public void Move(float amount) {
			float slowdown = (isSlopeUp ? slopeSlowDown : 1) * (isSlopeDown ? slopeDownSlowDown : 1);
			float maxSpeed = 0f;

			if(isGrounded > 0 && isSwimming == 0)  maxSpeed = maxHorizontalSpeed * slowdown;
			else if(isSwimming > 0) {
				amount *= liquidMultiplier;
				maxSpeed = maxLiquidHorizontalSpeed;
			}
			else maxSpeed = maxAirHorizontalSpeed;
			
			maxSpeed *= speedMultiplier;
			
			currentFriction = lowFriction;
			if(amount > 0 && velocity.x < maxSpeed) {
				velocity.x = Mathf.Min(maxSpeed, velocity.x + amount * speedMultiplier);
				currentFriction = friction;
			}
			if(amount < 0 && velocity.x > -maxSpeed) {
				velocity.x = Mathf.Max(-maxSpeed, velocity.x + amount * speedMultiplier);
				currentFriction = friction;
			}

		}

		public void StopMoving() {
			currentFriction = friction;
		}

		/// <summary>
		/// A zero kick is ignored. An upward part above liftoffSpeed clears grounding, so the next
		/// floor pass neither reaches down nor snaps the body back.
		/// </summary>
		public void Kick(Vector2 amount) {
			if(amount.x == 0 && amount.y == 0) return;
			velocity += amount;
			if(amount.y > liftoffSpeed) isGrounded = 0;
		}
		/// <summary>
		/// Swimming sets vertical speed on every call: 0.8 of the jump force at the surface and 0.5
		/// when submerged. On land the first call needs ground and a released button. Later calls
		/// while airborne keep gravity off until jumped passes maxJumpHeight, so holding longer
		/// jumps higher.
		/// </summary>
		public void Jump() {
			if(isSwimming > 0) {
				if(!IsSubmergedInLiquid) velocity.y = unitJumpForce * .8f;
				else velocity.y = unitJumpForce * .5f;
				
				isJumpHold = true;
				return;
			}
			if(jumped > maxJumpHeight) return;
			isJumpingOff = 0;
			if(jumped == 0 && (isGrounded > 0 || isSwimming > 0) && !isJumpHold) {
				velocity.y = unitJumpForce;
				isGrounded = 0;
				isJumpHold = true;
				jumped = 1;
              	if(jumpSound!= null) {
					// Plays the jump through the step sound source by swapping its asset.
					stepSound.Asset = jumpSound;
                  	stepSound.PlayOneShot(position);
				}
			} else if(jumped > 0 && isGrounded == 0) {
				jumped++;
				isJumping = true;
			}
		}
		public void JumpRelease() {
			// Cuts vertical speed more the earlier the button is released. Example: jumped 3 of 15
			// gives a factor of 0.7 + 0.2 × 0.3 = 0.76; a full hold gives 1.
			if(jumped > 0) velocity.y *= 0.7f + Mathf.Min(1f, (float)jumped / (float)maxJumpHeight) * 0.3f;
			isJumpHold = false;
			jumped = 0;
			
		}
		public void JumpOff() {
			// Drop-through starts only on a one-way platform and only if no drop is already
			// running. Either way, the body gets at least jumpOffUnitSpeed downward, or half the
			// jump force downward while swimming.
			if(isOneWay && isJumpingOff == 0) {
				isJumpingOff = jumpingOffTime;
			}
			if(isSwimming > 0) velocity.y = -unitJumpForce * .5f;
			else if(velocity.y > -jumpOffUnitSpeed) velocity.y = -jumpOffUnitSpeed;
		}
		public void JumpOffRelease() {
			if(isJumpingOff > 0) {
				isJumpingOff = 0;
			}
		}

		void LateUpdate() {
			// Only the transform is rounded; the position field keeps its fractions, and the next
			// Update writes the transform from it again.
			transform.position = new Vector3(Mathf.Round(transform.position.x), Mathf.Round(transform.position.y), transform.position.z);
		}
	}
}
