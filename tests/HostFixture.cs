using System.Linq;
using UnityEngine;
using Zenject;

/// <summary>
/// Base of the tests that need a scene: it is built from the host's recipes, loaded and started as the
/// start does it, and driven by the host's commands.
/// </summary>
public abstract class HostFixture : GameFixture
{
    /// <summary>Loads the scene of that build index (the main menu by default) and runs it until started.</summary>
    protected static void Boot(int sceneIndex = 2) => Host.Boot(sceneIndex);

    /// <summary>Loads the scene of that name ("Stage 1-2", "Hardcore 1-1", "Tutorial"...) and runs it until started.</summary>
    protected static void Boot(string sceneName) => Host.Boot(ScenesFromBuildSettings.GetSceneIndexByName(sceneName));

    /// <summary>Runs the host's commands in turn (click, drag, wait...); returns what they printed.</summary>
    protected static string Run(params string[] commands) =>
        string.Join("\n", commands.Select(Host.Execute).Where(output => output.Length > 0));

    /// <summary>Runs the commands while calling <paramref name="watch"/> every frame.</summary>
    protected static void Watching(System.Action watch, params string[] commands)
    {
        FrameLoop.Updating += watch;
        try { Run(commands); }
        finally { FrameLoop.Updating -= watch; }
    }

    /// <summary>The container of the scene's context.</summary>
    protected static DiContainer Container => Object.FindObjectOfType<SceneContext>().Container;

    /// <summary>The tile of the stage's grid at those coordinates.</summary>
    protected static Tile TileAt(int x, int z) => Object.FindObjectsOfType<Tile>().First(t => t.name == x + "," + z);
}
