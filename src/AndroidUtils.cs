/*
 * True when the screen reports at least one cutout.
 */
using UnityEngine;

public static class AndroidUtils {
	public static bool IsNotch { get { return Screen.cutouts.Length > 0; } }
}
