/*
 * A circuit wire drawn as a line mesh that routes from its own origin through a list of points
 * using only horizontal and vertical legs. It swaps between the on and off materials as signals
 * arrive. The points are stored as an "x,y;" string, edited in game through the nested custom
 * editor and sorted by distance from the origin. GeneratePoints turns them into corner vertices,
 * and GenerateMesh then builds the line indices and tiling UVs from those vertices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Butcher.CameraUtils;
using Butcher.Core;
using Butcher.Game.Components;
using Butcher.Game.Level;
using Butcher.InGameEditor;
using UnityEngine;
using UnityShared.Common;
using Object = System.Object;

namespace Butcher.Game.Objects
{
	public class Wire : CircuitElement
	{
		[SerializeField]
		private Material onMaterial;
		[SerializeField]
		private Material offMaterial;

		private MeshFilter meshFilter;
		private Renderer renderer;

		private Vector3[] points;
		private Vector3[] normals;

		private EventObject eventObject;

		[SerializeField]
		private float textureSize = 16;

		private enum WalkMode
		{
			HORIZONTAL,
			VERTICAL,
			START
		}

		private List<Vector3> walkThroughPoints = new List<Vector3>();

		public CircuitSignal State
		{
			get { return state; }
			set
			{
				state = value;
				BroadcastSignal(state);

				if(eventObject != null)
					eventObject.Trigger("change_state", state);

				renderer.sharedMaterial = state == CircuitSignal.ON ? onMaterial : offMaterial;
			}
		}

		private void CustomEditorPoints()
		{}

		[SpawnerCustomEditor(typeof(PointsCustomEditor))]
		[Spawner("0,0;16,0")]
		public string WalkThroughPointsCode
		{
			get { return PointsToString(walkThroughPoints); }
			set
			{
				walkThroughPoints = StringToPoints(value);
				// Sorting by distance from the origin means the order the points were typed in
				// does not decide the route.
				walkThroughPoints.Sort(ComparePoints);

				GenerateMesh();
			}
		}

		private static int ComparePoints(Vector3 a, Vector3 b)
		{
			// Squared lengths give the same order without a square root. For example, (3,4) scores
			// 25 and sorts before (0,6) at 36.
			float ha = a.sqrMagnitude;
			float hb = b.sqrMagnitude;

			return ha.CompareTo(hb);
		}

		private class PointsCustomEditor : SpawnerCustomEditor
		{
			private List<Vector3> points;
			private int selected = -1;

			bool gizmosChanged = false;

			public override void DrawEditor(ref bool changed)
			{
				GUILayout.Label("CTRL - Create wire point");
				GUILayout.Label("ALT - Delete wire point");

				// A finished edit is reported to the spawner once, and then the flag is cleared.
				changed = gizmosChanged;
				gizmosChanged = false;
			}

			public override void DrawGizmos()
			{
				Color prevColor = GUI.color;
				GUI.color = Color.cyan;

				for(int i = 0; i < points.Count; i++)
				{
					Vector3 point = spawner.transform.position + points[i];
					DrawPoint(point);
				}

				HandleEvents();

				GUI.color = prevColor;
			}

			private void HandleEvents()
			{
				Vector2 cursorPosition = Pixelation.Instance.EditorCursorPosition;

				if(Event.current.type == EventType.MouseDown)
				{
					if(EditorManager.Instance.IsCtrl)
					{
						// Ctrl+click adds a point relative to the spawner and selects it so a drag
						// can place it. The change is reported at mouse up.
						points.Add(cursorPosition - (Vector2) spawner.transform.position);
						selected = points.Count - 1;
					}
					else
					{
						// A plain click selects a point near the cursor through ChooseClosest with
						// 8 passed. Holding Alt removes that point at once.
						selected = points.ChooseClosest(cursorPosition - (Vector2) spawner.transform.position, 8);

						if(EditorManager.Instance.IsAlt && selected >= 0)
						{
							points.RemoveAt(selected);
							selected = -1;
							gizmosChanged = true;
						}
					}
				}

				if(Event.current.type == EventType.MouseDrag && selected >= 0)
					points[selected] = Pixelation.Instance.EditorCursorPosition - (Vector2) spawner.transform.position;

				if(Event.current.type == EventType.MouseUp && selected >= 0)
				{
					selected = -1;
					gizmosChanged = true;
				}
			}

			public override object GetData()
			{
				return PointsToString(points);
			}

			public override void SetData(Object data)
			{
				points = StringToPoints(data.ToString());
			}
		}

		private static void DrawPoint(Vector2 pos)
		{
			pos = Pixelation.Instance.GameWorldToScreen(pos);

			var style = new GUIStyle(GUI.skin.label);
			style.alignment = TextAnchor.MiddleCenter;
			GUI.Label(new Rect(pos.x - 15, pos.y - 15, 30, 30), "O", style);
		}

		private static string PointsToString(List<Vector3> points)
		{
			var builder = new StringBuilder();
			for(int i = 0; i < points.Count; i++)
			{
				Vector3 p = points[i];
				// Coordinates are truncated to int and every pair ends in ';', so (16.7, 0)
				// becomes "16,0;".
				builder.Append((int) p.x);
				builder.Append(",");
				builder.Append((int) p.y);
				builder.Append(";");
			}

			return builder.ToString();
		}

		private static List<Vector3> StringToPoints(string value)
		{
			var split = value.Split(';');
			var list = new List<Vector3>();

			for(int i = 0; i < split.Length; i++)
			{
				var p = split[i].Split(',');

				// Pieces without exactly two parts, such as the empty piece after a trailing ';',
				// are skipped. Pieces that fail int.Parse are skipped too.
				if(p.Length == 2)
				{
					try
					{
						var v = new Vector3(int.Parse(p[0]), int.Parse(p[1]));
						list.Add(v);
					}
					catch(Exception)
					{}
				}
			}

			return list;
		}


		private void GenerateMesh()
		{
			GeneratePoints();

			if(meshFilter.mesh != null)
				Destroy(meshFilter.mesh);

			var mesh = new Mesh();

			var indices = new int[points.Length*2];
			var textureCoords = new Vector2[points.Length];

			for(int i = 0; i < points.Length - 1; i++)
			{
				// Segment i fills index slots 2i and 2i+1, joining vertex i to vertex i+1 in the
				// Lines topology.
				int n = i << 1;
				indices[n] = i;
				indices[n + 1] = i + 1;
			}

			for(int i = 0; i < points.Length; i++)
			{
				Vector3 p = points[i];
				// UVs are the position divided by textureSize. With a size of 16, a vertex at x =
				// 32 gets u = 2, so the texture repeats every 16 units.
				textureCoords[i] = new Vector2(p.x/textureSize, p.y/textureSize);
			}

			mesh.vertices = points;
			mesh.normals = normals;
			mesh.uv = textureCoords;

			mesh.SetIndices(indices, MeshTopology.Lines, 0);

			meshFilter.mesh = mesh;
		}

		private void GeneratePoints()
		{
			var finalPoints = new List<Vector3>();
			var finalNormals = new List<Vector3>();

			int wayPointCount = walkThroughPoints.Count;
			int localNormalX = 0;
			int localNormalY = 0;

			Vector3 currPoint = Vector3.zero;

			// For each waypoint, the current point and one corner are emitted, and the last
			// waypoint is added after the loop. The normals list holds the leg directions as -1, 0
			// or 1 per axis.
			for(int ind = 0; ind < wayPointCount; ind++)
			{
				Vector3 wayPoint = walkThroughPoints[ind];

				finalNormals.Add(new Vector3(localNormalX, localNormalY));
				finalPoints.Add(currPoint);

				int nextNormalX = Math.Sign(wayPoint.x - currPoint.x);
				int nextNormalY = Math.Sign(wayPoint.y - currPoint.y);

				WalkMode mode = WalkMode.HORIZONTAL;

				bool XReverse = nextNormalX == -localNormalX;
				bool YReverse = nextNormalY == -localNormalY;

				// The route keeps the incoming axis unless that would reverse it. Arriving along
				// +x at (16,16), the next waypoint (0,32) would reverse x, so the corner is
				// (16,32): up first, then left.
				if(XReverse && !YReverse)
				{
					mode = WalkMode.HORIZONTAL;
				}
				else if(YReverse && !XReverse)
				{
					mode = WalkMode.VERTICAL;
				}
				else if(localNormalX != 0 && localNormalY == 0)
				{
					mode = WalkMode.VERTICAL;
				}
				else
				{
					mode = WalkMode.HORIZONTAL;
				}

				Vector3 p;

				if(mode == WalkMode.VERTICAL)
					p = new Vector3(wayPoint.x, currPoint.y);
				else
					p = new Vector3(currPoint.x, wayPoint.y);

				finalNormals.Add(new Vector3(nextNormalX, nextNormalY));
				finalPoints.Add(p);


				localNormalX = Math.Sign(wayPoint.x - p.x);
				localNormalY = Math.Sign(wayPoint.y - p.y);

				currPoint = wayPoint;
			}

			finalNormals.Add(new Vector3(localNormalX, localNormalY));
			finalPoints.Add(currPoint);

			points = finalPoints.ToArray();
			normals = finalNormals.ToArray();
		}

		private void Awake()
		{
			points = new Vector3[0];

			meshFilter = GetComponent<MeshFilter>();
			renderer = GetComponent<Renderer>();
			eventObject = GetComponent<EventObject>();
		}

		private void Start()
		{
			GenerateMesh();
		}

		private void SwitchToState(CircuitSignal state)
		{
			if(this.state != state)
			{
				this.state = state;
			}
		}

		private void DebugUpdate()
		{
			Vector3 p = transform.position;
			Debug.DrawLine(p + new Vector3(-2, -2), p + new Vector3(2, 2), Color.green);
			Debug.DrawLine(p + new Vector3(2, -2), p + new Vector3(-2, 2), Color.green);

			for(int i = 0; i < walkThroughPoints.Count; i++)
			{
				p = transform.position + walkThroughPoints[i];
				Debug.DrawLine(p + new Vector3(-2, -2), p + new Vector3(2, 2), Color.red);
				Debug.DrawLine(p + new Vector3(2, -2), p + new Vector3(-2, 2), Color.red);
			}

			for(int i = 0; i < points.Length; i++)
			{
				p = transform.position + points[i];
				Debug.DrawLine(p + new Vector3(-2, 0), p + new Vector3(2, 0), Color.yellow);
				Debug.DrawLine(p + new Vector3(0, -2), p + new Vector3(0, 2), Color.yellow);
			}
		}

		protected override void ProcessSignal(CircuitSignal signal)
		{
			// Incoming signals go through State, which rebroadcasts them even when they are
			// unchanged.
			State = signal;
		}
	}
}
