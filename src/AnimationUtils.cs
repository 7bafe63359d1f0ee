using UnityEngine;
public class AnimationUtils : MonoBehaviour {
    public AudioSource[] audioSources;

    private void Disable() {
        // To be used as an animation event for a UI overlay
        gameObject.SetActive(false);
    }

    private void PlayAudio(int id) {
        // To be used as an animation event that plays an audio clip
        if (audioSources.Length <= id) return;
        if (audioSources[id] == null || audioSources[id].isPlaying) return;
        audioSources[id].Play();
    }
}
