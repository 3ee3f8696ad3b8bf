/*
 * Plays sounds from serialized lists of Audio entries. An AudioGroup holds several entries and one
 * AudioSource. It plays the entry at its current index, then moves the index on according to its
 * sequence type. It builds its own AudioSource GameObject on demand at play time, and outside play
 * mode sends the clip to AudioUtil.PlayOnEditor instead. AudioManager, on Awake, builds one child
 * AudioSource per Audio entry, then looks up entries, clips and groups by exact name and logs an
 * error when a name is missing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using DG.Tweening;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Util;

namespace AudioSystem
{
    [Serializable, Obsolete, EditorBrowsable(EditorBrowsableState.Never)]
    public class AudioGroup
    {
        /// <summary>
        /// Controls how Next moves currentAudioIndex after each play: None keeps it, Sequencial
        /// steps forward and wraps to 0, and Random draws a fresh index.
        /// </summary>
        public enum SequenceType
        {
            None,
            Sequencial,
            Random
        }

        public string name;

        [SerializeField]
        bool debugLog;

        [ListDrawerSettings(Expanded = false)]
        public Audio[] audios;

        public SequenceType sequenceType = SequenceType.Sequencial;

        public bool syncPitchWithTimeScale;

        [SerializeField]
        AudioSource m_audioSource;

        /// <summary>
        /// Index into audios of the entry the next Play uses; Next keeps it below audios.Length for
        /// every sequence type.
        /// </summary>
        public int currentAudioIndex;

        bool audioSourceCreatedBySelf;


        [CanBeNull]
        public Audio current
        {
            get
            {
                if (audios == null || audios.Length == 0) return null;
                return audios[currentAudioIndex];
            }
        }

        /// <summary>
        /// Reads the audioSource property, so asking while no source exists creates one as a side
        /// effect.
        /// </summary>
        public bool isPlaying => audioSource != null && audioSource.isPlaying;


        /// <summary>
        /// Builds a GameObject with an AudioSource on first read. Unity's null check also treats a
        /// destroyed source as missing, so a new one is made in that case too.
        /// </summary>
        public AudioSource audioSource
        {
            get
            {
                if (m_audioSource != null)
                    return m_audioSource;

                CreateAudioSource();

                return m_audioSource;
            }

            set { m_audioSource = value; }
        }

        [Button]
        public void Play()
        {
            if (audios == null || audios.Length == 0) return;

            // In edit mode no source is made here, because Play(Audio) then hands the clip to the
            // editor preview helper.
            if (m_audioSource == null && Application.isPlaying)
            {
                CreateAudioSource();
            }

            var audio = audios[currentAudioIndex];

            // Playing before calling Next means the stored index always names the entry about to
            // play. With three sequential entries and index 2, Play plays entry 2 and leaves the
            // index at 0.
            Play(audio);

            Next();
        }

        public void Stop()
        {
            try
            {
                if (m_audioSource != null)
                {
                    m_audioSource.Stop();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        void Play(Audio audio)
        {
            if (Application.isPlaying)
            {
                // Stopping first lets the same source restart with the next entry's clip, volume,
                // pitch and loop flag, cutting off whatever was still playing.
                audioSource.Stop();
                audioSource.clip = audio.clip;
                audioSource.volume = audio.volume;
                audioSource.pitch = audio.pitch;
                audioSource.loop = audio.loop;

                audioSource.Play();
            }
            else
            {
                AudioUtil.PlayOnEditor(audio.clip);
            }

            if (debugLog)
                Debug.LogFormat("AudioGroup {0} Played", audio.name);
        }

        void Next()
        {
            if (sequenceType == SequenceType.None) return;
            if (sequenceType == SequenceType.Sequencial)
            {
                currentAudioIndex += 1;
                if (currentAudioIndex >= audios.Length)
                    currentAudioIndex = 0;
            }

            else if (sequenceType == SequenceType.Random)
            {
                // Integer Range excludes the maximum, so the result runs from 0 to Length-1 and
                // may repeat the entry just played.
                currentAudioIndex = UnityEngine.Random.Range(0, audios.Length);
            }
            else
            {
                throw new ArgumentOutOfRangeException();
            }
        }

        void CreateAudioSource()
        {
            audioSourceCreatedBySelf = true;

            var goName = "Audio Group";
            if (!string.IsNullOrEmpty(name))
                goName += " | " + name;

            m_audioSource = new GameObject(goName).AddComponent<AudioSource>();

            // While syncPitchWithTimeScale is set, pitch follows Time.timeScale every frame and
            // overrides the entry's own pitch. AddTo ends this subscription when the source's
            // GameObject is destroyed.
            m_audioSource
                .UpdateAsObservable()
                .Where(_ => syncPitchWithTimeScale)
                .Subscribe(_ => { m_audioSource.pitch = Time.timeScale; })
                .AddTo(m_audioSource);
        }

        /// <summary>
        /// Conversion also calls Next, so each conversion consumes an entry, and a sequential group
        /// yields its clips in turn.
        /// </summary>
        public static implicit operator AudioClip(AudioGroup audioGroup)
        {
            var audio = audioGroup.audios[audioGroup.currentAudioIndex];
            audioGroup.Next();
            return audio.clip;
        }
    }

    [Obsolete]
    public class AudioManager : MonoBehaviour
    {
        [ListDrawerSettings(Expanded = false)]
        [Obsolete] public Audio[] audios;

        [Obsolete] public AudioGroup[] audioGroups;

        public static AudioManager instance;


        void Awake()
        {
            // The last AudioManager to wake becomes the shared instance.
            instance = this;

            foreach (var audio in audios)
            {
                // Sources are parented to the manager, so they move and are destroyed with it.
                // Pitch is not copied here, unlike in AudioGroup's Play.
                var src = new GameObject($"{audio.name} / Audio Source").AddComponent<AudioSource>();
                src.transform.SetParent(transform);

                audio.audioSource = src;

                src.clip = audio.clip;
                src.loop = audio.loop;
                src.volume = audio.volume;
            }
        }

        public void Play(string audioName)
        {
            var audio = GetAudio(audioName);
            if (audio != null)
                audio.audioSource.Play();
        }

        public void PlayGroup(string groupName)
        {
            var group = GetAudioGroup(groupName);
            if (group != null)
                group.Play();
        }

        [CanBeNull]
        public AudioClip GetAudioClip(string clipName)
        {
            for (var i = 0; i < audios.Length; i++) //first, look in audios
            {
                if (string.Equals(audios[i].name, clipName))
                    return audios[i].clip;
            }

            for (var i = 0; i < audioGroups.Length; i++) //else, look in groups
            {
                if (audioGroups[i].name == clipName)
                {
                    //if found, return first not-empty clip
                    var audio = audioGroups[i].audios
                        .FirstOrDefault(a => a.clip != null);

                    if (audio != null)
                        return audio.clip;
                    // A named group whose clips are all empty logs this error, and the search goes
                    // on through later groups, so the not-found error below is logged as well.
                    Debug.LogErrorFormat("AudioGroup com nome \"{0}\" encontado, mas não há clips na lista ou todos estão vazios", clipName);
                }
            }

            Debug.LogErrorFormat("Audio \"{0}\" não foi encontrado", clipName);
            return null;
        }

        [CanBeNull]
        public Audio GetAudio(string audioName)
        {
            for (var i = 0; i < audios.Length; i++)
            {
                if (string.Equals(audios[i].name, audioName))
                    return audios[i];
            }

            Debug.LogErrorFormat("Audio {0} não existe na lista", audioName);
            return null;
        }

        [CanBeNull]
        public AudioGroup GetAudioGroup(string groupName)
        {
            for (var i = 0; i < audioGroups.Length; i++)
            {
                if (string.Equals(audioGroups[i].name, groupName))
                    return audioGroups[i];
            }

            Debug.LogErrorFormat("AudioGroup {0} não existe na lista", groupName);
            return null;
        }

        public AudioGroup GetAudioGroupOrEmpty(string groupName)
        {
            for (var i = 0; i < audioGroups.Length; i++)
            {
                if (string.Equals(audioGroups[i].name, groupName))
                    return audioGroups[i];
            }

            // A fresh group has a null audios array, so calling Play on it returns at once and
            // plays nothing.
            return new AudioGroup();
        }

        [CanBeNull]
        public AudioSource GetAudioSource(string audioName)
        {
            var audio = GetAudio(audioName);
            if (audio != null)
                return audio.audioSource;
            return null;
        }
    }
}
