using System;
using System.IO;
using CyberGrindRoulette;
using Xunit;

// The tests share one plug-in and one engine, as a game does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The plug-in, loaded once as BepInEx loads it, and a fresh arena for each test.</summary>
internal static class Game
{
    public static readonly string LoadLog;

    static Game()
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        Host.LoadPlugin();
        Console.SetOut(console);
        LoadLog = log.ToString();
    }

    /// <summary>Loads the arena scene anew, which also ends the run before.</summary>
    public static EndlessGrid NewArena() => Host.LoadArena();

    /// <summary>Plays waves until the roulette draws the modifier.</summary>
    public static EndlessGrid ArenaWith(WaveModifier mod)
    {
        EndlessGrid grid = NewArena();
        for (int wave = 0; wave < 13 && !RouletteManager.HasModifier(mod); wave++) grid.NextWave();
        Assert.True(RouletteManager.HasModifier(mod));
        return grid;
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Host.Frame();
    }
}
