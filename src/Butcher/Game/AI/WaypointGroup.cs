/*
 * Holds every waypoint placed on one physics layer, gives new waypoints the group's colours and
 * current visibility, and forwards saving and loading to Waypoint. Loading first destroys every
 * waypoint in the group, then recreates them through AddWaypoint, so they land in this group's
 * list with its layer and colours.
 */
using UnityEngine;
using System.Collections.Generic;
using Butcher.Game.AI;
using System;
using System.IO;

namespace Butcher.Game.AI
{
  public class WaypointGroup : MonoBehaviour
  {
    /// <summary>
    /// A layer number, not a bit mask; it is passed to Waypoint.Create as the layer of each new
    /// object.
    /// </summary>
    private LayerMask mask;
    private bool renderingEnabled = false;

    public LinkedList<Waypoint> waypoints = new LinkedList<Waypoint>();

    private Color nodeColor;
    private Color linkColor;

    /*
     * Static constructor and creator
     */
    public static WaypointGroup Create(LayerMask mask, Transform parent, Color nodeColor, Color linkColor)
    {
      GameObject gobj = new GameObject(LayerMask.LayerToName(mask));
      gobj.transform.parent = parent;
      gobj.transform.position = parent.position;

      WaypointGroup group = gobj.AddComponent<WaypointGroup>();
      group.mask = mask;

      group.nodeColor = nodeColor;
      group.linkColor = linkColor;
      return group;
    }

    /*
     * Rendering of waypoints
     */
    public void SetEditorVisible(bool visible)
    {
      // Remembered so that waypoints added later start with the same visibility.
      renderingEnabled = visible;
      foreach (Waypoint w in waypoints)
      {
        if (w != null)
        {
          w.SetEditorVisible(visible);
        }
      }
    }

    /*
     * Manage waypoints 
     */
    public Waypoint AddWaypoint(Vector2 position)
    {
      Waypoint newWaypoint = Waypoint.Create(mask, transform);

      // Create leaves the renderer disabled, so setting Position here does not build a mesh;
      // SetEditorVisible builds it afterwards if the group is shown.
      newWaypoint.Position = position;
      newWaypoint.linkColor = linkColor;
      newWaypoint.nodeColor = nodeColor;
      newWaypoint.SetEditorVisible(renderingEnabled);

      waypoints.AddLast(newWaypoint);

      return newWaypoint;
    }

    public Waypoint AddWaypoint(float x, float y)
    {
      return AddWaypoint(new Vector2(x, y));
    }

    /// <summary>
    /// Does nothing for a waypoint that is not in this group, and unlinks it from its neighbours
    /// before destroying it so that no node keeps a reference to it.
    /// </summary>
    public void RemoveWaypoint(Waypoint w)
    {
      LinkedListNode<Waypoint> node = waypoints.Find(w);
      if (node != null)
      {
        w.DisconnectFromAll();
        waypoints.Remove(node);
        Destroy(w.gameObject);
      }
    }

    public void RemoveAllWaypoints()
    {
      // Free memory first
      foreach (Waypoint w in waypoints)
      {
        // Every node is going away, so only local lists are cleared instead of unlinking neighbour
        // by neighbour.
        w.OnBeforeDestroyAll();
        Destroy(w.gameObject);
      }
      waypoints.Clear();
    }

    /*
     * File I/O
     */
    public void Save(BinaryWriter writer)
    {
      Waypoint[] waypointsArray = new Waypoint[waypoints.Count];
      waypoints.CopyTo(waypointsArray, 0);

      Waypoint.Save(writer, waypointsArray);
      // End-of-groups marker that Load reads back.
      writer.Write(false); // no more groups after this one
    }

    public void Load(BinaryReader reader)
    {
      RemoveAllWaypoints();
      // The float overload of AddWaypoint serves as the creator, so each loaded node is created
      // inside this group.
      Waypoint.Load(reader, AddWaypoint);
      reader.ReadBoolean(); // no further groups at the moment
    }
  }
}
