using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

public static class GameUtils {
	/// <summary>
	/// Depth first through the children of parent, inactive ones too; null when none has the name.
	/// </summary>
	public static GameObject FindDeepChild(GameObject parent, string name) {
		foreach (Transform child in parent.transform) {
			if (child.name == name) {
				return child.gameObject;
			}
			GameObject found = FindDeepChild(child.gameObject, name);
			if (found != null) {
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// Reads a local file and waits until it is done; on failure error is set.
	/// </summary>
	public static WWW ReadFromFile(string path) {
		var www = new WWW(path.Contains("://") ? path : "file://" + path);
		while (!www.isDone) { }
		return www;
	}

	/// <summary>
	/// Drops the marks the engine adds to the names of copies and instances.
	/// </summary>
	public static string CleanObjName(string name) {
		return name.Replace(" (Instance)", string.Empty).Replace("(Clone)", string.Empty);
	}

	public static string Base64Decode(string encoded) {
		return Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
	}

	/// <summary>
	/// Standard Base64 with '/' swapped for '_', so the text can stand in a file name.
	/// </summary>
	public static string Base64NoSlashEncode(string plain) {
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(plain)).Replace('/', '_');
	}

	public static string Base64NoSlashDecode(string encoded) {
		return Base64Decode(encoded.Replace('_', '/'));
	}

	/// <summary>
	/// The URL-safe alphabet, without padding.
	/// </summary>
	public static string Base64UriSafeEncode(byte[] data) {
		return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
	}

	public static byte[] Base64UriSafeDecode(string encoded) {
		string b64 = encoded.Replace('-', '+').Replace('_', '/');
		return Convert.FromBase64String(b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '='));
	}

	public static void CopyTo(Stream input, Stream output) {
		byte[] buffer = new byte[16 * 1024];
		int read;
		while ((read = input.Read(buffer, 0, buffer.Length)) > 0) {
			output.Write(buffer, 0, read);
		}
	}

	public static DateTime GetPrefsDate(string key, DateTime defaultValue) {
		if (!PlayerPrefs.HasKey(key)) {
			return defaultValue;
		}
		return DateTime.FromBinary(long.Parse(PlayerPrefs.GetString(key), CultureInfo.InvariantCulture));
	}

	public static void SetPrefsDate(string key, DateTime value) {
		PlayerPrefs.SetString(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));
	}

	public static void SetCurrentSceneDirty() {
#if UNITY_EDITOR
		if (!Application.isPlaying) {
			UnityEditor.SceneManagement.EditorSceneManager.MarkSceneDirty(UnityEditor.SceneManagement.EditorSceneManager.GetActiveScene());
		}
#endif
	}
}
