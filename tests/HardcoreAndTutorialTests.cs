/*
 * The tutorial tests play the steps with Run's drag, press, release and wait commands. They read
 * the step text after each move to check that a wrong or incomplete move rewinds or holds the
 * step, and that the last step sets the tutorial flag and loads the main menu. The hardcore tests
 * seed the shared Inventory before Boot, or boot straight into "Hardcore 1-1". They then check the
 * chapter's clue gate, the cards and report menus, the turn counter and stopwatch, the saved best
 * score and its one-time money bonus, the reload when out of moves, and a death. The helpers find
 * live objects by type, and Field<T> reads private fields that the tests have no other way to
 * reach.
 */
using System.Linq;
using HardcoreMode;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

/// <summary>
/// The tutorial and hardcore mode, played through the host's recipes and commands.
/// </summary>
public class HardcoreAndTutorialTests : HostFixture
{
    /// <summary>
    /// Chapter1Done writes to this inventory before Boot. The tests depend on the booted game
    /// reading those same entries.
    /// </summary>
    static Inventory inventory => ProjectContext.Instance.Container.Resolve<Inventory>();

    static string StepText => Object.FindObjectOfType<Tutorial.TutorialController>().commandText.text;

    static Vector3 PlayerAt => Object.FindObjectOfType<Player>().position;

    /// <summary>
    /// GetField with these flags finds only instance fields that are private or protected and
    /// declared on the runtime type itself. A wrong name makes GetField return null, so GetValue
    /// throws.
    /// </summary>
    static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);

    static bool IsOpen<T>() where T : Menu => Object.FindObjectOfType<T>() != null;

    static HardcoreGameUI HardcoreUI => Object.FindObjectOfType<HardcoreGameUI>();

    // ---- the tutorial ----

    [Test]
    public void Tutorial_TeachesEachStepRewindsAWrongMoveThenIsDoneAndLoadsTheMainMenu()
    {
        Boot();
        // The tutorial is not yet done, so story mode leads into it. The first drag completes step
        // 1.
        Run("click storyModeButton", "wait 3", "drag 0,0 1,0 2,0 3,0 4,0", "wait 3");
        StringAssert.StartsWith("Step 2:", StepText);

        // This path walks into the zombie head-on and dies. The step rewinds, and the player
        // returns to the origin.
        Run("drag 0,0 0,1 1,1 1,2", "wait 4");
        Assert.AreEqual("Step 2: Attack the zombie from behind", StepText, "a death rewinds the step");
        Assert.AreEqual(Vector3.zero, PlayerAt);

        // The two drags and the 1.2-second hold of the panorama button complete steps 2 to 4.
        Run("drag 0,0 1,0 2,0 2,1 2,2", "wait 6", "drag 0,0 1,0 2,0 2,1 2,2 2,3", "wait 6",
            "press togglePanoramaModeButton", "wait 1.2", "release togglePanoramaModeButton", "wait 3");
        StringAssert.StartsWith("Step 5:", StepText);
        Run("drag 0,0 0,1", "wait 1");
        // The finger hint is shown once the zombie has turned its back, which is the moment to
        // attack it.
        Assert.IsTrue(Object.FindObjectOfType<Tutorial.Modules.WaitAndKillTutorial>().fingerTutorialGO.activeSelf, "the zombie turned its back");
        Run("drag 0,1 1,1 2,1 2,2", "wait 8");

        Assert.IsTrue(inventory.tutorialGameMechanics);
        Assert.AreEqual("Main Menu", SceneManager.GetActiveScene().name);
    }

    [Test]
    public void TutorialStep_GoesOnOnlyWhenItsOwnMoveIsMade()
    {
        // Booting straight into the Tutorial scene, the first two drags bring the tutorial to step
        // 3 as in the previous test.
        Boot("Tutorial");
        Run("drag 0,0 1,0 2,0 3,0 4,0", "wait 3", "drag 0,0 1,0 2,0 2,1 2,2", "wait 6");

        // This drag kills only one of the step's two zombies. The step is not completed, and the
        // kill and the player's position are rewound.
        Run("drag 0,0 1,0 2,0 2,1 2,2", "wait 4");
        StringAssert.StartsWith("Step 3:", StepText, "one zombie of two");
        Assert.IsFalse(Object.FindObjectsOfType<Zombie>().Any(zombie => zombie.isDead), "the split kill is rewound");
        Assert.AreEqual(Vector3.zero, PlayerAt);

        // Two press-release pairs with no wait between them do not complete step 4. The first test
        // passes it with a hold of 1.2 seconds.
        Run("drag 0,0 1,0 2,0 2,1 2,2 2,3", "wait 6", "press togglePanoramaModeButton", "release togglePanoramaModeButton",
            "press togglePanoramaModeButton", "release togglePanoramaModeButton", "wait 3");
        StringAssert.StartsWith("Step 4:", StepText, "two holds of half a second");
    }

    // ---- hardcore mode ----

    /// <summary>The tutorial done and chapter 1's story stages finished, their clues found or not.</summary>
    static void Chapter1Done(bool withClues)
    {
        // The chained assignment sets both tutorial flags to true.
        inventory.tutorialGameMechanics = inventory.tutorialMenuNavigation = true;
        // Build indices 3 to 10 are chapter 1's eight story stages, the "/08" shown on its card.
        for (int buildIndex = 3; buildIndex <= 10; buildIndex++)
            inventory.AddScoreData(new StageScoreData(buildIndex, true, withClues, false));
    }

    /// <summary>
    /// The ?. makes this null when no notification menu is open, which the Assert.IsNull below
    /// relies on.
    /// </summary>
    static string Notice => Object.FindObjectOfType<Menus.SimpleNotificationMenu>()?.GetComponentInChildren<TMPro.TextMeshProUGUI>().text;

    /// <summary>
    /// Level n is at index n - 1 of the first chapter's hardcore cards.
    /// </summary>
    static HardcoreStageDisplay Card(int level) => StagesMenu.instance.instantiatedChapters[0].hardcoreStageDisplays[level - 1];

    [Test]
    public void Hardcore_NeedsAllCluesThenPlaysFromItsCardSavesTheScoreAndGoesOnToTheNextStage()
    {
        Chapter1Done(withClues: false);
        Boot();
        Run("click storyModeButton", "wait 2", "click Chapter 1/toggleHardcoreModeButton", "wait 1");
        Assert.AreEqual("Find every clue of the chapter to play hardcore mode", Notice);

        // The same stages are recorded again, now with their clues found. This must update the
        // saved entries for the notice to stop appearing.
        for (int buildIndex = 3; buildIndex <= 10; buildIndex++)
            inventory.AddScoreData(new StageScoreData(buildIndex, true, true, false));
        // The notice is closed and story mode is entered again, so the chapter is shown anew with
        // the updated clues.
        Run("wait 3", "click closeButton", "wait 2", "click storyModeButton", "wait 2", "click Chapter 1/toggleHardcoreModeButton", "wait 1");
        Assert.IsNull(Notice);
        Run("click Chapter 1/hardcoreStageDisplayContainer/Level 1", "click playButton", "wait 4");
        Assert.AreEqual("Hardcore 1-1", SceneManager.GetActiveScene().name);

        Run("drag 0,0 1,0 2,0 3,0 4,0");
        // One drag is one turn, out of 7 for this stage, however many cells it crosses.
        Assert.AreEqual("1/7 turns", HardcoreUI.moveCounterText.text);
        // The stopwatch counts down from 01:15, so soon after the start it still reads 01:1x.
        StringAssert.StartsWith("01:1", HardcoreUI.timerText.text, "the stopwatch runs down from 01:15");
        Run("drag 4,0 4,1 4,2 4,3 4,4", "wait 3");
        var menu = HardcoreLevelCompletedMenu.instance;
        // The completed menu pads the turns to two digits ("02/07"), unlike the in-game counter
        // ("1/7").
        Assert.AreEqual("• 02/07 turns", menu.turnsText.text);
        Assert.AreEqual("• time " + HardcoreStringFormatter.TimeToString(inventory.hardcoreStageData.Single().time), menu.timerText.text);
        // Hardcore 1-1 is saved under build index 43.
        Assert.AreEqual(2, inventory.hardcoreStageData.Single(score => score.levelBuildIndex == 43).movesCounter);

        Run("click continueButton", "wait 4");
        Assert.AreEqual("Hardcore 1-2", SceneManager.GetActiveScene().name);
    }

    [Test]
    public void HardcoreCards_ShowTheBestScoreAndOpenOneAfterAnother()
    {
        Chapter1Done(withClues: true);
        // Build index 44 is hardcore level 2, saved with 5 turns and 41.5 seconds. The card shows
        // the .5 as 50 hundredths.
        inventory.AddScoreData(new HardcoreScoreData(44, 5, System.TimeSpan.FromSeconds(41.5)));
        Boot();
        Run("click storyModeButton", "wait 2", "click Chapter 1/toggleHardcoreModeButton", "wait 1");

        Assert.AreEqual("5/8 turns", Field<TMPro.TextMeshProUGUI>(Card(2), "turnsText").text);
        Assert.AreEqual("00:41:50", Field<TMPro.TextMeshProUGUI>(Card(2), "timerText").text);
        // Card 1 opens because every clue is found. Card 3 opens because level 2 holds the last
        // completed score, and card 4 stays closed.
        Assert.IsTrue(Card(1).isAvailable, "the first, with every clue found");
        Assert.IsTrue(Card(3).isAvailable, "the one after the last completed");
        Assert.IsFalse(Card(4).isAvailable);

        // Clicking a closed card opens no score report.
        Run("click Chapter 1/hardcoreStageDisplayContainer/Level 4");
        Assert.IsFalse(IsOpen<HardcoreScoreReportMenu>());
        Run("click Chapter 1/hardcoreStageDisplayContainer/Level 2");
        Assert.AreEqual("05/08 turns", Field<TMPro.TextMeshProUGUI>(HardcoreScoreReportMenu.instance, "turnsText").text);
    }

    [Test]
    public void HardcoreStage_LostOutOfMovesReloadsWithoutALife_ButTheLastMoveOntoTheExitCompletes()
    {
        Boot("Hardcore 1-1");
        // These are seven one-cell drags back and forth, using up all 7 turns without reaching the
        // exit.
        for (int turn = 0; turn < 7; turn++)
            Run(turn % 2 == 0 ? "drag 0,0 0,1" : "drag 0,1 0,0");
        Run("wait 2.5");
        Assert.IsTrue(IsOpen<HardcoreOutOfMovesMenu>());
        Run("wait 2");
        Assert.AreEqual("0/7 turns", HardcoreUI.moveCounterText.text, "the stage is loaded again");
        // Running out of moves reloads the stage without taking a life, unlike the death in the
        // last test.
        Assert.AreEqual(3, inventory.life);

        // Six back-and-forth turns are followed by a seventh drag that ends on the exit at 4,4.
        // That completes the stage instead of running out of moves.
        for (int turn = 0; turn < 6; turn++)
            Run(turn % 2 == 0 ? "drag 0,0 1,0" : "drag 1,0 0,0");
        Run("drag 0,0 1,0 2,0 3,0 4,0 4,1 4,2 4,3 4,4", "wait 3");
        Assert.IsFalse(IsOpen<HardcoreOutOfMovesMenu>());
        Assert.IsTrue(IsOpen<HardcoreLevelCompletedMenu>());
    }

    [Test]
    public void HardcoreStage_KeepsTheBestScoreAndPaysEachBonusOnce()
    {
        Boot("Hardcore 1-1");
        Run("drag 0,0 1,0 2,0 3,0 4,0", "drag 4,0 4,1 4,2 4,3 4,4", "wait 3");
        var best = inventory.hardcoreStageData.Single();
        Assert.AreEqual(25, inventory.money, "10 for the turns, 15 for the time");

        // After the restart, the same route takes 3 turns and a slower time. The saved score keeps
        // the earlier 2 turns and time, and the money stays at 25, so the bonuses are not paid
        // again.
        Run("click restartButton", "wait 1", "drag 0,0 1,0", "wait 5", "drag 1,0 2,0 3,0 4,0", "drag 4,0 4,1 4,2 4,3 4,4", "wait 3");
        Assert.AreEqual("• 03/07 turns", HardcoreLevelCompletedMenu.instance.turnsText.text);
        var kept = inventory.hardcoreStageData.Single();
        Assert.AreEqual(2, kept.movesCounter);
        Assert.AreEqual(best.time, kept.time);
        Assert.AreEqual(25, inventory.money);
    }

    [Test]
    public void HardcoreStage_DeathTakesALifeAsInAStoryStage()
    {
        Boot("Hardcore 1-1");
        // This path leads into a zombie, which costs one of the 3 lives.
        Run("drag 0,0 0,1 0,2 0,3 1,3", "wait 3");
        Assert.AreEqual(2, inventory.life);
        Assert.IsTrue(IsOpen<GameoverMenu>());
        // The timer text is read at death and again after another second, and the two must match.
        string stopped = HardcoreUI.timerText.text;
        Run("wait 1");
        Assert.AreEqual(stopped, HardcoreUI.timerText.text, "the stopwatch stops at death");
    }

    [Test]
    public void HardcoreTime_ShowsMinutesSecondsAndHundredths()
    {
        // 63.05 s gives 01:03:05 as minutes, seconds and hundredths. For -2.456 s the hundredths
        // come out as 45, not 46, and the sign leads.
        Assert.AreEqual("01:03:05", HardcoreStringFormatter.TimeToString(System.TimeSpan.FromSeconds(63.05)));
        Assert.AreEqual("-00:02:45", HardcoreStringFormatter.TimeToString(System.TimeSpan.FromSeconds(-2.456)));
    }
}
