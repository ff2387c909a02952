using System;
using System.IO;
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
            if (answer.Contains("greyed") && !c.StartsWith("look") || answer.StartsWith("no ") || answer.Contains("not on screen") || answer.StartsWith("usage"))
                throw new InvalidOperationException($"'{c}' refused: {answer}");
        }
    }

    public static string Text(this Session session, string path) => session.Snapshot().TryGetValue("text " + path, out var v) ? v : null;

    public static bool Shows(this Session session, string key) => session.Snapshot().ContainsKey(key);

    public static PlayerController Player => SpinAceManager.Player;
}
