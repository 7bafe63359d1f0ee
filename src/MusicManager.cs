using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MusicManager : MonoBehaviour {
	public List<Track> tracks = new List<Track>();

	private static MusicManager instance;
	public static MusicManager Instance { get { return instance; } }

	/// <summary>
	/// The id of the track playing, "" for none.
	/// </summary>
	public string TrackId { get; private set; } = string.Empty;

	private int fadeCount;

	void Awake() {
		instance = this;
		foreach (Track track in tracks) {
			track.audioSource = gameObject.AddComponent<AudioSource>();
			track.audioSource.clip = track.clip;
			track.audioSource.loop = true;
			track.startVolume = track.audioSource.volume;
			track.audioSource.volume = 0f;
		}
	}

	/// <summary>
	/// After delay seconds, fades the playing track out and track id in over seconds. An empty or
	/// unknown id fades to silence. A later fade replaces this one.
	/// </summary>
	public void FadeTo(string id, float delay, float seconds) {
		Track target = tracks.Find(t => t.id == id);
		TrackId = target == null ? string.Empty : id;
		StartCoroutine(Fade(target, delay, seconds, ++fadeCount));
	}

	private IEnumerator Fade(Track target, float delay, float seconds, int fade) {
		float start = Time.time + delay;
		while (Time.time < start) {
			yield return null;
		}
		if (fade != fadeCount) {
			yield break;
		}
		if (target != null && !target.audioSource.isPlaying) {
			target.audioSource.Play();
		}
		var from = tracks.ConvertAll(t => t.audioSource.volume);
		float t = 0;
		while (fade == fadeCount) {
			float part = seconds > 0 ? t / seconds : 1f;
			for (int i = 0; i < tracks.Count; i++) {
				tracks[i].audioSource.volume = Mathf.Lerp(from[i], tracks[i] == target ? tracks[i].startVolume : 0f, part);
			}
			if (part >= 1f) {
				foreach (Track track in tracks) {
					if (track != target) {
						track.audioSource.Stop();
					}
				}
				yield break;
			}
			yield return null;
			t += Time.deltaTime;
		}
	}
}
