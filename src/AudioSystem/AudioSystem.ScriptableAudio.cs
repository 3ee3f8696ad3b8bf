using UnityEngine;

namespace AudioSystem
{
    public class ScriptableAudioClip : ScriptableObject
    {
        public AudioClip audioClip;

        public static implicit operator AudioClip(ScriptableAudioClip audioGroup)
        {
            // A null asset throws here instead of giving a null clip.
            return audioGroup.audioClip;
        }
    }

    public class ScriptableAudioGroup : ScriptableObject
    {
        public AudioGroup audioGroup;

        public static implicit operator AudioGroup(ScriptableAudioGroup audioGroup)
        {
            // The group is shared, so its index advances for every user of the asset.
            return audioGroup.audioGroup;
        }
    }
}
