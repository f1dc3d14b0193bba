// Stand-in for UnityEngine.PhysicMaterial (the engine is not here): the game only tells materials apart (lava, flesh...), so it is a named asset.
namespace UnityEngine {
	public class PhysicMaterial : Object {
		public PhysicMaterial() {
		}

		public PhysicMaterial(string name) {
			this.name = name;
		}
	}
}
