// The start program: registers the scene builders, loads 00_Title and runs the stand-in's frame
// loop, taking one typed command a line from standard input. The end of input quits the game.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Scenes.Register();
        EngineHost.Boot(typeof(SaveManager).Assembly, "00_Title");

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!EngineHost.QuitRequested && !lines.IsCompleted)
        {
            if (lines.TryTake(out string line) && !Run(line.Trim())) break;
            EngineHost.Step();
        }
        EngineHost.Quit();
    }

    /// <summary>Carries out one command; false ends the game.</summary>
    private static bool Run(string line)
    {
        if (line.Length == 0 || line.StartsWith("#")) return true;
        Console.WriteLine("> " + line);
        string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string arg = words.Length > 1 ? words[1].Trim() : "";
        string problem = null;
        switch (words[0].ToLowerInvariant())
        {
            case "click": EngineHost.Click(); break;
            case "key": if (!EngineHost.Key(arg)) problem = $"unknown key '{arg}' (space, f5)"; break;
            case "press": problem = EngineHost.Press(arg); break;
            case "slide":
                int cut = arg.LastIndexOf(' ');
                problem = cut > 0 && float.TryParse(arg.Substring(cut + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float value)
                    ? EngineHost.Slide(arg.Substring(0, cut), value)
                    : "usage: slide <slider> <value>";
                break;
            case "wait":
                if (float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) EngineHost.Run(seconds);
                else problem = "usage: wait <seconds>";
                break;
            case "screen": Console.WriteLine(EngineHost.Describe()); break;
            case "quit": return false;
            default: problem = "commands: click, key <space|f5>, press <button>, slide <slider> <value>, wait <seconds>, screen, quit"; break;
        }
        if (problem != null) Console.WriteLine("! " + problem);
        return true;
    }
}
