using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ApplicationSetup.Stages;
using Entities.Human;
using HardcoreMode.Internal;
using ScenarioSpecific;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

/// <summary>
/// The stage recipes. A stage is a grid of tiles one unit apart, read from a text map, top row first:
/// each cell is two characters, what stands there and a modifier.
///   .  floor            P  player           Z  zombie standing     T  zombie turning round each turn
///   M  zombie walking one tile and turning round each turn          H  human (armed guard)
///   B  box              R  brick            K  key                 C  clue
///   G  pistol           L  lever            X  glass floor         E  exit
///   S  gas              W  wall             (blank)  no tile
/// Modifier: ^ &gt; v &lt; the facing (north is up), | a wall on the cell's east side.
/// Tiles are named by their coordinates "x,z" (x to the east, z to the north, 0,0 at the bottom left).
/// </summary>
public static partial class Scenes
{
    static readonly string[] PlainMap =
    {
        ". . . . E.",
        ". . Z^. . ",
        ". . . . . ",
        ". C . . . ",
        "P>. . . . ",
    };

    static readonly string[] DefaultMap =
    {
        ". . . . E.",
        ". . Z^. . ",
        ". . Z^. . ",
        ". C . . M<",
        "P>. . . . ",
    };

    static readonly string[] PistolMap =
    {
        "H>. . . E.",
        ". . . . . ",
        ". . M<.|. ",
        ". C . . . ",
        "P>. . G . ",
    };

    static readonly string[] BrickMap =
    {
        "C . . . E.",
        ". . . . . ",
        ". B . Z<. ",
        ". R . K . ",
        "P>. . . . ",
    };

    static readonly string[] GlassMap =
    {
        "C . . . E.",
        ". . . W . ",
        "L . X X . ",
        ". . . . S ",
        "P>. . . . ",
    };

    static readonly string[] PrisonMap =
    {
        ". . . . E.",
        "Zv. Zv. L ",
        ". . . . . ",
        ". . . . . ",
        "P>L . . . ",
    };

    static readonly string[] TutorialMap =
    {
        ". . . . . ",
        ". . . . . ",
        ". . . . . ",
        ". . . . . ",
        "P>. . . E.",
    };

    /// <summary>The map of a story or hardcore stage of that chapter and number.</summary>
    static string[] MapOf(int chapter, int stage) =>
        chapter == 1 && stage == 1 ? PlainMap
        : chapter == 1 && stage == 2 ? PistolMap
        : chapter == 1 && stage == 3 ? BrickMap
        : chapter == 1 && stage == 4 ? GlassMap
        : chapter == 5 && stage == 8 ? PrisonMap
        : DefaultMap;

    /// <summary>A story stage: its scenario objects where it has some.</summary>
    static void Stage(int chapter, int stage)
    {
        Context().ScriptableObjectInstallers.Add(Resources.Load<GameplayContext>("GameplayContext"));
        var level = Level(MapOf(chapter, stage), chapter + "-" + stage);
        var manager = Make("GameManager").AddComponent<GameManager>();
        var report = Prefab<StageScoreReportMenuInGame>("StageScoreReportMenuInGame");
        Label(Child<Transform>(report, "levelFinishLineGo").gameObject, "finished");
        Label(Child<Transform>(report, "clueFoundLineGo").gameObject, "clue found");
        Label(Child<Transform>(report, "allEnemiesDeadLineGo").gameObject, "all enemies killed");
        level.Canvas.GetComponent<MenuManager>().menuPrefabs.Add(report);
        if (chapter == 1 && stage == 1)
        {
            Dialog(manager, "Dialog/intro");
            Ground(level, AudioSystem.Ground.GroundSoundType.Grass, 0);
            var tutorial = Make("FirstStageTutorial").AddComponent<FirstStageTutorial>();
            var trigger = Child<BoxCollider>(tutorial, "killTutorialTrigger");
            trigger.isTrigger = true;
            trigger.transform.position = level.Tile(2, 2).position;
            trigger.size = new Vector3(0.5f, 1, 0.5f);
            trigger.center = new Vector3(0, 0.6f, 0); // above the tile: only a body walking in enters it
            var hints = new[] { Child<Transform>(tutorial, "walkTutorialHud").gameObject, Child<Transform>(tutorial, "killTutorialHud").gameObject };
            foreach (var hint in hints)
                hint.SetActive(false);
            Shown.Add(() => "[FirstStageTutorial] " + string.Join(", ", hints.Select(h => h.name + (h.activeSelf ? " shown" : " hidden"))));
        }
        else if (chapter == 1 && stage == 4)
        {
            var panel = Make("ControlPanel").AddComponent<ControlPanelLegacyAnimation>();
            var laser = Child<Transform>(panel, "disableGameObject", "Laser").gameObject;
            // The laser across row 3, shone from the grid's east side: it kills who walks into it, as the gas does.
            laser.transform.position = new Vector3(5, 0, 3);
            var beam = laser.AddComponent<BoxCollider>();
            beam.isTrigger = true;
            beam.center = new Vector3(-3, 0, 0);
            beam.size = new Vector3(5, 1, 0.5f);
            laser.AddComponent<KillOnEnter>();
            level.Levers[0].OnInteract.AddListener(panel.Run);
            Ground(level, AudioSystem.Ground.GroundSoundType.Metal, 0);
            var rat = Make("Rat", level.Root, typeof(Animator)).AddComponent<Rat>();
            rat.transform.position = new Vector3(-1, 0, 1);
            var path = Child<Transform>(rat, "pathV2");
            Make("Rat stop 1", path).transform.position = new Vector3(-1, 0, 1);
            Make("Rat stop 2", path).transform.position = new Vector3(-1, 0, 4);
            Set(rat, "isMovingAnim", new AnimBool { animator = rat.GetComponent<Animator>(), parameter = "is_moving" });
            Shown.Add(() => "[ControlPanel] laser " + (laser.activeSelf ? "on" : "off"));
            Shown.Add(() => $"[Rat] {rat.transform.position.x:0.0},{rat.transform.position.z:0.0} " + (rat.GetComponent<Animator>().GetBool(Animator.StringToHash("is_moving")) ? "walking" : "resting"));
            Make("Raven", level.Root).AddComponent<Raven>();
            var ambience = Make("Ambience").AddComponent<AudioSystem.Environment.EnvironmentSound>();
            ambience.triggers = new AudioSystem.Environment.Trigger[] { new AudioSystem.Environment.TimeTrigger { min = 5, max = 10 } };
            ambience.condition = new AudioSystem.Environment.RavenCondition { hasRavenOnScene = true };
            ambience.audioGroup = Sound("raven");
        }
        else if (chapter == 4 && stage == 8)
        {
            Set(manager, "initialCutscenes", new[] { Director("Intro cutscene", 3) });
            Dialog(manager, "Dialog/intro");
            Make("Road8PostDialogTrigger").AddComponent<Road8PostDialogTrigger>().playableDirector = Director("Road cutscene", 2);
        }
        else if (chapter == 5 && stage == 8)
        {
            var cutscene = Make("CutscenePrision8").AddComponent<CutscenePrision8>();
            // The levers in the map's reading order: the ending's at the top, the gates' at the bottom.
            cutscene.alavancaTrigger = level.Levers[1];
            cutscene.zombiesToForceWalk = level.Root.GetComponentsInChildren<Zombie>();
            // The gates close the front of row 3 (the zombies' cells, the ending's lever) until the cutscene slides each by its
            // east end to x -1 and 1: the top one (columns 0-3) off the grid, the bottom one (column 4) before the empty cell 1,3.
            var gates = new[] { Gate(cutscene, "topMetalGridDoorTransform", 0, 3), Gate(cutscene, "bottomMetalGridDoorTransform", 4, 4) };
            var roof = Child<Transform>(cutscene, "roofGameObject").gameObject;
            Shown.Add(() => "[CutscenePrision8] gates " + (gates[0].position.x < 0 && gates[1].position.x > 0 ? "open" : "closed") + ", roof " + (roof.activeSelf ? "on" : "off"));
            var ending = Make("PrisionEnding").AddComponent<PrisionEnding>();
            ending.director = Director("Ending cutscene", 2);
            level.Levers[0].OnInteract.AddListener(ending.director.Play);
        }
    }

    /// <summary>
    /// The tutorial: one grid whose steps (walk to the exit; kill a zombie from behind; kill two in one path;
    /// hold the panorama button; wait for a zombie to turn its back) show their own zombies in turn.
    /// </summary>
    static void TutorialScene()
    {
        Context().ScriptableObjectInstallers.Add(Resources.Load<Tutorial.TutorialContext>("TutorialContext"));
        var level = Level(TutorialMap, null);
        Make("TutorialGameManager").AddComponent<Tutorial.TutorialGameManager>();
        var controller = Make("TutorialController", level.Canvas).AddComponent<Tutorial.TutorialController>();
        controller.tutorialPrefix = Text("Tutorial/step");
        var exit = new[] { level.Tile(4, 0) };

        var walk = Step<Tutorial.Modules.WalkTutorial>(controller, "Tutorial/walk");
        var kill = Step<Tutorial.Modules.KillTutorial>(controller, "Tutorial/kill", exit);
        kill.killGO = Make("Kill step", level.Root);
        kill.zombie = ZombieAt(kill.killGO.transform, new Vector3(2, 0, 2), 0);
        var doubleKill = Step<Tutorial.Modules.DoubleKillTutorial>(controller, "Tutorial/double kill", exit);
        doubleKill.doubleKillGO = Make("Double kill step", level.Root);
        ZombieAt(doubleKill.doubleKillGO.transform, new Vector3(2, 0, 2), 0);
        ZombieAt(doubleKill.doubleKillGO.transform, new Vector3(2, 0, 3), 0);
        var glass = Step<Tutorial.Modules.GlassTutorial>(controller, "Tutorial/glass");
        var wait = Step<Tutorial.Modules.WaitAndKillTutorial>(controller, "Tutorial/wait and kill", exit);
        wait.waitAndKillGO = Make("Wait and kill step", level.Root);
        wait.zombie = ZombieAt(wait.waitAndKillGO.transform, new Vector3(2, 0, 2), 180, ZombieLoop.Create(ZombieAction.Rotate(180)));
        controller.tutorials = new Tutorial.Tutorial[] { walk, kill, doubleKill, glass, wait };
        foreach (var group in new[] { kill.killGO, doubleKill.doubleKillGO, wait.waitAndKillGO })
            group.SetActive(false);
    }

    static T Step<T>(Tutorial.TutorialController controller, string objective, params Tile[] tilesToDisable) where T : Tutorial.Tutorial
    {
        var step = Make(typeof(T).Name, controller.transform).AddComponent<T>();
        step.objectiveMessage = Text(objective);
        step.tilesToDisable = tilesToDisable;
        return step;
    }

    /// <summary>
    /// A hardcore stage: the map of the story stage, the challenge of that stage from AllStages, the prefabs
    /// of its end menus.
    /// </summary>
    static void Hardcore(int chapter, int stage)
    {
        Context().ScriptableObjectInstallers.Add(Resources.Load<HardcoreContext>("HardcoreContext"));
        var level = Level(MapOf(chapter, stage), null);
        Make("HardcoreGameUI", level.Canvas).AddComponent<HardcoreGameUI>();
        var completed = Prefab<HardcoreLevelCompletedMenu>("HardcoreLevelCompletedMenu");
        Set(completed, "turnsLocalizedString", Text("Generic/turns"));
        Set(completed, "timeLocalizedString", Text("Generic/time"));
        Label(Child<Transform>(completed, "turnsLineGO").gameObject, "turns bonus");
        Label(Child<Transform>(completed, "timerLineGO").gameObject, "time bonus");
        var outOfMoves = Prefab<HardcoreOutOfMovesMenu>("HardcoreOutOfMovesMenu");
        Label(Make("image", outOfMoves.transform), "out of moves");
        level.Canvas.GetComponent<MenuManager>().menuPrefabs.AddRange(new Menu[] { completed, outOfMoves });
        Make("HardcoreGameManager").AddComponent<HardcoreGameManager>().challengeData =
            Resources.Load<AllStages>("AllStages").chapters[chapter - 1].hardcoreStages[stage - 1].challengeData;
    }

    /// <summary>A prison gate: a wall between rows 2 and 3 across those columns, moved by its east end.</summary>
    static Transform Gate(CutscenePrision8 cutscene, string field, int from, int to)
    {
        var wall = Solid(field, cutscene.transform, new Vector3(to, 0, 2.5f), new Vector3(to - from + 1, 1, 0.1f), Layers.wall);
        wall.center = new Vector3((from - to) / 2f, 0, 0);
        Set(cutscene, field, wall.transform);
        return wall.transform;
    }

    /// <summary>The ground of a row's tiles, that the player's steps sound of (placed as GroundSound's Reset places it).</summary>
    static void Ground(LevelObjects level, AudioSystem.Ground.GroundSoundType type, int row)
    {
        foreach (var tile in level.Tiles.Where(t => t.Key.Item2 == row).Select(t => t.Value))
            Solid(type + " " + tile.name, level.Root, tile.position, new Vector3(1, 0, 1), Layers.groundSound).gameObject.AddComponent<AudioSystem.Ground.GroundSound>().soundType = type;
    }

    static void Dialog(GameManager manager, string key)
    {
        var dialog = ScriptableObject.CreateInstance<DialogData>();
        dialog.lines = new[] { new DialogData.Line { speaker = "John", text = Text(key) } };
        Set(manager, "m_hasDialogOnStart", true);
        manager.dialogData = dialog;
    }

    /// <summary>A timeline placeholder: nothing to show, only its length.</summary>
    sealed class Timeline : PlayableAsset
    {
        public double length;
        public override double duration => length;
    }

    static PlayableDirector Director(string name, double seconds)
    {
        var director = Make(name).AddComponent<PlayableDirector>();
        var timeline = ScriptableObject.CreateInstance<Timeline>();
        timeline.length = seconds;
        director.playableAsset = timeline;
        return director;
    }

    /// <summary>What a level's recipe made, for the scenario wiring.</summary>
    sealed class LevelObjects
    {
        public Transform Root, Canvas;
        public readonly Dictionary<(int, int), Tile> Tiles = new Dictionary<(int, int), Tile>();
        public readonly List<GenericInteractableTrigger> Levers = new List<GenericInteractableTrigger>();

        public Tile Tile(int x, int z) => Tiles[(x, z)];
    }

    /// <summary>
    /// The common part of the stages: the menus' canvas with the in-game UI, the camera, the player and the
    /// grid of the map. A clue is keyed with the stage's name.
    /// </summary>
    static LevelObjects Level(string[] map, string clueKey)
    {
        var level = new LevelObjects();
        var canvas = Make("Canvas", null, typeof(Canvas), typeof(MenuManager)).transform;
        level.Canvas = canvas;
        Make("InGameUI", canvas).AddComponent<InGameUI>();
        level.Root = Make("Grid").transform;
        int width = map.Max(row => (row.Length + 1) / 2), height = map.Length;
        var center = new Vector3((width - 1) / 2f, 0, (height - 1) / 2f);

        var camera = MainCamera(center + Vector3.up * 10);
        var controller = camera.gameObject.AddComponent<CameraController>();
        Shown.Add(() => CameraLine(controller));
        var limiter = Make("Camera limits", null, typeof(BoxCollider));
        limiter.layer = Layers.cameraWall;
        limiter.GetComponent<BoxCollider>().center = new Vector3(center.x, -10, (height - 13) / 2f); // under the ground: it touches no trigger
        limiter.GetComponent<BoxCollider>().size = new Vector3(width + 8, 1, height + 13);
        Set(controller, "camLimiter", limiter.GetComponent<BoxCollider>());
        Set(controller, "panoramaPosition", center + Vector3.up * 20);
        var fov = camera.gameObject.AddComponent<ScreenRatioToCameraFov>();
        fov.ratioToFovSetups = new[]
        {
            new ScreenRatioToCameraFov.RatioToFovSetup("portrait 16:9", 9, 16) { fov = 60 },
            new ScreenRatioToCameraFov.RatioToFovSetup("portrait 4:3", 3, 4) { fov = 70 },
        };

        for (int row = 0; row < height; row++)
            for (int x = 0; 2 * x < map[row].Length; x++)
            {
                int z = height - 1 - row;
                string cell = map[row].Substring(2 * x, Math.Min(2, map[row].Length - 2 * x)).PadRight(2);
                Cell(level, x, z, cell[0], cell[1], clueKey);
            }
        return level;
    }

    static void Cell(LevelObjects level, int x, int z, char kind, char modifier, string clueKey)
    {
        var at = new Vector3(x, 0, z);
        if (modifier == '|')
            Solid("Wall " + x + "," + z + " east", level.Root, at + new Vector3(0.5f, 0, 0), new Vector3(0.1f, 1, 1), Layers.wall);
        if (kind == ' ')
            return;
        if (kind == 'W')
        {
            Solid("Wall " + x + "," + z, level.Root, at, Vector3.one, Layers.wall);
            return;
        }
        var tile = (Tile)Solid(x + "," + z, level.Root, at, new Vector3(1, 0.1f, 1), Layers.tile).gameObject.AddComponent(kind == 'X' ? typeof(BreakableTile) : typeof(Tile));
        level.Tiles[(x, z)] = tile;
        float yaw = "^>v<".IndexOf(modifier) * 90f;
        switch (kind)
        {
            case 'P': PlayerAt(level.Root, at, yaw); break;
            case 'Z': ZombieAt(level.Root, at, yaw); break;
            case 'T': ZombieAt(level.Root, at, yaw, ZombieLoop.Create(ZombieAction.Rotate(180))); break;
            case 'M': ZombieAt(level.Root, at, yaw, new ZombieLoop { actions = ZombieAction.Walk().Concat(ZombieAction.Rotate(180)).ToArray() }); break;
            case 'H': Character<Human_V2>("Human", level.Root, at, yaw, Layers.human, ("shoot", "on_shoot"), ("hit", "on_hit"), ("die", "on_die")); break;
            case 'B': Thing<BoxDraggable>("Box", level.Root, at); break;
            case 'R': Thing<Brick>("Brick", level.Root, at); break;
            case 'K': Thing<KeyCollectable>("Key", level.Root, at); break;
            case 'C': Set(Thing<Collectable>("Clue", level.Root, at), "key", "clue " + clueKey); break;
            case 'G': Dialog(Thing<CollectPistolTrigger>("Pistol", level.Root, at)); break;
            case 'L':
                level.Levers.Add(Thing<GenericInteractableTrigger>("Lever", level.Root, at));
                level.Levers.Last().OnInteract = new UnityEngine.Events.UnityEvent();
                break;
            case 'E':
                Thing<EndStageTrigger>("Exit", level.Root, at);
                var sign = Thing<SpriteAnimation>("Exit sign", level.Root, at);
                sign.spritesheet = new[] { new Sprite { name = "exit on" }, new Sprite { name = "exit off" } };
                sign.fps = 2;
                Shown.Add(() => "[Exit sign] " + sign.GetComponent<SpriteRenderer>().sprite?.name);
                break;
            case 'S':
                var gas = Thing<KillOnEnter>("Gas", level.Root, at).gameObject.AddComponent<BoxCollider>();
                gas.isTrigger = true;
                gas.size = new Vector3(0.5f, 1, 0.5f);
                break;
        }
    }

    static void Dialog(CollectPistolTrigger pistol)
    {
        var dialog = ScriptableObject.CreateInstance<DialogData>();
        dialog.lines = new[] { new DialogData.Line { speaker = "John", text = Text("Dialog/pistol") } };
        Set(pistol, "dialog", dialog);
    }

    static BoxCollider Solid(string name, Transform parent, Vector3 at, Vector3 size, int layer)
    {
        var box = Make(name, parent).AddComponent<BoxCollider>();
        box.gameObject.layer = layer;
        box.transform.position = at;
        box.size = size;
        return box;
    }

    static T Thing<T>(string name, Transform parent, Vector3 at) where T : Component
    {
        var thing = Make(name, parent);
        thing.layer = Layers.interactable;
        thing.transform.position = at;
        return thing.AddComponent<T>();
    }

    /// <summary>
    /// A body on the grid with its animator: the bool parameters of the characters' controllers (false at
    /// first), and states each entered by its trigger and lasting a second.
    /// </summary>
    static T Character<T>(string name, Transform parent, Vector3 at, float yaw, int layer, params (string state, string trigger)[] states) where T : Component
    {
        var body = Make(name, parent);
        body.layer = layer;
        body.transform.position = at;
        body.transform.eulerAngles = new Vector3(0, yaw, 0);
        body.AddComponent<BoxCollider>().size = new Vector3(0.5f, 1, 0.5f);
        var animator = body.AddComponent<Animator>();
        foreach (var parameter in new[] { "is_walking", "is_dead", "box_is_moving", "is_stunned", "isEating" })
            animator.SetBool(parameter, false);
        foreach (var (state, trigger) in states)
            animator.AddState(state, state == "attack" ? "attack" : "", 1f, trigger, ScriptableObject.CreateInstance<ObservableStateMachineTrigger>());
        return body.AddComponent<T>();
    }

    static Zombie ZombieAt(Transform parent, Vector3 at, float yaw, params ZombieLoop[] loops)
    {
        var zombie = Character<Entities.Human.Zombie.ZombieAnimation>("Zombie", parent, at, yaw, Layers.zombie, ("attack", "onAttack"), ("die", "on_die"));
        zombie.GetComponent<Animator>().AddState("walk", "", 0, "is_walking", ScriptableObject.CreateInstance<EntityMovementStateMachine>());
        return Set(zombie.gameObject.AddComponent<Zombie>(), "loops", loops);
    }

    /// <summary>
    /// The player: walk entered by the bool is_walking (the path movement at speed 3), attacks tagged
    /// "attack" whose animation sends the slow-motion commands, interact, die, alternative idles.
    /// </summary>
    static void PlayerAt(Transform parent, Vector3 at, float yaw)
    {
        var player = Character<CommandsFromAnimation>("Player", parent, at, yaw, Layers.player,
            ("interact", "on_interact"), ("die", "on_die"), ("idle alternative", "idle_on_alternative")).gameObject;
        var walk = ScriptableObject.CreateInstance<JohnMovementBehaviour>();
        walk.speed = 3;
        var animator = player.GetComponent<Animator>();
        animator.AddState("walk", "", 0, "is_walking", walk, ScriptableObject.CreateInstance<ObservableStateMachineTrigger>());
        animator.AddState("attack", "attack", 1f, "on_attack", ScriptableObject.CreateInstance<ObservableStateMachineTrigger>(),
            SlowMotion((0.2f, "timescale 0.3"), (0.8f, "timescale 1")));
        var component = player.AddComponent<Player>();
        Set(component, "waypointMask", (LayerMask)(1 << Layers.tile));
        foreach (var (field, sound) in new[] { ("defaultWalkSound", "step"), ("grassWalkSound", "step on grass"), ("metalWalkSound", "step on metal") })
        {
            var walkSound = ScriptableObject.CreateInstance<AudioSystem.ScriptableAudioGroup>();
            walkSound.audioGroup = Sound(sound);
            Set(component, field, walkSound);
        }
        foreach (var sound in new[] { "equipPistolClip", "firePistolClip", "dieByShotClip", "equipBrickClip" })
            Set(component, sound, Sound(sound));
    }

    /// <summary>A sound of one blank clip (the game marks its sound types obsolete but plays them).</summary>
#pragma warning disable CS0612
    static AudioSystem.AudioGroup Sound(string name) =>
        new AudioSystem.AudioGroup { name = name, audios = new[] { new AudioSystem.Audio { name = name, clip = new AudioClip { name = name } } } };
#pragma warning restore CS0612

    /// <summary>The animation events of an attack: commands sent to CommandsFromAnimation at points of the state.</summary>
    static InvokeOnHostStateMachine SlowMotion(params (float at, string command)[] events)
    {
        var behaviour = ScriptableObject.CreateInstance<InvokeOnHostStateMachine>();
        var trackType = typeof(InvokeOnHostStateMachine).GetNestedType("InvokeTrack", System.Reflection.BindingFlags.NonPublic);
        var tracks = Array.CreateInstance(trackType, events.Length);
        for (int i = 0; i < events.Length; i++)
        {
            var track = Activator.CreateInstance(trackType);
            Set(track, "normalizedTime", events[i].at);
            Set(track, "method", "Command");
            Set(track, "stringParam", events[i].command);
            tracks.SetValue(track, i);
        }
        return Set(behaviour, "invokeTracks", tracks);
    }

    /// <summary>Where the camera is, what ground it sees, how it follows.</summary>
    static string CameraLine(CameraController controller)
    {
        var (camera, follow) = (controller.GetComponent<Camera>(), controller.GetModule<FollowModule>());
        Vector3 at = camera.transform.position, low = camera.ViewportToWorldPoint(new Vector3(0, 0, at.y)), high = camera.ViewportToWorldPoint(new Vector3(1, 1, at.y));
        return $"[Camera] {at.x:0.0},{at.y:0.0},{at.z:0.0} fov {camera.fieldOfView:0.#}  sees x {low.x:0.0}..{high.x:0.0} z {low.z:0.0}..{high.z:0.0}  {follow.followMode}"
            + (follow.isOnPanoramaMode ? " panorama" : "") + (controller.GetModule<CinematicModule>().isOnCinematic ? " cinematic" : "");
    }

    /// <summary>The grid as it stands now, in the legend of the maps (a dead enemy in lower case).</summary>
    public static string Map()
    {
        var tiles = UnityEngine.Object.FindObjectsOfType<Tile>();
        if (tiles.Length == 0)
            return "";
        var things = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(b => Symbol(b) != ' ').ToArray();
        int minX = tiles.Min(t => Mathf.RoundToInt(t.position.x)), maxX = tiles.Max(t => Mathf.RoundToInt(t.position.x));
        int minZ = tiles.Min(t => Mathf.RoundToInt(t.position.z)), maxZ = tiles.Max(t => Mathf.RoundToInt(t.position.z));
        var text = new StringBuilder("    " + string.Concat(Enumerable.Range(minX, maxX - minX + 1).Select(x => (x % 10) + " ")) + "\n");
        for (int z = maxZ; z >= minZ; z--)
        {
            text.Append(z.ToString().PadLeft(3) + " ");
            for (int x = minX; x <= maxX; x++)
            {
                var tile = tiles.FirstOrDefault(t => Mathf.RoundToInt(t.position.x) == x && Mathf.RoundToInt(t.position.z) == z);
                var on = things.Where(b => tile != null && Tile.FromWorldPosition(b.transform.position) == tile).Select(Symbol).OrderBy(c => "PZHzhBRKCGLlES".IndexOf(c)).ToArray();
                char symbol = tile == null ? ' ' : on.Length > 0 ? on[0] : tile is BreakableTile glass ? (glass.isFullyBreaked ? 'O' : 'X') : '.';
                var east = tiles.FirstOrDefault(t => Mathf.RoundToInt(t.position.x) == x + 1 && Mathf.RoundToInt(t.position.z) == z);
                text.Append(symbol).Append(tile != null && east != null && Entities.Entity.HasWall(tile.position, east.position) ? '|' : ' ');
            }
            text.AppendLine();
        }
        return text.ToString();
    }

    static char Symbol(MonoBehaviour b) => b switch
    {
        Player _ => 'P',
        Zombie z => z.isDead ? 'z' : 'Z',
        Human_V2 h => h.isDead ? 'h' : 'H',
        BoxDraggable _ => 'B',
        Brick r => r.alreadyInteracted ? ' ' : 'R',
        KeyCollectable k => k.alreadyInteracted ? ' ' : 'K',
        Collectable c => c.alreadyInteracted ? ' ' : 'C',
        CollectPistolTrigger g => g.alreadyInteracted ? ' ' : 'G',
        GenericInteractableTrigger l => l.alreadyInteracted ? 'l' : 'L',
        EndStageTrigger _ => 'E',
        KillOnEnter _ => 'S',
        _ => ' ',
    };
}
