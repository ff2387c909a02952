// Starts the game as Unity would load its scene, then reads a player's commands from standard
// input, one a line, until quit or the end of input.
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        int seed = Environment.TickCount;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--prefs") PlayerPrefs.FilePath = args[i + 1];
            else if (args[i] == "--seed") seed = int.Parse(args[i + 1]);
        }
        Console.WriteLine($"Save file: {PlayerPrefs.FilePath}");
        var session = new Session(GameScene.Load(seed), true);
        session.scene.Frame();
        Console.WriteLine(session.Look());
        Console.WriteLine("Commands: " + Session.Commands);
        string line;
        while (!session.quit && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line.Trim());
            Console.WriteLine(session.Execute(line));
        }
        if (!session.quit) session.Quit();
        return 0;
    }
}
