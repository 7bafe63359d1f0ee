using UnityEngine;

/// <summary>
/// Measures seconds of Time.unscaledTime since it started or was last reset.
/// </summary>
public class UnityTimer {
	private float startTime;

	public static UnityTimer Start() {
		return new UnityTimer { startTime = Time.unscaledTime };
	}

	public float Total { get { return Time.unscaledTime - startTime; } }

	public float Reset() {
		float total = Total;
		startTime = Time.unscaledTime;
		return total;
	}
}
