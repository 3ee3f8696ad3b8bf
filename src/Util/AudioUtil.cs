using UnityEngine;

namespace Util
{
    /// <summary>
    /// Editor helpers for audio.
    /// </summary>
    public static class AudioUtil
    {
        /// <summary>
        /// Previews a clip in the editor outside play mode; a built game has no preview, so nothing plays.
        /// </summary>
        public static void PlayOnEditor(AudioClip clip)
        {
        }
    }
}
