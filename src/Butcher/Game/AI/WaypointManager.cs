/*
 * Creates one WaypointGroup per GroupType when it awakes, each on its own physics layer, and
 * serves as the shared entry point through the static Current. Callers pick a group by enum value,
 * which is used directly as an index into both the layers and groups arrays. Waypoints are found
 * by physics: an overlap sphere plus a line-of-sight check for the nearest one, and a ray along z
 * to pick one at a point.
 */
using UnityEngine;
using System.Collections.Generic;
using Butcher.Game.AI;

namespace Butcher.Game.AI
{
  public class WaypointManager : MonoBehaviour
  {
    /// <summary>
    /// The order here must match the layers array and the setupGroup calls, because (int)type
    /// indexes both arrays.
    /// </summary>
    public enum GroupType
    {
      WALKING_ENEMY,
      FLYING_ENEMY,
      NINJA_ENEMY,
      SPECIAL_ENEMY,
    };

    private static WaypointManager instance;
    private static int levelLayerMask;

    /// <summary>
    /// Layer numbers from NameToLayer; the queries turn one into a mask with 1 &lt;&lt; layer.
    /// </summary>
    private static int[] layers;

    private WaypointGroup[] groups;

    [SerializeField]
    public Material editorDisplayMaterial;


    private WaypointManager()
    {
    }

    public static WaypointManager Current
    {
      get
      {
        return instance;
      }
    }

    public static int LevelLayerMask
    {
      get
      {
        return levelLayerMask;
      }
    }

    /*
     * Waypoint editing
     */
    public WaypointGroup GetGroup(WaypointManager.GroupType type)
    {
      return groups[(int)type];
    }

    public List <Waypoint> AllWaypointsList
    {
      get
      {
        List<Waypoint> all = new List<Waypoint>();
        for (int i = 0; i < groups.Length; i++)
        {
          all.AddRange(groups[i].waypoints);
        }
        return all;
      }
    }

    public int GroupCount
    {
      get
      {
        return groups.Length;
      }
    }

    private void Awake()
    {
      // Current stays null until this Awake has run.
      instance = this;

      // Cache layer masks

      layers = new int[] {
        LayerMask.NameToLayer("WaypointWalking"),
        LayerMask.NameToLayer("WaypointFlying"),
        LayerMask.NameToLayer("WaypointNinja"),
        LayerMask.NameToLayer("WaypointSpecial")
      };

      // Unlike layers, this is already a bit mask and is passed to the visibility checks
      // unchanged.
      levelLayerMask = LayerMask.GetMask("LevelObstacle");

      System.Array groupTypes = System.Enum.GetValues(typeof(GroupType));

      // One slot per enum value; each setupGroup call fills the slot for its type.
      groups = new WaypointGroup[groupTypes.Length];

      setupGroup(GroupType.WALKING_ENEMY, new Color32(41, 142, 245, 255), new Color32(82, 163, 246, 255));
      setupGroup(GroupType.FLYING_ENEMY, new Color32(190, 82, 82, 255), new Color32(202, 118, 118, 255));
      setupGroup(GroupType.NINJA_ENEMY, new Color32(112, 190, 82, 255), new Color32(142, 202, 118, 255));
      setupGroup(GroupType.SPECIAL_ENEMY, new Color32(255, 0, 0, 255), new Color32(130, 0, 0, 255));


    }

    private void setupGroup(GroupType groupType, Color nodeColor, Color linkColor)
    {
      groups[(int)groupType] = WaypointGroup.Create(layers[(int)groupType], transform, nodeColor, linkColor);
    }

    public Waypoint AddWaypoint(GroupType type, Vector2 position)
    {
      return groups[(int)type].AddWaypoint(position);
    }

    public Waypoint GetNearestWaypointInArea(GroupType type, Vector2 position, float radius)
    {
      float minMagnitude = float.PositiveInfinity;

      // Only colliders on this group's layer within radius are returned, and the 2D position is
      // used with z = 0.
      Collider[] out_colliders = Physics.OverlapSphere(position, radius, 1 << layers[(int)type]);

      Waypoint nearestWaypoint = null;
      for (int i = 0; i < out_colliders.Length; i++)
      {
        var wcollider = out_colliders[i];
        var transformDelta = (Vector2)wcollider.transform.position - position;
        var transformDeltaMagnitude = transformDelta.magnitude;
        // Keeps the closest candidate by xy distance that also has a clear line to position; a
        // nearer waypoint behind a LevelObstacle is skipped in favour of a farther visible one,
        // and null is returned when none qualifies.
        if (transformDeltaMagnitude < minMagnitude && 
            UnityShared.Common.Utils.IsVisible(position, transformDelta, transformDeltaMagnitude, levelLayerMask))
        {
          minMagnitude = transformDeltaMagnitude;
          nearestWaypoint = wcollider.GetComponent<Waypoint>();
        }
      }

      return nearestWaypoint;
    }

    // Get a waypoint at a certain position by casting a ray along the Z axis, starting at -256
    public Waypoint ProbeWaypoint(GroupType type, Vector2 position)
    {
      RaycastHit result;
      // The ray starts 256 units back along -z and travels up to 2048 units forward, so it passes
      // through the waypoint trigger boxes at that xy point.
      if (Physics.Raycast(new Ray((Vector3)position + Vector3.back * 256, Vector3.forward), 
          out result,
          2048f,
          1 << layers[(int)type]))
      {
        return result.collider.GetComponent<Waypoint>();
      }
      return null;
    }

    public void RemoveWaypoint(GroupType type, Waypoint w)
    {
      // A null waypoint is ignored.
      if (w == null)
      {
        return;
      }
      groups[(int)type].RemoveWaypoint(w);
    }
  }
}
