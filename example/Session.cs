// The player's side of the host: typed commands stand for taps, drags and the window's focus, and
// each is answered with what changed on the screen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using SpinAce;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Wraps one loaded GameScene for a typed command loop. Execute records what is visible, runs the
/// command through the scene's frames, and answers with what differs afterwards.
/// </summary>
public class Session
{
    public readonly GameScene scene;
    /// <summary>
    /// Set only by Quit, after the quit message is broadcast and the prefs are saved.
    /// </summary>
    public bool quit;
    /// <summary>
    /// When true, wait sleeps so that its frames take real time. When false, frames run back to
    /// back.
    /// </summary>
    readonly bool paced;

    public const string Commands = "click NAME, hold NAME, release NAME, slide NAME VALUE, swipe DX, wait SECONDS, focus on|off, look, quit";

    public Session(GameScene scene, bool paced) { this.scene = scene; this.paced = paced; }

    /// <summary>Every button in scene order, same names told apart as NAME#2, NAME#3.</summary>
    public List<(string name, Button button)> Buttons()
    {
        var seen = new Dictionary<string, int>();
        var result = new List<(string, Button)>();
        foreach (var b in Host.Objects.SelectMany(g => g.GetComponents<Button>()))
        {
            // Duplicate names are numbered in Host.Objects order. Three buttons named Play become
            // "Play", "Play#2" and "Play#3". Press matches on these names, so the suffix picks the
            // duplicate.
            seen[b.name] = seen.TryGetValue(b.name, out var n) ? n + 1 : 1;
            result.Add((seen[b.name] == 1 ? b.name : b.name + "#" + seen[b.name], b));
        }
        return result;
    }

    /// <summary>
    /// Any component needs its object active in the hierarchy. A Behaviour must also be enabled.
    /// </summary>
    static bool Shown(Component c) => c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled);

    public string Execute(string line)
    {
        // A null separator array splits on any whitespace. Blank input returns an empty answer
        // without running a frame.
        var words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "";
        // The before and after snapshots are compared. look and quit return before that
        // comparison, so they never list changes. Unknown commands run no frame.
        var before = Snapshot();
        string answer;
        switch (words[0].ToLowerInvariant())
        {
            case "click": answer = Press(words, b => b.onClick.Invoke(), false); break;
            case "hold": answer = Press(words, b => b.GetComponent<PressEvents>().down.Invoke(), true); break;
            case "release": answer = Press(words, b => b.GetComponent<PressEvents>().up.Invoke(), true); break;
            case "slide": answer = Slide(words); break;
            case "swipe": answer = Swipe(words); break;
            case "wait": answer = Wait(words); break;
            case "focus": answer = Focus(words); break;
            case "look": return Look();
            case "quit": Quit(); return "saved, bye";
            default: return $"unknown command '{words[0]}'; commands: {Commands}";
        }
        // A non-null answer is a usage or error message, returned in place of the change list.
        // Handlers return null once their frames have run.
        if (answer != null) return answer;
        var after = Snapshot();
        // Keys that are new or hold a different value are listed with their new value. The FPS
        // text is skipped because it changes by itself. Keys that disappeared are listed as gone.
        // For example, points going from 10 to 20 gives "  points: 20".
        var changes = after.Where(p => p.Key != "text FPS" && (!before.TryGetValue(p.Key, out var v) || v != p.Value)).Select(p => $"  {p.Key}: {p.Value}")
            .Concat(before.Keys.Where(k => !after.ContainsKey(k)).Select(k => $"  {k}: gone")).ToList();
        return changes.Count == 0 ? "nothing changed" : string.Join("\n", changes);
    }

    /// <summary>
    /// Checks run in this order: name, on screen, greyed out, holdable. Names match
    /// case-insensitively, so "play#2" reaches the second Play. After the action, one frame runs so
    /// the scene can react.
    /// </summary>
    string Press(string[] words, Action<Button> action, bool held)
    {
        if (words.Length < 2) return $"usage: {words[0]} NAME";
        var found = Buttons().Where(p => string.Equals(p.name, words[1], StringComparison.OrdinalIgnoreCase)).ToList();
        if (found.Count == 0) return $"no button named '{words[1]}' (look lists the buttons on screen)";
        var b = found[0].button;
        if (!b.gameObject.activeInHierarchy) return $"'{words[1]}' is not on screen";
        if (!b.enabled || !b.interactable) return $"'{words[1]}' is greyed out";
        // hold and release invoke the down and up events of a PressEvents component. click needs
        // only onClick.
        if (held && b.GetComponent<PressEvents>() == null) return $"'{words[1]}' is not a button to hold; use click";
        action(b);
        scene.Frame();
        return null;
    }

    string Slide(string[] words)
    {
        // Parsing uses the invariant culture, so "0.5" works under any machine locale.
        if (words.Length < 3 || !float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var value)) return "usage: slide NAME VALUE";
        // Sliders are not numbered like buttons; the first slider with the name wins.
        var slider = Host.Objects.SelectMany(g => g.GetComponents<Slider>()).FirstOrDefault(s => string.Equals(s.name, words[1], StringComparison.OrdinalIgnoreCase));
        if (slider == null) return $"no slider named '{words[1]}'";
        if (!Shown(slider) || !slider.interactable) return $"'{words[1]}' is not on screen";
        slider.value = value;
        scene.Frame();
        return null;
    }

    string Swipe(string[] words)
    {
        if (words.Length < 2 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var dx)) return "usage: swipe DX (pixels, negative to the left)";
        // The press starts at mid-width, a third of the way up, and lasts one frame. Ten moves of
        // one frame each follow, then one release frame, for 12 frames in all. For example, swipe
        // -200 moves the pointer 20 pixels left per frame.
        var start = new Vector3(Screen.width / 2f, Screen.height / 3f, 0);
        Input.mousePosition = start;
        Input.SetMouseButton(true);
        scene.Frame();
        for (int i = 1; i <= 10; i++)
        {
            Input.mousePosition = start + new Vector3(dx * i / 10f, 0, 0);
            scene.Frame();
        }
        Input.SetMouseButton(false);
        scene.Frame();
        return null;
    }

    string Wait(string[] words)
    {
        if (words.Length < 2 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) || seconds < 0 || seconds > 600)
            return "usage: wait SECONDS (0 to 600)";
        var clock = Stopwatch.StartNew();
        // The frame count is seconds divided by Host.FrameTime, rounded. wait 1 at 0.02 runs 50
        // frames. wait 0.005 rounds to 0 frames and returns at once.
        for (int i = 1, n = (int)Math.Round(seconds / Host.FrameTime); i <= n; i++)
        {
            scene.Frame();
            // After frame i the loop sleeps until i frame times have passed since the start. A
            // slow frame is therefore caught up rather than pushing back every later one.
            if (paced && clock.Elapsed.TotalSeconds < i * Host.FrameTime) Thread.Sleep(TimeSpan.FromSeconds(i * Host.FrameTime - clock.Elapsed.TotalSeconds));
        }
        return null;
    }

    string Focus(string[] words)
    {
        // Only lowercase on and off are accepted. The bool goes to every awakened script, then one
        // frame runs.
        if (words.Length < 2 || words[1] != "on" && words[1] != "off") return "usage: focus on|off";
        Host.Broadcast("OnApplicationFocus", words[1] == "on");
        scene.Frame();
        return null;
    }

    public void Quit()
    {
        Host.Broadcast("OnApplicationQuit");
        // Saving after the broadcast includes whatever the scripts wrote during OnApplicationQuit.
        // Quit runs no frame.
        PlayerPrefs.Save();
        quit = true;
    }

    /// <summary>A shop entry goes by its item's name.</summary>
    static string NameOf(Transform t) => t.GetComponent<ItemsElement>()?.Name ?? t.name;

    /// <summary>
    /// The path starts below the root object. For root/Panel/Score the path is "Panel/Score". An
    /// object that is a root, or a direct child of one, gives just its own name.
    /// </summary>
    static string Path(Transform t) => t.parent == null || t.parent.parent == null ? NameOf(t) : Path(t.parent) + "/" + NameOf(t);

    /// <summary>What the screen shows, one line an item.</summary>
    public Dictionary<string, string> Snapshot()
    {
        // These three keys are always present. The other keys exist only while their item is
        // visible, so hiding something reports it as gone.
        var s = new Dictionary<string, string>
        {
            ["state"] = SpinAceManager.GameState.ToString(),
            ["points"] = SpinAceManager.GameEngine.Points.ToString(),
            ["crystals"] = SpinAceManager.PlayerSave.crystals.ToString()
        };
        if (RenderSettings.skybox) s["sky"] = RenderSettings.skybox.name;
        // Panels are the canvas's direct children that are active themselves and are not Text.
        // Their parents' state is not checked.
        foreach (Transform panel in scene.canvas.transform)
            if (panel.gameObject.activeSelf && panel.GetComponent<Text>() == null) s["panel " + panel.name] = "shown";
        foreach (var t in Host.Objects.SelectMany(g => g.GetComponents<Text>()).Where(Shown))
            if (t.name != "Label") s["text " + Path(t.transform)] = t.text;
        foreach (var (name, b) in Buttons().Where(p => p.button.gameObject.activeInHierarchy))
        {
            // The label is the item name when the button is a shop entry, otherwise the first Text
            // under it. The icon is the first active object in ButtonIconSwap's private icons
            // array, read by field name. Example result: "Buy" for Ship, icon Lock (greyed).
            var label = b.GetComponent<ItemsElement>()?.Name ?? b.GetComponentsInChildren<Text>().FirstOrDefault()?.text;
            var item = b.transform.parent?.GetComponent<ItemsElement>();
            var icon = b.GetComponent<ButtonIconSwap>() is ButtonIconSwap swap ? GameScene.Get<GameObject[]>(swap, "icons").FirstOrDefault(i => i.activeSelf) : null;
            s["button " + name] = (label != null ? $"\"{label}\"" : "") + (item != null ? " for " + item.Name : "") + (icon != null ? ", icon " + icon.name : "") + (b.enabled && b.interactable ? "" : " (greyed)");
        }
        // Sources are keyed by object name, so same-named sources share one key and the last one
        // found wins.
        foreach (var a in Host.Objects.SelectMany(g => g.GetComponents<AudioSource>()).Where(a => a.isPlaying))
            s["sound " + a.name] = a.clip?.name;
        return s;
    }

    /// <summary>
    /// Gives the whole snapshot rather than changes. When a player with a transform exists, it adds
    /// the ship and the obstacles ahead of it.
    /// </summary>
    public string Look()
    {
        var lines = Snapshot().Select(p => $"{p.Key}: {p.Value}").ToList();
        var player = SpinAceManager.Player;
        if (player != null && player.tr != null)
        {
            lines.Add($"ship: at {player.tr.position}, heading {player.tr.eulerAngles.y:0}°, roll {player.tr.eulerAngles.z:0}°, mode {SpinAceManager.GameMode}");
            foreach (var o in SpinAceManager.ObstacleManager.activeObstacles)
            {
                // The projection onto the ship's forward gives the distance ahead. An obstacle 3
                // forward and 4 sideways shows "3.00 ahead". Negative values are behind the ship
                // and skipped.
                var ahead = Vector3.Dot(o.transform.position - player.tr.position, player.tr.forward);
                if (ahead < 0) continue;
                var kind = o.GetComponent<Rotator>() is Rotator r ? $"rotator turning {r.direction}" : "obstacle";
                lines.Add($"{kind} {o.name}: {ahead:0.00} ahead, gap roll {o.transform.eulerAngles.z:0}°");
            }
        }
        return string.Join("\n", lines);
    }
}
