/*
 * Drives a hidden ambush predator. It follows waypoints until AIUtils sensing reports a victim,
 * then stalks the victim, screams and charges when close, and melees at point blank. It listens
 * once for the victim's "kill" event and switches to the spawned corpse if there is one. 120
 * consecutive Update calls without line of sight drop the victim and restart sensing. Entering
 * liquid drops the victim, stops sensing and makes it thrash randomly until the last exit. Fear
 * and a post-stagger runaway count override all of this.
 */
using UnityEngine;
using UnityShared.Sound;
using UnityShared.Common;
using Butcher.Game.Components;
using Butcher.Game.Actors;
using Butcher.Game.Level;
using Butcher.Game.Objects;

namespace Butcher.Game.AI {
	public class CougarController : MovementController {
		[Spawner(64)]public float maxHorizontalOffset = 64;
		[Spawner(8)]public float maxVerticalOffset = 8;
		
		[SerializeField]private FMODAudioSource attackScreams;
		[SerializeField]private Fear fear;
		[SerializeField]private Animator animator;
		
		private int levelLayerMask;
		private PlatformerActor actor;
		private PlatformerActor currentVictim;
		private WaypointFollower follower;
		private AIUtils aiUtils;
		private int losingVictimCounter;
		private int maxLosingVictim = 120;
		private int waterPanic;
		/// <summary>
		/// Random phase so that several panicking cougars thrash out of step.
		/// </summary>
		private float panicRandom;
		private int meleeTimer;
		/// <summary>
		/// Update calls left in which the cougar does nothing after a stagger by the player.
		/// </summary>
		private int runaway;
		private bool screamPlayed;
		private bool isBeingDestroyed;
		
		void Awake() {
			actor = GetComponent<PlatformerActor>();
			levelLayerMask = LayerMask.GetMask("LevelObstacle");
			follower = GetComponent<WaypointFollower>();
			fear = GetComponent<Fear>();
			feed.isAbsoluteAim = true;
			feed.interact = false;
			// AIUtils skips hiding actors as candidates, and Update only approaches a far victim
			// once hiding has ended.
			actor.isHiding = true;
			if (aiUtils == null) {
				aiUtils = GetComponent<AIUtils>();
			}
		}
		
		void OnEnable() {
			if (currentVictim == null) {
				aiUtils.SenseVictim(OnSenseNewVictim, LoseVictim, 0.1f);
			}
		}
		
		void OnSenseNewVictim(PlatformerActor newVictim) {
			AttackThisCunt(newVictim);
		}
		
		void OnDestroy() {
			isBeingDestroyed = true;
			LoseVictim();
		}
		
		/// <summary>
		/// Also the loss callback given to AIUtils. It resets the chase state and restarts sensing
		/// after 0.1 s, or only stops sensing while being destroyed.
		/// </summary>
		void LoseVictim() {
			UnsubscribeVictim();
			losingVictimCounter = 0;
			screamPlayed = false;
			feed.run = false;
			if (!isBeingDestroyed) {
				aiUtils.SenseVictim(OnSenseNewVictim, LoseVictim, 0.1f);
			} else {
				aiUtils.StopSensingVictim();
			}
		}
		
		void UnsubscribeVictim() {
			if (currentVictim != null) {
				currentVictim.eventObject.Off("kill", OnVictimKill);
				currentVictim = null;
			}
		}
		
		/// <summary>
		/// The victim died, so the chase switches to its corpse if one was spawned; otherwise the
		/// victim is just cleared.
		/// </summary>
		void OnVictimKill(Core.EventObject sender, object data) {
			PlatformerActor corpse = null;
			feed.run = false;
			if (currentVictim != null) {
				corpse = currentVictim.spawnedCorpse;
			}
			if (corpse != null) {
				AttackThisCunt(corpse);
			} else {
				currentVictim = null;
			}
		}
		
		void AttackThisCunt(PlatformerActor actor) {
			UnsubscribeVictim();
			currentVictim = actor;
			meleeTimer = 0;
			// Once removes the listener after firing; UnsubscribeVictim removes it explicitly when
			// the victim changes first.
			currentVictim.eventObject.Once("kill", OnVictimKill);
		}
		
		void OnLiquidEnter(Buoyancy buoyancy) {
			// waterPanic counts overlapping liquid volumes, so only the first entry drops the
			// victim and only the last exit resumes sensing.
			if (waterPanic == 0) {
				LoseVictim();
				aiUtils.StopSensingVictim();
				panicRandom = UnityEngine.Random.value;
			}
			waterPanic++;
		}
		
		void OnLiquidExit(Buoyancy buoyancy) {
			waterPanic--;
			if (waterPanic == 0 && enabled) {
				aiUtils.SenseVictim(OnSenseNewVictim, LoseVictim, 0.1f);
			}
		}
		
		void OnStagger() {
			if (actor != null && actor.attacker != null && actor.attacker.IsPlayer) {
				aiUtils.Icons.SetConfusion();
				runaway = 20;
			}
		}
		
		/// <summary>
		/// Action flags are cleared every call so they last one frame, while move flags persist
		/// until overwritten.
		/// </summary>
		public override void Update() {
			feed.shoot = false;
			feed.melee = false;
			feed.jump = false;
			feed.jumpOff = false;
			float victimDist = float.PositiveInfinity;
			if (fear != null && fear.isFear) {
				fear.ChangeFeed(ref feed);
				return;
			}
			if (runaway > 0) {
				runaway--;
				return;
			}
			if (currentVictim != null) {
				var delta = currentVictim.SightPosition - actor.SightPosition;
				victimDist = delta.magnitude;
				if (victimDist < 80 || !actor.isHiding) {
					aiUtils.WalkToTarget(feed, currentVictim.SightPosition, 0);
					aiUtils.JumpToTarget(feed, currentVictim.SightPosition);
				}
				// Within 48 units the cougar screams, hops and shows the attack icon once, then
				// stays revealed and runs. Leaving the range re-arms the scream.
				if (victimDist < 48) {
					if (!screamPlayed) {
						attackScreams.Play();
						screamPlayed = true;
						feed.jump = true;
						aiUtils.Icons.SetAttack();
					}
					actor.isHiding = false;
					feed.run = true;
				} else {
					screamPlayed = false;
				}
				if (victimDist < 16) {
					actor.platformer.velocity.x *= 0.95f;
				}
				if (victimDist < 12) {
					// meleeTimer is only reset on a new victim, so melee starts on the fourth
					// Update within 12 units and then repeats every frame.
					feed.melee = meleeTimer++ > 2;
				}
				if (Utils.IsVisible(currentVictim.SightPosition, actor.SightPosition, levelLayerMask)) {
					losingVictimCounter = 0;
				} else {
					losingVictimCounter++;
					// The equality test fires the loss exactly once, and LoseVictim resets the
					// counter.
					if (losingVictimCounter == maxLosingVictim) {
						LoseVictim();
					}
				}
			} else {
				follower.UseWaypoints();
				if (follower.CurrentWaypoint != null) {
					aiUtils.JumpToTarget(feed, follower.CurrentWaypoint.Position);
					aiUtils.WalkToTarget(feed, follower.CurrentWaypoint.Position, 0);
				} else {
					feed.moveLeft = false;
					feed.moveRight = false;
				}
				// Example: panicRandom 0.3 offsets the two ping-pong waves by 3 s and 4.2 s. The
				// cougar steers left while the first wave is above 0.5 and jumps while the second
				// is above 0.7.
				if (waterPanic > 0) {
					float left = Mathf.PingPong(Time.time+panicRandom*10, 1);
					float right = Mathf.PingPong(Time.time+panicRandom*14, 1);
					if (left > 0.5f) {
						feed.moveLeft = true;
						feed.moveRight = false;
					} else {
						feed.moveLeft = false;
						feed.moveRight = true;
					}
					if (right > 0.7f) {
						feed.jump = true;
					}
					feed.run = true;
				}
			}
		}
		
		public override void UpdateAim() {
			feed.isAbsoluteAim = false;
			if (feed.moveLeft) {
				aiUtils.UpdateDirection(CharacterDirection.LEFT);
			}
			if (feed.moveRight) {
				aiUtils.UpdateDirection(CharacterDirection.RIGHT);
			}
			// The aim is a horizontal vector scaled by the integer value of the facing direction.
			feed.aim = Vector2.right * (int)actor.Direction;
		}
	}
}
