// Stand-in for FMOD's VECTOR (FMOD is not here): a position or direction in FMOD's 3D attributes.
namespace FMOD {
	public struct VECTOR {
		public float x;
		public float y;
		public float z;
	}
}
