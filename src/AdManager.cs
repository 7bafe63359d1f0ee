using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

public class AdManager : MonoBehaviour {
	public static readonly bool DEBUG_ADS_FORCE_SHOW = false;
	/// <summary>
	/// Resuming re-reads the remote settings and may reset counters. Every network also gets the
	/// pause state.
	/// </summary>
	private void OnApplicationPause (bool pauseStatus) {
		if (!pauseStatus) {
			InitAds();
		}
		if (networks != null) {
			foreach (IAdNetwork net in networks) {
				net.OnApplicationPause(pauseStatus);
			}
		}
	}

	#region Budgeting
	private int debugNetCounter = 0;
	
	private const string AD_CHANGE_COUNTER_KEYNAME = "AdChangeCounter";
	private const string AD_CREATE_COUNTER_KEYNAME = "AdCreateCounter";
	private const string AD_FUN_COUNTER_KEYNAME = "AdFunCounter";

	private static AdManager instance;
	private int AD_CREATE_COUNTER_MAX;
	private int AD_CHANGE_COUNTER_MAX;
	private int AD_FUN_COUNTER_MAX;
	private int AD_CREATES_BEFORE_FIRST_AD; // Only starts showing ads after you've created X slimes.
	private int AD_CHANGES_BEFORE_FIRST_AD; // Only starts showing ads after you've changed X slimes.
	private int AD_FUN_BEFORE_FIRST_AD; // Only starts showing ads after you opened X funsections.
	private float AD_DELAY_MINUTES; // Won't show ads in intervals of less than X minutes.  
	private float AD_INITIAL_DELAY_MINUTES; // Delay for the first ad after closing the game.
	private int AD_REWARDED_PER_PERIOD;
	private float AD_REWARDED_PERIOD_MINUTES;
	private int AD_BANNER_MIN_HOURS;
	private bool AD_IGNORE_CANCELS = true;
	private bool AD_SHOW_PLAY_BANNER = true;
	public static AdManager Instance { get { return instance; } }
	public bool IsPlayingAd { get { return isPlayingAd; } }

	// The flow is the Name of the feature on our side which is the origin of the call. We can use it for analytics...
	// We map each Flow to a Type of Ad... so we have the discrimination here.
	private Dictionary<AdFlow, AdType> FlowToType;

	private List<IAdNetwork> networks;

	#region Anti Spawn rate trace back, temporary fix
	public void RemoteSettingsUpdated() {
		InitAds();
		// Just making sure values look right
		string eventName = "AdSettings";
		var parameters = new Dictionary<string, object>();
		parameters.Add("AD_CREATE_COUNTER_MAX", AD_CREATE_COUNTER_MAX.ToString());
		parameters.Add("AD_CHANGE_COUNTER_MAX", AD_CHANGE_COUNTER_MAX.ToString());
		parameters.Add("AD_FUN_COUNTER_MAX", AD_FUN_COUNTER_MAX.ToString());
		parameters.Add("AD_IGNORE_CANCELS", AD_IGNORE_CANCELS.ToString());
		parameters.Add("AD_SHOW_PLAY_BANNER", AD_SHOW_PLAY_BANNER.ToString());
		parameters.Add("AD_BANNER_MIN_HOURS", AD_BANNER_MIN_HOURS.ToString());
		parameters.Add("AD_REWARDED_PER_PERIOD", AD_REWARDED_PER_PERIOD.ToString());
		parameters.Add("AD_REWARDED_PERIOD_MINUTES", AD_REWARDED_PERIOD_MINUTES.ToString());
		Slimer.AnalyticsEvent(eventName, parameters);
	}
	#endregion

	#region AdCounter testing and logging
	void Awake () {
		// Only the first AdManager registers. Later ones log an error and leave networks unset.
		if (instance != null) {
			Debug.LogError("Multiple AdManager objects found in: "+this.gameObject.name);
		}
		else {
			instance = this;
			// The order matters: index 1 and 2 are the ones chosen by AdSecondaryProb and
			// AdThirdProb, and index 0 is always tried in the fallback.
			networks = new List<IAdNetwork> () { new UnityAds(), new AdmobAds(this.gameObject), new IronSourceAds(this.gameObject) };
			FlowToType = new Dictionary<AdFlow, AdType>() {
				{ AdFlow.Change, AdType.Interstitial },
				{ AdFlow.Create, AdType.Interstitial },
				{ AdFlow.Quest, AdType.Interstitial },
				{ AdFlow.Colorize, AdType.Interstitial },
				{ AdFlow.Greenscreen, AdType.Interstitial },
				{ AdFlow.BuySlime, AdType.Rewarded },
				{ AdFlow.Guess, AdType.Rewarded },
				{ AdFlow.GetEnergy, AdType.Rewarded },
				{ AdFlow.GetEnergyBackup, AdType.Interstitial },
				{ AdFlow.PlaySlime, AdType.Banner },
			};
			RemoteSettings.Updated += RemoteSettingsUpdated;
		}
	}

	public void Update() {
		// The banner state is polled every frame without failure events, so "AdNotReady" isn't
		// logged once per frame.
		UpdateBannerView(false);
	}

	float nextAllowedRewardedTime = 0;
	DateTime lastAdTime;

	// IRONSOURCE_FLOW PART
	bool bannerRequested = false;
	AdFlow bannerFlow;

	IAdNetwork activeBannerNet = null;
	public void UpdateBannerView(bool sendFailureEvents = true) {
		bool hide = false;
		// A banner is requested once, then shown when a network becomes ready. It is hidden when
		// the network stops being ready or the request is withdrawn.
		if (bannerRequested) {
			if (activeBannerNet == null) {
				IAdNetwork net = GetNetworkIfAvailable(bannerFlow, false, sendFailureEvents);
				if (net != null) {
					AdShowEvent(bannerFlow, net);
					net.Show(AdType.Banner);
					activeBannerNet = net;
					// Panels are resized whenever the banner appears or disappears, since
					// BannerHeight changes between 0 and the network's height.
					Slimer.Instance.ResizePanels();
				}
			}
			else {
				if (!activeBannerNet.IsReady(AdType.Banner)) {
					hide = true;
				}
			}
		}
		else {
			if (activeBannerNet != null) {
				hide = true;
			}
		}
		if (hide) {
			// A banner being taken down is logged as Finished.
			AdDoneEvent(bannerFlow, activeBannerNet, ShowResult.Finished);
			activeBannerNet.Hide();
			activeBannerNet = null;
			Slimer.Instance.ResizePanels();
		}
	}

	void AdShowEvent(AdFlow flow, IAdNetwork net) {
		AdType type = FlowToType[flow];
		string eventName = "AdShow";
		var parameters = new Dictionary<string, object>();
		parameters.Add("placement", type.ToString());
		parameters.Add("flow", flow.ToString());
		parameters.Add("network", net.GetName());
		Slimer.AnalyticsEvent(eventName, parameters);
	}

	void AdDoneEvent(AdFlow flow, IAdNetwork net, ShowResult result) {
		AdType type = FlowToType[flow];
		string network = net == null ? "None" : net.GetName();
		string eventName = "AdDone";
		var parameters = new Dictionary<string, object>();
		parameters.Add("result", result.ToString());
		parameters.Add("placement", type.ToString());
		parameters.Add("flow", flow.ToString());
		parameters.Add("network", network);
		Slimer.AnalyticsEvent(eventName, parameters);
	}

	public static int BannerHeight {
		get {
			if (instance != null && instance.activeBannerNet != null) {
				return instance.activeBannerNet.BannerHeight();
			}
			return 0;
		}
	}

	void Start () {
		if (DEBUG_ADS_FORCE_SHOW) {
			DebugPanel.ShowDevAlert("DEBUG_ADS_FORCE_SHOW");
		}
		// IsAdAllowed needs now minus lastAdTime to reach AD_DELAY_MINUTES. Backdating by (initial
		// minus delay) lets the first ad come after the initial delay instead. With 0.333 and 1.3,
		// lastAdTime sits 0.967 minutes before now, so the first ad is allowed after about 20
		// seconds.
		lastAdTime = DateTime.UtcNow.AddMinutes(AD_INITIAL_DELAY_MINUTES - AD_DELAY_MINUTES);
		if (Application.isEditor) {
			lastAdTime = lastAdTime.AddMinutes(-5); // when developing in editor wait a smaller time to have ads.
		}
		InitAds();
	}

	public void InitAds() {
		//Adding AB test settings for variance
		var firstRunDone = Slimer.Instance.firstRunTime;
		var totalHours = (DateTime.UtcNow - firstRunDone).TotalHours;

		AD_CREATE_COUNTER_MAX = RemoteSettings.GetInt("AD_CREATE_COUNTER_MAX",3);
		AD_CHANGE_COUNTER_MAX = RemoteSettings.GetInt("AD_CHANGE_COUNTER_MAX",5);
		AD_FUN_COUNTER_MAX = RemoteSettings.GetInt("AD_FUN_COUNTER_MAX",3);
		AD_IGNORE_CANCELS = RemoteSettings.GetBool("AD_IGNORE_CANCELS", true);
		AD_SHOW_PLAY_BANNER = RemoteSettings.GetBool("AD_SHOW_PLAY_BANNER", true);
		AD_BANNER_MIN_HOURS = RemoteSettings.GetInt("AD_BANNER_MIN_HOURS", 0);
		AD_REWARDED_PER_PERIOD = RemoteSettings.GetInt("AD_REWARDED_PER_PERIOD", 2);
		AD_REWARDED_PERIOD_MINUTES = RemoteSettings.GetFloat("AD_REWARDED_PERIOD_MINUTES", 20);
		// The value is used as a divisor in RequestAdRewarded, so 0 would make the spacing
		// infinite.
		if (AD_REWARDED_PER_PERIOD == 0) {
			AD_REWARDED_PER_PERIOD = 1;
			Debug.LogError("AD_REWARDED_PER_PERIOD can't be 0.  Changed to 1.");
		}

		//Defaults
		AD_CREATES_BEFORE_FIRST_AD = 2;
		AD_CHANGES_BEFORE_FIRST_AD = 3;
		AD_FUN_BEFORE_FIRST_AD = 2;
		AD_DELAY_MINUTES = 1.3f;
		AD_INITIAL_DELAY_MINUTES = 1f / 3f;

		// After 8 hours since first run, only 1 create or change is needed before the first ad,
		// and there is no initial delay.
		if (totalHours > 8) {
			AD_CREATES_BEFORE_FIRST_AD = 1;
			AD_CHANGES_BEFORE_FIRST_AD = 1;
			AD_INITIAL_DELAY_MINUTES = 0.0f;
		}
		
		var lastTime = GameUtils.GetPrefsDate("lastSessionTime", DateTime.UtcNow);
		var diffHours = DateTime.UtcNow.Subtract(lastTime).TotalHours;

		// Counters are reseeded on first run or after more than 4 hours away. This runs on every
		// InitAds call, including resume and remote updates.
		if (!PlayerPrefs.HasKey(AD_CREATE_COUNTER_KEYNAME) || diffHours > 4) {
			// Brand new session after 4 hours, clear ad counters and force cadence to be new-player
			PlayerPrefs.SetInt(AD_CREATE_COUNTER_KEYNAME, AD_CREATE_COUNTER_MAX-AD_CREATES_BEFORE_FIRST_AD);
			PlayerPrefs.SetInt(AD_CHANGE_COUNTER_KEYNAME, AD_CHANGE_COUNTER_MAX-AD_CHANGES_BEFORE_FIRST_AD);
			PlayerPrefs.SetInt(AD_FUN_COUNTER_KEYNAME, AD_FUN_COUNTER_MAX-AD_FUN_BEFORE_FIRST_AD);
		}
	}

	private bool RequestAdChange(bool modifyCounters, IAdNetwork readyNet) {
		if (DEBUG_ADS_FORCE_SHOW) {
			return true;
		}

		int c = PlayerPrefs.GetInt(AD_CHANGE_COUNTER_KEYNAME, 0);
		
		// An ad is due when the counter sits at MAX-1. It only advances past that point when a
		// network is ready, so a due ad stays due until one can actually play. For example, with
		// MAX 5 the counter runs 0,1,2,3,4 and an ad shows at 4, which is one ad every 5 changes.
		bool show = c == (AD_CHANGE_COUNTER_MAX-1);
		if (modifyCounters) {
			if (!show || readyNet != null) {
				c++;
				if (c >= AD_CHANGE_COUNTER_MAX) {
					c = 0;
				}
				PlayerPrefs.SetInt(AD_CHANGE_COUNTER_KEYNAME, c);
			}
		}
		return show;
	}

	private bool RequestAdCreate(bool modifyCounters, IAdNetwork readyNet) {
		if (DEBUG_ADS_FORCE_SHOW) {
			return true;
		}

		int c = PlayerPrefs.GetInt(AD_CREATE_COUNTER_KEYNAME, 0);
		bool show = c == (AD_CREATE_COUNTER_MAX-1);
		if (modifyCounters) {
			if (!show || readyNet != null) {
				c++;
				if (c >= AD_CREATE_COUNTER_MAX) {
					c = 0;
				}
				PlayerPrefs.SetInt(AD_CREATE_COUNTER_KEYNAME, c);
			}
		}
		return show;
	}

	private bool RequestAdFun(bool modifyCounters, IAdNetwork readyNet) {
		if (DEBUG_ADS_FORCE_SHOW) {
			return true;
		}
		int c = PlayerPrefs.GetInt(AD_FUN_COUNTER_KEYNAME, 0);
		bool show = c == (AD_FUN_COUNTER_MAX-1);
		if (modifyCounters) {
			if (!show || readyNet != null) {
				c++;
				if (c >= AD_FUN_COUNTER_MAX) {
					c = 0;
				}
				PlayerPrefs.SetInt(AD_FUN_COUNTER_KEYNAME, c);
			}
		}
		return show;
	}

	private bool RequestAdRewarded(bool modifyCounters, IAdNetwork readyNet) {
		if (readyNet == null) return false;

		// Set to 90 seconds after a failed show, so rewarded requests back off after a failure.
		if (Time.time < nextAllowedRewardedTime) return false;
		DateTime now = DateTime.UtcNow;
		DateTime minTime = now.AddMinutes(-AD_REWARDED_PERIOD_MINUTES);
		DateTime lastTime = GameUtils.GetPrefsDate("AdRewardedLastTime",minTime);
		if (lastTime < minTime) {
			// Clamping lastTime to now minus the period caps how many slots can build up at
			// AD_REWARDED_PER_PERIOD. After a long idle, at most 2 ads can play in quick
			// succession with the defaults.
			lastTime = minTime; // If beyond the max time, we stop at the max time allowed
		}
		Debug.Log(">>>>>>>>>>>> TotalMinutes: " + (now - lastTime).TotalMinutes);
		// Rewarded ads work like a bucket of AD_REWARDED_PER_PERIOD slots spread over the period.
		// With 20 minutes and 2 per period, the spacing is 10 minutes, and exactly 10 minutes
		// since lastTime is enough.
		if ((now - lastTime).TotalMinutes >= (AD_REWARDED_PERIOD_MINUTES / AD_REWARDED_PER_PERIOD)) {
			if (modifyCounters) {
				// Moving lastTime forward by one spacing, not setting it to now, uses up exactly
				// one slot and keeps any slots still banked.
				lastTime = lastTime.AddMinutes(AD_REWARDED_PERIOD_MINUTES / AD_REWARDED_PER_PERIOD);
				GameUtils.SetPrefsDate("AdRewardedLastTime",lastTime);
			}
			return true;
		}
		return false;
	}

	private bool RequestAdQuest(bool modifyCounters, IAdNetwork readyNet) {
		// This is to avoid showing an ad in the very first quest, we wait for their second quest and on
		if (QuestManager.Instance.GetCurrentDisplayLevel() < 4) { // Not until level 4
			// Below level 4, the create counter is still advanced with a null network. It moves
			// toward due but stays there, so the first ad lands right after the level gate opens.
			readyNet = null;
			RequestAdCreate(modifyCounters, readyNet);
			return false;
		}
		else {
			return RequestAdCreate(modifyCounters, readyNet); // Using timing as if were a create ad
		}
	}

	public void Cancel(AdFlow flow) {
		if (AD_IGNORE_CANCELS) {
			if (flow == AdFlow.Create) {
				// A cancelled create gives back its tick, so the cancelled action doesn't count
				// toward the next ad. This can take the counter below its seeded value.
				int c = PlayerPrefs.GetInt(AD_CREATE_COUNTER_KEYNAME, 0) - 1;
				PlayerPrefs.SetInt(AD_CREATE_COUNTER_KEYNAME, c);
			}
		}
	}
	#endregion

	private bool IsAdAllowed (AdFlow flow, bool performChanges) {
		if (IAPManager.Instance.NoAds) {
			return false;
		}
		else if (flow == AdFlow.PlaySlime) {
			if (Slimer.Instance.IsFirstVersionBefore("3.6.0")) {
				return false;
			}
			return AD_SHOW_PLAY_BANNER;
		}
		else {
			var type = FlowToType[flow];
			// Rewarded ads and the energy backup skip the interstitial cooldown. Their pacing
			// comes from RequestAdRewarded.
			if (type == AdType.Rewarded || flow == AdFlow.GetEnergyBackup) {
				return true;
			}
			else {
				if (Application.isEditor) {
					return (DateTime.UtcNow-lastAdTime).TotalMinutes >= 0.1f;
				}
				else {
					return (DateTime.UtcNow-lastAdTime).TotalMinutes >= AD_DELAY_MINUTES;
				}
			}
		}
	}

	private IAdNetwork GetNetworkIfAvailable(AdFlow flow, bool performChanges, bool sendFailureEvents = true) {
		var type = FlowToType[flow];

		if (!DEBUG_ADS_FORCE_SHOW && !IsAdAllowed(flow, performChanges)) {
			return null;
		}

		IAdNetwork readyNet = null;
		
		// The remote setting probability drives what sssets we'll try first. If the one we select is not ready, then we go through the normal flow
		
		float secProb = RemoteSettings.GetFloat("AdSecondaryProb", -1);
		float thirdProb = RemoteSettings.GetFloat("AdThirdProb", -1);

		// secProb and thirdProb are percentages on a 0 to 100 roll. Subtracting secProb stacks the
		// third band after the second. With 30 and 20, a roll of 0 to 30 tries network 1 and 30 to
		// 50 tries network 2.
		float dice = UnityEngine.Random.Range(0f, 100f);
		if (secProb > 0 && dice <= secProb) {
			// try the second asset
			if (networks[1].IsReady(type)) {
				readyNet = networks[1];
			}
		}
		else {
			dice -= secProb;
			if (thirdProb > 0 && dice <= thirdProb) {
				if (networks[2].IsReady(type)) {
					readyNet = networks[2];
				}
			}
		}

		if (DEBUG_ADS_FORCE_SHOW) {
			if (networks[debugNetCounter].IsReady(type)) {
				readyNet = networks[debugNetCounter];
			}
			debugNetCounter = (debugNetCounter+1) % networks.Count;
		}

		// this handles if we're not ready for the chance to show a secondary / third network or they don't have one available
		if (readyNet == null) {
			for (int i = 0; i < networks.Count; i++) {
				// A network whose probability setting is negative (the default -1 when the setting
				// is absent) is also left out of the fallback scan. With neither setting present,
				// only network 0 is considered.
				if (i == 1 && secProb < 0) continue;
				if (i == 2 && thirdProb < 0) continue;
				var net = networks[i];
				if (net.IsReady(type)) {
					readyNet = net;
					break;
				}
			}
	    }

		// From here on, extra considerations to respect our "controlled" ad frequency
		if (flow == AdFlow.Create && !RequestAdCreate(performChanges, readyNet)) {
			return null;
		}
		else if (flow == AdFlow.Change && !RequestAdChange(performChanges, readyNet)) {
			return null;
		}
		else if (flow == AdFlow.Colorize || flow == AdFlow.Greenscreen) {
			if (!RequestAdFun(performChanges, readyNet)) {
				return null;
			}
		}
		else if (flow == AdFlow.Quest && !RequestAdQuest(performChanges, readyNet)) {
			return null;
		}
		else if (flow == AdFlow.GetEnergyBackup || type == AdType.Rewarded) {
			if (!RequestAdRewarded(performChanges, readyNet)) {
				return null;
			}
		}
		if (readyNet == null && sendFailureEvents) {
			string eventName = "AdNotReady";
			var parameters = new Dictionary<string, object>();
			parameters.Add("placement", FlowToType[flow].ToString());
			parameters.Add("flow", flow.ToString());
			Slimer.AnalyticsEvent(eventName, parameters);
		}
		return readyNet;
	}

	public bool IsAvailable(AdFlow flow) {
		var net = GetNetworkIfAvailable(flow, false);
		return net != null;
	}

	private static Action og;

	public bool ShowIfAvailable(AdFlow flow, Action actionOk = null, Action actionError = null, Action actionSkip = null) {
		if (actionOk == null) {
			actionOk = delegate(){};
		}

		var type = FlowToType[flow];
		if (type == AdType.Banner) {
			// Banners are refused on devices with a notch or a top safe-area inset.
			if (AndroidUtils.IsNotch || Screen.safeArea.yMin > 0 || ResizeBySafeAreaTop.DEBUG) {
				Debug.Log("Still ignoring banner in notch device.");
				return false;
			}
			//Ignore banner ads during the first hours to leverage engagement
			if ((DateTime.UtcNow - Slimer.Instance.firstRunTime).TotalHours < AD_BANNER_MIN_HOURS) {
				return false;
			}
			// Passing false here keeps the banner check from touching counters.
			if (!IsAdAllowed(flow, false)) {
				return false;
			}
			bannerFlow = flow;
			bannerRequested = true;
			UpdateBannerView();
			return true;
		}

		// Passing true means this call consumes counter ticks and rewarded slots. IsAvailable
		// passes false so it can check without side effects.
		IAdNetwork net = GetNetworkIfAvailable(flow, true);
		if (net == null) return false;

		Slimer.Instance.DisableSlimeGraphics();
		isPlayingAd = true;
		// TrackId is read before the fade to silence, so the music playing before the ad is
		// restored afterwards.
		string musicTrackId = MusicManager.Instance.TrackId;
		net.Show (type, (ShowResult res) => { HandleAdResult(flow, res, net, actionOk, actionError, actionSkip, musicTrackId); } );
		AdShowEvent(flow, net);
		// Setting lastAdTime restarts the AD_DELAY_MINUTES cooldown that IsAdAllowed checks for
		// interstitials.
		lastAdTime = DateTime.UtcNow;
		// A fade to an empty track with volume 0 mutes the music while the ad plays.
		MusicManager.Instance.FadeTo(string.Empty,0,0.5f);
		return true;
	}

	public void Hide() {
		bannerRequested = false;
		UpdateBannerView();
	}

	protected bool isPlayingAd;

	private void HandleAdResult(AdFlow flow, ShowResult result, IAdNetwork net, Action actionOk, Action actionError, Action actionSkip, string musicTrackId) {
		isPlayingAd = false;
		MusicManager.Instance.FadeTo(musicTrackId,0,0.5f);
		var type = FlowToType[flow];
		// Graphics are only re-enabled for non-banner ads, because ShowIfAvailable only disables
		// them for those.
		if (type != AdType.Banner) {
			// We mask banners ads, since they don't show the Unity splash
			Slimer.Instance.EnableSlimeGraphics();
		}
		AdDoneEvent(flow, net, result);
		if (result == ShowResult.Failed) {
			nextAllowedRewardedTime = Time.time + 90;
			// A missing error or skip callback falls back to actionOk, so the caller always gets
			// one callback.
			if (actionError == null) {
				actionError = actionOk;
			}
			actionError.Invoke();
		}
		else if (result == ShowResult.Skipped) {
			if (actionSkip == null) {
				actionSkip = actionOk;
			}
			actionSkip.Invoke();
		}
		else if (result == ShowResult.Finished) {
			actionOk.Invoke();
		}

	}

	#endregion
}
