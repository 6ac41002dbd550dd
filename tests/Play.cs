using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the game as the start does: the same scenes, the same typed lines.</summary>
public static class Play
{
    static StringWriter _out;

    static Play()
    {
        Scenes.Register();
    }

    public static void Start(string scene, int seed = 1)
    {
        Random.InitState(seed);
        Screen.SetResolution(1280, 720, false);
        _out = new StringWriter();
        Engine.Out = _out;
        Engine.Start(scene);
    }

    /// <summary>Types the lines and returns what the screen printed for them.</summary>
    public static string Lines(params string[] lines)
    {
        _out.GetStringBuilder().Clear();
        foreach (var line in lines)
            Engine.Line(line);
        return _out.ToString();
    }
}
