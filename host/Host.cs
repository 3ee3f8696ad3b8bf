using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Object = UnityEngine.Object;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Plays Unity's part: loads the scenes from the recipes of <see cref="Scenes"/>, runs the frames and
/// feeds the input that the commands describe. None of the game's logic lives here.
/// </summary>
public static class Host
{
    /// <summary>Seconds of game time run after a click, press, release or back.</summary>
    const float Settle = 0.5f;

    /// <summary>
    /// Loads the build's first scene, as a device does (its project context loads the saved progress), then
    /// the scene asked for through the recipes, and runs frames until it is loaded and started.
    /// </summary>
    public static void Boot(int sceneIndex = 2)
    {
        SceneManager.builder = Scenes.Build;
        SceneManager.LoadScene(0);
        FrameLoop.RunFrame();
        SceneManager.LoadScene(sceneIndex);
        RunUntilLoaded(sceneIndex);
    }

    static void RunUntilLoaded(int sceneIndex)
    {
        for (int i = 0; i < 10 && SceneManager.GetActiveScene().buildIndex != sceneIndex; i++)
            FrameLoop.RunFrame();
        FrameLoop.Run(Settle);
    }

    /// <summary>Runs one command line and returns what it prints (the game's own log goes to the console).</summary>
    public static string Execute(string commandLine)
    {
        var words = commandLine.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
            return "";
        string rest = string.Join(" ", words.Skip(1));
        switch (words[0])
        {
            case "click":
                return Pointer(rest, EventSystem.Click, "click");
            case "press":
                return Pointer(rest, EventSystem.PointerDown, "press");
            case "release":
                return Pointer(rest, EventSystem.PointerUp, "release");
            case "tap":
                return Drag(words.Skip(1).Take(1).ToArray());
            case "drag":
                return Drag(words.Skip(1).ToArray());
            case "back":
                Input.PressKey(KeyCode.Escape);
                FrameLoop.Run(Settle);
                return "";
            case "wait":
                if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) || seconds < 0)
                    return "wait needs a number of seconds";
                FrameLoop.Run(seconds);
                return "";
            case "show":
                return rest.Length > 0 ? ShowOne(rest) : Show();
            case "pause":
            case "resume":
                FrameLoop.Pause(words[0] == "pause");
                return "";
            case "scene":
                return LoadScene(rest);
            case "screen":
                var size = rest.Split('x');
                if (size.Length != 2 || !int.TryParse(size[0], out int width) || !int.TryParse(size[1], out int height) || width <= 0 || height <= 0)
                    return "screen needs <width>x<height> in pixels";
                (Screen.width, Screen.height) = (width, height);
                return "";
            case "slide":
                return Slide(words.Skip(1).Take(words.Length - 2).ToArray(), words.Last());
            case "help":
                return "commands: click <name>, press <name>, release <name>, slide <name> <value>, tap <x,z>, drag <x,z or x,ypx> ..., back, "
                    + "wait <seconds>, show [name], pause, resume, scene <name or index>, screen <width>x<height>; an object may be named parent/child, the child by name or shown text";
            default:
                return "unknown command '" + words[0] + "' (try help)";
        }
    }

    /// <summary>The active objects, newest first.</summary>
    static IEnumerable<GameObject> Active() =>
        Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Reverse();

    /// <summary>The object of that name (or a prefab's copy of that name), newest first.</summary>
    static GameObject Find(string name) =>
        name.Contains('/') ? FindUnder(name.Substring(0, name.LastIndexOf('/')), name.Substring(name.LastIndexOf('/') + 1)) :
        Active().FirstOrDefault(g => g.name == name) ?? Active().FirstOrDefault(g => string.Equals(g.name, name, StringComparison.OrdinalIgnoreCase))
        ?? Active().FirstOrDefault(g => g.name == name + "(Clone)");

    /// <summary>"parent/child": the first active object under the parent with that name or showing that text.</summary>
    static GameObject FindUnder(string parent, string name) => Find(parent)?.GetComponentsInChildren<Transform>().Select(t => t.gameObject)
        .FirstOrDefault(g => g.name == name || g.GetComponent<TextMeshProUGUI>()?.text == name);

    static string Pointer(string name, Func<GameObject, bool> send, string verb)
    {
        var target = Find(name);
        if (target == null)
            return "no active object named '" + name + "'";
        var selectable = target.GetComponent<Selectable>();
        bool disabled = selectable != null && !selectable.interactable, handled = false;
        // Delivered inside the next frame, on the frame loop's scheduler, so the game's ContinueWith comes back to the loop.
        FrameLoop.Post(() => handled = send(target) || target.GetComponents<IEventSystemHandler>().Length > 0);
        FrameLoop.RunFrame();
        FrameLoop.Run(Settle);
        if (disabled)
            return "'" + name + "' is disabled";
        return handled ? "" : "nothing takes a " + verb + " on '" + name + "'";
    }

    /// <summary>The finger moves the slider's handle to that value.</summary>
    static string Slide(string[] name, string value)
    {
        var slider = name.Length == 0 ? null : Find(string.Join(" ", name))?.GetComponent<Slider>();
        if (slider == null || !float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float to))
            return "slide needs an active slider's name and a value";
        slider.value = to;
        FrameLoop.Run(Settle);
        return "";
    }

    static Tile FindTile(string name) => Object.FindObjectsOfType<Tile>().FirstOrDefault(t => t.name == name);

    /// <summary>
    /// The finger goes down on the first point, over each next one, and up on the last, one frame each; a point
    /// is a screen point in pixels ("x,ypx") or a tile ("x,z") seen through the camera as it stands at finger-down.
    /// If that started an action, frames then run until the player's turn ends (the enemies' turn goes on), he
    /// dies, a menu opens or his aim ends (at most 10 s).
    /// </summary>
    static string Drag(string[] names)
    {
        if (names.Length == 0)
            return "name the tiles as x,z or the screen points as x,ypx";
        var points = names.Select(ScreenPoint).ToArray();
        int missing = Array.IndexOf(points, null);
        if (missing >= 0)
            return "no tile '" + names[missing] + "'";
        var player = Object.FindObjectOfType<Player>();
        bool aiming = player && player.state == PlayerState.UsingRangedWeapon, ended = false;
        int saves = player ? player.turnData.Count : 0, menus = Object.FindObjectsOfType<Menu>().Length;
        Action onEnd = () => ended = true;
        if (player)
            player.OnEndTurn += onEnd;
        foreach (var point in points.Concat(points.Skip(points.Length - 1)))
        {
            Input.SetMouse(point.Value, true);
            FrameLoop.RunFrame();
        }
        Input.SetMouse(points[points.Length - 1].Value, false);
        FrameLoop.RunFrame();
        bool started = player && (aiming || player.turnData.Count != saves || player.state != PlayerState.Idle);
        for (float t = 0; started && t < 10; t += FrameLoop.Step)
        {
            if (!player || player.isDead || ended || Object.FindObjectsOfType<Menu>().Length != menus
                || aiming && player.state != PlayerState.UsingRangedWeapon && player.isMyTurn)
                break;
            FrameLoop.RunFrame();
        }
        if (player)
            player.OnEndTurn -= onEnd;
        return "";
    }

    /// <summary>"x,ypx": that screen point; "x,z": the tile's point on the screen through the camera as it stands now.</summary>
    static Vector3? ScreenPoint(string name)
    {
        var xy = name.EndsWith("px") ? name.Substring(0, name.Length - 2).Split(',') : new string[0];
        if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
            && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
            return new Vector3(x, y);
        var tile = FindTile(name);
        var camera = Camera.main;
        return tile == null ? (Vector3?)null : camera == null ? Vector3.zero : camera.WorldToScreenPoint(tile.position);
    }

    static string LoadScene(string nameOrIndex)
    {
        var names = ScenesFromBuildSettings.scenes;
        int index = int.TryParse(nameOrIndex, out int i) ? i : Array.FindIndex(names, n => string.Equals(n, nameOrIndex, StringComparison.OrdinalIgnoreCase));
        if (index < 0 || index >= names.Length)
            return "no scene '" + nameOrIndex + "'";
        SceneManager.LoadScene(index);
        RunUntilLoaded(index);
        return "";
    }

    /// <summary>The scene, the inventory, the open menus with their texts and buttons, and the stage's grid.</summary>
    static string Show()
    {
        var text = new StringBuilder();
        var scene = SceneManager.GetActiveScene();
        text.AppendLine($"scene {scene.buildIndex} \"{scene.name}\"  t={Time.time:0.0}s{(Time.timeScale != 1 ? $" x{Time.timeScale:0.##}" : "")}");
        var inventory = Inventory();
        if (inventory != null)
            text.AppendLine($"coins {inventory.money}  lives {inventory.life}  bullets {inventory.bullets}{(inventory.gotPistol ? "  pistol" : "")}");
        var heard = Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.volume > 0.005f)
            .Select(s => $"{s.name}{(string.IsNullOrEmpty(s.clip?.name) || s.name.Contains(s.clip.name) ? "" : $" ({s.clip.name})")} {s.volume:0.##}");
        text.AppendLine($"audio {(AudioListener.volume > 0 ? "on" : "muted")}: {string.Join(", ", heard)}");
        foreach (var menu in Object.FindObjectsOfType<Menu>())
            Describe(menu.gameObject, menu.GetType().Name, text);
        foreach (var root in Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
            Describe(root.gameObject, root.name, text);
        foreach (var director in Object.FindObjectsOfType<UnityEngine.Playables.PlayableDirector>().Where(d => d.state == UnityEngine.Playables.PlayState.Playing))
            text.AppendLine($"[{director.name}] playing {director.time:0.0}/{director.duration:0.0}s");
        var player = Object.FindObjectOfType<Player>();
        if (player != null)
        {
            text.AppendLine($"player {Name(player.GetTile())} {player.state}{(player.isMyTurn ? "" : " (enemies' turn)")}{(player.enabled ? "" : " (disabled)")}"
                + $"  bricks {player.brickCount}  keys {player.keyCount}");
            foreach (var enemy in Object.FindObjectsOfType<MonoBehaviour>().OfType<IEnemy>())
                text.AppendLine($"{enemy.GetType().Name} {Name(Tile.FromWorldPosition(enemy.position))} facing {Facing(enemy.transform)}"
                    + (enemy.isDead ? " dead" : enemy is Zombie z && z.isStunned || enemy is Entities.Human.Human_V2 h && h.isStunned ? " stunned" : ""));
            text.Append(Scenes.Map());
        }
        foreach (var line in Scenes.Shown)
            text.AppendLine(line());
        return text.ToString().TrimEnd();
    }

    /// <summary>One object (e.g. a chapter of the stages menu): its texts and buttons.</summary>
    static string ShowOne(string name)
    {
        var target = Find(name);
        if (target == null)
            return "no active object named '" + name + "'";
        var text = new StringBuilder();
        Describe(target, target.name, text);
        return text.ToString().TrimEnd();
    }

    static IInventory Inventory()
    {
        var context = Object.FindObjectOfType<SceneContext>();
        try
        {
            return context?.Container?.Resolve<IInventory>() ?? ProjectContext.Instance.Container.Resolve<Inventory>();
        }
        catch (ZenjectException)
        {
            return ProjectContext.Instance.Container.Resolve<Inventory>();
        }
    }

    /// <summary>
    /// One line: the name, the non-empty texts under the object, the buttons that take a click, the
    /// sliders, the images that show a picture, the art that a visible CanvasGroup shows (a page, a notice;
    /// a menu under a root is described on its own line); a prefab's copy and an open menu are named even
    /// when they show nothing.
    /// </summary>
    static void Describe(GameObject root, string title, StringBuilder text)
    {
        bool Own(Component c)
        {
            for (var t = c.transform; t != root.transform; t = t.parent)
                if (t.GetComponent<Menu>() != null)
                    return false;
            return true;
        }
        var texts = root.GetComponentsInChildren<TextMeshProUGUI>().Where(t => !string.IsNullOrEmpty(t.text) && Own(t)).Select(t => $"{t.name} \"{t.text}\"");
        var buttons = root.GetComponentsInChildren<Button>().Where(b => b.interactable && b.enabled && Own(b)).Select(b => b.name).ToArray();
        var sliders = root.GetComponentsInChildren<Slider>().Where(Own).Select(s => $"{s.name}={s.value:0.##}").ToArray();
        var images = root.GetComponentsInChildren<Image>().Where(i => Own(i) && i.sprite != null && i.sprite.texture != null)
            .Select(i => $"{i.name} {i.sprite.texture.width}x{i.sprite.texture.height}").ToArray();
        var shown = root.GetComponentsInChildren<CanvasGroup>().Where(g => Own(g) && g.gameObject != root && g.alpha > 0 && g.GetComponent<MonoBehaviour>() == null)
            .Select(g => g.name).ToArray();
        var line = string.Join(", ", texts);
        if (line.Length == 0 && buttons.Length == 0 && !root.name.EndsWith("(Clone)") && root.GetComponent<Menu>() == null)
            return;
        text.AppendLine($"[{title}] {line}{(buttons.Length > 0 ? "  buttons: " + string.Join(" ", buttons) : "")}"
            + (sliders.Length > 0 ? "  sliders: " + string.Join(" ", sliders) : "") + (images.Length > 0 ? "  images: " + string.Join(" ", images) : "")
            + (shown.Length > 0 ? "  showing: " + string.Join(", ", shown) : ""));
    }

    static string Name(Tile tile) => tile == null ? "off the grid" : tile.name;

    static string Facing(Transform t)
    {
        float yaw = ((t.eulerAngles.y % 360) + 360) % 360;
        return new[] { "N", "E", "S", "W" }[(int)Math.Round(yaw / 90) % 4];
    }
}
