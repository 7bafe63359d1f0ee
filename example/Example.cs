// The host's part (what the engine's scene loading and input would do): builds the objects the
// scripts look up, runs frames and sends each typed message.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Example {
	/// <summary>
	/// Frames run after the scene is built and again after each input line, before the active texts
	/// are printed.
	/// </summary>
	public const int FramesPerLine = 30;
	/// <summary>
	/// Every object Make creates, by name; a repeated name replaces the earlier entry.
	/// </summary>
	public static readonly Dictionary<string, GameObject> Objects = new Dictionary<string, GameObject>();

	/// <summary>
	/// The RectTransform lets layout code cast the transform; SetParent with false keeps local, not
	/// world, position.
	/// </summary>
	static GameObject Make(string name, GameObject parent, params Type[] components) {
		var go = new GameObject(name, typeof(RectTransform));
		if (parent != null) go.transform.SetParent(parent.transform, false);
		foreach (Type t in components) go.AddComponent(t);
		Objects[name] = go;
		return go;
	}

	/// <summary>
	/// Adds one child with a Text per given name, so each label can be found and printed under that
	/// name.
	/// </summary>
	static GameObject Panel(string name, GameObject parent, params string[] texts) {
		GameObject panel = Make(name, parent);
		foreach (string text in texts) Make(text, panel, typeof(Text));
		return panel;
	}

	static AudioClip Clip(string name) { return AudioClip.Create(name, 44100, 1, 44100, false); }

	static T With<T>(string name, Action<T> set) where T : new() {
		var element = new T();
		// T needs a public field called name, or GetField gives null and SetValue throws.
		typeof(T).GetField("name").SetValue(element, name);
		set?.Invoke(element);
		return element;
	}

	// Builds the scene inactive, as a scene file holds it, then wakes it as loading does.
	public static void BuildScene() {
		// Set before the slime wakes, since on a first run its Awake saves this as the first-run
		// version.
		Application.version = "3.80";
		GameObject canvas = Make("Canvas", null);
		GameObject managers = Make("Managers", null);
		GameObject slime = Make("Slime", null);
		// With the roots inactive, added components don't wake yet, so lists and fields are filled
		// before their Awake reads them.
		foreach (GameObject root in new[] { canvas, managers, slime }) root.SetActive(false);

		GameObject debug = Make("DebugPanel", canvas);
		Panel("DebugInfoPanel", debug, "FPSLabel", "MEMLabel", "TierLabel", "TimeLabel");
		Make("LogText", Make("LogScrollRect", Make("LogPanel", debug), typeof(ScrollRect)), typeof(Text));
		// Starts hidden, so its text is left out of the printed texts until something shows it.
		Panel("DebugAlert", debug, "AlertText").SetActive(false);
		debug.AddComponent<DebugPanel>();

		GameObject about = Panel("AboutPanel", canvas, "VersionNumber");
		Make("InstagramLink", about);
		about.AddComponent<AboutPanel>();

		GameObject iap = Panel("IAPTestPanel", canvas, "AdsLabel", "CoinsLabel");
		Make("NoAdsButton", iap, typeof(Button));
		Make("RestoreButton", iap, typeof(Button));
		iap.AddComponent<IAPTestPanel>();

		// Anchors stretch across the top edge, so the panel spans the full width at 120 units
		// tall.
		var info = (RectTransform)Make("InfoPanel", canvas).transform;
		info.anchorMin = new Vector2(0, 1);
		info.anchorMax = new Vector2(1, 1);
		info.sizeDelta = new Vector2(0, 120);
		info.gameObject.AddComponent<InfoPanel>();

		managers.AddComponent<AudioManager>().clips = new List<ManagedAudioClip> {
			new ManagedAudioClip { name = "BtnClick", clip = Clip("BtnClick"), volume = 0.8f },
			new ManagedAudioClip { name = "ElemSelect", clip = Clip("ElemSelect"), volume = 0.6f },
		};
		managers.AddComponent<MusicManager>().tracks = new List<Track> {
			new Track { id = "Menu", clip = Clip("Menu") },
			new Track { id = "Play", clip = Clip("Play") },
		};
		managers.AddComponent<IAPManager>();
		managers.AddComponent<QuestManager>();
		CreateData data = managers.AddComponent<CreateData>();
		// Names within each list must differ: CreateData's Awake keys four of them by name, and
		// ToDictionary throws on a repeat.
		data.protos.AddRange(new[] { With<CreateElementProto>("Clear", null), With<CreateElementProto>("Glossy", null) });
		data.protoColors.AddRange(new[] { With<CreateElementColor>("Pink", null), With<CreateElementColor>("Blue", null) });
		data.decos.AddRange(new[] { With<CreateElementDeco>("Stars", null), With<CreateElementDeco>("Beads", e => e.childSingleColor = true) });
		data.decoColors.AddRange(new[] { With<CreateElementDecoColor>("Rainbow", null), With<CreateElementDecoColor>("Gold", null) });
		data.canisters.Add(With<CreateElementCanister>("Default", e => e.id = CreateElementCanister.DEFAULT_CANISTER));
		managers.AddComponent<QuestData>().LoadLocal();
		managers.AddComponent<AdManager>();

		// Slimer's graphics toggle reads the MeshRenderer on its own object, so it must be here.
		slime.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard")) { name = "SlimeMat" };
		Slimer slimer = slime.AddComponent<Slimer>();
		slimer.audioSlimeMove = slime.AddComponent<AudioSource>();
		slimer.audioSlimeStart = slime.AddComponent<AudioSource>();
		slimer.audioSlimeStop = slime.AddComponent<AudioSource>();
		slimer.audioSlimeMove.clip = Clip("SlimeMove");
		slimer.audioSlimeStart.clip = Clip("SlimeStart");
		slimer.audioSlimeStop.clip = Clip("SlimeStop");
		slimer.PointLight = Make("PointLight", slime, typeof(Light)).GetComponent<Light>();
		slimer.DirectionalLight = Make("DirectionalLight", slime, typeof(Light)).GetComponent<Light>();
		slimer.DirectionalLight.type = LightType.Directional;
		slimer.childLight = Make("ChildLight", slime, typeof(Light)).GetComponent<Light>();
		// ResizePanels moves the bottom edge of only these two panels.
		slimer.panels.Add((RectTransform)about.transform);
		slimer.panels.Add((RectTransform)iap.transform);

		// Waking happens on reactivation; the canvas goes last, after the slime and managers have
		// set their Instance fields.
		foreach (GameObject root in new[] { slime, managers, canvas }) root.SetActive(true);
	}

	public static void RunFrames(int count) {
		for (int i = 0; i < count; i++) Application.RunFrame();
	}

	// Every active Text as "name: text".
	public static IEnumerable<string> ActiveTexts() {
		// An object hidden through a parent is left out, since activeInHierarchy counts parents.
		return Objects.Values.Where(go => go.activeInHierarchy && go.GetComponent<Text>() != null)
			.Select(go => go.name + ": " + go.GetComponent<Text>().text);
	}

	// "<object> <method> [arg]" sends that message; "<object> on|off" shows or hides the object.
	public static void Run(string line) {
		// At most three parts, so the argument keeps its inner spaces: "LogText SetText hello
		// world" gives LogText, SetText and "hello world"; repeated spaces count as one.
		string[] parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length < 2 || !Objects.TryGetValue(parts[0], out GameObject go)) {
			Console.WriteLine("Type: <object> <method> [arg], or <object> on|off");
			return;
		}
		if (parts[1] == "on" || parts[1] == "off") {
			go.SetActive(parts[1] == "on");
		} else {
			// A number is sent as an int, other text as a string, and no argument as null; "5"
			// sends 5, "5a" sends "5a".
			object arg = parts.Length < 3 ? null : int.TryParse(parts[2], out int n) ? n : (object)parts[2];
			go.SendMessage(parts[1], arg);
		}
	}

	public static void Main() {
		BuildScene();
		RunFrames(FramesPerLine);
		foreach (string text in ActiveTexts()) Console.WriteLine(text);
		string line;
		while ((line = Console.ReadLine()) != null) {
			if (line.Trim().Length == 0) continue;
			Run(line);
			RunFrames(FramesPerLine);
			foreach (string text in ActiveTexts()) Console.WriteLine(text);
		}
	}
}
