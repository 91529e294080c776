using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts a scene as the start does (PlayerPrefs in a temp folder), feeds it the start's commands, and
/// keeps the log; the scene is cleared afterwards.</summary>
public abstract class SceneTest : IDisposable
{
    protected readonly List<string> Log = new List<string>();

    protected SceneTest()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_DIR", Path.Combine(Path.GetTempPath(), "brawler-tests-" + Environment.ProcessId));
        PlayerPrefs.DeleteAll();
        Engine.Reset();
        Application.logMessageReceived += Record;
    }

    private void Record(string text, string stack, LogType type) => Log.Add($"[{type}] {text}");

    protected static void Start(params string[] args) => Program.Start(args);

    /// <summary>Runs the start's standard-input commands, one a line.</summary>
    protected static void Run(string commands)
    {
        foreach (var line in commands.Split('\n')) Program.Run(line.Trim());
    }

    protected static GameObject Find(string name) => GameObject.Find(name);

    protected bool Logged(string text) => Log.Any(l => l.Contains(text));

    public void Dispose()
    {
        Application.logMessageReceived -= Record;
        Engine.Reset();
    }
}
