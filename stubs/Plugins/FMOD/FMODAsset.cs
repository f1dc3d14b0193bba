// Stand-in for FMODAsset of FMOD's legacy Unity integration (FMOD is not here): an asset naming one FMOD event by its path.
public class FMODAsset : UnityEngine.Object {
	// "event:/..."
	public string path;
}
