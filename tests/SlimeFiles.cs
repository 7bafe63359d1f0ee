/*
 * Sets up a new data folder of empty asset files under Resources, with normal and -Low variants,
 * and builds slimes to save from them. UseAssets must run first, because Mat, Deco, Source and
 * Audio all load those files through Resources by path.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

// Named placeholder assets under a temporary Application.dataPath, and a slime to save.
public static class SlimeFiles {
	/// <summary>
	/// Textures-Low holds Tex1 but no Normal, so a low-quality load can show both a low copy and a
	/// fallback to the normal folder.
	/// </summary>
	static readonly string[] assets = {
		"Materials/Mat1.mat", "Materials/Mat2.mat", "Materials-Low/Mat1.mat", "Materials-Low/Mat2.mat",
		"Textures/Tex1.png", "Textures/Normal.png", "Textures-Low/Tex1.png",
		"Audio/Move.wav", "Audio/Start.wav", "Audio/Stop.wav", "Meshes/Bead.prefab", "Meshes/Star.prefab",
	};

	public static void UseAssets() {
		// A new folder on each call, so each test class instance gets its own assets.
		string data = Path.Combine(Path.GetTempPath(), "slime-assets-" + Guid.NewGuid());
		foreach (string asset in assets) {
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(data, "Resources", asset)));
			File.WriteAllBytes(Path.Combine(data, "Resources", asset), new byte[0]);
		}
		Application.dataPath = data;
		// In Unity the streaming assets path sits under the data path, so this runs after the
		// switch.
		Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "Slimes"));
	}

	public static Material Mat(string name, Color color) {
		// Works on a copy, so setting its color leaves the loaded asset unchanged.
		Material mat = UnityEngine.Object.Instantiate(Resources.Load<Material>("Materials/" + name));
		mat.color = color;
		return mat;
	}

	public static DecoElement Deco(string mesh, int count, bool stretch, bool rotate3d, params Material[] materials) {
		return new DecoElement(new DecoElementData()) {
			decoName = mesh, childObject = Resources.Load<GameObject>("Meshes/" + mesh), childCount = count,
			allowChildStretch = stretch, allowChild3dRotation = rotate3d, childMaterials = materials, childScale = 1,
		};
	}

	// An inactive slime, so it does not take Slimer.Instance; lit by a point light.
	public static Slimer Source(params DecoElement[] decos) {
		var go = new GameObject("Source");
		go.SetActive(false);
		go.AddComponent<MeshRenderer>().materials = new[] { Mat("Mat1", new Color(1, 0, 0)), Mat("Mat2", new Color(0, 0, 1)) };
		Slimer s = go.AddComponent<Slimer>();
		s.audioSlimeMove = Audio(go, "Move");
		s.audioSlimeStart = Audio(go, "Start");
		s.audioSlimeStop = Audio(go, "Stop");
		// Placed 4 units in front at intensity 1.2, which are the values the light conversion
		// checks start from.
		s.PointLight = new GameObject("P", typeof(Light)).GetComponent<Light>();
		s.PointLight.transform.SetParent(go.transform, false);
		s.PointLight.transform.localPosition = new Vector3(0, 0, -4);
		s.PointLight.intensity = 1.2f;
		s.decoData = decos.ToList();
		return s;
	}

	/// <summary>
	/// Pitch 1.5 and volume 0.25 are the values the round trip expects back on the loaded slime.
	/// </summary>
	static AudioSource Audio(GameObject go, string clip) {
		AudioSource src = go.AddComponent<AudioSource>();
		src.clip = Resources.Load<AudioClip>("Audio/" + clip);
		src.pitch = 1.5f;
		src.volume = 0.25f;
		return src;
	}
}
