/*
 * Tests the ad manager's cadence, cooldown, rewarded slots, network choice, banner placement and
 * result callbacks against a test ad network. The constructor resets prefs, remote settings and
 * the network to "ready, finishes", then reinitialises the manager. Most tests drive flows through
 * Pattern, which clears the cooldown before each call and runs frames so each ad ends. Tests in
 * the "Scene" collection share one scene fixture and run one after another, so each must undo its
 * own changes or rely on this reset.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

[Collection("Scene")]
public class AdTests {
	/// <summary>
	/// Remote settings the tests change; the constructor nulls each one so a value set by one test
	/// does not reach the next.
	/// </summary>
	static readonly string[] remoteKeys = {
		"AD_IGNORE_CANCELS", "AD_SHOW_PLAY_BANNER", "AD_BANNER_MIN_HOURS", "AD_REWARDED_PER_PERIOD", "AdSecondaryProb", "AdThirdProb",
	};
	readonly SceneFixture scene;
	static AdManager Ads { get { return AdManager.Instance; } }

	/// <summary>
	/// Order matters: prefs and remote values are cleared before InitAds so it reads defaults, 40
	/// frames let it settle, and the logs are cleared last so Logged only sees this test's output.
	/// </summary>
	public AdTests(SceneFixture scene) {
		this.scene = scene;
		PlayerPrefs.DeleteAll();
		foreach (string key in remoteKeys) RemoteSettings.SetValue(key, null);
		Advertisement.testReady = true;
		Advertisement.testResult = ShowResult.Finished;
		Slimer.Instance.firstRunTime = DateTime.UtcNow;
		Ads.Hide();
		Ads.InitAds();
		Example.RunFrames(40);
		scene.Logs.Clear();
	}

	// As if the last ad had played long ago.
	static void CooldownOver() {
		// Reflection needs the private field name to match exactly; moving the time two minutes
		// back is enough for every test here to get past the cooldown.
		typeof(AdManager).GetField("lastAdTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Ads, DateTime.UtcNow.AddMinutes(-2));
	}

	// Shows each flow in turn after the cooldown, letting each ad finish: "T" shown, "F" refused.
	static string Pattern(params AdFlow[] flows) {
		// Clearing the cooldown before each call leaves only the counters to decide, and the 40
		// frames let a shown ad finish before the next flow.
		return string.Concat(flows.Select(flow => {
			CooldownOver();
			bool shown = Ads.ShowIfAvailable(flow);
			Example.RunFrames(40);
			return shown ? "T" : "F";
		}));
	}

	static AdFlow[] Times(AdFlow flow, int n) { return Enumerable.Repeat(flow, n).ToArray(); }

	/// <summary>
	/// Exact match against any captured log line since the constructor or the last clear.
	/// </summary>
	bool Logged(string text) { return scene.Logs.Any(l => l.text == text); }

	[Fact]
	public void DueCreateAdPlaysAndReportsFinished() {
		// Starts the menu music so the test can see the ad silence it and restore it at full
		// volume.
		MusicManager.Instance.FadeTo("Menu", 0, 0);
		Example.RunFrames(2);
		bool ok = false;
		CooldownOver();
		// The first Create call is not yet due; the second is, matching the opening "FT" of the
		// cadence below.
		Assert.False(Ads.ShowIfAvailable(AdFlow.Create, () => ok = true));
		Assert.True(Ads.ShowIfAvailable(AdFlow.Create, () => ok = true));

		// While the ad plays, the callback has not run, the slime mesh is hidden and no track
		// plays.
		Assert.True(Ads.IsPlayingAd && !ok);
		Assert.False(Slimer.Instance.GetComponent<MeshRenderer>().enabled);
		Assert.Equal(string.Empty, MusicManager.Instance.TrackId);
		Example.RunFrames(40);
		Assert.True(ok && !Ads.IsPlayingAd);
		Assert.True(Slimer.Instance.GetComponent<MeshRenderer>().enabled);
		Assert.Equal("Menu", MusicManager.Instance.TrackId);
		Assert.Equal(1f, MusicManager.Instance.tracks[0].audioSource.volume);
		Assert.True(Logged("Analytics event AdShow: placement=Interstitial, flow=Create, network=Unity"));
		Assert.True(Logged("Analytics event AdDone: result=Finished, placement=Interstitial, flow=Create, network=Unity"));
	}

	[Fact]
	public void CountersSetTheCadence() {
		// Create shows on the 2nd call and then every 3rd; Change shows on the 3rd and then every
		// 5th.
		Assert.Equal("FTFFTFFT", Pattern(Times(AdFlow.Create, 8)));
		Assert.Equal("FFTFFFFT", Pattern(Times(AdFlow.Change, 8)));
		// The pattern matches a single count across both flows: Greenscreen's first call is the
		// 2nd overall and shows, as Create's 2nd does.
		Assert.Equal("FTFFT", Pattern(AdFlow.Colorize, AdFlow.Greenscreen, AdFlow.Colorize, AdFlow.Greenscreen, AdFlow.Greenscreen));

		// A due ad with no ready network stays due.
		Advertisement.testReady = false;
		// After the earlier "...FFT", the third call here is the due one; because it stays due,
		// the next call with a ready network shows.
		Assert.Equal("FFF", Pattern(Times(AdFlow.Create, 3)));
		Assert.True(Logged("Analytics event AdNotReady: placement=Interstitial, flow=Create"));
		Advertisement.testReady = true;
		Assert.Equal("T", Pattern(AdFlow.Create));
	}

	[Fact]
	public void LongAbsencesReseedTheCounters() {
		// Leaves the Create count after "FTF".
		Pattern(AdFlow.Create, AdFlow.Create, AdFlow.Create);
		Slimer.Instance.gameObject.SendMessage("OnApplicationPause", true);
		Assert.True(PlayerPrefs.HasKey("lastSessionTime"));
		Ads.gameObject.SendMessage("OnApplicationPause", false);
		// An immediate resume does not reseed, so this is the 4th call of the FTFFT cadence.
		Assert.Equal("F", Pattern(AdFlow.Create));

		GameUtils.SetPrefsDate("lastSessionTime", DateTime.UtcNow.AddHours(-5));
		Ads.gameObject.SendMessage("OnApplicationPause", false);
		// With the last session five hours back, resuming restarts the cadence from its first
		// call.
		Assert.Equal("FT", Pattern(AdFlow.Create, AdFlow.Create));

		Slimer.Instance.firstRunTime = DateTime.UtcNow.AddHours(-9);
		Ads.gameObject.SendMessage("OnApplicationPause", false);
		// With the first run nine hours back, resuming makes Create and Change due together.
		Assert.Equal("TT", Pattern(AdFlow.Create, AdFlow.Change));
	}

	[Fact]
	public void InterstitialsWaitForTheCooldownWithoutCounting() {
		Pattern(AdFlow.Create, AdFlow.Create);
		// The ad just shown restarts the cooldown; the refused call leaves the counter at 0 rather
		// than advancing it.
		Assert.False(Ads.ShowIfAvailable(AdFlow.Create));
		Assert.Equal(0, PlayerPrefs.GetInt("AdCreateCounter"));
		// The interstitial cooldown does not hold this rewarded flow.
		Assert.True(Ads.ShowIfAvailable(AdFlow.BuySlime));
	}

	[Fact]
	public void RewardedAdsFollowTheirSlotsAndBackOffAfterAFailure() {
		// By default two rewarded ads fit in one period and the third is refused.
		Assert.Equal("TTF", Pattern(Times(AdFlow.BuySlime, 3)));

		PlayerPrefs.DeleteKey("AdRewardedLastTime");
		Advertisement.testResult = ShowResult.Failed;
		// A failed rewarded ad still counts as shown and starts a back-off.
		Assert.Equal("T", Pattern(AdFlow.Guess));
		Advertisement.testResult = ShowResult.Finished;
		Assert.False(Ads.IsAvailable(AdFlow.Guess));
		// 5400 frames later the back-off has passed.
		Example.RunFrames(90 * 60);
		Assert.True(Ads.IsAvailable(AdFlow.Guess));

		RemoteSettings.SetValue("AD_REWARDED_PER_PERIOD", 0);
		RemoteSettings.ForceUpdate();
		// Zero is clamped to 1 with a log line, and the settings event reports the clamped value.
		Assert.True(Logged("AD_REWARDED_PER_PERIOD can't be 0.  Changed to 1."));
		Assert.Contains(scene.Logs, l => l.text.StartsWith("Analytics event AdSettings:") && l.text.Contains("AD_REWARDED_PER_PERIOD=1,"));
		// One per period: the first plays, the next waits the whole period.
		PlayerPrefs.DeleteKey("AdRewardedLastTime");
		Assert.Equal("TF", Pattern(AdFlow.BuySlime, AdFlow.BuySlime));
		// Moving the last rewarded time 20 minutes back frees the single slot.
		GameUtils.SetPrefsDate("AdRewardedLastTime", DateTime.UtcNow.AddMinutes(-20));
		Assert.Equal("T", Pattern(AdFlow.BuySlime));
	}

	[Fact]
	public void QuestAdsWaitForLevelFourAndCancelsGiveTheTickBack() {
		// Quest calls below the needed level are refused but still advance the Create counter, to
		// 2 after three calls.
		Assert.Equal("FFF", Pattern(Times(AdFlow.Quest, 3)));
		Assert.Equal(2, PlayerPrefs.GetInt("AdCreateCounter"));
		PlayerPrefs.SetInt("QuestLevel", 3);
		// Storing 3 in QuestLevel lets the next Quest ad show.
		Assert.Equal("T", Pattern(AdFlow.Quest));

		Pattern(AdFlow.Create);
		Ads.Cancel(AdFlow.Create);
		// With default settings, cancelling right after a Create leaves the counter at 0.
		Assert.Equal(0, PlayerPrefs.GetInt("AdCreateCounter"));
		RemoteSettings.SetValue("AD_IGNORE_CANCELS", false);
		// InitAds is needed to reread AD_IGNORE_CANCELS; after it, the same sequence leaves the
		// counter at 1.
		Ads.InitAds();
		Pattern(AdFlow.Create);
		Ads.Cancel(AdFlow.Create);
		Assert.Equal(1, PlayerPrefs.GetInt("AdCreateCounter"));
	}

	[Fact]
	public void ProbabilitiesChooseTheNetwork() {
		// A counter of 2 makes the next Create due.
		PlayerPrefs.SetInt("AdCreateCounter", 2);
		RemoteSettings.SetValue("AdSecondaryProb", 100);
		// No InitAds call here, so the probabilities are read when the ad is chosen.
		Assert.Equal("T", Pattern(AdFlow.Create));
		Assert.True(Logged("Analytics event AdShow: placement=Interstitial, flow=Create, network=Admob"));

		PlayerPrefs.SetInt("AdCreateCounter", 2);
		RemoteSettings.SetValue("AdSecondaryProb", 0);
		RemoteSettings.SetValue("AdThirdProb", 100);
		Assert.Equal("T", Pattern(AdFlow.Create));
		Assert.True(Logged("Analytics event AdShow: placement=Interstitial, flow=Create, network=IronSource"));
	}

	[Fact]
	public void BannerShowsOnlyWhereAllowedAndMovesThePanels() {
		// The default network gives a banner with no height.
		Assert.True(Ads.ShowIfAvailable(AdFlow.PlaySlime));
		Assert.Equal(0, AdManager.BannerHeight);
		Ads.Hide();

		// A screen cutout, a safe area smaller than the screen, a 5-hour minimum since first run,
		// and a firstRunVersion of "3.5" each stop the banner; "3.80" allows it again.
		Screen.cutouts = new[] { new Rect(0, 0, 10, 10) };
		Assert.False(Ads.ShowIfAvailable(AdFlow.PlaySlime));
		Screen.cutouts = new Rect[0];
		Screen.safeArea = new Rect(0, 40, Screen.width, Screen.height - 40);
		Assert.False(Ads.ShowIfAvailable(AdFlow.PlaySlime));
		Screen.safeArea = new Rect(0, 0, Screen.width, Screen.height);
		RemoteSettings.SetValue("AD_BANNER_MIN_HOURS", 5);
		Ads.InitAds();
		Assert.False(Ads.ShowIfAvailable(AdFlow.PlaySlime));
		RemoteSettings.SetValue("AD_BANNER_MIN_HOURS", null);
		PlayerPrefs.SetString("firstRunVersion", "3.5");
		Ads.InitAds();
		Assert.False(Ads.ShowIfAvailable(AdFlow.PlaySlime));
		PlayerPrefs.SetString("firstRunVersion", "3.80");

		RemoteSettings.SetValue("AdSecondaryProb", 100);
		// With the secondary network the banner is 150 high and the panel's bottom edge is raised
		// by the same amount; Hide puts both back to 0.
		Assert.True(Ads.ShowIfAvailable(AdFlow.PlaySlime));
		RectTransform panel = Slimer.Instance.panels[0];
		Assert.Equal((150, 150f), (AdManager.BannerHeight, panel.offsetMin.y));
		Ads.Hide();
		Assert.Equal((0, 0f), (AdManager.BannerHeight, panel.offsetMin.y));
	}

	[Fact]
	public void ResultsReachTheirCallbacks() {
		string got = "";
		// Each round sets the counter to 2 and clears the cooldown before both calls so both are
		// due. Skipped reaches the third callback, Failed the second, and a call given only the
		// first callback gets it whatever the result.
		foreach (ShowResult result in new[] { ShowResult.Skipped, ShowResult.Failed }) {
			Advertisement.testResult = result;
			PlayerPrefs.SetInt("AdCreateCounter", 2);
			CooldownOver();
			Ads.ShowIfAvailable(AdFlow.Create, () => got += "ok ", () => got += "error ", () => got += "skip ");
			Example.RunFrames(2);
			PlayerPrefs.SetInt("AdCreateCounter", 2);
			CooldownOver();
			Ads.ShowIfAvailable(AdFlow.Create, () => got += "ok ");
			Example.RunFrames(2);
		}
		Assert.Equal("skip ok error ok ", got);
	}
}
