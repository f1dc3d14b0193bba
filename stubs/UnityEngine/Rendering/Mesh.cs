// Stand-in for UnityEngine.Mesh and MeshFilter (the engine is not here): a mesh keeps its vertex data, index lists and bounds; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum MeshTopology {
		Triangles = 0,
		Quads = 2,
		Lines = 3,
		LineStrip = 4,
		Points = 5
	}

	public class Mesh : Object {
		Vector3[] verticesValue = new Vector3[0];
		Vector3[] normalsValue = new Vector3[0];
		Vector4[] tangentsValue = new Vector4[0];
		Vector2[] uvValue = new Vector2[0];
		Color32[] colorsValue = new Color32[0];
		List<int[]> indices = new List<int[]>();
		List<MeshTopology> topologies = new List<MeshTopology>();
		Bounds boundsValue;

		public Mesh() {
			name = "";
		}

		// The arrays go in and come out as copies, as in Unity.
		public Vector3[] vertices {
			get { return (Vector3[])verticesValue.Clone(); }
			set { verticesValue = Copy(value); }
		}

		public Vector3[] normals {
			get { return (Vector3[])normalsValue.Clone(); }
			set { normalsValue = Copy(value); }
		}

		public Vector4[] tangents {
			get { return (Vector4[])tangentsValue.Clone(); }
			set { tangentsValue = Copy(value); }
		}

		public Vector2[] uv {
			get { return (Vector2[])uvValue.Clone(); }
			set { uvValue = Copy(value); }
		}

		public Color[] colors {
			get { return Array.ConvertAll(colorsValue, c => (Color)c); }
			set { colorsValue = value == null ? new Color32[0] : Array.ConvertAll(value, c => (Color32)c); }
		}

		public Color32[] colors32 {
			get { return (Color32[])colorsValue.Clone(); }
			set { colorsValue = Copy(value); }
		}

		public int vertexCount {
			get { return verticesValue.Length; }
		}

		// In the mesh's own space.
		public Bounds bounds {
			get { return boundsValue; }
			set { boundsValue = value; }
		}

		static T[] Copy<T>(T[] source) {
			return source == null ? new T[0] : (T[])source.Clone();
		}

		// Empties the vertex data and the index lists.
		public void Clear() {
			verticesValue = new Vector3[0];
			normalsValue = new Vector3[0];
			tangentsValue = new Vector4[0];
			uvValue = new Vector2[0];
			colorsValue = new Color32[0];
			indices.Clear();
			topologies.Clear();
			boundsValue = new Bounds();
		}

		// Sets the index list of one submesh (and recomputes the bounds from the vertices).
		public void SetIndices(int[] indices, MeshTopology topology, int submesh) {
			if (indices == null) throw new ArgumentNullException("indices");
			foreach (int i in indices) {
				if (i < 0 || i >= verticesValue.Length) throw new ArgumentException("Mesh.SetIndices: index " + i + " is out of the " + verticesValue.Length + " vertices");
			}
			while (this.indices.Count <= submesh) {
				this.indices.Add(new int[0]);
				topologies.Add(MeshTopology.Triangles);
			}
			this.indices[submesh] = (int[])indices.Clone();
			topologies[submesh] = topology;
			RecalculateBounds();
		}

		public int[] GetIndices(int submesh) {
			return submesh >= 0 && submesh < indices.Count ? (int[])indices[submesh].Clone() : new int[0];
		}

		public void RecalculateBounds() {
			if (verticesValue.Length == 0) {
				boundsValue = new Bounds();
				return;
			}
			Vector3 lo = verticesValue[0], hi = verticesValue[0];
			foreach (Vector3 v in verticesValue) {
				lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), Math.Min(lo.z, v.z));
				hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), Math.Max(hi.z, v.z));
			}
			boundsValue.SetMinMax(lo, hi);
		}

		internal Mesh Duplicate() {
			var copy = new Mesh();
			copy.name = name;
			copy.verticesValue = verticesValue;
			copy.normalsValue = normalsValue;
			copy.tangentsValue = tangentsValue;
			copy.uvValue = uvValue;
			copy.colorsValue = colorsValue;
			foreach (int[] list in indices) copy.indices.Add(list);
			copy.topologies.AddRange(topologies);
			copy.boundsValue = boundsValue;
			return copy;
		}
	}

	public class MeshFilter : Component {
		Mesh sharedMeshValue;
		// Whether sharedMesh is this filter's own copy (made the first time mesh is read).
		[NonSerialized] bool ownsMesh;

		public Mesh sharedMesh {
			get { return sharedMeshValue; }
			set {
				sharedMeshValue = value;
				ownsMesh = false;
			}
		}

		// This filter's own mesh: reading it copies a shared mesh first, so that changes to it stay on this object.
		public Mesh mesh {
			get {
				if (sharedMeshValue == null) {
					sharedMeshValue = new Mesh();
					ownsMesh = true;
				} else if (!ownsMesh) {
					sharedMeshValue = sharedMeshValue.Duplicate();
					ownsMesh = true;
				}
				return sharedMeshValue;
			}
			set {
				sharedMeshValue = value;
				ownsMesh = true;
			}
		}
	}
}
