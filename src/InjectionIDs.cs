/*
 * String identifiers grouped by music., audio. and bare prefixes; lookups compare them as exact
 * text, so changing a value breaks any match made on the old text.
 */
using UnityEngine;

public static class InjectionIDs
{
    public const string music_harcore = "music.harcore";
    public const string music_tutorial = "music.tutorial";
    public const string music_road = "music.road";
    public const string music_hospital = "music.hospital";
    public const string music_industry = "music.industry";
    public const string music_home = "music.home";
    public const string music_mainMenu = "music.mainMenu";

    /// <summary>
    /// Audio values mix languages and spacing, and they are matched as written, spaces included.
    /// </summary>
    public const string audio_woodDoor = "audio.porta madeira";
    public const string audio_metalGridDoor = "audio.porta grade metal";
    public const string audio_lockedDoor = "audio.DoorLocked";

    public const string keyPrefab = "keyPrefab";
    public const string ui_KeyImage = "ui.keyButton";
}
