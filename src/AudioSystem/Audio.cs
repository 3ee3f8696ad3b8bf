using System;
using System.ComponentModel;
using UnityEngine;

namespace AudioSystem
{
    /// <summary>
    /// One clip with its volume, pitch and loop settings; AudioManager gives each its own source.
    /// </summary>
    [Serializable, Obsolete, EditorBrowsable(EditorBrowsableState.Never)]
    public class Audio
    {
        public string name;
        public AudioClip clip;
        [Range(0f, 1f)] public float volume = 1f;
        public float pitch = 1f;
        public bool loop;

        public AudioSource audioSource { get; set; }

        public void Play(AudioSource source)
        {
            source.clip = clip;
            source.volume = volume;
            source.pitch = pitch;
            source.loop = loop;
            source.Play();
        }
    }
}
