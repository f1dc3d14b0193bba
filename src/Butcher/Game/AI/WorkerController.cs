/*
 * Drives a non-combat worker through the input feed of MovementController. Scripted coroutines
 * walk, jump and work until the worker senses a victim or fear. From then on it stays panicked: it
 * runs away from the threat, stops at walls, repels from nearby actors and goes through timed
 * surrender pauses. Panic stops any running work schedule, and each scripted coroutine returns
 * without acting once the worker is panicked.
 */
using System;
using UnityEngine;
using System.Collections;
using Butcher.Game.Actors;
using Butcher.Game.Animations;
using Butcher.Game.Components;

namespace Butcher.Game.AI
{
  [RequireComponent(typeof(PlatformerActor))]
  public class WorkerController : MovementController
  {
    private PlatformerActor actor;
    private ActorAnimation actorAnim;
    private AIUtils aiUtils;

    private Fear fear;

    [SerializeField]
    private OthersDetector others;

    private int workHash = Animator.StringToHash("Working");

    private int surrenderHash = Animator.StringToHash("Surrender");

    [HideInInspector]
    public bool isPanicked;

    /// <summary>
    /// Durations are counted in Update calls; the integer Range excludes its maximum, so surrender
    /// lasts 40 to 59 and cool-off 10 to 29.
    /// </summary>
    private const int minSurrenderTime = 40;
    private const int maxSurrenderTime = 60;

    private const int minCoolOffTime = 10;
    private const int maxCoolOffTime = 30;

    private int currentSurrenderTime;
    private int currentCoolOffTime;
    private int surrenderProcess;
    private Coroutine workSchedule;

    private PlatformerActor currentVictim;
    
    private void Awake()
    {
      actor = GetComponent<PlatformerActor>();
      actorAnim = GetComponent<ActorAnimation>();
      aiUtils = GetComponent<AIUtils>();
      fear = GetComponent<Fear>();
      
      feed.isAbsoluteAim = false;
      // The callbacks only record or clear the victim; Update decides what to do with it.
      aiUtils.SenseVictim(OnSenseVictim, OnLoseVictim, 0.1f);
      currentSurrenderTime = UnityEngine.Random.Range(minSurrenderTime, maxSurrenderTime);
      currentCoolOffTime = UnityEngine.Random.Range(minCoolOffTime, maxCoolOffTime);
    }

    private void OnSenseVictim(PlatformerActor newVictim)
    {
      currentVictim = newVictim;
    }

    private void OnLoseVictim()
    {
      currentVictim = null;
    }

    public override void Update()
    {
      if (isPanicked)
      {
        bool colliding = others.IsNearSomeoneElse();
        bool stoppedFleeing = actor.platformer.IsCollidingWithWall();
        feed.run = true;
        if (currentVictim != null)
        {
          // Moves away from the victim: a victim to the right sets moveLeft.
          feed.moveLeft = currentVictim.SightPosition.x > actor.SightPosition.x;
          feed.moveRight = currentVictim.SightPosition.x < actor.SightPosition.x;
        }

        // Fear is applied after the victim, so it overrides the victim's direction.
        if (fear.isFear)
        {
          feed.moveLeft = fear.dangerRight;
          feed.moveRight = fear.dangerLeft;
        }

        if (colliding)
        {
          others.Repel(feed);
        }

        // Countdown of a surrender cycle. With surrender 50 and cool-off 20, the worker stands
        // still from 49 down to 21, the surrender animation ends at 20, and normal fleeing runs
        // from 19 to 0.
        if (surrenderProcess > 0)
        {
          // surrendering process
          surrenderProcess--;
          // cool off
          if (surrenderProcess > currentCoolOffTime)
          {
            feed.moveLeft = false;
            feed.moveRight = false;
            return;
          }
          else if (surrenderProcess == currentCoolOffTime)
          {
            actorAnim.SetCustomBool(surrenderHash, false);
          }
        }
        // Panic chooses a fresh direction when neither or both directions are set.
        if (!((feed.moveLeft && !feed.moveRight) || (!feed.moveLeft && feed.moveRight)))
        {
          Panic();
        }
        // A wall ends fleeing movement for this frame.
        if (stoppedFleeing)
        {
          feed.moveLeft = false;
          feed.moveRight = false;
        }

        // A new surrender cycle starts only when none is running, triggered by hitting a wall or
        // by being near another actor, with fresh random durations.
        if (surrenderProcess == 0)
        {
          if (stoppedFleeing || colliding)
          {
            actorAnim.SetCustomBool(surrenderHash, true);
            currentSurrenderTime = UnityEngine.Random.Range(minSurrenderTime, maxSurrenderTime);
            currentCoolOffTime = UnityEngine.Random.Range(minCoolOffTime, maxCoolOffTime);
            surrenderProcess = currentSurrenderTime;
          }
        }
      }
      else if (currentVictim != null || fear.isFear)
      {
        // First contact with a victim or fear switches the worker into the panicked branch above.
        Panic();
      }
    }

    public void Panic()
    {
      if (!fear.isFear)
      {
        // Range(0, 2) returns 0 or 1, so each direction has an even chance.
        feed.moveLeft = UnityEngine.Random.Range(0, 2) == 1;
        feed.moveRight = !feed.moveLeft;
      }
      else
      {
        feed.moveLeft = fear.dangerRight;
        feed.moveRight = fear.dangerLeft;
      }
      isPanicked = true;

      // Stops scripted work so that it cannot overwrite the flee input.
      if (workSchedule != null)
        StopCoroutine(workSchedule);
    }

    public void StartWorkSchedule(IEnumerator generator)
    {
      workSchedule = StartCoroutine(generator);
    }

    /// <summary>
    /// Walk the worker to a position. If panicked, do nothing.
    /// </summary>
    public Coroutine WalkToPosition(Vector3 position)
    {
      return StartCoroutine(WalkToPositionCoroutine(position));
    }

    private IEnumerator WalkToPositionCoroutine(Vector3 position)
    {
      if (!isPanicked)
      {
        // Walks until the worker's x reaches or passes the target: from x = 10 toward 4, direction
        // is -1 and the loop runs while (x - 4) * -1 < 0, that is while x > 4; at equal x the
        // direction is 0 and the loop ends at once.
        int direction = Math.Sign(position.x - transform.position.x);
        while ((transform.position.x - position.x) * direction < 0)
        {
          if (isPanicked)
            yield break;
          feed.moveRight = direction == 1;
          feed.moveLeft = direction == -1;
          yield return null;
        }
        feed.moveRight = false;
        feed.moveLeft = false;
      }
    }

    /// <summary>
    /// Holds the jump input for two seconds.
    /// </summary>
    public Coroutine JumpCoroutine(Vector3 position)
    {
      return StartCoroutine(JumpCoroutine());
    }

    private IEnumerator JumpCoroutine()
    {
      if (!isPanicked)
      {
        feed.jump = true;
        yield return new WaitForSeconds(2f);
        feed.jump = false;
      }
    }

    /// <summary>
    /// Holds the jumpOff input for two seconds.
    /// </summary>
    public Coroutine JumpOffCoroutine(Vector3 position)
    {
      return StartCoroutine(JumpOffCoroutine());
    }

    private IEnumerator JumpOffCoroutine()
    {
      if (!isPanicked)
      {
        feed.jumpOff = true;
        yield return new WaitForSeconds(2f);
        feed.jumpOff = false;
      }
    }

    public Coroutine Work(CharacterDirection direction)
    {
      return StartCoroutine(WorkCoroutine(direction));
    }

    /// <summary>
    /// Stops movement, faces the given direction and plays the work animation, then waits two
    /// seconds so that a caller yielding on the coroutine waits too.
    /// </summary>
    private IEnumerator WorkCoroutine(CharacterDirection direction)
    {
      if (!isPanicked)
      {
        feed.moveLeft = false;
        feed.moveRight = false;
        actor.Direction = direction;
        actorAnim.PlayAnimation(workHash);
        yield return new WaitForSeconds(2f);
      }
    }

    /// <summary>
    /// Right is checked last, so it wins when both move flags are set; with neither set, the aim
    /// and direction stay unchanged.
    /// </summary>
    public override void UpdateAim()
    {
      if (feed.moveLeft)
      {
        aiUtils.UpdateDirection(CharacterDirection.LEFT);
        feed.aim = Vector2.left;
      }
      if (feed.moveRight)
      {
        aiUtils.UpdateDirection(CharacterDirection.RIGHT);
        feed.aim = Vector2.right;
      }
    }

  }
}
