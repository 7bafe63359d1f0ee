/// <summary>
/// Adapts the Unity Ads SDK to IAdNetwork by mapping rewarded and interstitial ad types to the
/// placement ids "rewardedVideo" and "video". Banners always report not ready and a height of zero.
/// Show passes the SDK's result to the given callback, and the pause and hide methods do nothing.
/// </summary>
internal class UnityAds : IAdNetwork {
    private System.Collections.Generic.Dictionary<AdType, string> types = 
        new System.Collections.Generic.Dictionary<AdType, string>()
        {
            { AdType.Rewarded, "rewardedVideo" },
            { AdType.Interstitial, "video" }
        };

    public string GetName() {
        return "Unity";
    }

    public int BannerHeight() {
        return 0;
    }

    public bool IsReady(AdType type) {
        if (type == AdType.Banner) return false;
        return UnityEngine.Advertisements.Advertisement.IsReady(types[type]);
    }

    public void OnApplicationPause(bool pauseStatus) {}

    public void Show(AdType type, System.Action<UnityEngine.Advertisements.ShowResult> callback) {
        var options = new UnityEngine.Advertisements.ShowOptions
        {
            resultCallback = (UnityEngine.Advertisements.ShowResult res) => {
                callback(res);
            }
        };
        UnityEngine.Advertisements.Advertisement.Show(types[type], options);
    }

    public void Hide() {}
}
