/*
 * Tests UI panels by sending command lines through Example and reading the resulting label texts,
 * active states and logs. Covers the About panel's version and Instagram link, the debug panel's
 * alerts, stats, log view and skip button, and the credit counter counting up to a new value over
 * frames.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Scene")]
public class PanelTests {
	readonly SceneFixture scene;
	public PanelTests(SceneFixture scene) { this.scene = scene; }

	static string TextOf(string name) { return SceneFixture.Get(name).GetComponent<Text>().text; }

	/// <summary>
	/// Runs one command line, then enough frames for the scene to respond to it.
	/// </summary>
	static void Type(string line) {
		Example.Run(line);
		Example.RunFrames(Example.FramesPerLine);
	}

	[Fact]
	public void AboutPanelShowsVersionAndInstagram() {
		Type("AboutPanel off");
		RemoteSettings.SetValue("INSTAGRAM_LINK", "test.profile");
		Type("AboutPanel on");
		Assert.Equal("Version: 3.80", TextOf("VersionNumber"));
		Assert.True(SceneFixture.Get("InstagramLink").activeSelf);
		scene.Logs.Clear();
		Type("AboutPanel OpenInstagram");
		// Opening the profile logs the link and then sends an analytics event.
		Assert.Equal(new[] { "Opening Instagram profile: test.profile", "Analytics event GotoInstagram: " }, scene.Logs.Select(l => l.text));

		RemoteSettings.SetValue("INSTAGRAM_LINK", "x");
		Type("AboutPanel off");
		Type("AboutPanel on");
		RemoteSettings.SetValue("INSTAGRAM_LINK", null);
		// With "x" as the link, the reopened panel hides the link.
		Assert.False(SceneFixture.Get("InstagramLink").activeSelf);
	}

	[Fact]
	public void DebugPanelShowsAlertsFiguresAndLogs() {
		DebugPanel.ShowDevAlert("a");
		DebugPanel.ShowDevAlert("b");
		// Alerts gather into one line, joined by commas.
		Assert.Equal("ALERT: a, b", TextOf("AlertText"));

		Type("DebugPanel Open");
		Assert.Equal("FPS: 60.00", TextOf("FPSLabel"));
		Assert.Matches(@"^MB: \d+\.\d\d$", TextOf("MEMLabel"));
		Assert.Matches(@"^Time: \d+:\d\d$", TextOf("TimeLabel"));
		Assert.Equal("Tier3", TextOf("TierLabel"));

		var scroll = SceneFixture.Get("LogScrollRect").GetComponent<ScrollRect>();
		scroll.normalizedPosition = new Vector2(0, 1);
		Type("DebugPanel ToggleLog");
		Assert.True(SceneFixture.Get("LogPanel").activeSelf);
		// Opening the log scrolls it to the bottom.
		Assert.Equal(0f, scroll.normalizedPosition.y);
		Debug.LogWarning("careful");
		Debug.LogError("broken");
		// Warnings and errors are added to the log text, each in its own colour.
		Assert.EndsWith("<color='#00BA3C'>WARNING: careful\n</color><color='#FF0000'>ERROR: broken\n</color>", TextOf("LogText"));
		Type("DebugPanel ToggleLog");
		Assert.False(SceneFixture.Get("LogPanel").activeSelf);

		Type("DebugPanel OnSkipPointerDown");
		Assert.True(DebugPanel.SkipPressed);
		Type("DebugPanel OnSkipPointerUp");
		Assert.False(DebugPanel.SkipPressed);
	}

	[Fact]
	public void CreditsCountUpInSteps() {
		// Fixes the culture so thousands use a comma, as in "1,100".
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		var go = new GameObject("Credits", typeof(Text), typeof(CreditTextView));
		var view = go.GetComponent<CreditTextView>();
		// The true argument shows the value at once, with no counting.
		view.Set(100, true);
		Assert.Equal("100", go.GetComponent<Text>().text);

		view.Set(1500);
		var shown = new List<string>();
		for (int frame = 0; frame < 20; frame++) {
			Example.RunFrames(1);
			// Setting the same target again midway must not restart the count; the shown values
			// keep rising by 200 per step.
			if (frame == 6) view.Set(1500);
			string text = go.GetComponent<Text>().text;
			if (shown.LastOrDefault() != text) shown.Add(text);
		}
		Assert.Equal(new[] { "100", "300", "500", "700", "900", "1,100", "1,300", "1,500" }, shown);
		Object.Destroy(go);
	}
}
