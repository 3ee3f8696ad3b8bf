/*
 * Keeps a list of scene names in a ScriptableObject asset and finds a scene's position in that
 * list by exact name match. Every static lookup goes through the lazily loaded singleton. The
 * asset must therefore exist under a Resources folder at SAVE_PATH before any lookup runs.
 */
using System.Collections.Generic;
using Extensions;
using Sirenix.OdinInspector;
using UnityEngine;

public class ScenesFromBuildSettings : ScriptableObject
{
    /// <summary>
    /// Path relative to a Resources folder, without file extension, as Resources.Load expects.
    /// </summary>
    public const string SAVE_PATH = "ScenesFromBuildSettings";

    [DrawWithUnity]
    public string[] cachedScenesNames;

    [Button]
    private void DoManualCache()
    {
    }

    private static ScenesFromBuildSettings instance
    {
        get
        {
            // Unity's overloaded null check also treats a destroyed asset as null, so it is
            // reloaded. If no asset exists at SAVE_PATH, the result stays null and
            // ExplicitlyGetSceneNamesFromCache throws when it reads the field.
            if (m_instance == null) m_instance = Resources.Load<ScenesFromBuildSettings>(SAVE_PATH);
            return m_instance;
        }
    }

    public static string[] scenes => ExplicitlyGetSceneNamesFromCache();

    private static int FindIndex(IEnumerable<string> source, string expected)
    {
        return source.FindIndex(s => s == expected);
    }

    public static int GetSceneIndexByName(string sceneName)
    {
        return FindIndex(scenes, sceneName);
    }

    public static int GetSceneIndexByNameExplicitlyFromEditor(string sceneName)
    {
        return FindIndex(ExplicitlyGetSceneNamesFromEditor(), sceneName);
    }

    public static int GetSceneIndexByNameExplicitlyFromCache(string sceneName)
    {
        return FindIndex(ExplicitlyGetSceneNamesFromCache(), sceneName);
    }

    public static string[] ExplicitlyGetSceneNamesFromEditor()
    {
        return new string[0];
    }

    public static string[] ExplicitlyGetSceneNamesFromCache()
    {
        return instance.cachedScenesNames;
    }

    private static ScenesFromBuildSettings m_instance;
}
