// Stand-in for the AndroidGoodies plug-in (DeadMosquito.AndroidGoodies): there is no device, so
// opening an app only logs what it would open.
namespace DeadMosquito.AndroidGoodies {
	public static class AGApps {
		public static void OpenInstagramProfile(string profileId) {
			UnityEngine.Debug.Log("Opening Instagram profile: " + profileId);
		}
	}
}
