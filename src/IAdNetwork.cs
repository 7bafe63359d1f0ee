/*
 * Ad kinds, the game flows ads belong to, and the interface each ad network implements; Show may
 * report its result through a callback.
 */
using System;
using UnityEngine.Advertisements;

public enum AdType {
	Interstitial,
	Rewarded,
	Banner
}

public enum AdFlow {
	Change,
	Create,
	Quest,
	Colorize,
	Greenscreen,
	BuySlime,
	Guess,
	GetEnergy,
	GetEnergyBackup,
	PlaySlime
}

public interface IAdNetwork {
	string GetName();
	int BannerHeight();
	bool IsReady(AdType type);
	void OnApplicationPause(bool pauseStatus);
	void Show(AdType type, Action<ShowResult> callback = null);
	void Hide();
}
