// Stand-in for Steamworks.NET's SteamUserStats (no Steam client here): as when Steam is not running, every call fails and returns false.
namespace Steamworks {
	public static class SteamUserStats {
		public static bool RequestCurrentStats() {
			return false;
		}

		public static bool GetStat(string name, out int data) {
			data = 0;
			return false;
		}

		public static bool SetStat(string name, int data) {
			return false;
		}

		public static bool SetAchievement(string name) {
			return false;
		}

		public static bool StoreStats() {
			return false;
		}
	}
}
