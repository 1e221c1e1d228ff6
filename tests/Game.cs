using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide host, so tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A launch of the example in a folder of its own, driven with the example's commands.</summary>
public sealed class Game
{
    private readonly StringWriter output = new StringWriter();

    public Game(string scene, string prefs = "")
    {
        string folder = Path.Combine(Path.GetTempPath(), "racing-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Directory.SetCurrentDirectory(folder);
        File.WriteAllText("test.prefs", prefs);
        Program.Launch(scene, "test.prefs", output);
    }

    /// <summary>Runs the commands and returns what they printed.</summary>
    public string Do(params string[] commands)
    {
        int start = output.GetStringBuilder().Length;
        foreach (string command in commands)
            Program.Execute(command);
        return output.ToString().Substring(start);
    }

    public string Everything => output.ToString();

    public static GameObject Find(string name) => Host.SceneObjects().First(go => go.name == name);

    public static T Get<T>(string name) => Find(name).GetComponent<T>();

    public static GameObject[] All(string name) => Host.SceneObjects().Where(go => go.name == name).ToArray();
}
