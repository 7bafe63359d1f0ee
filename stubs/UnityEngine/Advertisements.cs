// Stand-in for Unity Ads (UnityEngine.Advertisements): placements are ready and an ad "plays" with
// no screen; its result reaches the callback on a later frame, never inside Show.
using System;

namespace UnityEngine.Advertisements {
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions {
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement {
		// Test switches: whether placements are ready, and the result a shown ad reports.
		public static bool testReady = true;
		public static ShowResult testResult = ShowResult.Finished;

		public static bool IsReady(string placementId) { return testReady; }

		public static void Show(string placementId, ShowOptions options) {
			ShowResult result = testReady ? testResult : ShowResult.Failed;
			MonoBehaviour.nextFrame.Add(() => options?.resultCallback?.Invoke(result));
		}
	}
}
