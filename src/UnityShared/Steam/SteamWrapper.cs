using Steamworks;
using UnityEngine;

namespace UnityShared.Steam {
	/// <summary>
	/// The game's way to Steam achievements and stats. Init once; when Steam is not running every call does nothing.
	/// While Steam runs, the component it puts on the game's object hands Steam's results to the game each frame and shuts Steam down at the end.
	/// </summary>
	public class SteamWrapper : MonoBehaviour {
		private static bool initialized;

		public static void Init(GameObject owner) {
			if (initialized) {
				return;
			}
			initialized = SteamAPI.Init();
			if (!initialized) {
				Debug.Log("Steam is not running: no achievements or stats.");
				return;
			}
			owner.AddComponent<SteamWrapper>();
		}

		public static void RequestStats() {
			if (initialized) {
				SteamUserStats.RequestCurrentStats();
			}
		}

		public static void UnlockAchievement(string name) {
			if (initialized && SteamUserStats.SetAchievement(name)) {
				SteamUserStats.StoreStats();
			}
		}

		/// <summary>
		/// Adds amount to an integer stat; nothing happens until Steam has sent the stats (RequestStats).
		/// </summary>
		public static void GrowStat(string name, int amount) {
			int value;
			if (initialized && SteamUserStats.GetStat(name, out value) && SteamUserStats.SetStat(name, value + amount)) {
				SteamUserStats.StoreStats();
			}
		}

		private void Update() {
			SteamAPI.RunCallbacks();
		}

		private void OnApplicationQuit() {
			if (initialized) {
				SteamAPI.Shutdown();
				initialized = false;
			}
		}
	}
}
