using System.IO;
using System.Linq;
using System.Text;
using Dungeon;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the game as the start does: the same scenes, the same typed lines.</summary>
public static class Play
{
    public static readonly string[] ToContact = { "W", "W", "click OK", "click OK", "W" };

    static StringWriter _out;

    static Play()
    {
        Scenes.Register();
    }

    public static GameManager Game => GameManager.Instance;

    public static WalkControl Walker => Object.FindObjectOfType<WalkControl>();

    public static void Start(string scene, int seed = 1)
    {
        Random.InitState(seed);
        Screen.SetResolution(1280, 720, false);
        _out = new StringWriter();
        Engine.Out = _out;
        Engine.Start(scene);
    }

    /// <summary>Mission1 with the briefing closed.</summary>
    public static string Mission(int seed = 1)
    {
        Start("Mission1", seed);
        return Lines("", "click OK", "click OK", "click OK");
    }

    /// <summary>Types the lines and returns what the screen printed for them.</summary>
    public static string Lines(params string[] lines)
    {
        var screen = new StringBuilder();
        foreach (var line in lines)
        {
            _out.GetStringBuilder().Clear();
            Engine.Line(line);
            screen.Append(_out);
        }

        return screen.ToString();
    }

    /// <summary>Shoots with each soldier in turn until the combat ends.</summary>
    public static string Fight()
    {
        var screen = new StringBuilder();
        for (int i = 0; i < 300 && Game.State == GameManager.GameState.InCombat; i++)
            screen.Append(Lines("Alpha1"));
        return screen.ToString();
    }

    public static PlayerCharacter Soldier(string name) => Game.players.First(p => p.characterName == name);

    public static T Named<T>(string name) where T : Component =>
        Object.FindObjectsOfType<T>().First(o => o.name == name);

    public static string[] Repeat(string line, int count) => Enumerable.Repeat(line, count).ToArray();
}
