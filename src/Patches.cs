using HarmonyLib;

namespace CyberGrindRoulette
{
    /// <summary>
    /// Every new wave of the arena goes through the roulette.
    /// </summary>
    [HarmonyPatch(typeof(EndlessGrid), nameof(EndlessGrid.NextWave))]
    internal static class NextWavePatch
    {
        private static void Postfix(EndlessGrid __instance)
        {
            RouletteManager.OnWaveStarted(__instance);
        }
    }
}
