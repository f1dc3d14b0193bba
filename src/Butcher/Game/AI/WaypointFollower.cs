using System.Collections;
using System.Collections.Generic;
using Butcher.Game.Actors;
using UnityEngine;
using Butcher.Core;
using Butcher.Game.Level;

namespace Butcher.Game.AI
{
  /// <summary>
  /// Steers the actor through a waypoint graph and keeps the last few reached waypoints, which are
  /// passed to GetConnected when picking the next one.
  /// </summary>
  [RequireComponent(typeof(PlatformerActor))]
  public class WaypointFollower : PausableMonoBehaviour
  {
    // The actor we want to apply waypoint following
    private PlatformerActor guardActor;
    // The navigation waypoint
    private Waypoint currentWaypoint;
    // Max distance to lose confidence and ask for a new waypoint
    [SerializeField]
    private float maxDistanceToWaypoint = 10f;
    [Spawner(false)]
    public bool Standing { get; set; }
    // Group to be searching through
    [Spawner(WaypointManager.GroupType.WALKING_ENEMY)]
    public WaypointManager.GroupType WaypointGroup { get; set; }
    // Waypoints memory size
    private int waypointMemorySize = 4;
    // Waypoints memory queue
    private Queue<Waypoint> waypointMemory = new Queue<Waypoint>();
    // Failed attempts to keep on wlaking.
    private int invisibleFrames;
    // Max consecutive attempts
    private int invisibleMaxFrames = 60;
    // Boredom do wander.
    private int boredom;
    // Max bored frame
    private int boredomMaxFrames = 60;
    // Old position
    private Vector2 oldPosition;
    // Floating instead of walking
    [HideInInspector]
    public bool isFloating;

    private void Awake()
    {
      guardActor = GetComponent<PlatformerActor>();
      oldPosition = guardActor.SightPosition;
    }

    public Waypoint CurrentWaypoint
    {
      get { return currentWaypoint; }
    }

    public void ClearMemory()
    {
      waypointMemory.Clear();
    }

    public void UseWaypoints()
    {
      UseWaypoints(WaypointGroup, maxDistanceToWaypoint);
    }
    // Ask for new waypoints and chooses a way if routing from one to another
    public void UseWaypoints(WaypointManager.GroupType group, float maxDistance)
    {
      // Standing is also set here once no waypoint can be found, so following stays off until
      // something clears it.
      if (Standing)
        return;

      Waypoint oldWaypoint = currentWaypoint;
      if (currentWaypoint == null)
      {
        currentWaypoint = WaypointManager.Current.GetNearestWaypointInArea(group, guardActor.SightPosition, 300);
      }
      else
      {
        // Calculate stops and re-routing
        float distanceNow, distancePrev;

        distanceNow = (guardActor.SightPosition - currentWaypoint.Position).magnitude;
        distancePrev = (oldPosition - currentWaypoint.Position).magnitude;
        if (distanceNow < maxDistance)
        {
          // Advances only while grounded or floating, so an actor in mid-jump near a waypoint
          // keeps its target.
          if (guardActor.platformer.isGrounded > 0 || isFloating)
          {
            ChooseNextWaypoint();
          }
        }
        // Boredom counts calls where the actor moved away from the target and is reset only when a
        // new waypoint is chosen, so 60 such calls in total force a new choice.
        if (distancePrev < distanceNow)
        {
          boredom++;
          if (boredom == boredomMaxFrames)
          {
            ChooseNextWaypoint();
          }
        }

        // ChooseNextWaypoint may leave currentWaypoint null. invisibleFrames starts at 0, so the
        // first lost sight triggers a search at once.
        if (currentWaypoint != null && !currentWaypoint.IsVisible(guardActor.SightPosition))
        {
          if ((--invisibleFrames) <= 0)
          {
            currentWaypoint = WaypointManager.Current.GetNearestWaypointInArea(group, guardActor.SightPosition, 300);
          }
        }
        else
        {
          invisibleFrames = invisibleMaxFrames; // reset
        }
      }
      // Memory changes only when the target changes. Losing every waypoint clears memory and stops
      // the actor.
      if (currentWaypoint != oldWaypoint)
      {
        if (currentWaypoint == null)
        {
          Standing = true;
          waypointMemory.Clear();
        } // walking
        else
        {
          RememberWay();
        }
      }
      // Kept for the next call's moving-away comparison.
      oldPosition = guardActor.SightPosition;
    }

    private void ChooseNextWaypoint()
    {
      Waypoint target = currentWaypoint.GetConnected(waypointMemory.ToArray());
      boredom = 0;
      currentWaypoint = target;
    }

    private void RememberWay()
    {
      waypointMemory.Enqueue(currentWaypoint);
      // Keeps at most four entries, dropping the oldest first.
      if (waypointMemory.Count > waypointMemorySize)
      {
        waypointMemory.Dequeue();
      }
    }
  }
}
