using UnityEngine;

public static class ResizeBySafeAreaTop {
	// Pretends a notched screen.
	public static bool DEBUG = false;
	private const float DEBUG_INSET = 80f;

	/// <summary>
	/// Lowers the chosen edges by the screen's top inset.
	/// </summary>
	public static void ResizeBySafeArea(RectTransform rt, bool lowerTop, bool lowerBottom) {
		float inset = DEBUG ? DEBUG_INSET : Screen.height - Screen.safeArea.yMax;
		if (lowerTop) {
			rt.offsetMax -= new Vector2(0f, inset);
		}
		if (lowerBottom) {
			rt.offsetMin -= new Vector2(0f, inset);
		}
	}
}
