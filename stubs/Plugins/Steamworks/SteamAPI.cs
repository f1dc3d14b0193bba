// Stand-in for Steamworks.NET's SteamAPI (no Steam client here): it answers as the real API does when Steam is not running, so Init fails.
namespace Steamworks {
	public static class SteamAPI {
		// True only when a running Steam client accepts the game; there is none here.
		public static bool Init() {
			return false;
		}

		// Hands pending Steam results to the game; with no client there are none.
		public static void RunCallbacks() {
		}

		public static void Shutdown() {
		}
	}
}
