/*
 * Steers a floating saw mech toward its current waypoint, or toward the sensed victim, which takes
 * priority. It fires its MechSawOnChain at a nearby victim on a fixed frame cadence. Movement and
 * firing are only fed while the weapon reports IsHomed. A 60-unit distance test decides whether
 * the mech closes in or backs off. UpdateAim faces and aims at the victim, or straight ahead when
 * there is none.
 */
namespace Butcher.Game.AI
{
  using Game.Actors;
  using Game.Components;
  using Game.Weapons;
  using UnityEngine;

  public class SawMechWarriorController : MovementController
  {
    /// <summary>
    /// The shot fires when shootTime equals 60 and the counter then resets to 0, so shots are 61
    /// in-range frames apart.
    /// </summary>
    private const int shootDelay = 60;

    private PlatformerActor guardActor;
    private WaypointFollower follower;
    private AIUtils aiUtils;

    [SerializeField]
    private MechSawOnChain weapon;

    [HideInInspector]
    public bool suspended;

    private int shootTime;

    private void Awake()
    {
      this.guardActor = this.GetComponent<PlatformerActor>();
      this.follower = this.GetComponent<WaypointFollower>();

      this.aiUtils = this.GetComponent<AIUtils>();
      this.feed.isAbsoluteAim = true;
      this.feed.interact = false;

      this.follower.isFloating = true;
    }

    private void OnEnable()
    {
      this.aiUtils.SenseVictim(this.OnSenseNewVictim, this.OnLoseVictim, 0.1f);
    }

    private void OnSenseNewVictim(PlatformerActor newVictim)
    {
    }

    private void OnLoseVictim()
    {
    }

    private void OnStagger()
    {
    }

    public override void Update()
    {
      this.feed.shoot = false;
      this.feed.moveLeft = false;
      this.feed.moveRight = false;
      this.feed.jump = false;
      this.feed.jumpOff = false;

      if (this.suspended)
      {
        return;
      }

      Vector2? target = null;

      follower.UseWaypoints();

      var waypoint = this.follower.CurrentWaypoint;

      if (waypoint != null)
      {
        target = waypoint.Position;
      }

      if (aiUtils.currentVictim != null)
      {
        // A sensed victim replaces the waypoint as the target.
        target = this.aiUtils.currentVictim.CenterPosition;
      }

      var position = (Vector2)this.guardActor.transform.position;

      if (target != null)
      {
        var t = target.Value;

        // Example: a target 100 units to the right sets moveRight, and one 30 units to the right
        // sets moveLeft. The vertical flags work the same way, and an equal coordinate leaves both
        // flags false.
        var far = (t - position).magnitude > 60f;

        if (this.weapon.IsHomed)
        {
          if (position.x < t.x)
          {
            this.feed.moveRight = far;
            this.feed.moveLeft = !far;
          }

          if (position.x > t.x)
          {
            this.feed.moveRight = !far;
            this.feed.moveLeft = far;
          }

          if (position.y < t.y)
          {
            this.feed.jump = far;
            this.feed.jumpOff = !far;
          }

          if (position.y > t.y)
          {
            this.feed.jump = !far;
            this.feed.jumpOff = far;
          }
        }

        if (aiUtils.currentVictim != null)
        {
          // Within 90 units the counter only advances while the weapon is homed. The early return
          // then skips the reset below, so the count is kept while in range and cleared once out
          // of range.
          if ((aiUtils.currentVictim.CenterPosition - this.guardActor.CenterPosition).magnitude < 90f)
          {
            if (this.weapon.IsHomed)
            {
              if (this.shootTime == shootDelay)
              {
                // The mech takes on the victim's velocity in the same frame that it fires.
                this.guardActor.platformer.velocity = this.aiUtils.currentVictim.platformer.velocity;
                weapon.ShootTo(aiUtils.currentVictim);
                this.shootTime = 0;
              }
              else
              {
                this.shootTime++;
              }
            }

            return;
          }
        }

        this.shootTime = 0;
      }
    }

    public override void UpdateAim()
    {
      if (this.aiUtils.currentVictim == null)
      {
        if (this.feed.moveLeft)
        {
          this.guardActor.Direction = CharacterDirection.LEFT;
        }
        if (this.feed.moveRight)
        {
          this.guardActor.Direction = CharacterDirection.RIGHT;
        }

        // With no victim, the aim point is 16 units from the centre along the facing, scaled by
        // the numeric value of Direction.
        this.feed.aim = (Vector2)this.guardActor.CenterPosition + 16f * Vector2.right * (float)this.guardActor.Direction;
      }
      else
      {
        if (this.guardActor.SightPosition.x < this.aiUtils.currentVictim.SightPosition.x)
        {
          this.guardActor.Direction = CharacterDirection.RIGHT;
        }
        else
        {
          this.guardActor.Direction = CharacterDirection.LEFT;
        }

        this.feed.aim = this.aiUtils.currentVictim.SightPosition;
      }
    }
  }
}
