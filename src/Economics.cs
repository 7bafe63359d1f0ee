/*
 * Reads the economics mode from remote settings; unset gives None.
 */
using UnityEngine;

public static class Economics {
	public enum Mode {
		None,
		Coins
	}

	public static Mode EconomicsMode { get { return (Mode)RemoteSettings.GetInt("ECONOMICS_MODE", 0); } }
}
