/*
 * Applies this plugin's Harmony patches at load, then runs the roulette logic each frame while an
 * EndlessGrid instance exists. Each frame it syncs corner HUD visibility, tries a priority target,
 * refreshes HUD text on a 0.25-second timer and updates modifier effects. Any scene load or unload
 * resets roulette state and destroys the HUD.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CyberGrindRoulette
{
    [BepInPlugin("com.custom.cybergrindroulette", "Cyber Grind Roulette", "1.8.4")]
    public class Plugin : BaseUnityPlugin
    {
        private void Awake()
        {
            var harmony = new Harmony("com.custom.cybergrindroulette");
            // PatchAll applies every Harmony patch class found in this plugin's assembly.
            harmony.PatchAll();
            SceneManager.sceneLoaded += OnSceneLoaded;
            SceneManager.sceneUnloaded += OnSceneUnloaded;
            Logger.LogInfo("Cyber Grind Roulette 1.8.4 loaded!");
        }

        // Unity calls this every frame.
        private void Update()
        {
            EndlessGrid grid = EndlessGrid.Instance;
            // With no grid, all steps below are skipped, including the HUD timer countdown.
            if (grid == null) return;

            RouletteManager.SyncCornerHudVisibility(grid);
            RouletteManager.TryPickPriorityTarget(grid);

            RouletteManager.HudRefreshTimer -= Time.deltaTime;
            // At 60 fps each frame subtracts about 0.0167, so the text refreshes roughly every 15
            // frames.
            if (RouletteManager.HudRefreshTimer <= 0f)
            {
                RouletteManager.HudRefreshTimer = 0.25f;
                RouletteManager.UpdateCornerHudText();
            }

            if (RouletteManager.HasModifier(WaveModifier.ArenaDecay))
            {
                RouletteManager.UpdateArenaDecay(grid, NewMovement.Instance);
            }
            // Unlike arena decay, this runs every frame whatever modifiers are active.
            ModifierEffects.Update(grid, NewMovement.Instance);
        }

        private void OnDestroy()
        {
            // Without this, scene events would keep calling into a destroyed plugin.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneUnloaded -= OnSceneUnloaded;
            RouletteManager.ResetAll(true);
            RouletteManager.DestroyCornerHud();
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            RouletteManager.ResetAll(true);
            RouletteManager.DestroyCornerHud();
        }

        private void OnSceneUnloaded(Scene scene)
        {
            RouletteManager.ResetAll(true);
            RouletteManager.DestroyCornerHud();
        }
    }
}
