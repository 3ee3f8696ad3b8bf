/*
 * Play-mode tests that boot stages, drive them with scripted commands such as clicks, drags across
 * tile coordinates and waits, and then check the camera rig, the scenario scripts and the menu
 * effects found by searching the live scene. Each test starts from a fresh session, because the
 * setup method clears the session preferences through reflection. The helper lookups are evaluated
 * again on every access, so they reflect the scene that is loaded at that moment rather than a
 * cached object. A test that changes the screen size puts it back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DefaultNamespace;
using Entities.Human;
using NUnit.Framework;
using ScenarioSpecific;
using UniRx;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>The stage camera and the scenario scripts, run in the host's stages with its commands.</summary>
public class ScenarioAndCameraTests : HostFixture
{
    /// <summary>
    /// SessionPlayerPrefs.DeleteAll is static and non-public, so it is reached through reflection;
    /// if it were renamed, GetMethod would return null and every test would fail here with a
    /// NullReferenceException.
    /// </summary>
    [SetUp]
    public void NewSession() =>
        typeof(SessionPlayerPrefs).GetMethod("DeleteAll", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, null);

    /// <summary>
    /// FindObjectOfType returns one instance, so these lookups assume a single rig and a single
    /// player per stage.
    /// </summary>
    static CameraController Rig => Object.FindObjectOfType<CameraController>();
    static FollowModule Follow => Rig.GetModule<FollowModule>();
    static Vector3 CameraAt => Rig.transform.position;
    static Player ThePlayer => Object.FindObjectOfType<Player>();
    /// <summary>
    /// Inactive children are included so that hidden objects such as the hint HUDs are found; First
    /// throws InvalidOperationException when no object carries the name.
    /// </summary>
    static GameObject Named(string name) =>
        Object.FindObjectsOfType<Transform>().SelectMany(t => t.GetComponentsInChildren<Transform>(true)).First(t => t.name == name).gameObject;

    // ---- the camera ----

    [Test]
    public void Camera_FramesThePlayersPathThenCentresHim()
    {
        Boot("Stage 1-1");
        Run("click nextButton", "wait 1");
        float lead = 0;
        // The callback runs while the commands play and keeps the largest distance the camera sits
        // ahead of the player on z. The drag walks east along z 0 and then turns north to 4,3, so
        // a lead above one tile shows the camera framing the end of the path.
        Watching(() => lead = Math.Max(lead, CameraAt.z - ThePlayer.position.z), "drag 0,0 1,0 2,0 3,0 4,0 4,1 4,2 4,3", "wait 2");

        Assert.That(lead, Is.GreaterThan(1), "north of the player walking east, towards the end of his path");
        // After the walk ends at 4,3 and two seconds pass, the camera is centred over that tile at
        // its normal height of 10.
        Assert.That(CameraAt.x, Is.EqualTo(4).Within(0.1f));
        Assert.That(CameraAt.z, Is.EqualTo(3).Within(0.1f));
        Assert.That(CameraAt.y, Is.EqualTo(10).Within(0.01f));
    }

    [Test]
    public void Camera_RisesToThePanoramaWhileTheButtonIsHeld()
    {
        Boot("Stage 1-1");
        // Press holds the button down without releasing it, so panorama mode stays on until the
        // matching release.
        Run("click nextButton", "press togglePanoramaModeButton", "wait 2");
        Assert.That(CameraAt, Is.EqualTo(new Vector3(2, 20, 2)).Using<Vector3>((a, b) => (a - b).magnitude < 0.1f));
        Assert.That(Follow.isOnPanoramaMode);

        Run("release togglePanoramaModeButton", "wait 2");
        Assert.That(CameraAt.y, Is.EqualTo(10).Within(0.05f));
        Assert.That(Follow.isOnPanoramaMode, Is.False);
    }

    [Test]
    public void Camera_DraggedStaysManualInsideItsLimitsUntilTwoTurnsPass()
    {
        Boot("Stage 1-1");
        // This drag starts away from the player, so it pans the camera instead of moving him, and
        // the rig switches to manual mode.
        Run("click nextButton", "wait 1", "drag 4,2 3,2 2,2 1,2 0,2");
        Assert.That(Follow.followMode, Is.EqualTo(FollowModule.FollowMode.Manual));
        Assert.That(CameraAt.x, Is.EqualTo(4).Within(0.05f), "the ground stays under the finger");

        // The limiter spans x -4.5..8.5, z -13..5; the view is 6.5 wide.
        Run("drag 2,4 1,3 0,2 0,1 0,0", "drag 1,4 1,2", "wait 3");
        Assert.That(CameraAt.x, Is.InRange(4.5f, 5.26f));
        Assert.That(CameraAt.z, Is.EqualTo(5f).Within(0.05f));

        // Drags starting at 0,0 move the player. One move is not enough to hand the camera back;
        // after the second, auto follow returns and centres on the player at x 2.
        Run("drag 0,0 1,0");
        Assert.That(Follow.followMode, Is.EqualTo(FollowModule.FollowMode.Manual));
        Run("drag 1,0 2,0", "wait 2");
        Assert.That(Follow.followMode, Is.EqualTo(FollowModule.FollowMode.Auto));
        Assert.That(CameraAt.x, Is.EqualTo(2).Within(0.1f));
    }

    [Test]
    public void Camera_StaysPutWhenTheStageForbidsFollowAndDrag()
    {
        Boot("Stage 1-1");
        Run("click nextButton", "wait 1");
        // Changing the setup after the stage has booted is enough for the rig to return to its
        // start and to ignore drags.
        Rig.setup.followPlayer = false;
        Rig.setup.playerCanMoveCamera = false;
        Run("wait 2");
        Assert.That(CameraAt, Is.EqualTo(new Vector3(2, 10, 2)).Using<Vector3>((a, b) => (a - b).magnitude < 0.01f), "back where it started");

        // The first drag would pan the camera and the second walks the player to 4,1. Neither
        // moves the camera, and follow mode stays Auto because manual mode is never entered.
        Run("drag 3,2 2,2 1,2", "drag 0,0 1,0 2,0 3,0 4,0 4,1", "wait 2");

        Assert.That(ThePlayer.GetTile().name, Is.EqualTo("4,1"));
        Assert.That(CameraAt, Is.EqualTo(new Vector3(2, 10, 2)).Using<Vector3>((a, b) => (a - b).magnitude < 0.01f));
        Assert.That(Follow.followMode, Is.EqualTo(FollowModule.FollowMode.Auto));
    }

    [Test]
    public void Camera_FieldOfViewFollowsTheScreenRatio()
    {
        try
        {
            // The screen size is set before booting so the rig takes its field of view from a 3:4
            // ratio; the finally block restores the 1080x1920 size that the other tests expect.
            Run("screen 1536x2048");
            Boot("Stage 1-1");
            Assert.That(Rig.GetComponent<Camera>().fieldOfView, Is.EqualTo(70).Within(0.01f));
        }
        finally
        {
            (Screen.width, Screen.height) = (1080, 1920);
        }
    }

    // ---- the scenario scripts ----

    [Test]
    public void PrisonCutscene_LeverOpensTheGatesAndTheZombiesWalkOn()
    {
        Boot("Stage 5-8");
        // The door sounds' own objects, with how far each has played while it lives.
        var doorSounds = new Dictionary<AudioSource, float>();
        Watching(() =>
        {
            foreach (var sound in Object.FindObjectsOfType<AudioSource>().Where(s => s.hideFlags == HideFlags.HideAndDontSave))
                doorSounds[sound] = sound.time;
        }, "wait 1", "drag 0,0 1,0", "wait 3");

        Assert.That(doorSounds.Count, Is.EqualTo(8));
        // Unity's overloaded == makes destroyed sources compare equal to null, so this checks that
        // all eight sounds were destroyed after playing past 0.9 seconds.
        Assert.That(doorSounds.Keys.All(sound => sound == null) && doorSounds.Values.All(played => played > 0.9f), "each slowed door sound plays out before it goes");
        // The tile names are sorted so the comparison does not depend on the order
        // FindObjectsOfType returns.
        var zombies = Object.FindObjectsOfType<Zombie>().Select(z => z.GetTile().name).OrderBy(n => n);
        Assert.That(zombies, Is.EqualTo(new[] { "0,2", "2,2" }));
        var cutscene = Object.FindObjectOfType<CutscenePrision8>();
        Assert.That(cutscene.roofGameObject.activeSelf, Is.False);
        Assert.That(cutscene.topMetalGridDoorTransform.position.x, Is.EqualTo(-1));
        Assert.That(cutscene.bottomMetalGridDoorTransform.position.x, Is.EqualTo(1));
    }

    [Test]
    public void PrisonCutscene_AnEatingZombieStays()
    {
        Boot("Stage 5-8");
        var eating = Object.FindObjectsOfType<Zombie>().First(z => z.GetTile().name == "0,3");
        // isEating is set before the lever drag, and the zombie at 0,3 must then stay on its tile.
        eating.GetComponent<Entities.Human.Zombie.ZombieAnimation>().isEating = true;
        Run("wait 1", "drag 0,0 1,0", "wait 3");

        Assert.That(eating.GetTile().name, Is.EqualTo("0,3"));
    }

    [Test]
    public void PrisonEnding_EndingLeverReturnsToTheMainMenu()
    {
        Boot("Stage 5-8");
        // By the end of this route the ending timeline is playing, but the scene has not changed
        // yet.
        Run("wait 1", "drag 0,0 0,1 1,1 2,1 2,0", "drag 2,0 1,0", "wait 3", "drag 2,0 3,0 4,0 4,1 4,2 4,3");
        Assert.That(Object.FindObjectOfType<PrisionEnding>().director.state, Is.EqualTo(PlayState.Playing));
        Assert.That(SceneManager.GetActiveScene().name, Is.EqualTo("Stage 5-8"));

        // Six more seconds let the ending play out and load the main menu.
        Run("wait 6");
        Assert.That(SceneManager.GetActiveScene().name, Is.EqualTo("Main Menu"));
    }

    [Test]
    public void Road8_TheRoadCutscenePlaysOnceWhenTheFirstDialogCloses()
    {
        Boot("Stage 4-8");
        Run("wait 3");
        var road = Object.FindObjectOfType<Road8PostDialogTrigger>().playableDirector;
        // After three seconds the first dialog is still open and the road timeline has not
        // started.
        Assert.That(DialogMenu.instance != null && road.state != PlayState.Playing);

        Run("click nextButton");
        Assert.That(road.state, Is.EqualTo(PlayState.Playing));

        Run("wait 2.5");
        // A second dialog is opened directly with the same data; closing it must not start the
        // timeline again, which checks that the trigger fires only once.
        DialogMenu.ShowAsObservable(Object.FindObjectOfType<GameManager>().dialogData).Subscribe();
        Run("click nextButton");
        Assert.That(road.state, Is.Not.EqualTo(PlayState.Playing));
    }

    [Test]
    public void Rat_WalksToTheEndOfItsPathAndBackRestingBetween()
    {
        Boot("Stage 1-4");
        var rat = Object.FindObjectOfType<Rat>().transform;
        var animator = rat.GetComponent<Animator>();
        // The parameter is read on each call, so it gives the animator's current value.
        bool Walking() => animator.GetBool(Animator.StringToHash("is_moving"));

        // The checks after the first rest show that the rat rests for between 2.9 and 3.1 seconds
        // before it walks again.
        RunUntil(() => !Walking(), 15);
        var rest = rat.position;
        Run("wait 2.9");
        Assert.That(rat.position, Is.EqualTo(rest));
        Run("wait 0.2");
        Assert.That(Walking());

        // The rat then walks out to z 4 and back below 3.5 while keeping x at -1.
        RunUntil(() => rat.position.z > 3.99f, 60);
        RunUntil(() => rat.position.z < 3.5f, 30);
        Assert.That(rat.position.x, Is.EqualTo(-1));
    }

    [Test]
    public void Gas_KillsAZombieAQuarterSecondAfterItEnters()
    {
        Boot("Stage 1-5");
        var zombie = Object.FindObjectsOfType<Zombie>().First(z => z.GetTile().name == "2,2");
        ZombieDeathType? death = null;
        zombie.OnDieAsObservable().Subscribe(type => death = type);
        // The gas is built by hand: a trigger box half a tile across over tile 2,2, with
        // KillOnEnter attached, so the zombie is already inside it.
        var gas = new GameObject("Gas");
        gas.AddComponent<KillOnEnter>();
        gas.transform.position = new Vector3(2, 0, 2);
        var box = gas.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(0.5f, 1, 0.5f);

        // At 0.2 seconds the zombie is still alive, and by 0.4 it has died of gas, which brackets
        // the quarter-second delay.
        Run("wait 0.2");
        Assert.That(death, Is.Null);
        Run("wait 0.2");
        Assert.That(death, Is.EqualTo(ZombieDeathType.Gas));
    }

    /// <summary>Each track of a state fires once per entry however long the state lasts; names match ignoring case.</summary>
    [Test]
    public void AnimationCommands_EachTrackOncePerEntryMatchedIgnoringCase()
    {
        Boot("Stage 1-1");
        var received = new List<string>();
        ThePlayer.GetComponent<CommandsFromAnimation>().On("TimeScale").Subscribe(args => received.Add(string.Join(" ", args)));
        var animator = ThePlayer.GetComponent<Animator>();

        // Each trigger enters the attack state once. The TimeScale commands arrive as 0.3 and then
        // 1, and a second entry repeats them.
        animator.SetTrigger("on_attack");
        Run("wait 2");
        Assert.That(received, Is.EqualTo(new[] { "0.3", "1" }));
        animator.SetTrigger("on_attack");
        Run("wait 2");
        Assert.That(received, Is.EqualTo(new[] { "0.3", "1", "0.3", "1" }));
    }

    [Test]
    public void ExitSign_AlternatesItsSpritesAtItsFrameRate()
    {
        Boot("Stage 1-1");
        var sign = Named("Exit sign").GetComponent<SpriteRenderer>();
        var shown = new List<string>();
        // A sprite name is recorded only when it differs from the last one recorded, so the list
        // holds changes, not frames.
        Watching(() => { if (shown.LastOrDefault() != sign.sprite?.name) shown.Add(sign.sprite?.name); }, "wait 2");

        // Allowing four or five changes in two seconds covers the phase at which watching starts.
        Assert.That(shown.Count, Is.InRange(4, 5));
        Assert.That(shown.Distinct(), Is.EquivalentTo(new[] { "exit on", "exit off" }));
    }

    [Test]
    public void FirstStageTutorial_WalkAndKillHintsShowAndHide()
    {
        Boot("Stage 1-1");
        GameObject walk = Named("walkTutorialHud"), kill = Named("killTutorialHud");
        // The walk hint shows once the dialog closes. Reaching 2,2 hides it, and two seconds later
        // the kill hint shows until the player moves on to 3,2.
        Run("click nextButton", "wait 0.5");
        Assert.That(walk.activeSelf && !kill.activeSelf);

        Run("drag 0,0 1,0 2,0 2,1 2,2");
        Assert.That(walk.activeSelf, Is.False);
        Run("wait 2");
        Assert.That(kill.activeSelf);
        Run("drag 2,2 3,2");
        Assert.That(kill.activeSelf, Is.False);
    }

    [Test]
    public void FirstStageTutorial_HintsAreOfferedOncePerSession()
    {
        Boot("Stage 1-1");
        Run("click nextButton", "wait 0.5", "drag 0,0 1,0 2,0 2,1 2,2", "wait 2");
        // Booting again without SetUp in between keeps the session preferences, so neither hint
        // should appear.
        Boot("Stage 1-1");
        Run("click nextButton", "wait 0.5", "drag 0,0 1,0 2,0 2,1 2,2", "wait 2");

        Assert.That(Named("walkTutorialHud").activeSelf || Named("killTutorialHud").activeSelf, Is.False);
    }

    [Test]
    public void MainMenuBackground_CrossFadesToTheOtherImage()
    {
        Boot();
        var images = Object.FindObjectOfType<MainMenuBackgroundTransition>().GetComponentsInChildren<Image>();
        // The alphas swap between the 4 and 6 second checks and swap back by 12 seconds, with one
        // image fully shown at each check.
        Run("wait 4");
        Assert.That(images.Select(i => i.color.a), Is.EqualTo(new[] { 1f, 0f }));
        Run("wait 2");
        Assert.That(images.Select(i => i.color.a), Is.EqualTo(new[] { 0f, 1f }));
        Run("wait 6");
        Assert.That(images.Select(i => i.color.a), Is.EqualTo(new[] { 1f, 0f }));
    }

    [Test]
    public void Pagination_LightsTheDotOfTheCurrentPage()
    {
        Boot();
        var dots = Object.FindObjectsOfType<PaginationShit>();
        // A dot counts as lit only if it is on and shows its active sprite. All lit names are
        // joined, so a second lit dot would fail the comparison.
        string Lit() => string.Join(" ", dots.Where(d => d.isOn && d.graphic.overrideSprite == d.activeSprite).Select(d => d.name));
        // The lit dot moves from Dot 2 to Dot 1 between the two checks, two seconds apart.
        Run("wait 2");
        Assert.That(Lit(), Is.EqualTo("Dot 2"));
        Run("wait 2");
        Assert.That(Lit(), Is.EqualTo("Dot 1"));
    }
}
