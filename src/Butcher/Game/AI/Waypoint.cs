/*
 * Makes one node of a navigation graph that AI actors walk between, and draws it with line meshes
 * while the level editor shows it. Links are directed: a two-way link puts each node in the
 * other's connections list, while a one-way link from A to B puts B in A's connections and A in
 * B's oneWays. The connect and disconnect methods keep both lists in step and rebuild the meshes
 * of every node whose drawing changed. Save writes a whole array of nodes as integer references,
 * and Load rebuilds the graph in two passes. Awake must run before any link method, because the
 * lists and the mesh are created there.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

namespace Butcher.Game.AI
{
  public class Waypoint : MonoBehaviour
  {
    // Editor settings
    public Color nodeColor;
    public Color linkColor;

    // Internal components
    public Renderer renderer;

    /// <summary>
    /// Outgoing links, which are the neighbours this node draws lines to and that GetConnected
    /// chooses from; isConnectedTo looks only here.
    /// </summary>
    private List<Waypoint> connections;
    /// <summary>
    /// Nodes that hold a one-way link pointing at this node, so that unlinking and moving can reach
    /// back to them.
    /// </summary>
    private List<Waypoint> oneWays;

    /// <summary>
    /// Created in Awake, attached to the MeshFilter in Start, and rebuilt in place by
    /// UpdateEditorMesh.
    /// </summary>
    private Mesh mesh;

    // Internal state
    private int index = -1;
    /// <summary>
    /// Scratch list that GetConnected clears and reuses on each call to avoid allocating a new list
    /// every frame.
    /// </summary>
    private List<Waypoint> tmpSelected = new List<Waypoint>();

    public Waypoint()
    {
    }

    // Global selection
    private static Waypoint selected = null;

    // Position property to avoid floating position
    public Vector2 Position
    {
      get
      {
        return transform.position;
      }

      set
      {
        // Snaps to whole units with Floor, so (3.7, -1.2) is stored as (3, -2), and always places
        // the node at z = -32.
        transform.position = new Vector3(Mathf.Floor(value.x), Mathf.Floor(value.y), -32.0f);

        // Lines to this node are drawn by nodes in either list, so their meshes are rebuilt too;
        // nothing is rebuilt while this node is hidden.
        if (renderer.enabled)
        {
          UpdateEditorMesh();
          for (int i = 0; i < connections.Count; i++)
          {
            connections[i].UpdateEditorMesh();
          }
          for (int i = 0; i < oneWays.Count; i++)
          {
            oneWays[i].UpdateEditorMesh();
          }
        }
      }
    }

    // Global selected getter / setter
    public static Waypoint Selected
    {
      get
      {
        return selected;
      }
      set
      {
        // Re-selecting the current node does nothing, so meshes are not rebuilt for no change.
        if (selected == value)
          return;

        // Both the new and the previous node are rebuilt, so the white box moves to the new node
        // and the old one goes back to nodeColor.
        var previousSelected = selected;

        if (value != null)
        {
          selected = value;
          selected.UpdateEditorMesh();
        }
        else 
        {
          selected = null;
        }

        if (previousSelected != null)
        {
          previousSelected.UpdateEditorMesh();
        }
      }
    }

    private void Awake()
    {
      renderer = GetComponent<Renderer>();
      renderer.sortingLayerName = "Topmost";

      connections = new List<Waypoint>();
      oneWays = new List<Waypoint>();

      mesh = new Mesh();
    }

    private void Start()
    {
      GetComponent<MeshFilter>().mesh = mesh;
      GetComponent<Renderer>().material = WaypointManager.Current.editorDisplayMaterial;
    }

    // Set per-object visibility
    public void SetEditorVisible(bool visible)
    {
      GetComponent<Renderer>().enabled = visible;
      if (visible) {
        UpdateEditorMesh();
      }
    }

    // Update the editor mesh when changes happen
    private void UpdateEditorMesh()
    {
      // Eight vertices make the four box edges as line pairs, and each connection adds six, so a
      // node with 2 connections gets 8 + 12 = 20 vertices.
      int numVertices = 8 + 6 * connections.Count;

      int[] indices = new int[numVertices];
      Vector3[] vertices = new Vector3[numVertices];
      Color[] colors = new Color[numVertices];

      Vector3 halfOffset = (Vector2.one * 0.5f);

      vertices[0] = new Vector3(-4, 4) + halfOffset;
      vertices[1] = new Vector3(4, 4) + halfOffset;
      vertices[2] = new Vector3(4, 4) + halfOffset;
      vertices[3] = new Vector3(4, -4) + halfOffset;
      vertices[4] = new Vector3(4, -4) + halfOffset;
      vertices[5] = new Vector3(-4, -4) + halfOffset;
      vertices[6] = new Vector3(-4, -4) + halfOffset;
      vertices[7] = new Vector3(-4, 4) + halfOffset;

      for (int i = 0; i < 8; i++)
      {
        // Write the color
        colors[i] = Selected == this ? Color.white : nodeColor;
      }

      for (int i = 0; i < connections.Count; i++)
      {
        int offset = i * 6;

        int vertexIndex = offset + 8;

        Vector3 delta = connections[i].transform.position - transform.position;

        Vector3 dirHat = delta.normalized;
        // The unit direction turned a quarter turn, used to offset lines sideways by one unit.
        Vector3 normalHat = new Vector3(dirHat.y, -dirHat.x);

        // A two-way link is drawn as two parallel lines one unit apart on each side; the last pair
        // is a zero-length line so that every connection still fills six slots.
        if (connections[i].isConnectedTo(this))
        {
          // 2-way connection
          vertices[vertexIndex++] = Vector3.zero + normalHat;
          vertices[vertexIndex++] = delta + normalHat;

          vertices[vertexIndex++] = Vector3.zero - normalHat;
          vertices[vertexIndex++] = delta - normalHat;

          vertices[vertexIndex++] = Vector3.zero;
          vertices[vertexIndex++] = Vector3.zero;
        }
        else
        {
          // 1-way connection
          vertices[vertexIndex++] = Vector3.zero;
          vertices[vertexIndex++] = delta;

          Vector3 dirOff = dirHat * (delta.magnitude * 0.5f - 8);
          vertices[vertexIndex++] = delta * 0.5f;
          vertices[vertexIndex++] = dirOff + normalHat * 4;
          vertices[vertexIndex++] = delta * 0.5f;
          vertices[vertexIndex++] = dirOff - normalHat * 4;
        }
      }

      for (int i = 8; i < colors.Length; i++)
      {
        colors[i] = linkColor;
      }

      // Identity indices: with MeshTopology.Lines each consecutive pair of vertices becomes one
      // segment.
      for (int i = 0; i < numVertices; i++)
      {
        indices[i] = i;
      }

      // When the mesh shrinks it is cleared first, because Unity rejects a vertex array smaller
      // than the indices still stored on the mesh.
      if (numVertices < mesh.vertexCount)
        mesh.Clear();

      // Upload mesh data to the GPU 
      mesh.vertices = vertices;
      mesh.colors = colors;
      mesh.SetIndices(indices, MeshTopology.Lines, 0);
    }

    /*
     * Static methods for waypoint creation / destruction.
     */
    public static Waypoint Create(LayerMask mask, Transform parent)
    {
      // The renderer starts disabled, and the trigger collider is what the manager's physics
      // queries find; the mask value is used directly as the layer number.
      GameObject gobj = new GameObject("Waypoint");
      gobj.transform.parent = parent;
      gobj.layer = mask;
      gobj.AddComponent<MeshRenderer>().enabled = false;
      gobj.AddComponent<MeshFilter>();

      var collider = gobj.AddComponent<BoxCollider>();
      collider.isTrigger = true;
      collider.size = new Vector3(16, 16, 64);

      return gobj.AddComponent<Waypoint>();
    }

    /*
     * Connections management
     */

    public Waypoint GetConnected(params Waypoint[] sortedExcluded)
    {
      // Prefers a random neighbour that is not in sortedExcluded. If every neighbour is excluded,
      // it returns the one found earliest in that array. For connections A, B, C and excluded [C,
      // A], it returns B; for excluded [C, A, B], it returns C. Self-links are skipped, and it
      // returns null when no other neighbour exists.
      Waypoint oldestWaypoint = null;
      int oldestIndex = int.MaxValue;

      tmpSelected.Clear();
      for (int i = 0; i < connections.Count; i++)
      {
        Waypoint w = connections[i];
        if (w != this)
        {
          int otherIndex = Array.IndexOf(sortedExcluded, w);
          if (otherIndex >= 0)
          {
            if (otherIndex < oldestIndex)
            {
              oldestIndex = otherIndex;
              oldestWaypoint = sortedExcluded[otherIndex];
            }
          }
          else
          {
            tmpSelected.Add(w);
          }
        }
      }

      if (tmpSelected.Count > 0)
      {
        // The integer Range excludes its upper bound, so any index from 0 to Count - 1 can be
        // picked.
        return tmpSelected[UnityEngine.Random.Range(0, tmpSelected.Count)];
      }

      if (oldestWaypoint != null)
      {
        return oldestWaypoint;
      }

      return null;
    }

    /// <summary>
    /// Adds the link in both directions without checking whether it already exists, then rebuilds
    /// both meshes because both ends draw the link.
    /// </summary>
    public Waypoint ConnectTo(Waypoint other)
    {
      connections.Add(other);
      other.connections.Add(this);

      UpdateEditorMesh();
      other.UpdateEditorMesh();
      return this;
    }

    /// <summary>
    /// Only this node draws the arrow, so only its mesh is rebuilt; the target just records the
    /// reverse reference.
    /// </summary>
    public Waypoint ConnectOneWayTo(Waypoint other)
    {
      connections.Add(other);
      other.oneWays.Add(this);

      UpdateEditorMesh();
      return this;
    }

    public Waypoint DisconnectFrom(Waypoint other)
    {
      if (other == null)
      {
        return this;
      }
      bool myConnection = isConnectedTo(other);
      bool otherConnection = other.isConnectedTo(this);
      // The three cases are a two-way link, an outgoing one-way link, and otherwise an incoming
      // one-way link from other; when the two nodes are not linked at all, the removals in the
      // last case find nothing to remove.
      if (myConnection && otherConnection)
      {
        connections.Remove(other);
        other.connections.Remove(this);

        UpdateEditorMesh();
        other.UpdateEditorMesh();
      }
      else if (myConnection && !otherConnection)
      {
        connections.Remove(other);

        try
        {
          other.oneWays.Remove(this);
        }
        catch (Exception)
        {
        }

        UpdateEditorMesh();
      }
      else
      {
        try
        {
          oneWays.Remove(other);
        }
        catch (Exception)
        {
        }
        
        other.connections.Remove(this);

        other.UpdateEditorMesh();
      }
      return this;
    }

    // Raycasts to see if our waypoint is visible from a certain position
    public bool IsVisible(Vector2 position)
    {
      return UnityShared.Common.Utils.IsVisible(transform.position, position, WaypointManager.LevelLayerMask);
    }

    // Works also with one way connections
    public bool isConnectedTo(Waypoint other)
    {
      return connections.IndexOf(other) > -1;
    }

    /// <summary>
    /// Also counts incoming one-way links.
    /// </summary>
    public bool isRelatedTo(Waypoint other)
    {
      return connections.IndexOf(other) > -1 || oneWays.IndexOf(other) > -1;
    }

    // Removes <reciprovative and explicit> links
    public void DisconnectFromAll()
    {
      // Works on copies because DisconnectFrom removes entries from the lists being walked, which
      // would shift the entries still to visit.
      Waypoint[] connectionsCopy = connections.ToArray();
      Waypoint[] oneWaysCopy = oneWays.ToArray();

      // First copy, then we can (safely) remove all connections.
      for (int i = 0; i < connectionsCopy.Length; i++)
      {
        DisconnectFrom(connectionsCopy[i]);
        connectionsCopy[i].UpdateEditorMesh();
      }
      // Clearing afterwards guarantees the lists end up empty whatever the individual removals
      // did.
      connections.Clear();

      for (int i = 0; i < oneWaysCopy.Length; i++)
      {
        DisconnectFrom(oneWaysCopy[i]);
        oneWaysCopy[i].UpdateEditorMesh();
      }
      oneWays.Clear();

      UpdateEditorMesh();
    }

    /// <summary>
    /// Drops this node's links without touching its neighbours, for use when the whole group is
    /// destroyed together.
    /// </summary>
    public void OnBeforeDestroyAll()
    {
      connections.Clear();
      oneWays.Clear();
    }

    /*
     * File I/O
     */
    public static void Save(BinaryWriter writer, Waypoint[] waypoints)
    {
      // The layout is: the count, then for each node its index, x, y, connection count and
      // connection indices, then true, then for each node its one-way count and indices, then
      // false. Indices are assigned to every node first, so that references can be written as
      // plain positions in the array.
      writer.Write(waypoints.Length);
      for (int i = 0; i < waypoints.Length; i++)
      {
        waypoints[i].index = i;
      }
      for (int i = 0; i < waypoints.Length; i++)
      {
        Waypoint waypoint = waypoints[i];

        writer.Write(waypoint.index);
        writer.Write(waypoint.Position.x);
        writer.Write(waypoint.Position.y);

        writer.Write(waypoint.connections.Count);
        for (int j = 0; j < waypoint.connections.Count; j++)
        {
          writer.Write(waypoint.connections[j].index);
        }
      }
      // Marker that tells Load a one-way section follows.
      writer.Write(true);
      for (int i = 0; i < waypoints.Length; i++)
      {
        Waypoint waypoint = waypoints[i];

        writer.Write(waypoint.oneWays.Count);
        for (int j = 0; j < waypoint.oneWays.Count; j++)
        {
          writer.Write(waypoint.oneWays[j].index);
        }
      }
      writer.Write(false);
    }

    public static Waypoint[] Load(BinaryReader reader, Func<float, float, Waypoint> waypointCreator)
    {
      // All nodes are created first, so that every index read later points at a live object; the
      // positions are filled in afterwards.
      int numWaypoints = reader.ReadInt32();

      Waypoint[] waypoints = new Waypoint[numWaypoints];
      for (int i = 0; i < numWaypoints; i++)
      {
        // Create waypoints to ensure valid references in the next step
        waypoints[i] = waypointCreator(0, 0);
      }
            
      for (int i = 0; i < numWaypoints; i++)
      {
        int index = reader.ReadInt32();
        // The stored index chooses the slot, so the records do not have to be in array order.
        Waypoint waypoint = waypoints[index];

        waypoint.Position = new Vector2(reader.ReadSingle(), reader.ReadSingle());

        int numConnections = reader.ReadInt32();
        waypoint.connections.Clear();
        for (int j = 0; j < numConnections; j++)
        {
          int connectionIndex = reader.ReadInt32();
          waypoint.connections.Add(waypoints[connectionIndex]);
        }
      }

      // When this flag is false, no one-way section is read and the oneWays lists keep whatever
      // the creator gave them.
      bool existsOneWay = reader.ReadBoolean();
      if (existsOneWay)
      {
        for (int i = 0; i < numWaypoints; i++)
        {
          Waypoint waypoint = waypoints[i];

          int numOneWays = reader.ReadInt32();
          waypoint.oneWays.Clear();
          for (int j = 0; j < numOneWays; j++)
          {
            int connectionIndex = reader.ReadInt32();
            waypoint.oneWays.Add(waypoints[connectionIndex]);
          }
        }
        // Consumes the closing false written after the one-way section.
        reader.ReadBoolean();
      }

      // Meshes are rebuilt only after every link is in place, because the rebuilds triggered while
      // positions were being set saw incomplete lists.
      for (int i = 0; i < numWaypoints; i++)
      {
        var waypoint = waypoints[i];
        if (waypoint.GetComponent<Renderer>().enabled)
        {
          waypoint.UpdateEditorMesh();
        }
      }

      return waypoints;
    }
  }
}
