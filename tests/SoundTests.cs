/*
 * Checks the audio singletons in the shared scene. AudioManager plays named clips from a fixed
 * pool of sources, AnimationUtils answers animation messages, and MusicManager fades between two
 * tracks on timers driven by frames. The constructor runs 120 frames and clears the logs before
 * each test, so sounds from earlier tests have time to end and warning checks see only this test's
 * messages.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[Collection("Scene")]
public class SoundTests {
	readonly SceneFixture scene;
	public SoundTests(SceneFixture scene) {
		this.scene = scene;
		Example.RunFrames(120);
		scene.Logs.Clear();
	}

	static AudioSource[] Playing(string clip) {
		// Reads AudioManager's private pool of sources by reflection, and counts only the playing
		// sources with the given clip.
		var sources = (System.Collections.Generic.List<AudioSource>)typeof(AudioManager)
			.GetField("sources", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AudioManager.Instance);
		return sources.Where(s => s.isPlaying && s.clip.name == clip).ToArray();
	}

	[Fact]
	public void ButtonsPlayTheirNamedClips() {
		AudioManager.Instance.PlayBtnClick();
		AudioManager.Instance.PlayElementSelect();
		Assert.Equal(0.8f, Playing("BtnClick").Single().volume);
		Assert.Equal(0.6f, Playing("ElemSelect").Single().volume);
	}

	[Fact]
	public void ClipsBeyondEightSourcesAndUnknownNamesOnlyWarn() {
		// Nine requests for one clip: eight play, and the ninth only warns, as does the unknown
		// name.
		for (int i = 0; i < 9; i++) AudioManager.Instance.Play("BtnClick");
		AudioManager.Instance.Play("Nope");
		Assert.Equal(8, Playing("BtnClick").Length);
		// These two warnings must be the only ones, and in this order.
		Assert.Equal(new[] { "No available sources to play audio clip: BtnClick", "Missing audio clip name: Nope" },
			scene.Logs.Where(l => l.type == LogType.Warning).Select(l => l.text));
	}

	[Fact]
	public void DuplicateClipNamesThrowAtAwakeAndOnEveryPlay() {
		FieldInfo instance = typeof(AudioManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
		AudioManager sceneManager = AudioManager.Instance;
		var go = new GameObject("Duplicates");
		go.SetActive(false);
		var clip = new ManagedAudioClip { name = "Same" };
		var manager = go.AddComponent<AudioManager>();
		manager.clips = new[] { clip, clip }.ToList();
		// Clearing the static instance lets the new manager wake as if it were the first. The
		// finally block restores the scene's manager so later tests still reach it.
		instance.SetValue(null, null);
		try {
			// Activating the object wakes the manager, and the engine logs its exception rather
			// than throwing it here.
			go.SetActive(true);
		} finally {
			instance.SetValue(null, sceneManager);
		}
		Assert.Contains(scene.Logs, l => l.type == LogType.Exception && l.text == "ArgumentException: Duplicate clip name: Same");
		Assert.Throws<ArgumentException>(() => manager.Play("Same"));
		UnityEngine.Object.Destroy(go);
	}

	[Fact]
	public void AnimationEventsHideAndPlayOnce() {
		var go = new GameObject("Animated");
		var source = go.AddComponent<AudioSource>();
		source.clip = AudioClip.Create("Pop", 44100, 1, 44100, false);
		go.AddComponent<AnimationUtils>().audioSources = new[] { source };
		// Index 5 is beyond the single source, so nothing plays.
		go.SendMessage("PlayAudio", 5);
		Assert.False(source.isPlaying);
		go.SendMessage("PlayAudio", 0);
		Example.RunFrames(30);
		go.SendMessage("PlayAudio", 0);
		// The 1 s clip (44100 samples at 44100 Hz) lasts 60 frames; had the call at frame 30
		// restarted it, it would still be playing at frame 66.
		Example.RunFrames(36);
		Assert.False(source.isPlaying);
		go.SendMessage("Disable");
		Assert.False(go.activeSelf);
	}

	[Fact]
	public void MusicFadesBetweenTracks() {
		MusicManager music = MusicManager.Instance;
		// Gives the track id, followed by each track's volume.
		string State() { return music.TrackId + " " + string.Join(",", music.tracks.Select(t => t.audioSource.volume)); }
		music.FadeTo("Menu", 0, 0.5f);
		Example.RunFrames(32);
		Assert.Equal("Menu 1,0", State());
		// The timings treat the second argument as a delay in seconds: after 32 frames the 1 s
		// delay has not passed yet, and 94 frames cover the delay plus the 0.5 s fade.
		music.FadeTo("Play", 1, 0.5f);
		Example.RunFrames(32);
		Assert.Equal("Play 1,0", State());
		Example.RunFrames(62);
		Assert.Equal("Play 0,1", State());
		Assert.False(music.tracks[0].audioSource.isPlaying);
		music.FadeTo("", 0, 0.5f);
		Example.RunFrames(32);
		Assert.Equal(" 0,0", State());
		// A delayed fade that a later one replaced does not start its track.
		music.FadeTo("Menu", 1, 0.5f);
		music.FadeTo("", 0, 0.5f);
		Example.RunFrames(62);
		Assert.False(music.tracks[0].audioSource.isPlaying);
	}
}
