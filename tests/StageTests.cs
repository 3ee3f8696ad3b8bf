/*
 * Plays whole stages through the fixture's text commands ("drag", "tap", "click", "wait", "scene")
 * and checks the game's state between them. Each test boots a scene by build index, feeds paths
 * and taps, then waits with RunUntil or "wait" and asserts on scene objects found by type, signals
 * from the scene container, and the inventory held by the project context. The static helpers
 * search the live scene on every call, so they follow restarts, rewinds and scene loads. Session
 * prefs are wiped before every test, and tests that change the permanent inventory must do so
 * before Boot when the stage should start with it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Entities.Human;
using Menus;
using Menus.InGame;
using NUnit.Framework;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;
using Object = UnityEngine.Object;

/// <summary>
/// Issue 10: a story stage of the host's recipes played with the host's commands, from the intro to
/// each of its ends, and the rules of the turn system it rests on. The maps are in the README.
/// </summary>
public class StageTests : HostFixture
{
    /// <summary>
    /// Scene build indices, passed to Boot and WaitForScene and compared with the active scene's
    /// buildIndex; quitting a stage is expected to land on index 2.
    /// </summary>
    const int Stage1_1 = 3, Stage1_2 = 4, Stage1_3 = 5, Stage1_4 = 6, Stage1_5 = 7, Stage4_8 = 34;

    /// <summary>A new session: the intro and hint keys of an earlier test are forgotten.</summary>
    [SetUp]
    public void NewSession() =>
        typeof(SessionPlayerPrefs).GetMethod("DeleteAll", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

    /// <summary>
    /// Searched anew on each call, so it is null until the stage spawns its player, which
    /// WaitForScene relies on.
    /// </summary>
    static Player Player => Object.FindObjectOfType<Player>();
    /// <summary>
    /// Tiles are named "x,z", so paths and asserts use the same "2,0" form as the drag commands.
    /// </summary>
    static string PlayerTile => Player.GetTile().name;
    /// <summary>
    /// First throws when no zombie stands on the tile, so the isDead asserts also prove the dead
    /// body is still found on its tile.
    /// </summary>
    static Zombie ZombieAt(int x, int z) => Object.FindObjectsOfType<Zombie>().First(zombie => zombie.GetTile() == TileAt(x, z));
    static Human_V2 Human => Object.FindObjectOfType<Human_V2>();
    /// <summary>
    /// Resolved from the project context rather than the scene container, so it shows what outlives
    /// a scene reload, a restart and a save.
    /// </summary>
    static Inventory Permanent => ProjectContext.Instance.Container.Resolve<Inventory>();
    /// <summary>
    /// The +540 keeps the value positive before the second modulo, because C# % keeps the
    /// dividend's sign. For example, y 359.6 and yaw 0 give (359.6 + 540) % 360 - 180 = -0.4,
    /// within 1°.
    /// </summary>
    static bool Facing(Component c, float yaw) => Mathf.Abs(((c.transform.eulerAngles.y - yaw) % 360 + 540) % 360 - 180) < 1f;

    /// <summary>Waits out the 3.2 s between a death and its menu, and the menu's first frame.</summary>
    static void WaitForGameOver()
    {
        // The 5 s limit covers the 3.2 s delay with room to spare.
        RunUntil(() => GameoverMenu.instance != null, 5);
        FrameLoop.RunFrames(2);
    }

    /// <summary>The game-over rewind: the ad is watched, then the turn is undone within a second and the camera glides back to the player.</summary>
    static void Rewind()
    {
        Run("click rewindButton");
        // The undo is done once isDead clears; the following wait covers the camera's glide.
        RunUntil(() => !Player.isDead, 2);
        Run("wait 1");
    }

    /// <summary>
    /// The build index alone is not enough: the player must also exist and be enabled, which in a
    /// stage with an intro happens only after the cutscene and dialog.
    /// </summary>
    static void WaitForScene(int index) => RunUntil(() => SceneManager.GetActiveScene().buildIndex == index && Player != null && Player.enabled, 10);

    // ---- the jobs ----

    [Test]
    public void Intro_TwoTapsSkipTheCutscene_TheDialogShowsOnce_ThenThePlayerActs()
    {
        Boot(Stage4_8);
        // The player stays disabled while the cutscene plays.
        Assert.That(Player.enabled, Is.False);

        // The half-second wait lets the dialog open after the skip.
        Run("tap 0,0", "tap 0,0", "wait 0.5");
        Assert.That(Time.timeSinceLevelLoad, Is.LessThan(3), "the 3 s cutscene was cut short");
        Assert.That(DialogMenu.instance, Is.Not.Null);
        Assert.That(Player.enabled, Is.False);

        Run("click nextButton");
        Assert.That(Player.enabled);

        // The skip and the dialog are remembered for this level in the session.
        Run("scene 34");
        Assert.That(DialogMenu.instance == null);
        Assert.That(Player.enabled);
    }

    [Test]
    public void PlayerTurn_ThePathIsWalked_ThenEveryEnemyTakesItsTurn_ThenThePlayersBegins()
    {
        Boot(Stage1_5);
        Assert.That(Player.enabled, "enabled once the camera has left the panorama");
        var turns = new List<GameManager.Turn>();
        var reached = new List<string>();
        // Every turn change is recorded, so the assert below also proves that no other turn came
        // in between.
        Container.Resolve<TurnChangedSignal>().AsObservable.Subscribe(turns.Add);
        // Only the player's moves are kept, with the tile reached after each step.
        Container.Resolve<EntityMoveSignal>().AsObservable.Where(e => e is Player).Subscribe(_ => reached.Add(PlayerTile));

        // The first tile of a drag is the player's own tile, and each following tile is one step.
        Run("drag 0,0 1,0 2,0");
        RunUntil(() => Player.isMyTurn);

        Assert.That(PlayerTile, Is.EqualTo("2,0"));
        Assert.That(reached, Does.Contain("1,0").And.Contain("2,0"));
        // Exactly one enemies' turn followed by the player's, for the whole two-step path.
        Assert.That(turns, Is.EqualTo(new[] { GameManager.Turn.Enemies, GameManager.Turn.Player }));
        var pacer = ZombieAt(3, 1);
        // Facing 90 after its turn is the evidence that the zombie at 3,1 paced and turned.
        Assert.That(Facing(pacer, 90), "the pacing zombie walked a tile and turned round");
    }

    [Test]
    public void DoubleKill_StabsBothZombiesOfOnePathFromBehind_InSlowMotion()
    {
        Boot(Stage1_5);
        Run("drag 0,0 1,0 2,0");
        var rig = Object.FindObjectOfType<CameraController>();
        float slowest = 1;
        bool closeUp = false;
        // The lambda is sampled while the drag runs, keeping the lowest timeScale and whether the
        // cinematic camera was ever below height 5 and within 0.3 of z = 3, the row of the second
        // zombie.
        Watching(() =>
        {
            slowest = Math.Min(slowest, Time.timeScale);
            closeUp |= rig.GetModule<CinematicModule>().isOnCinematic && rig.transform.position.y < 5 && Math.Abs(rig.transform.position.z - 3) < 0.3f;
        }, "drag 2,0 2,1 2,2 2,3");

        Assert.That(ZombieAt(2, 3).isDead && Object.FindObjectsOfType<Zombie>().Count(z => z.isDead) == 2);
        // The player stops at 2,2, short of the second zombie's tile at the drag's end.
        Assert.That(PlayerTile, Is.EqualTo("2,2"));
        Assert.That(slowest, Is.EqualTo(0.3f).Within(0.001f));
        Assert.That(closeUp, "the camera came down over the second zombie");
        // After the kill the time scale is back to 1 and the cinematic has ended.
        Assert.That(Time.timeScale, Is.EqualTo(1));
        Assert.That(rig.GetModule<CinematicModule>().isOnCinematic, Is.False);
        Run("wait 2");
        // Two seconds later the camera is back at its play height of 10.
        Assert.That(rig.transform.position.y, Is.EqualTo(10).Within(0.05f));
    }

    [Test]
    public void Death_ShowsTheGameOverMenuWithALifeTaken_AndTheLifeOverMenuAtTheLast()
    {
        Boot(Stage1_5);
        // Arriving at 1,2 puts the player beside the zombie at 2,2.
        Run("drag 0,0 0,1 0,2 1,2", "wait 1");
        Assert.That(Player.isDead, "the zombie at 2,2 sees its left side");
        WaitForGameOver();
        Assert.That(Permanent.life, Is.EqualTo(2));

        Run("click restartButton");
        Assert.That(PlayerTile, Is.EqualTo("0,0"));
        // Set directly so this death is the last life and the coins are enough to buy one back.
        Permanent.life = 1;
        Permanent.money = 200;
        Run("drag 0,0 0,1 0,2 1,2");
        // At the last life the life-over menu opens instead of the game-over menu.
        RunUntil(() => YourLifeIsOverMenu.instance != null, 5);
        Assert.That(GameoverMenu.instance == null);
        Assert.That(Permanent.life, Is.EqualTo(0));

        // It sells a life for coins, and the stage is played again.
        Run("wait 1", "click life1Button", "click yesButton", "click reloadButton", "wait 3");
        // The purchase spends all 200 coins for the one life.
        Assert.That((Permanent.life, Permanent.money), Is.EqualTo((1, 0)));
        Assert.That(YourLifeIsOverMenu.instance == null);
        Assert.That(PlayerTile, Is.EqualTo("0,0"));
    }

    [Test]
    public void Rewind_UndoesOnlyTheFatalBoxPush_AndTheZombieBitesAgain()
    {
        Boot(Stage1_3);
        // The taps push the box onto 2,2, and the path then brings the player round to 2,3 behind
        // it.
        Run("drag 0,0 0,1 0,2", "tap 1,2", "tap 2,2", "drag 1,2 1,3 2,3");
        Assert.That(TileAt(2, 2).GetObject<BoxDraggable>(), Is.Not.Null);

        // Pushing the box south leaves the player before the zombie.
        Run("tap 2,2", "tap 2,1");
        Assert.That(Player.isDead);
        WaitForGameOver();

        Rewind();
        Assert.That(GameoverMenu.instance == null);
        // Still 2 after the rewind.
        Assert.That(Permanent.life, Is.EqualTo(2), "the rewind gives back no life");
        Assert.That(PlayerTile, Is.EqualTo("2,3"));
        Assert.That(TileAt(2, 2).GetObject<BoxDraggable>(), Is.Not.Null);
        var zombie = ZombieAt(3, 2);
        // The zombie at 3,2 is put back facing 270 and not eating, the state it had before the
        // fatal push.
        Assert.That(Facing(zombie, 270) && !zombie.isEating);

        // Repeating the same push gives the same death, so the rewind restored the whole turn.
        Run("tap 2,2", "tap 2,1");
        Assert.That(Player.isDead, "the rewound zombie is no longer eating");
    }

    [Test]
    public void Pistol_PickedUpWithShowOffAndDialog_GivesThreeBullets_ThenShootsTheHumanInSight()
    {
        Boot(Stage1_2);
        var inventory = Container.Resolve<IInventory>();
        Run("drag 0,0 1,0 2,0 3,0");
        // The show-off menu comes first, within a second, and the dialog follows it.
        RunUntil(() => ItemShowOffMenu.instance != null, 1);
        RunUntil(() => DialogMenu.instance != null, 5);
        Assert.That(inventory.gotPistol && inventory.bullets == 3);

        // The tap on 0,4 aims at the human.
        Run("click nextButton", "wait 1", "click usePistolButton", "tap 0,4");

        Assert.That(Human.isDead);
        // One bullet of the three is spent.
        Assert.That(inventory.bullets, Is.EqualTo(2));
        Assert.That(Player.isMyTurn, Is.False, "the shot ends the turn");
    }

    [Test]
    public void Brick_StunsTheZombie_WhichDiesByTheStunnedStab_ThenTheKeyIsPickedUp()
    {
        Boot(Stage1_3);
        // Walking onto 1,1 picks up the brick.
        Run("drag 0,0 1,0 1,1", "wait 1");
        Assert.That(Player.brickCount, Is.EqualTo(1));

        // The brick is thrown at the zombie on 3,2.
        Run("click useBrickButton", "tap 3,2", "wait 1");
        var zombie = ZombieAt(3, 2);
        Assert.That(zombie.isStunned && Player.brickCount == 0);

        // The key on the way is not the path's end, so it stays.
        Run("drag 1,1 2,1 3,1 3,2", "wait 1");
        Assert.That(zombie.isDead);
        // The animator's attack type tells the stunned-zombie stab apart from a stab from behind.
        Assert.That(Player.anim.GetInteger(Player.Keys.attackType), Is.EqualTo((int)Player.Keys.AttackType.StunnedZombie));
        Assert.That(PlayerTile, Is.EqualTo("3,2"));
        Assert.That(Player.keyCount, Is.EqualTo(0));

        // Ending a path on 3,1 is what picks up the key.
        Run("drag 3,2 3,1", "wait 3");
        Assert.That(Player.keyCount, Is.EqualTo(1));
    }

    [Test]
    public void Exit_CompletesTheStage_MergesAndSavesTheInventory_AndContinueLoadsTheNextStage()
    {
        Boot(Stage1_2);
        Run("drag 0,0 1,0 2,0 3,0", "wait 3", "click nextButton", "wait 1", "click usePistolButton", "tap 0,4", "wait 1");
        // Ending the path on 4,4 completes the stage.
        Run("drag 3,0 4,0 4,1 4,2 4,3 4,4", "wait 1");

        Assert.That(StageScoreReportMenuInGame.instance, Is.Not.Null);
        Assert.That(Permanent.gotPistol && Permanent.bullets == 2);
        // The saved file is read straight from disk to check that the merge was written, not only
        // held in memory.
        var saved = File.ReadAllText(Path.Combine(Application.persistentDataPath, "inventory.json"));
        Assert.That(saved, Does.Contain("\"m_gotPistol\":true").And.Contain("\"m_bullets\":2"));

        Run("click continueButton");
        WaitForScene(Stage1_3);
        // The next stage's inventory starts with the two bullets carried over.
        Assert.That(Container.Resolve<IInventory>().bullets, Is.EqualTo(2));
    }

    // ---- the rules and error paths ----

    [Test]
    public void Zombie_KillsThePlayerArrivingInFrontOfIt_AndIsKilledFromBehind()
    {
        Boot(Stage1_1);
        var deaths = new List<DeathType>();
        Player.OnDieAsObservable().Subscribe(deaths.Add);
        // The four-second wait lets the intro dialog open before it is dismissed.
        Run("wait 4", "click nextButton", "drag 0,0 0,1 0,2 0,3 0,4 1,4 2,4 2,3");
        Assert.That(deaths, Is.EqualTo(new[] { DeathType.Zombie }));
        // The player dies on 2,4, in front of the zombie on 2,3, which lives on.
        Assert.That(PlayerTile, Is.EqualTo("2,4"));
        Assert.That(ZombieAt(2, 3).isDead, Is.False);

        WaitForGameOver();
        Rewind();
        // Coming down column 2 reaches 2,3 from behind the zombie.
        Run("drag 0,0 1,0 2,0 2,1 2,2 2,3", "wait 1");
        Assert.That(ZombieAt(2, 3).isDead && !Player.isDead);
    }

    [Test]
    public void Path_IsNotDrawnOverAWall_AndDraggingBackUndoesItsLastStep()
    {
        Boot(Stage1_2);
        // Dragging back onto 1,0 undoes the step to 2,0, so the walk ends on 1,0.
        Run("drag 0,0 1,0 2,0 1,0", "wait 1");
        Assert.That(PlayerTile, Is.EqualTo("1,0"));

        // A harmless mistake: the wall east of 3,2 stops the path at 4,2; the pistol walked over stays.
        Run("drag 1,0 2,0 3,0 4,0 4,1 4,2 3,2 3,3", "wait 1");
        Assert.That(PlayerTile, Is.EqualTo("4,2"));
        // The pistol on 3,0 was walked over, not ended on, so it is not picked up.
        Assert.That(Container.Resolve<IInventory>().gotPistol, Is.False);
    }

    [Test]
    public void Path_WhileDrawn_MarksTheTilesAHumanSeesWithTheEye()
    {
        Boot(Stage1_2);
        foreach (var tile in new[] { TileAt(0, 0), TileAt(0, 1), TileAt(0, 2), TileAt(0, 3), TileAt(1, 3), TileAt(1, 4) })
        {
            // The mouse is held down at each tile for one frame, so the path is being drawn and
            // never released.
            Input.SetMouse(Camera.main.WorldToScreenPoint(tile.position), true);
            FrameLoop.RunFrame();
        }
        // Reads the "animation" integer of the tile's "mark" animator as a Tile.Animation value.
        Tile.Animation Mark(int x, int z) =>
            (Tile.Animation)TileAt(x, z).transform.Find("mark").GetComponent<Animator>().GetInteger(Animator.StringToHash("animation"));
        // The tile in the human's sight shows the eye, while the tile before it only shows the
        // selection.
        Assert.That(new[] { Mark(1, 4), Mark(1, 3) }, Is.EqualTo(new[] { Tile.Animation.Eye, Tile.Animation.Selected }));
    }

    [Test]
    public void SkippingTheEnemiesTurn_LetsThePlayerActAtOnce_ButIsRefusedWhileAHumanLives()
    {
        Boot(Stage1_5);
        Run("drag 0,0 1,0");
        Assert.That(Player.isMyTurn, Is.False, "the pacing zombie is still walking");
        // The second drag during the enemies' turn skips the rest of it and is walked at once.
        Run("drag 1,0 2,0");
        Assert.That(PlayerTile, Is.EqualTo("2,0"));

        // Stage 1-2, where a human lives.
        Run("scene 4");
        Assert.That(Container.Resolve<IGameManager>().CanSkipTurn(), Is.False);
        Run("drag 0,0 1,0");
        Assert.That(Player.isMyTurn, Is.False);
        Run("drag 1,0 2,0");
        // The player stays on 1,0, where the first drag left it.
        Assert.That(PlayerTile, Is.EqualTo("1,0"), "the drag during the enemies' turn is dropped");
    }

    [Test]
    public void Rewind_AfterAShot_UndoesOnlyTheShot()
    {
        Boot(Stage1_2);
        // Wait after each move so the enemies' turns end before the next command.
        Run("drag 0,0 1,0 2,0 3,0", "wait 3", "click nextButton", "wait 1", "drag 3,0 3,1", "wait 1", "drag 3,1 3,2", "wait 1");

        // The zombie pacing back to 2,2 sees the player at 3,2 after the shot.
        Run("click usePistolButton", "tap 0,4");
        Assert.That(Human.isDead);
        // The death comes in the enemies' turn after the shot, within 2 s.
        RunUntil(() => Player.isDead, 2);
        WaitForGameOver();

        Rewind();
        // The rewind puts back the state before the shot: the player on 3,2 and the human alive.
        Assert.That(PlayerTile, Is.EqualTo("3,2"));
        Assert.That(Human.isDead, Is.False);
    }

    [Test]
    public void Pistol_AimedAtNoEnemy_OrWithNoBullets_SpendsNoTurn()
    {
        // Set before Boot so the stage starts with the pistol and one bullet.
        Permanent.gotPistol = true;
        Permanent.bullets = 1;
        Boot(Stage1_5);

        // No enemy on 1,1: the aim is dropped and the player stays idle in its own turn.
        Run("click usePistolButton", "tap 1,1");
        Assert.That(Player.isMyTurn && Player.state == PlayerState.Idle);
        Assert.That(Permanent.bullets, Is.EqualTo(1));

        Run("click usePistolButton", "tap 2,2");
        // The last bullet kills the zombie on 2,2.
        Assert.That(ZombieAt(2, 2).isDead && Permanent.bullets == 0);
        // A harmless mistake: the no-ammo notice (shown at most every 5 s of play), and the turn
        // is still the player's.
        Run("wait 5", "click usePistolButton");
        Assert.That(SimpleNotificationMenu.instance, Is.Not.Null);
        Assert.That(Player.isMyTurn && Player.state == PlayerState.Idle);
    }

    [Test]
    public void Humans_ShootThePlayerInSight_HitItNextToThem_AndDieFromBehind()
    {
        Boot(Stage1_2);
        var deaths = new List<DeathType>();
        Player.OnDieAsObservable().Subscribe(deaths.Add);
        // The first death: arriving at 1,4, next to the human.
        Run("drag 0,0 0,1 0,2 0,3 1,3 1,4");
        WaitForGameOver();
        Rewind();
        // The pacing zombie turns its back on 2,1 and 2,3 in its turn.
        Run("drag 0,0 1,0", "wait 1", "drag 1,0 2,0 2,1 3,1 3,2 3,3 3,4");
        WaitForGameOver();
        // Two deaths in order: hit at close range, then shot from afar.
        Assert.That(deaths, Is.EqualTo(new[] { DeathType.HitByHuman, DeathType.Shot }));

        Rewind();
        // Column 0 brings the player to 0,4 from behind the human.
        Run("drag 1,0 0,0 0,1 0,2 0,3 0,4", "wait 1");
        Assert.That(Human.isDead && !Player.isDead);
    }

    [Test]
    public void Stage1_4_TheLeverIsWorkedFromBeside_GlassBreaksOnTheSecondArrival_AndGasKills()
    {
        Boot(Stage1_4);
        var deaths = new List<DeathType>();
        Player.OnDieAsObservable().Subscribe(deaths.Add);
        // Found by name among the scene's transforms, so the laser must be active when the stage
        // boots.
        var laser = Object.FindObjectsOfType<Transform>().First(t => t.name == "Laser").gameObject;

        Run("drag 0,0 0,1 0,2", "wait 2");
        // The drag asked for 0,2 but the player works the lever from 0,1 and stops there.
        Assert.That(PlayerTile, Is.EqualTo("0,1"));
        Assert.That(Object.FindObjectOfType<GenericInteractableTrigger>().alreadyInteracted);
        Assert.That(laser.activeSelf, Is.False, "the lever turned the laser off");

        Run("drag 0,1 1,1 1,2 2,2 2,1");
        var glass = (BreakableTile)TileAt(2, 2);
        // The first arrival on the glass at 2,2 leaves it whole.
        Assert.That(glass.isFullyBreaked, Is.False);
        Run("drag 2,1 2,2");
        // The second arrival breaks it and the player falls.
        Assert.That(glass.isFullyBreaked);
        WaitForGameOver();

        Rewind();
        // The rewind mends the glass.
        Assert.That(glass.isFullyBreaked, Is.False);
        Run("drag 2,1 3,1 4,1", "wait 1");
        // The gas on 4,1 is the second death after the fall.
        Assert.That(deaths, Is.EqualTo(new[] { DeathType.FallInHole, DeathType.Gas }));
        Assert.That(PlayerTile, Is.EqualTo("4,1"));
    }

    [Test]
    public void ScoreReport_RestartKeepsTheFinishAndReloadsTheStage_QuitKeepsTheScoreAndGoesToTheMainMenu()
    {
        Boot(Stage1_5);
        // The first run finishes the stage and restarts it from the score report.
        Run("drag 0,0 1,0 2,0 2,1 2,2 2,3", "wait 2", "drag 2,2 2,3 2,4 3,4 4,4", "wait 1", "click restartButton");
        Assert.That(SceneManager.GetActiveScene().buildIndex, Is.EqualTo(Stage1_5));
        Assert.That(PlayerTile, Is.EqualTo("0,0"));
        // Single also proves the stage has exactly one saved entry.
        Assert.That(Permanent.stageData.Single(s => s.levelIndex == Stage1_5).finished);

        // The second run goes through 1,1 before the zombie.
        Run("drag 0,0 1,0 1,1", "wait 1", "drag 1,1 2,1 2,2 2,3", "wait 2", "drag 2,2 2,3 2,4 3,4 4,4", "wait 1", "click quitButton");
        RunUntil(() => SceneManager.GetActiveScene().buildIndex == 2, 10);
        var score = Permanent.stageData.Single(s => s.levelIndex == Stage1_5);
        // The score after quitting shows the stage finished and the clue found, but not every
        // enemy killed.
        Assert.That(score.finished && score.clueFound && !score.killedAllEnemies);
    }
}
