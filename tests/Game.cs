using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in has one frame loop per process, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the start program does, in a fresh folder, and drives it as a player would.</summary>
public static class Game
{
    private static readonly string RepoAssets = FindAssets();
    public static readonly List<string> Log = new List<string>();

    static Game()
    {
        Application.logMessageReceived += (text, stack, type) => Log.Add(text);
    }

    private static string FindAssets()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (Directory.Exists(Path.Combine(dir.FullName, "Assets", "StreamingAssets"))) return Path.Combine(dir.FullName, "Assets");
        throw new DirectoryNotFoundException("Assets");
    }

    /// <summary>A new install: an empty folder holding a copy of Assets, with no saves and no prefs.</summary>
    public static string NewFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "vn-tests", Guid.NewGuid().ToString("N"));
        foreach (var file in Directory.GetFiles(RepoAssets, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(dir, "Assets", Path.GetRelativePath(RepoAssets, file));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(file, to);
        }
        return dir;
    }

    /// <summary>Boots the game in the folder (a new one by default) at the given scene.</summary>
    public static string Boot(string scene, string folder = null)
    {
        EngineHost.Reset();
        folder ??= NewFolder();
        Directory.SetCurrentDirectory(folder);
        Log.Clear();
        Scenes.Register();
        EngineHost.Boot(typeof(SaveManager).Assembly, scene);
        return folder;
    }

    public static void Run(float seconds) => EngineHost.Run(seconds);

    public static void Until(Func<bool> condition, float timeout = 10f) =>
        Assert.True(EngineHost.RunUntil(condition, timeout), "timed out");

    /// <summary>Loads a scene; it is built, woken and started in the next frame.</summary>
    public static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        EngineHost.Step();
    }

    public static void Press(string button) => Assert.Null(EngineHost.Press(button));
    public static void Slide(string slider, float value) => Assert.Null(EngineHost.Slide(slider, value));

    /// <summary>The rows of a shipped story sheet.</summary>
    public static List<StoryData> Story(string sheet) =>
        JsonUtility.FromJson<StoryDataListWrapper>(File.ReadAllText(Path.Combine(RepoAssets, "StreamingAssets", "Story", sheet + ".json"))).items;

    /// <summary>A row's talk as the window shows it, "[r]" as a line break.</summary>
    public static string Shown(StoryData row) => row.Talk.Replace("[r]", "\n");

    /// <summary>The playing source of AudioManager (or any) whose clip has this name.</summary>
    public static AudioSource Source(string clip) =>
        UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None).FirstOrDefault(s => s.clip != null && s.clip.name == clip);

    public static GameObject Find(string name) => EngineHost.Find(name);
    public static T Get<T>(string name) => Find(name).GetComponent<T>();
    public static string Text(string name) => Get<TextMeshProUGUI>(name).text;
    public static string SaveFile(string name) => File.ReadAllText(Path.Combine(Directory.GetCurrentDirectory(), "SaveData", name));
}
