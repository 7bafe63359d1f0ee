using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The example's scene, built once: the engine's and the singletons' state is static, as in one
// play session.
public class SceneFixture {
	public static readonly string Root = FindRoot();
	public readonly List<(string text, LogType type)> Logs = new List<(string, LogType)>();
	public readonly int StartErrors;

	public SceneFixture() {
		Application.dataPath = Path.Combine(Root, "Assets");
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "slime-tests-" + Guid.NewGuid());
		Application.logMessageReceived += (text, stack, type) => Logs.Add((text, type));
		Example.BuildScene();
		Example.RunFrames(Example.FramesPerLine);
		StartErrors = Logs.Count(l => l.type == LogType.Error || l.type == LogType.Exception);
		// The scene's own slime, saved on this fresh install before any test loads another into it.
		SlimeStorage.Save(SlimeStorage.GetPersistentFname("mine"), Slimer.Instance);
	}

	static string FindRoot() {
		string dir = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(dir, "Assets"))) dir = Path.GetDirectoryName(dir);
		return dir;
	}

	public static GameObject Get(string name) { return Example.Objects[name]; }
}

[CollectionDefinition("Scene")]
public class SceneCollection : ICollectionFixture<SceneFixture> { }
