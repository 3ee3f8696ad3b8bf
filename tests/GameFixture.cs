using System;
using System.IO;
using NUnit.Framework;
using UnityEngine;

/// <summary>
/// Every test runs with its own empty persistent data folder (PlayerPrefs, saves, cloud store),
/// never the user's.
/// </summary>
[SetUpFixture]
public class TestRun
{
    public static string dataRoot;

    [OneTimeSetUp]
    public void UseTemporaryData()
    {
        dataRoot = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", Path.Combine(dataRoot, "shared"));
    }

    [OneTimeTearDown]
    public void DeleteTemporaryData()
    {
        if (Directory.Exists(dataRoot))
            Directory.Delete(dataRoot, true);
    }
}

/// <summary>
/// Base of the game's tests: a fresh data folder and a fresh engine before each test.
/// </summary>
public abstract class GameFixture
{
    [SetUp]
    public void ResetGame()
    {
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH",
            Path.Combine(TestRun.dataRoot, Guid.NewGuid().ToString("N")));
        FrameLoop.Reset();
    }

    /// <summary>
    /// Runs frames until the condition holds; fails after the given seconds of game time.
    /// </summary>
    protected static void RunUntil(Func<bool> condition, float seconds = 10f)
    {
        for (float waited = 0; !condition(); waited += FrameLoop.Step)
        {
            if (waited > seconds)
                Assert.Fail($"Still not true after {seconds} s of game time");
            FrameLoop.RunFrame();
        }
    }
}
