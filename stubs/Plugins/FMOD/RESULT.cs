// Stand-in for FMOD's RESULT codes (FMOD is not here): what every FMOD call answers; the game checks OK, the stand-in also answers the errors below.
namespace FMOD {
	public enum RESULT {
		OK,
		ERR_FILE_NOTFOUND,
		ERR_FILE_BAD,
		ERR_EVENT_NOTFOUND,
		ERR_INVALID_HANDLE,
		ERR_INVALID_PARAM
	}
}
