/*
 * Checks three services against the shared scene: section timers that add up frame time, a
 * remote-settings switch, and the GDPR check. CheckAgainst runs each GDPR call against a local
 * HTTP server that answers one request, and runs scene frames until the callback delivers its
 * result.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

[Collection("Scene")]
public class ServiceTests {
	public ServiceTests(SceneFixture scene) { }

	[Fact]
	public void SectionTimersAddUpTheirSeconds() {
		var timers = new AppTimer();
		timers.Start(TimerSection.Create);
		// Frames count as 1/60 s here: the 60 frames under Create give 1 s, and the 30 under Play
		// give 0.5 s.
		Example.RunFrames(60);
		timers.Start(TimerSection.Play);
		Example.RunFrames(30);
		Dictionary<string, object> data = timers.GetAnalyticsData();
		Assert.Equal((1f, 0.5f, 0f), ((float)data["Create"], (float)data["Play"], (float)data["Menu"]), new SecondsComparer());
		// Thirty more frames take Play from 0.5 s to 1 s, checked to two decimal places.
		Example.RunFrames(30);
		Assert.Equal(1f, (float)timers.GetAnalyticsData()["Play"], 2);
		timers.ResetAll();
		Assert.All(timers.GetAnalyticsData().Values, v => Assert.Equal(0f, (float)v));
	}

	class SecondsComparer : IEqualityComparer<(float, float, float)> {
		public bool Equals((float, float, float) a, (float, float, float) b) {
			// Matches when the three differences add up to under 0.01 s, so rounding of frame time
			// does not fail the check.
			return Math.Abs(a.Item1 - b.Item1) + Math.Abs(a.Item2 - b.Item2) + Math.Abs(a.Item3 - b.Item3) < 0.01f;
		}
		/// <summary>
		/// A constant hash leaves every decision to Equals, since values that match within a
		/// tolerance cannot hash consistently.
		/// </summary>
		public int GetHashCode((float, float, float) t) { return 0; }
	}

	[Fact]
	public void RemoteSwitchReadsItsKeyOnUpdate() {
		var test = new UnityABTestData("AB_SWITCH", "desc", true);
		Assert.False(test.Value || test.IsLoaded);
		// With no remote key set, Update returns the default of true and the summary ends in -1.
		Assert.True(test.Update());
		Assert.Equal("desc-1", test.TestSummary);
		RemoteSettings.SetValue("AB_SWITCH", false);
		Assert.True(test.IsLoaded);
		Assert.False(test.Update());
		Assert.Equal("desc-0", test.TestSummary);
		// Clears the key so later checks sharing the static settings do not see it.
		RemoteSettings.SetValue("AB_SWITCH", null);
	}

	// Stands in for the ad service on this machine.
	static (bool, string) CheckAgainst(HttpStatusCode status, string body, Action<string> query) {
		// Port 0 lets the OS pick a free port, and the probe then releases it so HttpListener can
		// bind it.
		var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		var listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Task serve = Task.Run(async () => {
			HttpListenerContext ctx = await listener.GetContextAsync();
			query(ctx.Request.Url.Query);
			ctx.Response.StatusCode = (int)status;
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
			ctx.Response.Close();
		});
		// A zero status stops the listener before any request arrives, so the caller finds nothing
		// at the port.
		if (status == 0) listener.Stop();
		GDPRValidation.baseUrl = "http://127.0.0.1:" + port + "/getconfig/pubvendors";
		var caller = new GameObject("Caller").AddComponent<AnimationUtils>();
		(bool, string)? result = null;
		caller.GDPRStatusCheck("pub-123", (inEea, error) => result = (inEea, error));
		// Runs up to 5000 frames with a 1 ms pause each, giving the background request time to
		// finish and its callback time to run on a frame.
		for (int i = 0; i < 5000 && result == null; i++) {
			Example.RunFrames(1);
			Thread.Sleep(1);
		}
		if (status != 0) listener.Stop();
		UnityEngine.Object.Destroy(caller.gameObject);
		return result.Value;
	}

	[Fact]
	public void GdprCheckAsksTheServiceAndReportsErrors() {
		string asked = null;
		// A JSON reply with the flag set gives (true, "") and records the query string the caller
		// sent.
		Assert.Equal((true, ""), CheckAgainst(HttpStatusCode.OK, "{\"is_request_in_eea_or_unknown\":true}", q => asked = q));
		Assert.Contains("plat=android", asked);
		Assert.Contains("pubs=pub-123", asked);
		(bool inEea, string error) = CheckAgainst(HttpStatusCode.OK, "not json", q => { });
		Assert.False(inEea);
		Assert.NotEmpty(error);
		// An HTTP error reports the status line as the error, with false for the flag.
		Assert.Equal((false, "HTTP/1.1 500 Internal Server Error"), CheckAgainst(HttpStatusCode.InternalServerError, "", q => { }));
		Assert.Equal((false, "Cannot connect to destination host"), CheckAgainst(0, "", q => { }));
	}
}
