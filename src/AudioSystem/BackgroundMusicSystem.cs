/*
 * Crossfades background music between scenes. The constructor starts one looping, silent,
 * scene-persistent AudioSource per music clip: main menu, tutorial, hardcore and one per chapter.
 * It records each clip's volume as that source's full level. Music is refaded on every scene load,
 * on Initialize for the scene already active, and whenever the music setting changes. Each time,
 * the scene is mapped to a source, and a single DOTween sequence fades that source to its full
 * level, or to 0 while music is disabled, and fades all others to 0.
 */
using System.Collections.Generic;
using System.Linq;
using ApplicationSetup.Stages;
using AudioSystemV2;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace AudioSystem
{
    public class BackgroundMusicSystem : IInitializable
    {
        readonly AudioSource mainMenu;
        readonly AudioSource tutorial;
        readonly AudioSource hardcore;
        /// <summary>
        /// Used as the tween duration in seconds, so each fade takes 2 seconds.
        /// </summary>
        private const float FADE_SPEED = 2;

        readonly AudioSource[] allSources;
        readonly AllStages allStages;
        /// <summary>
        /// Full volume per source; fades aim at this value rather than at 1.
        /// </summary>
        readonly Dictionary<AudioSource, float> maxVolForSources;
        readonly Dictionary<Chapter, AudioSource> chapterToSources;

        AudioSource currentAudioSource;
        Sequence fadeSequence;

        public BackgroundMusicSystem(
            [Inject(Id = "music.mainMenu")] IAudioClipV2 clipMainMenu,
            [Inject(Id = "music.tutorial")] IAudioClipV2 clipTutorial,
            [Inject(Id = "music.harcore")] IAudioClipV2 clipHardcore,
            AllStages allStages)
        {
            this.allStages = allStages;
            maxVolForSources = new Dictionary<AudioSource, float>();
            chapterToSources = new Dictionary<Chapter, AudioSource>();

            mainMenu = Create(clipMainMenu);
            tutorial = Create(clipTutorial);
            hardcore = Create(clipHardcore);

            maxVolForSources.Add(mainMenu, clipMainMenu.volume);
            maxVolForSources.Add(tutorial, clipTutorial.volume);
            maxVolForSources.Add(hardcore, clipHardcore.volume);

            // Dictionary.Add throws on a repeated key, so each chapter must appear only once in
            // allStages.chapters.
            foreach (var chapter in allStages.chapters)
            {
                var source = Create(chapter.music);
                var vol = chapter.music.volume;
                maxVolForSources.Add(source, vol);
                chapterToSources.Add(chapter, source);
            }

            allSources = new[] { mainMenu, tutorial, hardcore }
                .Concat(chapterToSources.Select(pair => pair.Value)).ToArray();
        }


        public void Initialize()
        {
            SceneManager.sceneLoaded += (scene, mode) => { FadeAudioToScene(scene); };
            // Scenes loaded before the handler was attached are not reported to it, so the active
            // scene is faded to directly.
            FadeToActiveScene();

            GamePlayerSettings.disableMusic
                .Skip(1)
                .Subscribe(_ => { FadeToActiveScene(); });
        }


        void FadeToActiveScene()
        {
            FadeAudioToScene(SceneManager.GetActiveScene());
        }

        void FadeAudioToScene(Scene scene)
        {
            currentAudioSource = DetectAudioToScene(scene);
            FadeAudioToSource(currentAudioSource);
        }

        AudioSource DetectAudioToScene(Scene scene)
        {
            const int MAIN_MENU = 2;
            // Scenes at build index 2 or lower, but the load screen, use the main menu music.
            if (scene.buildIndex <= MAIN_MENU && scene.name != "load screen")
            {
                return mainMenu;
            }

            switch (scene.name)
            {
                case "Tutorial":
                    return tutorial;
                case "Ending":
                case "Prision End":
                    // Returning null fades every source to 0; the sources keep looping silently.
                    return null;
                case "load screen":
                    //if loading, dont stop last background music
                    return currentAudioSource;
                default:
                    // The first chapter with a stage at the scene's build index wins; a scene in
                    // no chapter falls back to the hardcore music.
                    return FindChapterAudio(scene);
            }
        }

        public AudioSource FindChapterAudio(Scene scene)
        {
            var foundChapter = allStages.chapters.FirstOrDefault(chapter => chapter.stages.Any(stage => stage.buildIndex == scene.buildIndex));
            if (foundChapter == null) return hardcore;
            return chapterToSources[foundChapter];
        }

        void FadeAudioToSource(AudioSource target)
        {
            if (fadeSequence != null)
            {
                // Killing the running sequence stops its tweens where they are, so the new fades
                // start from the current volumes instead of competing with the old ones.
                fadeSequence.Kill();
            }

            fadeSequence = DOTween.Sequence();

            foreach (var source in allSources)
            {
                if (source == null || source == target) continue;

                fadeSequence.Join(source.DOFade(0, FADE_SPEED).SetEase(Ease.Linear));
            }

            if (target != null)
            {
                // For example, a chapter clip with volume 0.6 fades to 0.6, or to 0 when
                // disableMusic is true, while the source keeps playing.
                var maxVol = GamePlayerSettings.disableMusic.Value ? 0 : maxVolForSources[target];

                fadeSequence.Join(target.DOFade(maxVol, FADE_SPEED).SetEase(Ease.Linear));
                fadeSequence.Play();
            }
        }


        /// <summary>
        /// Each source starts playing at volume 0 straight away, so a later fade-in resumes
        /// wherever the loop has reached. DontDestroyOnLoad keeps the source alive across scene
        /// loads.
        /// </summary>
        static AudioSource Create(IAudioClipV2 clip)
        {
            var source = new GameObject($"BackgroundMusic ({clip.clip.name})").AddComponent<AudioSource>();

            source.clip = clip.clip;
            source.loop = true;
            source.volume = 0;
            source.Play();

            Object.DontDestroyOnLoad(source.gameObject);
            return source;
        }
    }
}
