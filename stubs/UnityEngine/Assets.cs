// Stand-in for the Unity engine (UnityEngine): assets (materials, textures, audio, lights,
// renderers, text), Resources.Load over <dataPath>/Resources, and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine {
	public class Shader : Object {
		/// <summary>
		/// Always returns a new shader with the asked name, where Unity returns null for a shader
		/// it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object {
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
		HashSet<string> keywords = new HashSet<string>();

		public Shader shader { get; set; }
		public Material(Shader shader) { this.shader = shader; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return offsets.GetValueOrDefault("_MainTex"); } set { offsets["_MainTex"] = value; } }
		public Vector2 mainTextureScale { get { return scales.GetValueOrDefault("_MainTex", Vector2.one); } set { scales["_MainTex"] = value; } }

		public Color GetColor(string name) { return colors.GetValueOrDefault(name); }
		public void SetColor(string name, Color value) { colors[name] = value; }
		public float GetFloat(string name) { return floats.GetValueOrDefault(name); }
		public void SetFloat(string name, float value) { floats[name] = value; }
		public Texture GetTexture(string name) { return textures.GetValueOrDefault(name); }
		public void SetTexture(string name, Texture value) { textures[name] = value; }
		public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
		public void EnableKeyword(string keyword) { keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { keywords.Remove(keyword); }

		internal override Object Copy(Transform parent) {
			var copy = (Material)MemberwiseClone();
			copy.colors = new Dictionary<string, Color>(colors);
			copy.floats = new Dictionary<string, float>(floats);
			copy.textures = new Dictionary<string, Texture>(textures);
			copy.offsets = new Dictionary<string, Vector2>(offsets);
			copy.scales = new Dictionary<string, Vector2>(scales);
			copy.keywords = new HashSet<string>(keywords);
			return copy;
		}
	}

	public enum TextureFormat { RGBA32 = 4 }
	public enum TextureWrapMode { Repeat, Clamp }

	public class Texture : Object {
		public int width { get; protected set; }
		public int height { get; protected set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture {
		byte[] pixels;

		/// <summary>
		/// The format and mipChain arguments are ignored and pixels are always four bytes each,
		/// where Unity builds the texture in the given format.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true) {
			this.width = width;
			this.height = height;
			pixels = new byte[width * height * 4];
		}

		// Replaces size and pixels with the image's (PNG or JPG), as the engine does.
		public bool LoadImage(byte[] data) {
			try {
				ImageResult image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
				width = image.Width;
				height = image.Height;
				pixels = image.Data;
				return true;
			} catch (Exception) {
				return false;
			}
		}

		public byte[] EncodeToPNG() {
			using (var ms = new MemoryStream()) {
				new ImageWriter().WritePng(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Empty here; in Unity, Apply uploads pixel changes to the GPU.
		/// </summary>
		public void Apply() { }
	}

	public class AudioClip : Object {
		public float length { get; private set; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
			return new AudioClip { name = name, length = (float)lengthSamples / frequency };
		}
	}

	public class AudioSource : Behaviour {
		bool playing;
		float startTime;
		public AudioClip clip { get; set; }
		public float pitch { get; set; } = 1;
		public float volume { get; set; } = 1;
		public bool loop { get; set; }

		// A clip plays until its length has passed, or until Stop when it loops.
		public bool isPlaying { get { return playing && clip != null && (loop || Time.unscaledTime - startTime < clip.length); } }

		public void Play() {
			playing = true;
			startTime = Time.unscaledTime;
		}

		public void Stop() { playing = false; }
	}

	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

	public class Light : Behaviour {
		public LightType type { get; set; } = LightType.Point;
		public float intensity { get; set; } = 1;
		public Color color { get; set; } = Color.white;
	}

	public class Renderer : Component {
		Material[] shared = new Material[0];
		public bool enabled { get; set; } = true;

		public Material material {
			// Returns the shared material itself, where Unity's getter first gives the renderer
			// its own copy.
			get { return shared.Length > 0 ? shared[0] : null; }
			set {
				var list = shared.Length > 0 ? (Material[])shared.Clone() : new Material[1];
				list[0] = value;
				shared = list;
			}
		}

		public Material[] materials { get { return (Material[])shared.Clone(); } set { shared = (Material[])value.Clone(); } }
	}

	public class MeshRenderer : Renderer { }

	public class TextAsset : Object {
		public byte[] bytes { get; internal set; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
	}

	public class Sprite : Object { }

	public static class Resources {
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path) { return Load(path, typeof(Object)); }

		// <dataPath>/Resources/<path>.<ext>; null when no such file, as in the engine.
		static Object Load(string path, Type type) {
			string dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path));
			string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
			if (file == null) return null;
			string key = file + "|" + type.Name;
			if (!loaded.TryGetValue(key, out Object asset)) {
				string ext = Path.GetExtension(file).ToLowerInvariant();
				string name = Path.GetFileNameWithoutExtension(file);
				if (typeof(Texture).IsAssignableFrom(type) || (type == typeof(Object) && (ext == ".png" || ext == ".jpg"))) {
					var tex = new Texture2D(2, 2) { name = name };
					tex.LoadImage(File.ReadAllBytes(file));
					asset = tex;
				} else if (type == typeof(Material) || (type == typeof(Object) && ext == ".mat")) {
					// A material file yields a blank Standard material and an audio file a
					// one-second clip with no samples, not what the files hold, unlike Unity.
					asset = new Material(Shader.Find("Standard")) { name = name };
				} else if (type == typeof(AudioClip) || (type == typeof(Object) && (ext == ".wav" || ext == ".ogg" || ext == ".mp3"))) {
					asset = AudioClip.Create(name, 44100, 1, 44100, false);
				} else if (type == typeof(GameObject) || (type == typeof(Object) && (ext == ".prefab" || ext == ".fbx" || ext == ".obj"))) {
					var go = new GameObject(name, false, new[] { typeof(MeshRenderer) });
					asset = go;
				} else {
					asset = new TextAsset { name = name, bytes = File.ReadAllBytes(file) };
				}
				loaded[key] = asset;
			}
			return asset;
		}
	}

	public class PropertyAttribute : Attribute { }
	public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
	public class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
	public class HideInInspector : Attribute { }
	public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
}
