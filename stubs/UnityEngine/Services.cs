// Stand-in for the Unity engine (UnityEngine): time, logging, the application, player prefs, remote
// settings, JSON, local files and HTTP, the screen and the canvas layout pass.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine.UI;

namespace UnityEngine {
	public static class Time {
		const float Step = 1f / 60f;
		static readonly Stopwatch clock = Stopwatch.StartNew();
		public static float timeScale { get; set; } = 1f;
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		/// <summary>
		/// deltaTime is a fixed sixtieth of a second times timeScale, and time moves only when
		/// RunFrame ends a frame. In Unity both follow the real time between frames.
		/// </summary>
		public static float deltaTime { get { return Step * timeScale; } }
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

		internal static void Advance() {
			time += deltaTime;
			unscaledTime += Step;
		}
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug {
		public static void Log(object message) { Write(message, LogType.Log); }
		public static void LogWarning(object message) { Write(message, LogType.Warning); }
		public static void LogError(object message) { Write(message, LogType.Error); }
		public static void LogException(Exception e) { Write(e.GetType().Name + ": " + e.Message, LogType.Exception, e.StackTrace); }

		static void Write(object message, LogType type, string stackTrace = "") {
			string text = message == null ? "Null" : message.ToString();
			Console.Error.WriteLine(type + ": " + text);
			Application.Log(text, stackTrace ?? string.Empty, type);
		}
	}

	public static class Application {
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		internal static void Log(string text, string stackTrace, LogType type) { logMessageReceived?.Invoke(text, stackTrace, type); }

		public static string dataPath { get; set; } = Path.GetFullPath("Assets");
		public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "persistent");
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
		public static string version { get; set; } = "1.0";
		public static bool isEditor { get { return false; } }

		// The stand-in's own call: runs one frame of every active script.
		public static void RunFrame() { MonoBehaviour.RunFrame(); }
	}

	public static class PlayerPrefs {
		/// <summary>
		/// Prefs live only in this dictionary and are gone when the process ends, unlike Unity,
		/// which saves them to disk or to the platform's settings store.
		/// </summary>
		static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
		public static int GetInt(string key, int defaultValue = 0) { return prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static void SetInt(string key, int value) { prefs[key] = value; }
		public static string GetString(string key, string defaultValue = "") { return prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static void SetString(string key, string value) { prefs[key] = value; }
		public static bool HasKey(string key) { return prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { prefs.Remove(key); }
		public static void DeleteAll() { prefs.Clear(); }
	}

	public static class RemoteSettings {
		public delegate void UpdatedEventHandler();
		public static event UpdatedEventHandler Updated;
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();

		// The stand-in's own setter for what the server would send; null removes the key.
		public static void SetValue(string key, object value) {
			if (value == null) values.Remove(key);
			else values[key] = value;
		}

		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static int GetInt(string key, int defaultValue = 0) { return HasKey(key) ? Convert.ToInt32(values[key]) : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0) { return HasKey(key) ? Convert.ToSingle(values[key]) : defaultValue; }
		public static bool GetBool(string key, bool defaultValue = false) { return HasKey(key) ? Convert.ToBoolean(values[key]) : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return HasKey(key) ? Convert.ToString(values[key]) : defaultValue; }
		/// <summary>
		/// ForceUpdate raises Updated at once with the values set through SetValue, unlike Unity,
		/// which fetches the settings from the server and raises Updated later.
		/// </summary>
		public static void ForceUpdate() { Updated?.Invoke(); }
	}

	public static class JsonUtility {
		public static T FromJson<T>(string json) {
			return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
		}
	}

	// Reads local files only ("file://" or a plain path), finished when constructed.
	public class WWW {
		public byte[] bytes { get; } = new byte[0];
		public string error { get; }
		public bool isDone { get { return true; } }

		public WWW(string url) {
			try {
				bytes = File.ReadAllBytes(url.StartsWith("file://") ? url.Substring(7) : url);
			} catch (Exception e) {
				error = e.Message;
			}
		}
	}

	public static class Screen {
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
		static Rect? area;
		public static Rect safeArea { get { return area ?? new Rect(0, 0, width, height); } set { area = value; } }
		public static Rect[] cutouts { get; set; } = new Rect[0];
	}

	public static class Graphics {
		/// <summary>
		/// The tier is always Tier3 here, unlike Unity, where it follows the device's graphics
		/// hardware.
		/// </summary>
		public static Rendering.GraphicsTier activeTier { get { return Rendering.GraphicsTier.Tier3; } }
	}

	public sealed class Canvas : Behaviour {
		// Horizontal layout groups size themselves to their active children and spacing.
		public static void ForceUpdateCanvases() {
			foreach (HorizontalLayoutGroup g in GameObject.ActiveInScene<HorizontalLayoutGroup>()) {
				var rt = (RectTransform)g.transform;
				var active = rt.children.Where(c => c.gameObject.activeSelf).Cast<RectTransform>().ToList();
				float width = active.Sum(c => c.rect.width) + g.spacing * Math.Max(0, active.Count - 1);
				rt.sizeDelta = new Vector2(width, rt.sizeDelta.y);
			}
		}
	}
}

namespace UnityEngine.Rendering {
	public enum GraphicsTier { Tier1, Tier2, Tier3 }
}

namespace UnityEngine.Networking {
	public class DownloadHandler {
		public string text { get; internal set; }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation {
		internal Task task;
		public override bool isDone { get { return task.IsCompleted; } }
	}

	// Real HTTP through HttpClient; the error texts follow the engine's.
	public class UnityWebRequest : IDisposable {
		string url;
		public int timeout { get; set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError { get; private set; }
		public string error { get; private set; }
		public DownloadHandler downloadHandler { get; } = new DownloadHandler();

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest { url = uri }; }

		public UnityWebRequestAsyncOperation SendWebRequest() { return new UnityWebRequestAsyncOperation { task = Send() }; }

		// The engine frees the request's native buffers here; the stand-in holds none past Send.
		public void Dispose() { }

		async Task Send() {
			using (var client = new HttpClient()) {
				// With timeout left at 0, the client keeps HttpClient's own default of 100
				// seconds, unlike Unity, where 0 means no timeout.
				if (timeout > 0) client.Timeout = TimeSpan.FromSeconds(timeout);
				try {
					HttpResponseMessage response = await client.GetAsync(url);
					downloadHandler.text = await response.Content.ReadAsStringAsync();
					if (!response.IsSuccessStatusCode) {
						isHttpError = true;
						error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				} catch (Exception e) {
					isNetworkError = true;
					error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host";
				}
			}
		}
	}
}
