/*
 * Installer that binds each serialized audio asset as an IAudioClipV2 under a string id, so an
 * injection point asks for a specific sound effect or music track by that id.
 */
using AudioSystemV2;
using Sirenix.OdinInspector;
using UnityEngine;
using Zenject;

[CreateAssetMenu(fileName = "GlobalAudioContext", menuName = "Installers/GlobalAudioContext")]
public class GlobalAudioContext : ScriptableObjectInstaller<GlobalAudioContext> {
    //sfx
    [Title("Sound Effects"), SerializeField]
    private ScriptableAudioV2 gridMetalDoor;

    [SerializeField] private ScriptableAudioV2 woodDoor;
    [SerializeField] private ScriptableAudioV2 doorLockedClip;

    //musics
    [Title("Music"), SerializeField] private ScriptableAudioV2 mainMenu;
    [Space, SerializeField] private ScriptableAudioV2 home;
    [SerializeField] private ScriptableAudioV2 industry;
    [SerializeField] private ScriptableAudioV2 hospital;
    [SerializeField] private ScriptableAudioV2 road;

    //others mode
    [Space, SerializeField] private ScriptableAudioV2 harcore;
    [SerializeField] private ScriptableAudioV2 tutorial;

    public override void InstallBindings() {
        // An injection point gets a clip only when its id equals this string exactly, spaces and
        // spelling included.
        Bind(woodDoor, "audio.porta madeira");
        Bind(doorLockedClip, "audio.DoorLocked");
        Bind(gridMetalDoor, "audio.porta grade metal");

        Bind(mainMenu, "music.mainMenu");
        Bind(home, "music.home");
        Bind(industry, "music.industry");
        Bind(hospital, "music.hospital");
        Bind(road, "music.road");

        Bind(harcore, "music.harcore");
        Bind(tutorial, "music.tutorial");
    }

    /// <summary>
    /// Each call adds its own IAudioClipV2 binding, told apart only by id; reusing an id would make
    /// that id match more than one binding.
    /// </summary>
    private void Bind(IAudioClipV2 clip, string id) {
        Container.Bind<IAudioClipV2>()
                 .WithId(id)
                 .FromInstance(clip)
                 .AsSingle(id);
    }
}
