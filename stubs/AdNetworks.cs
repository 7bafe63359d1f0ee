// Stand-ins for the AdMob and IronSource ad networks (IAdNetwork): every ad type is ready, a shown
// ad reports Finished on a later frame through a coroutine on the given GameObject, and a banner
// shows until Hide with a non-zero height.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Advertisements;

internal class StandInAdNetwork : IAdNetwork {
	private readonly string name;
	private readonly GameObject host;
	private bool bannerShown;

	protected StandInAdNetwork(string name, GameObject host) {
		this.name = name;
		this.host = host;
	}

	public string GetName() { return name; }
	public int BannerHeight() { return bannerShown ? 150 : 0; }
	public bool IsReady(AdType type) { return true; }
	public void OnApplicationPause(bool pauseStatus) { }

	public void Show(AdType type, Action<ShowResult> callback = null) {
		if (type == AdType.Banner) {
			bannerShown = true;
		} else {
			host.GetComponent<MonoBehaviour>().StartCoroutine(Report(callback));
		}
	}

	private IEnumerator Report(Action<ShowResult> callback) {
		yield return null;
		callback?.Invoke(ShowResult.Finished);
	}

	public void Hide() { bannerShown = false; }
}

internal class AdmobAds : StandInAdNetwork {
	public AdmobAds(GameObject host) : base("Admob", host) { }
}

internal class IronSourceAds : StandInAdNetwork {
	public IronSourceAds(GameObject host) : base("IronSource", host) { }
}
