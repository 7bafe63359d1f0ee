/*
 * Checks that the scene built by the fixture has every manager singleton set and shows its version
 * text. It also checks that no error or exception was logged at startup or in ten more frames.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Scene")]
public class StartTests {
	readonly SceneFixture scene;
	public StartTests(SceneFixture scene) { this.scene = scene; }

	[Fact]
	public void SceneStartsWithEveryManagerAwakeAndNoError() {
		// Only log entries after this count belong to the ten new frames.
		int seen = scene.Logs.Count;
		Example.RunFrames(10);

		Assert.NotNull(AudioManager.Instance);
		Assert.NotNull(MusicManager.Instance);
		Assert.NotNull(IAPManager.Instance);
		Assert.NotNull(QuestManager.Instance);
		Assert.NotNull(CreateData.Instance);
		Assert.NotNull(QuestData.Instance);
		Assert.NotNull(AdManager.Instance);
		Assert.NotNull(Slimer.Instance);
		Assert.Contains("VersionNumber: Version: 3.80", Example.ActiveTexts());
		Assert.Equal(0, scene.StartErrors);
		Assert.DoesNotContain(scene.Logs.Skip(seen), l => l.type == LogType.Error || l.type == LogType.Exception);
	}
}
