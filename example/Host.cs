// The host: acts for the player's mouse and keyboard, one typed command at a time, runs a frame
// after each, and prints the screen as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Host
{
    private readonly MainThread mainThread = new MainThread();
    private bool sceneLoaded;

    /// <summary>Registers the scenes and loads "Main Menu".</summary>
    public Host()
    {
        Scenes.Register();
        // A new start: whatever an earlier host left (kept across loads too) goes with the first frame.
        foreach (GameObject root in Engine.AllObjects().Where(go => go.transform.parent == null).ToList()) { UnityEngine.Object.Destroy(root); }
        SceneManager.sceneLoaded += (scene, mode) => sceneLoaded = true;
        SceneManager.LoadScene("Main Menu");
        Frame();
    }

    /// <summary>Runs one command, then one frame; answers what the command prints.</summary>
    public string Execute(string line)
    {
        string output = "";
        Run(() => output = Command(line.TrimStart()));
        Frame();
        return line.Trim() == "show" ? Show() : output;
    }

    private string Command(string line)
    {
        int space = line.IndexOf(' ');
        string verb = space < 0 ? line : line.Substring(0, space);
        // Trailing spaces are kept for `type`, so a field can be given only spaces.
        string rest = space < 0 ? "" : line.Substring(space + 1);
        if (verb != "type") { rest = rest.Trim(); }
        switch (verb)
        {
            case "show":
            case "quit":
            case "":
                return "";
            case "click":
                return Click(rest);
            case "type":
                return Named(rest, TypeInto);
            case "slide":
                return Named(rest, Slide);
            case "key" when Enum.TryParse(rest, true, out KeyCode key):
                Input.PressKey(key);
                return "";
            case "mouse" when Numbers(rest, 2) is float[] xy:
                Input.mousePosition = new Vector3(xy[0], xy[1], 0);
                return "";
            case "right" when rest == "down":
                Input.PressMouseButton(1);
                return "";
            case "right" when rest == "up":
                Input.ReleaseMouseButton(1);
                return "";
            case "scroll" when Numbers(rest, 1) is float[] dy:
                Input.mouseScrollDelta = new Vector2(0, dy[0]);
                return "";
            case "hover":
            case "leave":
                GameObject zone = Find(rest);
                if (!zone) { return "no active object named " + rest; }
                if (!zone.GetComponent<ScrollZone>()) { return rest + " has no scroll zone"; }
                zone.GetComponent<ScrollZone>().ToggleScrollable(verb == "hover");
                return "";
            case "wait" when Numbers(rest, 1) is float[] seconds:
                for (int frame = 1; frame < Mathf.RoundToInt(seconds[0] / Engine.FrameTime); frame++) { Frame(); }
                return "";
            default:
                return "unknown command: " + line;
        }
    }

    private static string Click(string name)
    {
        GameObject target = Find(name);
        if (!target) { return "no active object named " + name; }
        var selectable = target.GetComponent<Selectable>();
        if (!(selectable is Button) && !(selectable is Toggle)) { return name + " is not a button or toggle"; }
        if (!selectable.interactable) { return name + " is not interactable"; }
        if (selectable is Toggle toggle) { toggle.isOn = !toggle.isOn; }
        else { ((Button)selectable).onClick.Invoke(); }
        return "";
    }

    private static string TypeInto(GameObject target, string text)
    {
        if (!target.GetComponent<TMP_InputField>()) { return target.name + " is not an input field"; }
        target.GetComponent<TMP_InputField>().text = text;
        return "";
    }

    private static string Slide(GameObject target, string text)
    {
        if (Numbers(text, 1) is not float[] value) { return "slide needs a number: slide NAME VALUE"; }
        if (target.GetComponent<Slider>() is Slider slider) { slider.value = value[0]; }
        else if (target.GetComponent<Scrollbar>() is Scrollbar bar) { bar.value = value[0]; }
        else { return target.name + " is not a slider or scrollbar"; }
        return "";
    }

    /// <summary>Finds the longest object name that begins the text and acts on it with the rest.</summary>
    private static string Named(string text, Func<GameObject, string, string> act)
    {
        string[] words = text.Split(' ');
        for (int count = words.Length; count > 0; count--)
        {
            GameObject target = Find(string.Join(" ", words.Take(count)));
            if (target) { return act(target, string.Join(" ", words.Skip(count))); }
        }
        return "no active object named " + text;
    }

    private static GameObject Find(string name) =>
        Engine.AllObjects().FirstOrDefault(go => go.activeInHierarchy && go.name == name);

    private static float[] Numbers(string text, int count)
    {
        string[] parts = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var numbers = new float[count];
        if (parts.Length != count) { return null; }
        for (int i = 0; i < count; i++)
        {
            if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i])) { return null; }
        }
        return numbers;
    }

    /// <summary>Runs a frame; a scene that loaded in it gets its first frame (its Start) before the player acts.</summary>
    private void Frame()
    {
        sceneLoaded = false;
        Run(Engine.Frame);
        if (sceneLoaded) { Frame(); }
    }

    /// <summary>
    /// Runs engine work on this thread with the engine's main-thread context, so async handlers
    /// continue here and their exceptions are logged, as Unity logs them, instead of ending the run.
    /// </summary>
    private void Run(Action work)
    {
        SynchronizationContext previous = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(mainThread);
        try
        {
            try { work(); }
            catch (Exception e) { Debug.LogException(e); }
            mainThread.Drain();
        }
        finally { SynchronizationContext.SetSynchronizationContext(previous); }
    }

    private sealed class MainThread : SynchronizationContext
    {
        private readonly Queue<(SendOrPostCallback, object)> posted = new Queue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback callback, object state)
        {
            lock (posted) { posted.Enqueue((callback, state)); }
        }

        public void Drain()
        {
            while (true)
            {
                (SendOrPostCallback callback, object state) next;
                lock (posted)
                {
                    if (posted.Count == 0) { return; }
                    next = posted.Dequeue();
                }
                try { next.callback(next.state); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    // ---- show ----

    /// <summary>The screen as text: a line per active object that shows something, the board as rows.</summary>
    private static string Show()
    {
        var screen = new StringBuilder();
        screen.Append($"[{SceneManager.GetActiveScene().name}] cursor: {Cursor.Current?.name ?? "none"}, mouse {(Vector2)Input.mousePosition}"
            + (Counter.AreAnyCountersMoving ? ", counters moving" : ""));
        var lines = new List<(string name, string text)>();
        foreach (GameObject go in Engine.AllObjects().Where(go => go.activeInHierarchy && !Hidden(go)))
        {
            if (go.transform.childCount > 0 && go.transform.Cast<Transform>().All(child => child.GetComponent<Cell>()))
            {
                screen.Append('\n').Append(Board(go));
                continue;
            }
            string text = Describe(go);
            if (text.Length > 0) { lines.Add((go.name, text)); }
        }
        // Identical lines (copies of one prefab showing the same) are printed once with a count.
        foreach (var group in lines.GroupBy(line => line))
        {
            screen.Append('\n').Append(group.Key.name).Append(group.Count() > 1 ? " x" + group.Count() : "").Append(": ").Append(group.Key.text);
        }
        string sounds = string.Join(", ", Engine.AllObjects().Where(go => go.activeInHierarchy)
            .SelectMany(go => go.GetComponents<AudioSource>()).Where(a => a.isPlaying && a.LastPlayed)
            .Select(a => $"{a.LastPlayed.name} ({a.volume:0.##})").Distinct());
        if (sounds.Length > 0) { screen.Append("\nsounds played: ").Append(sounds); }
        return screen.ToString();
    }

    /// <summary>Parts shown elsewhere: cells (on the board), counters on cells, timeline groups, background counters.</summary>
    private static bool Hidden(GameObject go)
    {
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            if (t.GetComponent<Cell>() || t.GetComponent<TimelineEventGroup>() || t.GetComponent<BackgroundCounter>()) { return true; }
            if (t.GetComponent<Counter>() is Counter counter && counter.ParentTile && counter.ParentTile.Counter == counter) { return true; }
        }
        return false;
    }

    private static string Describe(GameObject go)
    {
        var parts = new List<string>();
        if (go.GetComponent<TMP_InputField>() is TMP_InputField input) { parts.Add($"input \"{input.text}\""); }
        if (go.GetComponent<TMP_Text>() is TMP_Text tmp && tmp.text.Length > 0) { parts.Add($"\"{tmp.text}\""); }
        if (go.GetComponent<Text>() is Text text && text.text.Length > 0) { parts.Add($"\"{text.text}\""); }
        if (go.GetComponent<Button>() is Button button) { parts.Add(button.interactable ? "button" : "button (disabled)"); }
        if (go.GetComponent<Toggle>() is Toggle toggle) { parts.Add("toggle " + (toggle.isOn ? "on" : "off")); }
        if (go.GetComponent<Slider>() is Slider slider) { parts.Add($"slider {slider.value:0.##} ({slider.minValue}..{slider.maxValue})"); }
        if (go.GetComponent<Scrollbar>() is Scrollbar bar) { parts.Add($"scrollbar {bar.value:0.##} (size {bar.size:0.##})"); }
        if (go.GetComponent<Image>() is Image image && image.enabled) { parts.Add($"image {image.sprite?.name ?? "none"} {image.color}"); }
        if (go.GetComponent<Counter>() is Counter counter) { parts.Add($"{counter.tag} counter off the board at {(Vector2)go.transform.position}"); }
        if (go.GetComponent<SpriteRenderer>() is SpriteRenderer sprite && sprite.enabled) { parts.Add($"sprite {sprite.sprite?.name ?? "none"} {sprite.color}"); }
        if (go.GetComponent<LineRenderer>() is LineRenderer rope && rope.positionCount > 0) { parts.Add($"rope line through {rope.positionCount} points"); }
        if (go.GetComponent<GridLayoutGroup>() || go.GetComponent<CursorScript>() || go.GetComponent<SelectionWheel>()) { parts.Add($"at {(Vector2)go.transform.position}"); }
        if (go.GetComponent<MainMenuBackground>()) { parts.Add(Background(go)); }
        if (go.transform.Cast<Transform>().Any(t => t.GetComponent<TimelineEventGroup>())) { parts.Add(Timeline(go)); }
        return string.Join(", ", parts);
    }

    /// <summary>The board's cells in rows, top row first: the counter's tag (or .) and the cell's colour.</summary>
    private static string Board(GameObject board)
    {
        var text = new StringBuilder($"{board.name} (top row first; counter tag or '.', * highlighted, - inactive, ~ tethered; cell (w)hite or (g)rey):");
        string[] cells = board.GetComponentsInChildren<Cell>().OrderBy(cell => cell.Index).Select(cell =>
        {
            Counter counter = cell.Counter;
            string mark = !counter ? "" : (counter.GetComponent<SpriteRenderer>().sprite?.name.EndsWith("highlighted") == true ? "*" : "")
                + (counter.IsActive.Value ? "" : "-") + (counter.IsTethered ? "~" : "");
            return (counter ? counter.tag : ".") + mark + (cell.GetComponent<Image>().color == Color.white ? "(w)" : "(g)");
        }).ToArray();
        int width = cells.Max(cell => cell.Length) + 1;
        for (int row = 0; row < cells.Length / 7; row++)
        {
            text.Append("\n  ").Append(string.Concat(cells.Skip(row * 7).Take(7).Select(cell => cell.PadRight(width))).TrimEnd());
        }
        return text.ToString();
    }

    /// <summary>The timeline's event groups in order, each as its shown icons (or - when none).</summary>
    private static string Timeline(GameObject events)
    {
        IEnumerable<string> groups = events.transform.Cast<Transform>().Where(group => group.GetComponent<TimelineEventGroup>()).Select(group =>
        {
            string[] icons = group.GetComponentsInChildren<Image>().Where(icon => icon.enabled).Select(icon => icon.sprite?.name ?? "none").ToArray();
            return icons.Length > 0 ? string.Join("+", icons) : "-";
        });
        return "events: " + string.Join(" | ", groups);
    }

    private static string Background(GameObject background)
    {
        BackgroundCounter[] counters = background.GetComponentsInChildren<BackgroundCounter>();
        var falling = counters.Where(c => c.IsOnScreen).GroupBy(c => c.GetComponent<Image>().sprite?.name).Select(g => $"{g.Key} {g.Count()}");
        return $"{counters.Count(c => c.IsOnScreen)} counters falling ({string.Join(", ", falling)}), {counters.Count(c => !c.IsOnScreen)} parked of a pool of {counters.Length}";
    }
}
