/*
 * Sliding door or moving platform driven by circuit signals: state ON sends it toward onPos and
 * OFF toward offPos. Those endpoints come either from Direction and OpenDistance or from a cyclic
 * list of stops added with SetNextStop. Update eases currentPos toward the target, plays movement
 * sounds and handles arrival; FixedUpdate pushes currentPos into the rigidbody; LateUpdate records
 * the resulting position so riders can follow through the IVelocityPlatform methods. Start builds
 * a quad mesh and box colliders sized from Width and Height. Child colliders report crushes
 * through SqueezeObject, and a killer trigger, live only while the door moves fast, reports kills
 * through KillObject.
 */
using System;
using System.Collections.Generic;
using Butcher.Core;
using UnityEngine;
using Butcher.Game.Actors;
using Butcher.CameraUtils;
using Butcher.Game.Level;
using Butcher.Game.Particles;
using UnityShared;
using UnityShared.Common;
using UnityShared.Sound;

namespace Butcher.Game.Objects
{
	/// <summary>
	///     Behaviour of door object
	/// </summary>
	public class Door : CircuitElement, IVelocityPlatform
	{
		[Spawner(0)] public int SpriteVariant = 0;
		[Spawner(DoorDirection.UP)] public DoorDirection Direction = DoorDirection.UP;

		[Spawner(8)] public float Width = 8;
		[Spawner(24)] public float Height = 24;
		[Spawner(24)] public float OpenDistance = 24;
		[Spawner(1)] public float OpeningSpeed = 1;
		/// <summary>
		/// A negative value means reuse OpeningSpeed; Start makes that substitution.
		/// </summary>
		[Spawner(-1f)] public float ClosingSpeed = -1;
		[Spawner(9)] public float CrushingAmount = 9;

		[Spawner(CircuitSignal.OFF)] public CircuitSignal InitState = CircuitSignal.OFF;

		[Spawner(false)] public bool
			auto = false,
			isSilent = false;

		/// <summary>
		/// Index into stops of the stop being approached, or -1 before any stop exists.
		/// </summary>
		private int currentStop = -1;
		private UnityEngine.Vector2 currentPos = UnityEngine.Vector2.zero;
		[Spawner(0.04f)] private float Acceleration = 0.04f;

		[SerializeField] Sprite[] spriteVariants;
		[SerializeField] private DoorKillerCollider killerCollider;
		private Rigidbody rigidbody;

		private Mesh doorMesh;
		private BoxCollider[] doorColliders;
		private PaintableObject paintableObject;

		private Vector2 onPos;
		private Vector2 offPos;
		/// <summary>
		/// True once the door rests on its target; used to fire arrival effects once and to let
		/// auto doors restart.
		/// </summary>
		private bool isStopped = true;

		private Vector2 oldPosition;
		private Vector2 normal = Vector2.zero;
		private float speedX;
		private float speedY;
		private bool visible = false;
		private bool isOpeningPlaying = false;
		/// <summary>
		/// Update frames left during which movement is frozen after crushing something.
		/// </summary>
		private int hurtStopTime = 0;
		[SerializeField] private FMODAudioSource openSound;
		[SerializeField] private FMODAudioSource shutSound;
		[SerializeField] private FMODAudioSource openingSound;

		private List<UnityEngine.Vector2> stops = new List<UnityEngine.Vector2>();
		private UnityEngine.Vector2 targetPos = UnityEngine.Vector2.zero;
		private ParticleSystemData smokeParticles;

		/// <summary>
		///     Sets next door stop and starts if there are no previously-set ones
		/// </summary>
		/// <param name="position">Next stop position</param>
		public void SetNextStop(UnityEngine.Vector2 position)
		{
			// Only the first stop sets endpoints immediately: offPos becomes the current position,
			// onPos the stop, and state is forced OFF. Later stops wait their turn in Update.
			stops.Add(position);
			if (stops.Count == 1)
			{
				ComputeNextStop(stops[0]);
				currentStop = 0;
			}
		}

		/// <summary>
		///     Clears every set stop
		/// </summary>
		public void ClearAllStops()
		{
			// currentStop is left unchanged; with the list empty, ComputeEndpoints uses Direction
			// again the next time it runs.
			stops.Clear();
		}

		/// <summary>
		/// Sets door state to ON. Use it for advanced controls.
		/// </summary>
		public void Open()
		{
			isStopped = true;
			state = CircuitSignal.ON;
		}

		/// <summary>
		/// Sets door state to OFF. Use it for advanced controls.
		/// </summary>
		public void Close()
		{
			isStopped = false;
			state = CircuitSignal.OFF;
		}

		void Start()
		{
			smokeParticles = SharedParticleSystem.GetParticleSystem("Smoke");
			
			rigidbody = GetComponent<Rigidbody>();

			// generating mesh
			doorMesh = new Mesh();
			doorColliders = GetComponentsInChildren<BoxCollider>();
			paintableObject = GetComponentInChildren<PaintableObject>();
			GetComponent<MeshFilter>().mesh = doorMesh;

			if (killerCollider != null) killerCollider.gameObject.SetActive(false);

			if (SpriteVariant >= 0 && SpriteVariant < spriteVariants.Length)
			{
				paintableObject.OriginalSprite = spriteVariants[SpriteVariant];
			}
			else
				paintableObject.OriginalSprite = spriteVariants[0];

			if (ClosingSpeed < 0)
				ClosingSpeed = OpeningSpeed;

			UpdateMesh();
			// Setting state before UpdateAfterMove makes the door start at its initial open or
			// closed position instead of sliding there.
			state = InitState;
			UpdateAfterMove();
		}

		private void UpdateAfterMove()
		{
			ComputeEndpoints();
			ComputeTargetPos();
			// Putting currentPos directly on the target means no movement or sound on the first
			// frame.
			currentPos = targetPos;
			oldPosition = transform.position;

			UpdatePos();
		}

		private void UpdateMesh()
		{
			UnityEngine.Vector3[] points = new UnityEngine.Vector3[4];
			UnityEngine.Vector2[] uvs = new UnityEngine.Vector2[4];
			UnityEngine.Vector3[] normals = new UnityEngine.Vector3[4];
			UnityEngine.Vector4[] tangents = new UnityEngine.Vector4[4];

			paintableObject.maxWidth = (int) Width;
			paintableObject.maxHeight = (int) Height;
			paintableObject.Invalidate();

			for (int j = 0; j < 2; ++j)
				for (int k = 0; k < 2; ++k)
				{
					// Vertex order is 0 bottom-left, 1 bottom-right, 2 top-left, 3 top-right,
					// centred on the origin; at the default 8×24 size, x spans -4..4 and y spans
					// -12..12.
					int idx = k + j*2;
					points[idx] = new Vector3(Width*k - Width/2, Height*j - Height/2, 0);
					uvs[idx] = new Vector2(k, j);
					normals[idx] = Vector3.back;
					tangents[idx] = new Vector4(1, 0, 0, 1);
				}
			// Only the top two vertices are raised by the paintable margin, so the drawn quad is
			// taller than the colliders sized below.
			points[2].y += paintableObject.topPaintableMargin;
			points[3].y += paintableObject.topPaintableMargin;

			// Two triangles, 0-2-3 and 0-3-1, cover the quad.
			int[] idxs = new int[6] {0, 2, 3, 0, 3, 1};
			doorMesh.vertices = points;
			doorMesh.uv = uvs;
			doorMesh.tangents = tangents;
			doorMesh.normals = normals;
			doorMesh.SetIndices(idxs, MeshTopology.Triangles, 0);
			doorMesh.RecalculateBounds();

			for (int i = 0; i < doorColliders.Length; ++i)
			{
				var col = doorColliders[i];
				col.center = new Vector3(0, 0, 0);
				col.size = new Vector3(Width, Height, 64);
				col.transform.localPosition = Vector3.zero;
			}

			if (killerCollider != null)
				killerCollider.gameObject.SetActive(false);
		}

		void OnBecameVisible()
		{
			visible = true;
		}

		void OnBecameInvisible()
		{
			visible = false;
		}

		void Update()
		{
			// An auto door that has come to rest with stops switches itself ON. ComputeNextStop
			// leaves it OFF at its current spot, so this is what sends it on to the next stop.
			if (isStopped && auto && stops.Count > 0)
			{
				isStopped = false;
				state = CircuitSignal.ON;
			}

			ComputeTargetPos();

			bool moveX = Math.Abs(currentPos.x - targetPos.x) > 0.1f;
			bool moveY = Math.Abs(currentPos.y - targetPos.y) > 0.1f;
			speedX = 0;
			speedY = 0;
			Vector2 direction = Vector2.zero;
			float speedMultiplier = 0;
			float ospd = state == CircuitSignal.ON ? OpeningSpeed : ClosingSpeed;

			if (moveX || moveY)
			{
				direction = targetPos - currentPos;
				float directedDistance = direction.magnitude;
				normal = direction.normalized;
				// The multiplier depends on the remaining distance within the full OpenDistance
				// range and on Acceleration scaled by the current speed.
				speedMultiplier = MathExt.EaseMovement(directedDistance, 0, OpenDistance, Acceleration/ospd);
				isStopped = false;
			}
			else
			{
				if (!isStopped)
				{
					// On the first frame after arriving, the next stop is chosen cyclically: with
					// 3 stops, index 2 wraps to 0.
					if (stops.Count > 0)
					{
						currentStop++;
						if (currentStop >= stops.Count)
							currentStop = 0;

						UnityEngine.Vector2 newstop = stops[currentStop];
						ComputeNextStop(newstop);
					}
					// On arrival, doors faster than 2 shake the camera if on screen and puff 10
					// smoke clouds at their leading edge.
					if (ospd > 2)
					{
						if (visible)
							SideScroller.Instance.Shake(3f);
						for (int i = 0; i < 10; ++i)
						{
							SharedParticleSystem.Emit(smokeParticles, 1,
								GetSmokePosition(normal) + UnityEngine.Random.insideUnitCircle*4,
								UnityEngine.Random.insideUnitCircle*3, 1, UnityEngine.Random.Range(1f, 2f));
						}
					}
				}
				currentPos.x = targetPos.x;
				currentPos.y = targetPos.y;
				isStopped = true;
			}

			if (killerCollider != null)
				killerCollider.gameObject.SetActive(ospd*speedMultiplier > 2);

			if (moveX)
			{
				// During a crush pause the position does not advance, but the overshoot clamp
				// below still applies.
				if (hurtStopTime == 0)
				{
					speedX = ospd*speedMultiplier*normal.x;
					currentPos.x += speedX;
				}
				// A positive product means the target was passed on this axis: moving right
				// (normal.x 1) toward x 10 and reaching 10.3 gives 0.3, so x snaps back to 10.
				if (normal.x*(currentPos.x - targetPos.x) > 0)
				{
					currentPos.x = targetPos.x;
				}
			}
			if (moveY)
			{
				if (hurtStopTime == 0)
				{
					speedY = ospd*speedMultiplier*normal.y;
					currentPos.y += speedY;
				}
				if (normal.y*(currentPos.y - targetPos.y) > 0)
				{
					currentPos.y = targetPos.y;
				}
			}

			if (hurtStopTime > 0)
				--hurtStopTime;

			// isOpeningPlaying makes the start sounds fire once per movement and the shut sound
			// once per stop; silent doors still toggle the flag.
			if (moveX || moveY)
			{
				if (!isOpeningPlaying && !isSilent)
				{
					if (openSound != null)
						openSound.PlayOneShot(transform.position);
					if (openingSound != null)
						openingSound.Play();
					isOpeningPlaying = true;
				}
			}
			else if (isOpeningPlaying == true)
			{
				if (!isSilent)
				{
					if (shutSound != null)
					{
						shutSound.PlayOneShot(transform.position);
					}
					if (openingSound != null)
						openingSound.Stop();
				}
				isOpeningPlaying = false;
			}
		}

		Vector2 GetSmokePosition(Vector2 direction)
		{
			// Projecting a far point along the direction onto the first collider's bounds gives
			// the edge facing that direction.
			return doorColliders[0].ClosestPointOnBounds(transform.position + (Vector3) direction*100000);
		}

		void ComputeNextStop(Vector2 stop)
		{
			offPos = transform.position;
			onPos = stop;
			// Starting OFF keeps the door at offPos, its current spot, until something switches it
			// ON.
			state = CircuitSignal.OFF;
			ComputeTargetPos();
		}

		void FixedUpdate()
		{
			UpdatePos();
		}

		public void SqueezeObject(GameObject obj, Vector2 hurtingDirection)
		{
			// A crush counts only while moving and when the reported direction points along the
			// motion. A door moving down (normal 0,-1) that gets OnSqueezeObjectUp, passing
			// Vector2.down, gives a dot of 1 and crushes.
			if (isStopped || Vector2.Dot(normal, hurtingDirection) <= 0)
				return;

			// Freezes movement for the next four Update frames.
			hurtStopTime = 4;
			var pActor = obj.GetComponent<PlatformerActor>();
			if (pActor != null)
			{
				HurtActor(pActor, CrushingAmount);
			}
		}

		public void KillObject(Collider collider)
		{
			if (collider.attachedRigidbody == null) return;

			var pActor = collider.attachedRigidbody.GetComponent<PlatformerActor>();
			if (pActor != null)
			{
				Vector3 cl = doorColliders[0].ClosestPointOnBounds(pActor.SightPosition3);
				// Kills only when the actor's sight point is within 2.5 units of the first
				// collider's bounds.
				if ((pActor.SightPosition3 - cl).magnitude < 2.5f && pActor != null)
				{
					KillActor(pActor);
				}
			}
		}

		void HurtActor(PlatformerActor actor, float hurt)
		{
			// Signs of remaining travel give the motion direction per axis; the actor is hurt
			// toward the opposite side.
			float vx = Math.Sign(targetPos.x - currentPos.x),
				vy = Math.Sign(targetPos.y - currentPos.y);

			Vector2 centerPos = actor.CenterPosition;
			actor.HurtMessage(hurt, centerPos, new Vector2(-vx, -vy));
			if (actor.IsDead)
			{
				if (!actor.IsPlayer)
				{
					UnityShared.Steam.SteamWrapper.GrowStat("total_crushed", 1);
				}
				// Blood lands on the door's leading face at the actor's position. Moving down (vx
				// 0, vy -1) gives x = actor centre x and y = door y minus Height/2.
				paintableObject.PaintBlood(new Vector2(
					(transform.position.x + Width*0.5f*vx)*Math.Abs(vx) + centerPos.x*Math.Abs(vy),
					(transform.position.y + Height*0.5f*vy)*Math.Abs(vy) + centerPos.y*Math.Abs(vx)));
			}
		}

		void KillActor(PlatformerActor actor)
		{
			float vx = Math.Sign(targetPos.x - currentPos.x),
				vy = Math.Sign(targetPos.y - currentPos.y);
			Vector2 centerPos = actor.CenterPosition;

			actor.corpseProbability = 0;
			actor.KillMessage(new Vector2(-vx, -vy));
			if (actor.IsDead)
			{
				paintableObject.PaintBlood(new Vector2(
					(transform.position.x + Width*0.5f*vx)*Math.Abs(vx) + centerPos.x*Math.Abs(vy),
					(transform.position.y + Height*0.5f*vy)*Math.Abs(vy) + centerPos.y*Math.Abs(vx)));
			}
		}

		void ComputeEndpoints()
		{
			// Explicit stops take priority; while any exist, endpoints come only from
			// ComputeNextStop.
			if (stops.Count > 0) return;

			var dir = Direction;
			offPos = transform.position;
			onPos = transform.position;

			// Direction is a flag set, so combined flags move diagonally: UP|RIGHT with distance
			// 24 puts onPos 24 up and 24 right.
			if ((dir & DoorDirection.UP) > 0) onPos.y += OpenDistance;
			if ((dir & DoorDirection.DOWN) > 0) onPos.y += -OpenDistance;
			if ((dir & DoorDirection.LEFT) > 0) onPos.x += -OpenDistance;
			if ((dir & DoorDirection.RIGHT) > 0) onPos.x += OpenDistance;
		}

		void ComputeTargetPos()
		{
			if (state == CircuitSignal.ON)
				targetPos = onPos;
			else
				targetPos = offPos;

			// OpenDistance is overwritten with the actual span, so the diagonal example becomes
			// about 33.9, and later ComputeEndpoints calls use that value.
			OpenDistance = (onPos - offPos).magnitude;
		}

		void UpdatePos()
		{
			// The transform is reset to the position recorded in the last LateUpdate before the
			// rigidbody move toward currentPos is requested.
			transform.position = oldPosition;
			rigidbody.MovePosition(new Vector3(currentPos.x, currentPos.y, transform.position.z));
		}

		void LateUpdate()
		{
			// Recorded after all Updates, so ApplyPlatformMovement and UpdatePos compare against
			// the position at frame end.
			this.oldPosition = transform.position;
		}

		protected override void ProcessSignal(CircuitSignal signal)
		{
			state = signal;
			// The door takes the signal as its own state and also passes it on through
			// BroadcastSignal.
			BroadcastSignal(signal);
		}

		public void GetPlatformExactSpeed(ref UnityEngine.Vector2 speed)
		{
			// Reports the displacement applied in the latest Update, which is zero while stopped
			// or paused.
			speed.x = speedX;
			speed.y = speedY;
		}

		public void ApplyPlatformMovement(ref UnityEngine.Vector2 pos)
		{
			// Riders move by the difference of rounded positions, so they shift in whole units:
			// old x 10.4 and new x 11.6 give 12 - 10 = 2.
			pos.x += Mathf.Round(transform.position.x) - Mathf.Round(oldPosition.x);
			pos.y += Mathf.Round(transform.position.y) - Mathf.Round(oldPosition.y);
		}
	}
}
