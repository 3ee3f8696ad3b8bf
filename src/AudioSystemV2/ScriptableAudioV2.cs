using UnityEngine;

namespace AudioSystemV2
{
    /// <summary>
    /// An audio asset: a clip and its volume; Play sounds it on a source of its own.
    /// </summary>
    [CreateAssetMenu(menuName = "Audio/Audio V2")]
    public class ScriptableAudioV2 : ScriptableObject, IAudioClipV2
    {
        [SerializeField] private AudioClip m_clip;
        [SerializeField, Range(0f, 1f)] private float m_volume = 1f;

        private AudioSource source;

        public float volume => m_volume;

        public AudioClip clip => m_clip;

        public void Play()
        {
            if (source == null)
            {
                source = new GameObject(name + " / Audio Source").AddComponent<AudioSource>();
                Object.DontDestroyOnLoad(source.gameObject);
            }

            source.clip = m_clip;
            source.volume = m_volume;
            source.Play();
        }
    }
}
