/*
 * Shared helpers for AI controllers. A repeating sensing coroutine picks the nearest visible
 * hostile actor and reports gains and losses through callbacks. Per-call steering methods write
 * move and jump flags into a MovementController.Feed. Sensing runs every 0.1 s after an initial
 * delay. A new victim is reported at once, while a loss goes through LosingVictim, which may wait
 * one second before clearing currentVictim. Walking and floating share a counter that alternates a
 * random walking phase with a random standing phase.
 */
using System;
using UnityEngine;
using System.Collections;
using Butcher.Game.Actors;
using Butcher.Game.Level;
using Butcher.Game.Components;
using Butcher.CameraUtils;

namespace Butcher.Game.AI {
	public class AIUtils : MonoBehaviour {
		
		/// <summary>
		/// When false, actors whose IsCorpse is true are never chosen as victims.
		/// </summary>
		[SerializeField]private bool canAttackCorpses;
		[HideInInspector]public PlatformerActor currentVictim;
		private LayerMask levelObstacle = GameManager.levelObstacleMask;
		/// <summary>
		/// Bounds for the length of the walking phase, counted in steering calls; the integer
		/// Random.Range excludes the upper bound, so 240..319 by default.
		/// </summary>
		[SerializeField]private int walkingTime = 240;
		[SerializeField]private int walkingTimeRandom = 320;
		/// <summary>
		/// Bounds for the length of the standing phase, counted in steering calls.
		/// </summary>
		[SerializeField]private int standTime = 10;
		[SerializeField]private int standTimeRandom = 15;
		[SerializeField]private bool turboJumping = true;
		/// <summary>
		/// Per-axis limits that reject candidates inside the sensing sphere but too far sideways or
		/// vertically from the sight position.
		/// </summary>
		[SerializeField]private float limitX = 160;
		[SerializeField]private float limitY = 80;
		[SerializeField]private int positionOffset = 11;
		[SerializeField]private bool setAttackIconAutomatically = true;
		[SerializeField]private bool setStaggerIconAutomatically = true;
		/// <summary>
		/// Uses three parallel sight rays instead of one, so a victim is seen past thin obstacles.
		/// </summary>
		[SerializeField]private bool enhancedDetection;
		
		private const float sensingRange = 240;
		
		/// <summary>
		/// Loaded once from Resources and shared by every AIUtils instance.
		/// </summary>
		private static AIIcons iconsPrefab;

		private Fear fear;
		private PlatformerActor ownActor;
		/// <summary>
		/// Positive while walking; from 0 down to -walkingLimit the actor stands, then a new cycle
		/// is drawn.
		/// </summary>
		private int walkingProcess;
		private int walkingLimit;
		private float losingVictimTime = 1;
		private WaitForSeconds waitForVictimLost;

		public static WaitForSeconds sensingInterval = new WaitForSeconds(0.1f);
		private Coroutine sensingVictim;
		private Coroutine losingVictim;
		
		private AIIcons icons;
		public AIIcons Icons { get { return icons; } }
		
		/// <summary>
		/// Time before which UpdateDirection ignores requests; starts at negative infinity so the
		/// first request always applies.
		/// </summary>
		private float directionChangeLockTime = float.NegativeInfinity;
		public bool canDelayLosing = true;
		
		void Awake() {
			if (iconsPrefab == null) {
				iconsPrefab = Resources.Load<AIIcons>("Prefabs/AIIcons");
			}
			fear = GetComponent<Fear>();
			ownActor = GetComponent<PlatformerActor>();
			walkingProcess = UnityEngine.Random.Range(walkingTime, walkingTimeRandom);
			walkingLimit = UnityEngine.Random.Range(standTime, standTimeRandom);
			waitForVictimLost = new WaitForSeconds(losingVictimTime);
		}
		
		void Start() {
			CreateIcons();
		}
		
		void CreateIcons() {
			// The offset is set before parenting with worldPositionStays false, so it ends up as
			// the local offset (0, positionOffset) that AIIcons.Start records.
			icons = Instantiate(iconsPrefab);
			icons.transform.localPosition = new Vector3(0, positionOffset);
			icons.transform.SetParent(transform, false);
		}
		
		public void SenseVictim(Action<PlatformerActor> onSenseNewVictim, Action onLoseVictim, float initDelay) {
			// Cancelling first ensures only one sensing loop runs per instance.
			StopSensingVictim();
			sensingVictim = StartCoroutine(SenseVictimCoroutine(onSenseNewVictim, onLoseVictim, initDelay));
		}
		
		public void StopSensingVictim() {
			if (sensingVictim != null) {
				StopCoroutine(sensingVictim);
			}
			sensingVictim = null;
		}
		
		IEnumerator SenseVictimCoroutine(Action<PlatformerActor> onSenseNewVictim, Action onLoseVictim, float initDelay) {
			yield return new WaitForSeconds(initDelay);
			while (true) {
				// While the actor is disabled the loop polls every frame without sensing or
				// changing the victim.
				if (!ownActor.enabled) {
					yield return null;
					continue;
				}
				// CheckSphere is a cheap pre-test; when nothing hostile is in range at all, an
				// existing victim starts being lost.
				if (Physics.CheckSphere(ownActor.SightPosition, sensingRange, ownActor.hostileLayer)) {
					var colliders = Physics.OverlapSphere(ownActor.SightPosition, sensingRange, ownActor.hostileLayer);
					var sightPos = ownActor.SightPosition3;
					if (colliders.Length > 0) {
						float nearestDist = float.PositiveInfinity;
						PlatformerActor selected = null;
						for (int i = 0; i < colliders.Length; i++) {
							var c = colliders[i];
							var pos = c.bounds.center;
							// Box check on the collider center, done before the more expensive
							// distance and visibility tests.
							if (Mathf.Abs(sightPos.x - pos.x) > limitX || Mathf.Abs(sightPos.y - pos.y) > limitY) {
								continue;
							}
							// Squared distances are compared, since only the ordering matters.
							float dist = (sightPos - pos).sqrMagnitude;
							if (dist < nearestDist) {
								var pa = c.attachedRigidbody.GetComponent<PlatformerActor>();
								// A candidate must be another actor that is not hiding. It must be
								// alive unless corpses are allowed. Its Hostility bits must
								// overlap hostilityRelation: for example, Hostility 2 with
								// relation 6 gives 2 & 6 = 2, which passes.
								if (pa != ownActor && !pa.isHiding) {
									if (!pa.IsCorpse || canAttackCorpses) {
										if (((int)pa.Hostility & ownActor.hostilityRelation) > 0) {
											float realDist = (pa.SightPosition3 - sightPos).magnitude;
											RaycastHit hit;
											if (IsVictimVisible(sightPos, out hit, pa, realDist)) {
												nearestDist = dist;
												selected = pa;
											}
										}
									}
								}
							}
						}
						// Nothing happens when the choice is unchanged. A new victim cancels a
						// pending loss, and no valid candidate starts one loss only.
						if (currentVictim != selected) {
							if (selected != null) {
								if (losingVictim != null) {
									StopCoroutine(losingVictim);
									losingVictim = null;
								}
								if (setAttackIconAutomatically) {
									icons.SetAttack();
								}
								currentVictim = selected;
								onSenseNewVictim(selected);
							} else if (losingVictim == null) {
								losingVictim = StartCoroutine(LosingVictim(onLoseVictim));
							}
						}
					}
				} else if (currentVictim != null && losingVictim == null) {
					losingVictim = StartCoroutine(LosingVictim(onLoseVictim));
				}
				yield return sensingInterval;
			}
		}
		
		/// <summary>
		/// With enhancedDetection, a center ray and two rays offset 4 units to either side are
		/// cast, and the victim counts as visible if any of them reaches it unobstructed.
		/// </summary>
		private bool IsVictimVisible(Vector3 sightPos, out RaycastHit hit, PlatformerActor pa, float realDist) {
			if (enhancedDetection) {
				Vector2 origin = sightPos;
				Vector2 direction = (pa.SightPosition3 - sightPos).normalized;
				Vector2 perpendicular = new Vector2(-direction.y, direction.x);
				if (!Physics.Raycast(new Ray(origin, direction), out hit, realDist, levelObstacle) ||
					!Physics.Raycast(new Ray(origin+perpendicular*4, direction), out hit, realDist, levelObstacle) ||
					!Physics.Raycast(new Ray(origin-perpendicular*4, direction), out hit, realDist, levelObstacle)) {
					return true;
				}
				return false;
			}
			return !Physics.Raycast(new Ray(sightPos, pa.SightPosition3 - sightPos), out hit, realDist, levelObstacle);
		}
		
		/// <summary>
		/// losingVictim is cleared at the end so a later loss can start a new timer.
		/// </summary>
		IEnumerator LosingVictim(Action onLoseVictim) {
			if (canDelayLosing) {
				yield return waitForVictimLost;
			}
			currentVictim = null;
			onLoseVictim();
			losingVictim = null;
		}
		
		/// <summary>
		/// During the walking phase it moves horizontally toward the target, unless within
		/// minDistance + 1. Fear blocks the move on a dangerous edge. Example: minDistance 0, own x
		/// 100 and target x 98 give dx 2 &gt; 1, so the actor moves left.
		/// </summary>
		public void WalkToTarget(MovementController.Feed feed, Vector2 targetPosition, float minDistance) {
			// Returning here skips the counter too, so the walk and stand cycle pauses while
			// swimming.
			if (ownActor.platformer.isSwimming > 0) {
				return;
			}
			if (walkingProcess > 0) {
				float dx = transform.position.x - targetPosition.x;
				if (dx > minDistance + 1) {
					feed.moveLeft = fear == null ? true : !fear.isOnDangerousEdge;
					feed.moveRight = false;
				} else if (dx < -minDistance - 1) {
					feed.moveLeft = false;
					feed.moveRight = fear == null ? true : !fear.isOnDangerousEdge;
				}
			}
			walkingProcess--;
			// Example: walkingProcess 250 and walkingLimit 12 walk for 250 calls and stand for 13
			// (values 0 to -12), then draw a new cycle.
			if (walkingProcess < -walkingLimit) {
				walkingProcess = UnityEngine.Random.Range(walkingTime, walkingTimeRandom);
				walkingLimit = UnityEngine.Random.Range(standTime, standTimeRandom);
			}
		}
		
		/// <summary>
		/// Keeps a 2D distance of about minDistance, using jump to rise and jumpOff to sink.
		/// Example: with minDistance 32, dist 50 and dx 20 &gt; 16, it moves left; a dy of -5 is
		/// within 16, so the vertical flags are left as they were.
		/// </summary>
		public void FloatToTarget(MovementController.Feed feed, Vector2 targetPosition, float minDistance) {
			if (ownActor.platformer.isSwimming > 0) {
				return;
			}
			if (walkingProcess > 0) {
				float dist = ((Vector2)transform.position - targetPosition).magnitude;
				float dx = transform.position.x - targetPosition.x;
				float dy = transform.position.y - targetPosition.y;
				if (dist > minDistance + 1) {
					float halfDist = minDistance/2;
					if (dx > halfDist) {
						feed.moveLeft = true;
						feed.moveRight = false;
					} else if (dx < -halfDist) {
						feed.moveLeft = false;
						feed.moveRight = true;
					}
					if (dy > halfDist) {
						feed.jumpOff = true;
						feed.jump = false;
					} else if (dy < -halfDist) {
						feed.jumpOff = false;
						feed.jump = true;
					}
				} else if (dist < minDistance - 1) {
					// Too close, so each axis is driven away from the target instead of toward it.
					if (dx > 0) {
						feed.moveLeft = false;
						feed.moveRight = true;
					} else if (dx < 0) {
						feed.moveLeft = true;
						feed.moveRight = false;
					}
					if (dy > 0) {
						feed.jumpOff = false;
						feed.jump = true;
					} else if (dy < 0) {
						feed.jumpOff = true;
						feed.jump = false;
					}
				}
			}
			walkingProcess--;
			if (walkingProcess < -walkingLimit) {
				walkingProcess = UnityEngine.Random.Range(walkingTime, walkingTimeRandom);
				walkingLimit = UnityEngine.Random.Range(standTime, standTimeRandom);
			}
		}
		
		/// <summary>
		/// Acts only when within 8 units horizontally. A target more than 8 below triggers jumpOff
		/// and one more than 8 above triggers jump. Turbo mode pulses jumpOff on 7 of 8 frames and
		/// jump on every second frame.
		/// </summary>
		public void JumpToTarget(MovementController.Feed feed, Vector2 targetPosition) {
			if (ownActor.platformer.isSwimming > 0) {
				return;
			}
			float dx = Mathf.Abs(transform.position.x - targetPosition.x);
			float dy = transform.position.y - targetPosition.y;
			if (dx < 8) {
				if (dy > 8) {
					feed.jumpOff = turboJumping ? GameManager.LevelFrames % 8 != 0 : true;
				} else if (dy < -8) {
					feed.jump = turboJumping ? GameManager.LevelFrames % 2 == 0 : true;
				}
			}
		}
		
		/// <summary>
		/// Direction changes are limited to one per 0.25 s; requests during the lock are dropped,
		/// not queued.
		/// </summary>
		public void UpdateDirection(CharacterDirection newDirection) {
			if (Time.time >= directionChangeLockTime) {
				ownActor.Direction = newDirection;
				directionChangeLockTime = Time.time + 0.25f;
			}
		}
		
		void OnStagger() {
			// The null check covers a stagger before Start has created the icons.
			if (icons != null && setStaggerIconAutomatically) {
				icons.SetConfusion();
			}
		}
	}
}
