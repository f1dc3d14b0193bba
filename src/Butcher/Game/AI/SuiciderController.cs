/*
 * Runs a floating suicide enemy. It chases a sensed victim, plays a scream while it has one, emits
 * smoke every frame, and once close enough schedules its own kill 0.2 seconds later. The actor's
 * kill event triggers one explosion at its position; exploded guards against repeated kill events.
 * isExploding makes the proximity trigger fire only once, and because sensing stops and the victim
 * is cleared, the chase and the scream end for the time that is left.
 */
namespace Butcher.Game.AI
{
  using Core;
  using Game.Actors;
  using Game.Components;
  using Game.Level;
  using Game.Particles;
  using UnityEngine;
  using UnityShared.Sound;

  public class SuiciderController : MovementController
  {
    [SerializeField]
    private OthersDetector others;
    [SerializeField]
    private float minDistanceToEnemy = 16;

    private PlatformerActor guardActor;
    private AIUtils aiUtils;
    private FMODAudioSource scream;

    private bool exploded;
    private bool isExploding;
    private bool screaming;
    private int jumpOffset;
    /// <summary>
    /// The integer Random.Range excludes its maximum, so each instance gets a frame phase from 0 to
    /// 119 within a 120-frame cycle.
    /// </summary>
    private int maxJumpOffset = 120;

    private ParticleSystemData smokeParticles;

    private void Awake()
    {
      this.smokeParticles = SharedParticleSystem.GetParticleSystem("Smoke");

      this.guardActor = this.GetComponent<PlatformerActor>();
      this.scream = this.GetComponent<FMODAudioSource>();
      this.jumpOffset = Random.Range(0, this.maxJumpOffset);

      this.aiUtils = this.GetComponent<AIUtils>();
      this.feed.isAbsoluteAim = true;
      this.feed.interact = false;

      this.guardActor.Events().On("kill", this.OnKill);
    }

    private void OnEnable()
    {
      // Each instance gets its own sensing interval between 0.1 and 0.6.
      this.aiUtils.SenseVictim(this.OnSenseNewVictim, this.OnLoseVictim, 0.1f + 0.5f * Random.value);
    }

    private void OnKill(EventObject sender, object data)
    {
      if (!this.exploded)
      {
        this.exploded = true;

        // Passes this actor to the explosion as its source.
        GameManager.Instance.Explosion(this.guardActor.platformer.position, .5f, 18, this.guardActor);
      }
    }

    private void OnSenseNewVictim(PlatformerActor newVictim)
    {

    }

    private void OnLoseVictim()
    {
    }

    public override void Update()
    {
      this.feed.shoot = false;
      this.feed.melee = false;
      this.feed.run = false;

      // Stays at infinity without a victim, so the proximity trigger below cannot fire.
      float distanceToVictim = float.PositiveInfinity;

      if (this.aiUtils.currentVictim != null)
      {
        distanceToVictim = (this.aiUtils.currentVictim.SightPosition - this.guardActor.SightPosition).magnitude;

        this.feed.run = true;
      }

      this.feed.moveLeft = false;
      this.feed.moveRight = false;
      this.feed.jump = false;
      this.feed.jumpOff = false;

      if (this.aiUtils.currentVictim != null)
      {
        this.aiUtils.FloatToTarget(this.feed, this.aiUtils.currentVictim.SightPosition, 2);

        if (this.others != null && this.others.IsNearSomeoneElse())
        {
          this.others.Repel(this.feed);
        }

        // Example: with jumpOffset 37, on level frames 37, 157, 277 and so on, the vertical flags
        // set by FloatToTarget are cleared for that frame.
        if (GameManager.LevelFrames % this.maxJumpOffset == this.jumpOffset)
        {
          this.feed.jump = false;
          this.feed.jumpOff = false;
        }
      }

      // The screaming flag makes Play and Stop run once per change of victim, not every frame.
      if (this.aiUtils.currentVictim != null && !this.screaming)
      {
        this.scream.Play();
        this.screaming = true;
      }

      if (this.aiUtils.currentVictim == null && this.screaming)
      {
        this.scream.Stop();
        this.screaming = false;
      }

      this.Sparks();

      // Example: with the default 16 and a victim 12 units away, DelayKill is queued and sensing
      // stops. The victim is cleared, so the next Update stops the scream and the distance stays
      // infinite.
      if (!this.isExploding && distanceToVictim < this.minDistanceToEnemy)
      {
        this.Invoke("DelayKill", 0.2f);
        this.aiUtils.StopSensingVictim();
        this.aiUtils.currentVictim = null;
        this.isExploding = true;
      }
    }

    private void Sparks()
    {
      // One smoke particle per Update, with its last value random between 5 and 10.
      SharedParticleSystem.Emit(this.smokeParticles, 1, this.transform.position, 0, Random.Range(5f, 10f));
    }

    private void DelayKill()
    {
      this.guardActor.KillMessage(Vector2.up);
    }

    public override void UpdateAim()
    {
      // Update always clears melee, so the facing here comes from the movement flags in the else
      // branch.
      if (this.feed.melee && this.aiUtils.currentVictim != null)
      {
        this.feed.isAbsoluteAim = true;
        this.feed.aim = this.aiUtils.currentVictim.SightPosition;

        if (this.feed.aim.x < this.guardActor.SightPosition.x)
        {
          this.guardActor.Direction = CharacterDirection.LEFT;
        }
        else if (this.feed.aim.x > this.guardActor.SightPosition.x)
        {
          this.guardActor.Direction = CharacterDirection.RIGHT;
        }
      }
      else
      {
        this.feed.isAbsoluteAim = false;

        if (this.feed.moveLeft)
        {
          this.aiUtils.UpdateDirection(CharacterDirection.LEFT);
        }

        if (this.feed.moveRight)
        {
          this.aiUtils.UpdateDirection(CharacterDirection.RIGHT);
        }

        this.feed.aim = Vector2.right * (float)this.guardActor.Direction;
      }
    }
  }
}
