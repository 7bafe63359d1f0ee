/*
 * Holds the slime's tunable settings, lights, sounds and decorations. Awake saves the first-run
 * time and app version in PlayerPrefs once and creates the persistent storage folder. Init lays
 * out a grid of vertices and places decoration copies on random cells, and each frame Update hands
 * the vertex array to every decoration; until Init runs there are no decorations, so Update does
 * nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

/// <summary>
/// The slime: its saved settings, its lights and sounds, and the decorations that ride on its
/// vertices.
/// </summary>
public class Slimer : MonoBehaviour {
	private const string FIRST_RUN_TIME_KEYNAME = "firstRunTime";
	private const string FIRST_RUN_VERSION_KEYNAME = "firstRunVersion";

	private static Slimer instance;
	public static Slimer Instance { get { return instance; } }
	public static RenderQuality renderQuality = RenderQuality.High;

	public string slimeUUID = string.Empty;
	public Color ambientLightColor = Color.white;
	public SpecialEffect specialEffect;
	public bool overrideTextureHue;
	public Color textureOverrideColor = Color.white;
	public bool applyInitialForces;
	public float refractionLevel;
	public float velocityDecay;
	public float stretchFactor;
	public float tightnessFactor;
	public float physicsSpeed;
	public float materialStickiness;
	public float pokeEffect;
	public float relativeMovementConstraint;
	public bool isFixedDuringSwipe = true;
	public FlipProtectionLevel flipProtectionLevel;
	public float fingerPressStrength;
	public float fingerRadius = 1;
	public float fingerStrength = 1;
	public bool isStickyBubble;
	public float bubbleFrequency;
	public string canisterID = string.Empty;

	public AudioSource audioSlimeMove;
	public AudioSource audioSlimeStart;
	public AudioSource audioSlimeStop;
	public float movementSoundDecayDuration = 0.8f;
	public bool isStartAudioPlaying;

	public Light PointLight;
	public Light DirectionalLight;
	public Light childLight;

	public List<DecoElement> decoData = new List<DecoElement>();
	public int currentDecoIndex;

	// The vertex grid, xmax by ymax, spanning width by height around the slime's centre.
	public int xmax = 16;
	public int ymax = 16;
	public float width = 4f;
	public float height = 4f;
	/// <summary>
	/// Null until Init; laid out row by row, so a vertex's index is y * xmax + x.
	/// </summary>
	public Vector3[] vertices;

	// Panels whose bottom edge sits on the banner.
	public List<RectTransform> panels = new List<RectTransform>();

	public DateTime firstRunTime;
	private readonly List<ChildSlime> children = new List<ChildSlime>();

	/// <summary>
	/// The light the slime is lit by now.
	/// </summary>
	public Light slimelight {
		// Falls back to the point light when the directional one is missing or its own object is
		// inactive; activeSelf ignores parents.
		get { return DirectionalLight != null && DirectionalLight.gameObject.activeSelf ? DirectionalLight : PointLight; }
	}

	void Awake() {
		instance = this;
		// Written on the first run only, so later versions keep the original time and version.
		if (!PlayerPrefs.HasKey(FIRST_RUN_TIME_KEYNAME)) {
			GameUtils.SetPrefsDate(FIRST_RUN_TIME_KEYNAME, DateTime.UtcNow);
			PlayerPrefs.SetString(FIRST_RUN_VERSION_KEYNAME, Application.version);
		}
		firstRunTime = GameUtils.GetPrefsDate(FIRST_RUN_TIME_KEYNAME, DateTime.UtcNow);
		System.IO.Directory.CreateDirectory(SlimeStorage.GetPersistentFilePath());
	}

	void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus) {
			GameUtils.SetPrefsDate("lastSessionTime", DateTime.UtcNow);
		}
	}

	void Update() {
		foreach (ChildSlime child in children) {
			child.Update(vertices);
		}
	}

	public bool IsFirstVersionBefore(string version) {
		// With no stored version the current one is used. Version compares numbers, so a first run
		// on "3.80" (minor 80) is after "3.9".
		return new Version(PlayerPrefs.GetString(FIRST_RUN_VERSION_KEYNAME, Application.version)) < new Version(version);
	}

	public static string CreateSlimeUUID() {
		// 16 GUID bytes make 24 Base64 characters, 22 once the two '=' are trimmed.
		return GameUtils.Base64UriSafeEncode(Guid.NewGuid().ToByteArray());
	}

	public static void AnalyticsEvent(string eventName, Dictionary<string, object> parameters) {
		Analytics.CustomEvent(eventName, parameters);
	}

	/// <summary>
	/// Builds the vertex grid and, for each decoration, childCount copies of its object placed on
	/// random cells. The decorations of a previous Init are destroyed first.
	/// </summary>
	public void Init() {
		foreach (ChildSlime child in children) {
			child.Destroy();
		}
		children.Clear();

		// Spacing between neighbours; the default 4 / 15 is about 0.267.
		ChildSlime.defXDist = width / (xmax - 1);
		ChildSlime.defYDist = height / (ymax - 1);
		vertices = new Vector3[xmax * ymax];
		for (int y = 0; y < ymax; y++) {
			for (int x = 0; x < xmax; x++) {
				// Centred on the object: x = 0 gives -2 and x = 15 gives 15 * 0.267 - 2 = 2 with
				// the defaults.
				vertices[y * xmax + x] = new Vector3(x * ChildSlime.defXDist - width / 2, y * ChildSlime.defYDist - height / 2, 0);
			}
		}

		foreach (DecoElement deco in decoData) {
			if (deco.childObject == null) {
				continue;
			}
			for (int i = 0; i < deco.childCount; i++) {
				GameObject go = Instantiate(deco.childObject, transform);
				if (deco.childMaterials != null && deco.childMaterials.Length > 0) {
					// Materials cycle: with three, copies 0 to 4 get materials 0, 1, 2, 0, 1.
					go.GetComponent<MeshRenderer>().material = deco.childMaterials[i % deco.childMaterials.Length];
				}
				// The vertex needs a right and a lower neighbour.
				int vertex = UnityEngine.Random.Range(0, ymax - 1) * xmax + UnityEngine.Random.Range(0, xmax - 1);
				children.Add(new ChildSlime(go, vertex, xmax, deco.childScale, deco.childHeight, deco.allowChild3dRotation, deco.allowChildStretch));
			}
		}
	}

	public void DisableSlimeGraphics() {
		SetGraphics(false);
	}

	public void EnableSlimeGraphics() {
		SetGraphics(true);
	}

	private void SetGraphics(bool visible) {
		GetComponent<MeshRenderer>().enabled = visible;
		foreach (ChildSlime child in children) {
			// Decorations are hidden by deactivating their objects, the body only by disabling its
			// renderer.
			child.go.SetActive(visible);
		}
	}

	public void ResizePanels() {
		foreach (RectTransform panel in panels) {
			// Sets rather than adds the banner height, so repeated calls don't stack.
			panel.offsetMin = new Vector2(panel.offsetMin.x, AdManager.BannerHeight);
		}
	}
}
