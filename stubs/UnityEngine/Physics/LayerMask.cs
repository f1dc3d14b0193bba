// Stand-in for UnityEngine.LayerMask (the engine is not here): a bit mask of layers, with a fixed table of the layer names the game asks for.
using System;

namespace UnityEngine {
	[Serializable]
	public struct LayerMask {
		// Unity's built-in layers first (0-5), then the game's own layers from 8 on, as its project would list them.
		static readonly string[] names = {
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Destroyable", "ActorObstacle", "LevelOneWay", "InteractiveObjects", "LevelObstacle", "PhysicsDangers", "Shield", "Dangers",
			"PhysicalNoOneWay", "WaypointWalking", "WaypointFlying", "WaypointNinja", "WaypointSpecial", "Player", "Enemy", "Animal",
			"FluidObstacle", "", "", "", "", "", "", ""
		};

		int m_Mask;

		public int value {
			get { return m_Mask; }
			set { m_Mask = value; }
		}

		public static implicit operator int(LayerMask mask) {
			return mask.m_Mask;
		}

		public static implicit operator LayerMask(int mask) {
			LayerMask result;
			result.m_Mask = mask;
			return result;
		}

		// -1 for a name that is not in the table.
		public static int NameToLayer(string layerName) {
			if (string.IsNullOrEmpty(layerName)) return -1;
			return Array.IndexOf(names, layerName);
		}

		// "" for a layer without a name.
		public static string LayerToName(int layer) {
			return layer >= 0 && layer < names.Length ? names[layer] : "";
		}

		public static int GetMask(params string[] layerNames) {
			int mask = 0;
			foreach (string name in layerNames) {
				int layer = NameToLayer(name);
				if (layer >= 0) mask |= 1 << layer;
			}
			return mask;
		}

		public override string ToString() {
			return m_Mask.ToString();
		}
	}
}
