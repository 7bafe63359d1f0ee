using System;
using UnityEngine;

/// <summary>
/// Runtime-only fields are hidden in the inspector; only id and clip are set in the editor.
/// </summary>
[Serializable]
public class Track
{
    public string id;            // Unique identifier for the track
    public AudioClip clip;       // The audio clip to play
    [HideInInspector]
    public AudioSource audioSource; // The AudioSource component for this track
    [HideInInspector]
    public float startVolume;    // The initial volume of the track
}
