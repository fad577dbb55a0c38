/*
 * Drives the game through the Game and Host test helpers and checks the static state that
 * RouletteManager exposes: wave counting, reset on scene change or plugin teardown, modifier
 * draws, hard mode pairs and the corner panel. Tests share that static state, so each one builds a
 * new arena first.
 */
using System.Collections.Generic;
using System.Linq;
using CyberGrindRoulette;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static CyberGrindRoulette.RouletteManager;

public class RouletteTests
{
    [Fact]
    public void Start_LogsAndHooksTheWaves()
    {
        Assert.Contains("Cyber Grind Roulette 1.8.4 loaded!", Game.LoadLog);
        // One NextWave call on a new arena must count exactly one wave in the run.
        Game.NewArena().NextWave();
        Assert.Equal(1, WavesPlayedInRun);
    }

    [Fact]
    public void SceneChange_ClearsRunEffectsGravityAndPanel()
    {
        Game.ArenaWith(WaveModifier.ZeroGravity);
        // Zero gravity sets y to 0, and leaving the scene must put it back to -40.
        Assert.Equal(0f, Physics.gravity.y);

        SceneManager.LoadScene("Main Menu");

        Assert.Equal(0, WavesPlayedInRun);
        Assert.Empty(ActiveModifiers);
        Assert.Empty(PlayedModifiersInRun);
        Assert.Equal(-40f, Physics.gravity.y);
        Assert.True(CornerHudCanvasObj == null);
    }

    [Fact]
    public void PluginDestroyed_ClearsRunEffectsAndPanel()
    {
        Game.ArenaWith(WaveModifier.ZeroGravity);
        // Destroying the plugin's object must undo the run state just as a scene change does.
        Object.Destroy(Object.FindObjectsOfType<Plugin>().Single().gameObject);

        Assert.Equal(0, WavesPlayedInRun);
        Assert.Equal(-40f, Physics.gravity.y);
        Assert.True(CornerHudCanvasObj == null);

        // Loaded again for the other tests, with its patches taken out first so they don't apply twice.
        new Harmony("com.custom.cybergrindroulette").UnpatchAll("com.custom.cybergrindroulette");
        Host.LoadPlugin();
    }

    [Fact]
    public void Roulette_FirstWavePlain_ThenEveryModifierOnceAndNamed()
    {
        EndlessGrid grid = Game.NewArena();
        grid.NextWave();
        // The first wave carries no modifier, and the panel shows the plain-wave label instead.
        Assert.Empty(ActiveModifiers);
        Assert.Contains("ОБЫЧНАЯ", CornerHudText.text);

        var seen = new HashSet<WaveModifier>();
        // Each later wave draws exactly one modifier, and HashSet.Add fails on a repeat, so
        // TotalModifiersCount waves must use every modifier once. The title is the header text
        // after ": ", and the HUD message must contain it.
        for (int wave = 0; wave < TotalModifiersCount; wave++)
        {
            grid.NextWave();
            Assert.True(seen.Add(Assert.Single(ActiveModifiers)));
            string title = CurrentHudHeader.Substring(CurrentHudHeader.IndexOf(": ") + 2);
            Assert.NotEmpty(title);
            Assert.Contains(title, HudMessageReceiver.Instance.lastMessage);
            Assert.True(CornerHudCanvasObj.activeSelf);
        }
        Assert.False(HardModeActive);
    }

    [Fact]
    public void HardMode_DrawsTwoDifferentCompatibleModifiers()
    {
        EndlessGrid grid = Game.NewArena();
        // One plain wave plus one wave per modifier uses up the pool, so the next draw starts hard
        // mode.
        for (int wave = 0; wave <= TotalModifiersCount; wave++) grid.NextWave();

        // 300 random draws sample the pairing rule: two distinct modifiers, never one of the two
        // excluded pairs.
        for (int wave = 0; wave < 300; wave++)
        {
            grid.NextWave();
            Assert.True(HardModeActive);
            Assert.StartsWith("<color=#FF5555>[УСЛОЖНЁННЫЙ РЕЖИМ]</color> ", CurrentHudHeader);
            Assert.Equal(2, ActiveModifiers.Distinct().Count());
            Assert.False(HasModifier(WaveModifier.FloorIsLava) && HasModifier(WaveModifier.ArenaDecay));
            Assert.False(HasModifier(WaveModifier.GlassCannon) && HasModifier(WaveModifier.Bloodlust));
        }
    }

    [Fact]
    public void Panel_HidesWhileDeadOrArenaInactive_AndRefreshes()
    {
        EndlessGrid grid = Game.NewArena();
        grid.NextWave();
        string text = CornerHudText.text;
        // Blanking the text checks that the panel writes it again within five frames.
        CornerHudText.text = "";
        Game.Frames(5);
        Assert.Equal(text, CornerHudText.text);

        // A dead player hides the panel, and it must show again one frame after revival.
        NewMovement.Instance.dead = true;
        Game.Frames(1);
        Assert.False(CornerHudCanvasObj.activeSelf);
        NewMovement.Instance.dead = false;
        Game.Frames(1);
        Assert.True(CornerHudCanvasObj.activeSelf);

        // Deactivating the grid object counts as an inactive arena and must hide the panel too.
        grid.gameObject.SetActive(false);
        Game.Frames(1);
        Assert.False(CornerHudCanvasObj.activeSelf);
        grid.gameObject.SetActive(true);
        Game.Frames(1);
        Assert.True(CornerHudCanvasObj.activeSelf);
    }
}
