/*
 * Plays named sound effects through a pool of eight AudioSource components created on this
 * GameObject. Awake registers the single instance, builds the pool, indexes the inspector clip
 * list by name and only then marks the manager ready. Play looks a clip up by name and starts it
 * on the first idle source. It logs a warning and plays nothing when the name is unknown or every
 * source is busy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ManagedAudioClip {
    public string name;
    public AudioClip clip;
    [Range(0f, 1f)]
    public float volume = 1f;
}

public class AudioManager : MonoBehaviour {
    private const int MAX_AUDIO_SOURCES = 8;

    public List<ManagedAudioClip> clips;
    private Dictionary<string, ManagedAudioClip> nameToClip;
    private List<AudioSource> sources;
    private static AudioManager instance = null;
    public static AudioManager Instance => instance;

    private bool isReady = false;

    void Awake() {
        if (instance != null) {
            // A second AudioManager fails here, so the static Instance keeps pointing at the first
            // one.
            throw new Exception("Duplicate AudioSrc Objects");
        } else {
            instance = this;
        }

        isReady = false;
        sources = new List<AudioSource>();
        for(int i = 0; i < MAX_AUDIO_SOURCES; i++) {
            sources.Add(gameObject.AddComponent<AudioSource>());
        }

        nameToClip = new Dictionary<string, ManagedAudioClip>();
        foreach(ManagedAudioClip clip in clips) {
            if(nameToClip.ContainsKey(clip.name)) {
                // When this throws, isReady stays false and every later Play call throws.
                throw new ArgumentException("Duplicate clip name: " + clip.name);
            }

            nameToClip[clip.name] = clip;
        }
        
        isReady = true;
    }

    public void PlayBtnClick() {
        Play("BtnClick");
    }

    public void PlayElementSelect() {
        Play("ElemSelect");
    }

    public void Play(string name) {
        if(!isReady) {
            throw new ArgumentException("AudioManager not ready");
        }

        if(!nameToClip.ContainsKey(name)) {
            Debug.LogWarning("Missing audio clip name: " + name);
            return;
        }

        //Find the first available source, if any
        foreach(AudioSource src in sources) {
            // Busy sources are skipped, not interrupted, so with eight sources a ninth overlapping
            // request is dropped with a warning.
            if(!src.isPlaying) {
                src.clip = nameToClip[name].clip;
                src.volume = nameToClip[name].volume;
                src.Play();
                return;
            }
        }

        Debug.LogWarning("No available sources to play audio clip: "
                         + name);
    }
}
