using System;
using System.IO;
using System.Linq;
using SpinAce;
using UnityEngine;
using UnityEngine.UI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the example's scene with a save of its own, as a fresh launch of the game.</summary>
public static class Game
{
    public static string NewPrefsFile() => Path.Combine(Path.GetTempPath(), "tunnel-game-tests", Guid.NewGuid() + ".txt");

    public static Session Start(int seed = 1, string prefs = null)
    {
        PlayerPrefs.FilePath = prefs ?? NewPrefsFile();
        Autopilot.held = 0;
        var session = new Session(GameScene.Load(seed), false);
        session.scene.Frame();
        return session;
    }

    /// <summary>Runs commands as a player types them; a refused command fails the test.</summary>
    public static void Do(this Session session, params string[] commands)
    {
        foreach (var c in commands)
        {
            var answer = session.Execute(c);
            if (answer.StartsWith("'") || answer.StartsWith("no ") || answer.StartsWith("usage") || answer.StartsWith("unknown"))
                throw new InvalidOperationException($"'{c}' refused: {answer}");
        }
    }

    public static string Text(this Session session, string path) => session.Snapshot().TryGetValue("text " + path, out var v) ? v : null;

    public static bool Shows(this Session session, string key) => session.Snapshot().ContainsKey(key);

    public static PlayerController Player => SpinAceManager.Player;

    /// <summary>A save file holding the given keys, as an earlier run would have left it.</summary>
    public static string Prefs(params (string key, object value)[] values)
    {
        PlayerPrefs.FilePath = NewPrefsFile();
        foreach (var (key, value) in values)
        {
            if (value is int i) PlayerPrefs.SetInt(key, i);
            else if (value is float f) PlayerPrefs.SetFloat(key, f);
            else PlayerPrefs.SetString(key, value.ToString());
        }
        PlayerPrefs.Save();
        return PlayerPrefs.FilePath;
    }

    /// <summary>Quits as the player would, then launches the game again on the same save.</summary>
    public static Session Restart(this Session session, int seed = 1)
    {
        session.Quit();
        return Start(seed, PlayerPrefs.FilePath);
    }

    /// <summary>Presses a button found in the scene by the name that look gives it.</summary>
    public static void Click(this Session session, Button button) =>
        session.Do("click " + session.Buttons().First(p => p.button == button).name);

    public static ItemsElement ShopItem(string name) =>
        Host.Objects.SelectMany(g => g.GetComponents<ItemsElement>()).First(e => e.Name == name);

    public static Button Child(this Component c, string name) => c.transform.Find(name).GetComponent<Button>();

    /// <summary>What the game wrote to the console while the action ran.</summary>
    public static string Console(Action action)
    {
        var old = System.Console.Out;
        var log = new StringWriter();
        System.Console.SetOut(log);
        try { action(); }
        finally { System.Console.SetOut(old); }
        return log.ToString();
    }

    public static void CrashIntoNextObstacle(this Session session) =>
        session.Fly(8, () => SpinAceManager.GameState != GameState.Playing || Player.lost, 90);
}

/// <summary>Steers as a player would, with the arrow buttons, toward the gap of the next obstacle.</summary>
public static class Autopilot
{
    internal static int held;

    public static void Fly(this Session session, float seconds, System.Func<bool> until = null, float offset = 0)
    {
        for (int i = 0; i < seconds / Host.FrameTime && (until == null || !until()); i++)
        {
            Steer(session, offset);
            session.scene.Frame();
        }
        Press(session, 0);
    }

    static void Steer(Session session, float offset)
    {
        var player = Game.Player;
        int want = 0;
        if (SpinAceManager.GameState == GameState.Playing && player != null)
        {
            var next = SpinAceManager.ObstacleManager.activeObstacles
                .Where(o => o.GetComponent<Obstacle>() is Obstacle ob && ob.active && Vector3.Dot(o.transform.position - player.tr.position, player.tr.forward) > -0.05f)
                .OrderBy(o => Vector3.Distance(o.transform.position, player.tr.position)).FirstOrDefault();
            if (next != null)
            {
                bool grounded = session.scene.groundedObstacles.Contains(next);
                float period = grounded ? 360 : 180, diff = (next.transform.eulerAngles.z + offset - player.tr.eulerAngles.z + 720) % period;
                if (diff > period / 2) diff -= period;
                if (diff < -period / 2) diff += period;
                if (System.Math.Abs(diff) > 4) want = (diff > 0 ? 1 : -1) * (SpinAceManager.GameMode == GameMode.Grounded ? -1 : 1);
            }
        }
        Press(session, want);
    }

    static void Press(Session session, int direction)
    {
        if (direction == held) return;
        var arrows = session.scene.arrowsPanel.transform;
        if (held != 0) arrows.Find(held > 0 ? "Left" : "Right").GetComponent<PressEvents>().up.Invoke();
        if (direction != 0) arrows.Find(direction > 0 ? "Left" : "Right").GetComponent<PressEvents>().down.Invoke();
        held = direction;
    }
}
