/*
 * Controls a flying vulture that wanders inside a box around initPoint. Once hit, it chases its
 * attacker and recruits nearby vultures that can see that attacker. Victims are tracked through
 * their "kill" event: each adoption subscribes once, LoseVictim unsubscribes, and a kill moves the
 * chase to the spawned corpse if there is one. The victim is dropped after maxLosingVictim hidden
 * frames. A coroutine loop plays idle or attack screams depending on whether a victim is held, and
 * Update tilts rotationBase along the velocity.
 */
namespace Butcher.Game.AI
{
  using Core;
  using Game.Actors;
  using Game.Components;
  using Game.Level;
  using Game.Objects;
  using System.Collections;
  using UnityEngine;
  using UnityShared.Common;
  using UnityShared.Sound;
  
  public class VultureController : MovementController
  {
    private PlatformerActor actor;
    private PlatformerActor currentVictim;

    private AIUtils aiUtils;

    [SerializeField]
    private FMODAudioSource idleScreams;
    [SerializeField]
    private FMODAudioSource attackScreams;

    [SerializeField]
    private Transform rotationBase;
    [SerializeField]
    private Fear fear;
    [SerializeField]
    private Animator animator;
    /// <summary>
    /// Counts consecutive frames in which the victim is out of line of sight; a visible frame
    /// resets it, and reaching 120 drops the victim.
    /// </summary>
    private int losingVictimCounter = 0;
    private int maxLosingVictim = 120;
    private int slidingHash = Animator.StringToHash("Sliding");
    private int levelLayerMask;
    [HideInInspector]
    public Vector2 initPoint = Vector2.zero;
    /// <summary>
    /// Half-extents of the wander box; with the defaults, DrawGizmo draws a 128 by 16 area around
    /// initPoint.
    /// </summary>
    [SpawnerAttribute(64)]
    public float maxHorizontalOffset = 64;
    [SpawnerAttribute(8)]
    public float maxVerticalOffset = 8;

    /// <summary>
    /// Frames during which the chase is paused and the wander branch runs instead, even with a
    /// victim held.
    /// </summary>
    private int stagger;
    private int maxStagger = 50;

    [SerializeField]
    private float minDistanceToEnemy = 8.0f;

    [SpawnerAttribute(true)]
    public bool autoUpdateInitPoint = true;

    public void DrawGizmo()
    {
      Utils.DrawAreaGizmo(this.initPoint, new Vector2(this.maxHorizontalOffset * 2, this.maxVerticalOffset * 2), new Color(0f, 1f, 1f, 0.4f));
    }

    private void UpdateAfterMove()
    {
      this.initPoint = this.transform.position;
    }

    void Awake()
    {
      this.actor = this.GetComponent<PlatformerActor>();
      this.levelLayerMask = LayerMask.GetMask("LevelObstacle");

      this.fear = this.GetComponent<Fear>();

      this.feed.isAbsoluteAim = true;
      this.feed.interact = false;

      // Only looked up when no reference is set yet.
      if (this.aiUtils == null)
      {
        this.aiUtils = this.GetComponent<AIUtils>();
      }

      this.StartCoroutine(this.Vocals());
    }

    private void Respawn()
    {
      this.initPoint = this.transform.position;
    }

    private void OnStagger()
    {
      this.CommunicateAttack();
      this.stagger = maxStagger;
    }

    private void OnBurnStagger()
    {
      this.CommunicateAttack();
    }

    private void CommunicateAttack()
    {
      if (this.currentVictim != null)
      {
        this.LoseVictim();
      }

      this.currentVictim = this.actor.attacker;

      // The overlap query finds colliders within 200 units on this object's layer. Each vulture
      // among them that has line of sight from its own sight position to the victim is told to
      // attack.
      var others = Physics.OverlapSphere(this.actor.SightPosition, 200f, 1 << this.gameObject.layer);

      for (var i = 0; i < others.Length; i++)
      {
        var other = others[i].attachedRigidbody.GetComponent<VultureController>();

        if (other != null && other.actor != null 
          && this.currentVictim != null && Utils.IsVisible(other.actor.SightPosition, this.currentVictim.SightPosition, this.levelLayerMask))
        {
          other.AttackThisCunt(this.currentVictim);
        }
      }

      if (this.currentVictim != null)
      {
        // With no attacker, nothing is subscribed and the vulture goes back to wandering.
        this.currentVictim.eventObject.Once("kill", this.OnVictimKill);
      }
    }

    void OnDestroy()
    {
      // Unsubscribes from the victim's kill event, so the event no longer calls into a destroyed
      // controller.
      this.LoseVictim();
    }

    private void LoseVictim()
    {
      if (this.currentVictim != null)
      {
        this.currentVictim.eventObject.Off("kill", this.OnVictimKill);
        this.currentVictim = null;
        this.losingVictimCounter = 0;

        // The wander box recentres where the chase ended.
        if (this.autoUpdateInitPoint)
        {
          this.initPoint = this.transform.position;
        }
      }
    }

    public override void Update()
    {
      this.feed.shoot = false;
      this.feed.melee = false;
      this.feed.run = false;

      float distanceToVictim = float.PositiveInfinity;

      if (this.fear != null && this.fear.isFear)
      {
        this.fear.ChangeFeed(ref this.feed);
        // Fear also skips the stagger countdown, the grounded reset and the rotation for this
        // frame.
        return;
      }

      // Turning off is allowed unless the vulture is chasing a player.
      this.canTurnOff = this.actor.platformer.canTurnOff = this.currentVictim == null || !this.currentVictim.IsPlayer;

      if (this.currentVictim != null && this.stagger == 0)
      {
        this.aiUtils.FloatToTarget(this.feed, this.currentVictim.SightPosition, this.minDistanceToEnemy);

        distanceToVictim = (this.currentVictim.SightPosition - this.actor.SightPosition).magnitude;

        this.feed.run = true;

        this.animator.SetBool(this.slidingHash, false);

        if (distanceToVictim < 8.0f)
        {
          this.feed.melee = true;
          this.actor.platformer.velocity *= 0.7f;
        }
        else if (distanceToVictim < 16.0f)
        {
          this.actor.platformer.velocity *= 0.9f;
        }

        if (Utils.IsVisible(this.currentVictim.SightPosition, this.actor.SightPosition, this.levelLayerMask))
        {
          this.losingVictimCounter = 0;
        }
        else
        {
          this.losingVictimCounter++;

          // The equality test works because the counter only rises by one per hidden frame and
          // resets on any visible frame.
          if (this.losingVictimCounter == this.maxLosingVictim)
          {
            this.LoseVictim();
          }
        }
      }
      else
      {
        var position = this.actor.SightPosition;

        // The movement flags are not cleared at the start of Update, so wandering keeps the last
        // direction. It only picks a random one when neither flag or both flags are set.
        if (!this.feed.moveLeft && !this.feed.moveRight || (this.feed.moveLeft && this.feed.moveRight))
        {
          this.feed.moveLeft = Random.value > 0.5f;
          this.feed.moveRight = !this.feed.moveLeft;
        }

        if (!this.feed.jump && !this.feed.jumpOff || (this.feed.jump && this.feed.jumpOff))
        {
          this.feed.jumpOff = Random.value > 0.5f;
          this.feed.jump = !this.feed.jumpOff;
        }

        // Example: with initPoint.x 0 and offset 64, at x 70 the vulture is sent left and at x -70
        // sent right. Hitting a wall while moving into it reverses it too.
        if (position.x - this.initPoint.x > this.maxHorizontalOffset || (this.actor.platformer.IsCollidingWithWall() && this.actor.platformer.velocity.x > 0f))
        {
          this.feed.moveLeft = true;
          this.feed.moveRight = false;
        }

        if (this.initPoint.x - position.x > this.maxHorizontalOffset || (this.actor.platformer.IsCollidingWithWall() && this.actor.platformer.velocity.x < 0f))
        {
          this.feed.moveLeft = false;
          this.feed.moveRight = true;
        }

        if (position.y - this.initPoint.y > this.maxVerticalOffset || this.actor.platformer.IsCollidingWithCeiling())
        {
          this.feed.jump = false;
          this.feed.jumpOff = true;
        }

        // This runs after the ceiling check, so being grounded or too low forces an upward move
        // even when the ceiling test also matched.
        if (this.initPoint.y - position.y > this.maxVerticalOffset || this.actor.platformer.isGrounded > 0)
        {
          this.feed.jump = true;
          this.feed.jumpOff = false;
        }

        // On every 10th level frame there is a 30% chance to reroll both axes. This overrides the
        // box corrections for that frame, and they apply again next frame.
        if (GameManager.LevelFrames % 10 == 0 && Random.value > 0.7f)
        {
          this.feed.moveLeft = Random.value > 0.5f;
          this.feed.moveRight = !this.feed.moveLeft;

          this.feed.jumpOff = Random.value > 0.5f;
          this.feed.jump = !this.feed.jumpOff;
        }

        // The sliding animation plays while the vulture is moving down.
        this.animator.SetBool(this.slidingHash, this.feed.jumpOff);
      }

      if (this.stagger > 0)
      {
        this.stagger--;
      }

      this.actor.platformer.isGrounded = 0;

      // Above a speed of about 0.32, the base tilts to the velocity angle. For example, a velocity
      // of (1, 1) gives 45 degrees, or 135 when facing left.
      if (this.actor.platformer.velocity.sqrMagnitude > 0.1f)
      {
        var angle = Mathf.Atan2(this.actor.platformer.velocity.y, this.actor.platformer.velocity.x) * Mathf.Rad2Deg;

        if (this.actor.Direction == CharacterDirection.LEFT)
        {
          angle = 180 - angle;
        }

        this.rotationBase.rotation = Quaternion.Euler(0, 0, angle);
      }
    }

    IEnumerator Vocals()
    {
      // The first vocal waits a random 2 to 8 seconds.
      yield return new WaitForSeconds(Random.Range(2f, 8f));

      while (true)
      {

        if (this.enabled)
        {
          if (this.currentVictim == null)
          {
            yield return this.StartCoroutine(this.PlayVocal(false, 5f, 8f, this.idleScreams));
          }
          else
          {
            yield return this.StartCoroutine(this.PlayVocal(true, 1f, 3f, this.attackScreams));
          }
        }
        else
        {
          // While the controller is disabled, the loop only waits one frame and checks again.
          yield return null;
        }
      }
    }

    IEnumerator PlayVocal(bool requireVictim, float minDelay, float maxDelay, FMODAudioSource sounds)
    {
      var vocalDelay = Random.Range(minDelay, maxDelay);
      var startTime = Time.time;

      // The sound plays once, then the wait below ends early if holding a victim no longer matches
      // requireVictim. For example, an idle scream with a 6-second delay that gains a victim after
      // 2 seconds returns at once, so attack screams start.
      sounds.PlayOneShot(this.actor.SightPosition);

      while (
        (requireVictim && this.currentVictim != null || 
        !requireVictim && this.currentVictim == null) 
        && Time.time - startTime < vocalDelay)
      {
        yield return null;
      }
    }

    public override void UpdateAim()
    {
      if (this.currentVictim != null)
      {
        this.feed.isAbsoluteAim = true;
        this.feed.aim = this.currentVictim.SightPosition;
      }
      else
      {
        this.feed.isAbsoluteAim = false;
        this.feed.aim = Vector2.right * (float)this.actor.Direction;
      }

      // Facing follows the movement flags whether or not a victim is held.
      if (this.feed.moveLeft)
      {
        this.aiUtils.UpdateDirection(CharacterDirection.LEFT);
      }

      if (this.feed.moveRight)
      {
        this.aiUtils.UpdateDirection(CharacterDirection.RIGHT);
      }
    }

    private void OnLiquidEnter(Buoyancy buoyancy)
    {
      // Entering liquid sets the vertical velocity to 1, which lifts the vulture.
      this.actor.platformer.velocity.y = 1.0f;
    }

    private void OnVictimKill(EventObject sender, object data)
    {
      PlatformerActor corpse = null;

      if (this.currentVictim != null)
      {
        corpse = this.currentVictim.spawnedCorpse;
      }

      // If the dead victim left a corpse, the chase continues on it. Otherwise the victim is
      // cleared directly, without LoseVictim, so the lost-sight counter and initPoint are left as
      // they are.
      if (corpse != null)
      {
        this.AttackThisCunt(corpse);
      }
      else
      {
        this.currentVictim = null;
      }
    }

    private void AttackThisCunt(PlatformerActor actor)
    {
      // Adopting a victim first drops the previous one, then shows the attack icon and subscribes
      // to the new victim's kill event.
      if (this.currentVictim != null)
      {
        this.LoseVictim();
      }

      this.aiUtils.Icons.SetAttack();

      this.currentVictim = actor;

      if (actor.IsPlayer && !actor.enabled)
      {
        // A disabled player victim is sent the OnBecameVisible message.
        actor.SendMessage("OnBecameVisible");
      }

      this.currentVictim.eventObject.Once("kill", this.OnVictimKill);
    }
  }
}
