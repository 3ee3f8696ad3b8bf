using UnityEngine;

namespace AudioSystemV2
{
    /// <summary>
    /// A normal audio.
    /// </summary>
    public interface IAudioClipV2
    {
        /// <summary>
        /// volume is the level used by Play.
        /// </summary>
        float volume { get; }
        AudioClip clip { get; }

        void Play();
    }
}
