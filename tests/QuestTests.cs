/*
 * Tests quest level data: loading and checking the shipped levels, counting each kind of level
 * error, syncing unlock levels into the create data, keeping the levels when a file cannot be
 * read, and repairing missing or repeated ids. Tests that need their own levels use a spare
 * QuestData and restore the shared create data afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Scene")]
public class QuestTests {
	readonly SceneFixture scene;
	public QuestTests(SceneFixture scene) { this.scene = scene; }

	// A QuestData on an inactive object, so it does not take QuestData.Instance.
	static QuestData Spare() {
		var go = new GameObject("SpareQuests");
		go.SetActive(false);
		return go.AddComponent<QuestData>();
	}

	[Fact]
	public void ShippedLevelsLoadVerifyAndSetRewards() {
		scene.Logs.Clear();
		QuestData.Instance.VerifyLevels();
		// The shipped levels also set unlock levels on the create data, here 2 for Glossy and 1
		// for Stars.
		Assert.Equal(new[] { "First", "Second", "Third" }, QuestData.Instance.levels.Select(l => l.levelName));
		Assert.Contains(scene.Logs, l => l.text == "Levels verification ended with 0 errors.");
		Assert.Equal(2, CreateData.Instance.allProtos["Glossy"].questLevelUnlocking);
		Assert.Equal(1, CreateData.Instance.allDecos["Stars"].questLevelUnlocking);
	}

	[Fact]
	public void EachErrorKindIsCountedAndLogged() {
		// The first six levels hold one error each, the seventh two and the last none; Nope is not
		// a known proto, deco or colour, and Beads is a single-colour deco that cannot have deco
		// colours.
		var levels = new[] {
			new ChallengeData { levelName = "L1", protoOptions = { "Nope", "Clear" }, protoAnswer = "Clear" },
			new ChallengeData { protoColorOptions = { "Nope" }, protoColorAnswer = "Nope" },
			new ChallengeData { decoOptions = { "Nope", "Stars" }, decoAnswer = "Stars" },
			new ChallengeData { decoColorOptions = { "Nope" }, decoColorAnswer = "Nope" },
			new ChallengeData { protoOptions = { "Clear" }, protoAnswer = "Glossy" },
			new ChallengeData { decoOptions = { "Stars", "Beads" }, decoAnswer = "Stars", decoOptions2 = { "Beads" }, decoAnswer2 = "Beads" },
			new ChallengeData { decoOptions2 = { "Nope", "Stars" }, decoAnswer2 = "Stars", decoColorOptions2 = { "Gold" }, decoColorAnswer2 = "Rainbow" },
			new ChallengeData { levelName = "Single", decoOptions = { "Beads" }, decoAnswer = "Beads", decoColorOptions = { "Gold" }, decoColorAnswer = "Gold" },
		};
		scene.Logs.Clear();
		Assert.Equal(new[] { 1, 1, 1, 1, 1, 1, 2, 0 }, levels.Select(l => l.Verify()));
		Assert.Contains(scene.Logs, l => l.text == "Error in Level <L1> : Nope is invalid proto");
		Assert.Contains(scene.Logs, l => l.text == "Error in Level <Single> : Deco Beads cannot have deco colors (marked as single color).");
	}

	[Fact]
	public void UnknownDecoAnswersAreReportedAndLaterRewardsStillSync() {
		QuestData quests = Spare();
		quests.levels = new List<ChallengeData> {
			new ChallengeData { rewardType = ChallengeData.RewardType.Deco, decoOptions = { "Nope" }, decoAnswer = "Nope", decoOptions2 = { "Nope2" }, decoAnswer2 = "Nope2" },
			new ChallengeData(),
			new ChallengeData { rewardType = ChallengeData.RewardType.Deco, decoAnswer = "Stars" },
		};
		scene.Logs.Clear();
		try {
			// Start checks the levels and syncs rewards; the first level's two unknown answers
			// count as two errors, and Stars, rewarded by the third level, gets unlock level 2.
			quests.Start();
			Assert.Contains(scene.Logs, l => l.text == "Levels verification ended with 2 errors.");
			Assert.Equal(2, CreateData.Instance.allDecos["Stars"].questLevelUnlocking);
		} finally {
			// Resyncs rewards from the shared levels so later tests see the shipped unlock levels.
			QuestData.Instance.UpdateCreateRewards();
		}
	}

	[Fact]
	public void BadFilesLeaveTheLevelsAsTheyWere() {
		QuestData quests = Spare();
		quests.levels.Add(new ChallengeData { levelName = "Kept" });
		string dataPath = Application.dataPath;
		try {
			// Covers text that is not JSON and JSON with a bad version; each gets its own
			// temporary data folder.
			foreach (string json in new[] { "{ not json", "{\"version\":\"x\",\"challenges\":[]}" }) {
				Application.dataPath = Path.Combine(Path.GetTempPath(), "quests-" + Guid.NewGuid());
				Directory.CreateDirectory(Path.Combine(Application.dataPath, "Resources", "Data"));
				File.WriteAllText(Path.Combine(Application.dataPath, "Resources", "Data", "qd.txt"), json);
				scene.Logs.Clear();
				quests.LoadLocal();
				// A failed read leaves the level list as it was and logs an error.
				Assert.Equal("Kept", quests.levels.Single().levelName);
				Assert.Contains(scene.Logs, l => l.type == LogType.Error && l.text.StartsWith("Cannot Read Quest Levels Data."));
			}
		} finally {
			Application.dataPath = dataPath;
		}
	}

	[Fact]
	public void VerifyUUIDsGivesEmptyAndRepeatedIdsFreshOnes() {
		QuestData quests = Spare();
		quests.levels = new[] { "a", "", "a", "b" }.Select(id => new ChallengeData { uuid = id }).ToList();
		quests.VerifyUUIDs();
		List<string> ids = quests.levels.Select(l => l.uuid).ToList();
		// The first "a" and the "b" keep their ids; the empty and repeated ids get fresh ones, so
		// all four are non-empty and distinct.
		Assert.Equal(("a", "b"), (ids[0], ids[3]));
		Assert.Equal(4, ids.Distinct().Count(id => id.Length > 0));
	}
}
