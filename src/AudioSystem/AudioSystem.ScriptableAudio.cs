/*
 * Wraps an AudioClip and an AudioGroup in ScriptableObject assets; each asset converts implicitly
 * to the value it holds, so it can stand wherever that type is expected.
 */
using UnityEngine;

namespace AudioSystem
{
    public class ScriptableAudioClip : ScriptableObject
    {
        public AudioClip audioClip;

        public static implicit operator AudioClip(ScriptableAudioClip scriptableAudioClip)
        {
            return scriptableAudioClip.audioClip;
        }
    }

    public class ScriptableAudioGroup : ScriptableObject
    {
        public AudioGroup audioGroup;

        public static implicit operator AudioGroup(ScriptableAudioGroup scriptableAudioGroup)
        {
            return scriptableAudioGroup.audioGroup;
        }
    }
}
