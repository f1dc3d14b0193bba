/*
 * Drives a floating melee enemy by writing its input feed every Update: it senses a victim through
 * AIUtils, floats toward it, swings when close, and otherwise follows the WaypointFollower's
 * waypoints. Three frame counters share the flow. meleeProcess keeps the swing going after
 * contact, chargeUpdate times out an optional MeleeChargeAttack, and stagger keeps sensing and
 * patrol off until it runs down. When the melee or charge window ends, SilentStagger runs and its
 * stagger is halved, so the enemy pauses briefly before it senses again. UpdateAim then turns the
 * feed into an aim point and a facing.
 */
namespace Butcher.Game.AI
{
  using Core;
  using Game.Actors;
  using Game.Components;
  using Game.Level;
  using Game.Weapons;
  using UnityEngine;

  [RequireComponent(typeof(WaypointFollower))]
  public class MeleeController : MovementController
  {
    /// <summary>
    /// Counted in Update calls: a full stagger lasts 40 and a melee window 17 before it runs out.
    /// </summary>
    private const int maxStaggerTime = 40;
    private const int maxMeleeProcess = 17;
    private const int maxJumpProcess = 120;

    private WaypointFollower guard;
    private PlatformerActor guardActor;

    private AIUtils aiUtils;

    [SerializeField]
    private float minDistanceToEnemy = 8.0f;
    [SerializeField]
    private bool pausePhysicsWhenMelee = true;

    [SerializeField]
    private MultipleAudioClipSet noticeScreams;

    [SerializeField]
    private OthersDetector others;
    [SerializeField]
    private Fear fear;

    private int stagger;
    private int meleeProcess;
    private int jumpProcess;

    private int chargeUpdate;
    /// <summary>
    /// Caches the actor's own neverSleep at Start, so Update can restore it after an active charge
    /// has forced it to true.
    /// </summary>
    private bool neverSleep;

    private MeleeChargeAttack chargeAttack;

    private void Awake()
    {
      this.guard = this.GetComponent<WaypointFollower>();
      this.guard.isFloating = true;
      this.guardActor = this.GetComponent<PlatformerActor>();
      // This overwrites the serialized field, so the Fear on this GameObject is used, or null if
      // there is none.
      this.fear = this.GetComponent<Fear>();

      this.chargeAttack = this.GetComponent<MeleeChargeAttack>();

      this.aiUtils = this.GetComponent<AIUtils>();

      this.feed.isAbsoluteAim = true;
      this.feed.interact = false;

      if (this.noticeScreams != null)
      {
        // The serialized set is replaced by whatever Utils.Create returns for it under this
        // transform, and later PlayOneShot calls use that object.
        this.noticeScreams = UnityShared.Common.Utils.Create<MultipleAudioClipSet>(this.noticeScreams, this.transform);
      }
    }

    private void Start()
    {
      this.neverSleep = this.guardActor.neverSleep;
    }

    private void OnEnable()
    {
      // Sensing restarts on every enable; a stagger stops it, and Update restarts it when the
      // stagger counter reaches zero.
      this.aiUtils.SenseVictim(this.OnSenseNewVictim, this.OnLoseVictim, 0.1f);
    }

    private void OnStagger()
    {
      // Same as SilentStagger, plus the confusion icon.
      this.SilentStagger();
      this.aiUtils.Icons.SetConfusion();
    }

    private void SilentStagger()
    {
      if (this.aiUtils.currentVictim != null)
      {
        // The enemy turns away from its victim: a victim to the right makes it face LEFT, and
        // equal x makes it face RIGHT.
        if (this.aiUtils.currentVictim.SightPosition.x > this.guardActor.SightPosition.x)
        {
          this.guardActor.Direction = CharacterDirection.LEFT;
        }
        else
        {
          this.guardActor.Direction = CharacterDirection.RIGHT;
        }
      }

      this.aiUtils.currentVictim = null;
      this.aiUtils.StopSensingVictim();
      // Sensing stays off until Update counts this down to zero and calls SenseVictim again.
      this.stagger = maxStaggerTime;

      if (this.chargeAttack != null)
      {
        this.chargeAttack.StopCharging();
      }
    }

    /// <summary>
    /// Like SilentStagger, but facing is left as it is and the confusion icon is shown.
    /// </summary>
    private void OnBurnStagger()
    {
      this.aiUtils.currentVictim = null;
      this.aiUtils.StopSensingVictim();
      this.aiUtils.Icons.SetConfusion();
      this.stagger = maxStaggerTime;

      if (this.chargeAttack != null)
      {
        this.chargeAttack.StopCharging();
      }
    }

    private void OnSenseNewVictim(PlatformerActor newVictim)
    {
      // New victims are ignored while a melee window is still counting, so the target cannot
      // switch in the middle of a swing.
      if (this.meleeProcess == 0)
      {
        this.guard.ClearMemory();
        this.aiUtils.currentVictim = newVictim;
  
        if (this.noticeScreams != null)
        {
          this.noticeScreams["Ninja"].PlayOneShot(this.guardActor.SightPosition);
        }

        if (this.chargeAttack != null)
        {
          this.Charge();
        }
      }
    }

    private void OnLoseVictim()
    {
    }

    private void Charge()
    {
      // If the charge is not attacking, Update counts this down. After 15 such frames the enemy
      // staggers for 20 frames, because 40 is halved.
      this.chargeUpdate = 15;
      this.chargeAttack.ChargeAt(this.aiUtils.currentVictim);
    }

    public override void Update()
    {
      this.feed.shoot = false;
      this.feed.melee = false;
      this.feed.run = false;

      // Infinity makes every distance test below fail when there is no victim.
      float distanceToVictim = float.PositiveInfinity;

      if (this.aiUtils.currentVictim != null)
      {
        distanceToVictim = (this.aiUtils.currentVictim.SightPosition - this.guardActor.SightPosition).magnitude;

        this.feed.run = true;

        if (this.chargeAttack != null)
        {
          if (this.chargeAttack.IsAttacking())
          {
            // While the charge attack is running, the actor is kept awake; otherwise the cached
            // setting is restored.
            this.guardActor.neverSleep = true;
          }
          else
          {
            this.guardActor.neverSleep = this.neverSleep;

            if (this.chargeUpdate > 0)
            {
              this.chargeUpdate--;

              if (this.chargeUpdate == 0)
              {
                this.SilentStagger();
                this.stagger /= 2;
              }
            }
          }
        }
      }
      else
      {
        this.guardActor.neverSleep = this.neverSleep;
      }

      // Physics is switched back on every frame before the melee checks below may switch it off
      // again.
      this.guardActor.platformer.enabled = true;

      // Within minDistanceToEnemy (8 by default), the window is refilled to 17 every frame. It
      // only runs down once the victim is farther away or lost.
      if (this.aiUtils.currentVictim != null && distanceToVictim < this.minDistanceToEnemy)
      {
        this.feed.melee = true;
        this.meleeProcess = maxMeleeProcess;
      }

      // Example: the victim steps out of range, melee stays held for 16 more frames, then
      // SilentStagger sets the stagger to 40 and it is halved to 20.
      if (this.meleeProcess > 0)
      {
        this.meleeProcess--;
        this.feed.melee = true;

        if (this.meleeProcess == 0)
        {
          this.SilentStagger();
          this.stagger /= 2;
        }
      }

      if (this.stagger > 0)
      {
        this.stagger--;

        if (this.stagger == 0)
        {
          // When the stagger ends, victim sensing resumes with the same callbacks as OnEnable.
          this.aiUtils.SenseVictim(this.OnSenseNewVictim, this.OnLoseVictim, 0.1f);
        }
      }

      if (this.guardActor.IsMelee)
      {
        if (this.pausePhysicsWhenMelee)
        {
          this.guardActor.platformer.enabled = false;
        }
      }
      else
      {
        if (this.pausePhysicsWhenMelee)
        {
          this.guardActor.platformer.enabled = true;
        }
      }

      // The movement flags are cleared here and rebuilt by fear, charge or chase below; UpdateAim
      // reads them afterwards.
      this.feed.moveLeft = false;
      this.feed.moveRight = false;
      this.feed.jump = false;
      this.feed.jumpOff = false;

      if (this.fear != null && this.fear.isFear)
      {
        this.fear.ChangeFeed(ref this.feed);
        // Fear takes over the whole feed and skips the charge, waypoint, chase and jump-counter
        // steps for this frame.
        return;
      }

      if (this.chargeAttack != null && this.chargeAttack.IsAttacking())
      {
        // This runs before the chase, so FloatToTarget below writes into the feed after the charge
        // has changed it.
        this.chargeAttack.ChangeFeed(this.feed);
      }

      if (!this.guard.Standing)
      {
        this.guard.UseWaypoints();
      }

      if (this.aiUtils.currentVictim != null)
      {
        this.aiUtils.FloatToTarget(this.feed, this.aiUtils.currentVictim.SightPosition, 2);

        if (this.others != null && this.others.IsNearSomeoneElse())
        {
          this.others.Repel(this.feed);
        }

        // These fixed 8 and 16 thresholds are separate from minDistanceToEnemy. A velocity of (10,
        // 0) becomes (7, 0) when close and (9, 0) at middle range, every frame.
        if (distanceToVictim < 8.0f)
        {
          this.feed.melee = true;
          this.guardActor.platformer.velocity *= 0.7f;
        }
        else if (distanceToVictim < 16.0f)
        {
          this.guardActor.platformer.velocity *= 0.9f;
        }
      }
      else if (!this.guard.Standing && this.guard.CurrentWaypoint != null && this.stagger == 0)
      {
        // Patrol runs only when there is no victim, the follower is not standing and no stagger is
        // counting.
        this.aiUtils.FloatToTarget(this.feed, this.guard.CurrentWaypoint.Position, 8);
      }

      if (this.jumpProcess == 0)
      {
        this.jumpProcess = maxJumpProcess;
        this.feed.jump = false;
      }
      else
      {
        this.jumpProcess--;
      }
    }

    public override void UpdateAim()
    {
      // The aim is absolute at the victim only while melee is set. The enemy faces the victim's
      // side, and equal x leaves the facing unchanged.
      if (this.feed.melee && this.aiUtils.currentVictim != null)
      {
        this.feed.isAbsoluteAim = true;
        this.feed.aim = this.aiUtils.currentVictim.SightPosition;

        if (this.feed.aim.x < this.guardActor.SightPosition.x)
        {
          this.aiUtils.UpdateDirection(CharacterDirection.LEFT);
        }
        else if (this.feed.aim.x > this.guardActor.SightPosition.x)
        {
          this.aiUtils.UpdateDirection(CharacterDirection.RIGHT);
        }
      }
      else
      {
        this.feed.isAbsoluteAim = false;

        // Facing comes from the movement flags; when both are set, RIGHT wins because it is
        // applied last.
        if (this.feed.moveLeft)
        {
          this.aiUtils.UpdateDirection(CharacterDirection.LEFT);
        }

        if (this.feed.moveRight)
        {
          this.aiUtils.UpdateDirection(CharacterDirection.RIGHT);
        }

        // A relative aim along the facing, scaled by the numeric value of Direction.
        this.feed.aim = Vector2.right * (float)this.guardActor.Direction;
      }
    }
  }
}
