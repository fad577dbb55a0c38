using HarmonyLib;
using UnityEngine;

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

    /// <summary>
    /// Damage dealt to an enemy, scaled by the active modifiers.
    /// </summary>
    [HarmonyPatch(typeof(EnemyIdentifier), nameof(EnemyIdentifier.DeliverDamage))]
    internal static class EnemyDamagePatch
    {
        private static void Prefix(EnemyIdentifier __instance, ref float multiplier, GameObject sourceWeapon)
        {
            multiplier *= ModifierEffects.EnemyDamageMultiplier(__instance, sourceWeapon != null);
        }
    }

    /// <summary>
    /// Хрустальная пушка doubles the damage V1 takes; it and Жажда крови turn hard damage off.
    /// </summary>
    [HarmonyPatch(typeof(NewMovement), nameof(NewMovement.GetHurt))]
    internal static class PlayerHurtPatch
    {
        private static void Prefix(ref int damage, ref float hardDamageMultiplier)
        {
            if (RouletteManager.HasModifier(WaveModifier.GlassCannon))
            {
                damage *= 2;
                hardDamageMultiplier = 0f;
            }
            if (RouletteManager.HasModifier(WaveModifier.Bloodlust))
            {
                hardDamageMultiplier = 0f;
            }
        }
    }

    [HarmonyPatch(typeof(NewMovement), nameof(NewMovement.GetHealth))]
    internal static class PlayerHealPatch
    {
        private static void Prefix(ref int health)
        {
            if (RouletteManager.HasModifier(WaveModifier.Bloodlust))
            {
                health = Mathf.RoundToInt(health * 1.5f);
            }
        }
    }

    [HarmonyPatch(typeof(Punch), nameof(Punch.Parry))]
    internal static class ParryPatch
    {
        private static void Postfix()
        {
            ModifierEffects.TriggerParryShockwave();
        }
    }

    /// <summary>
    /// Оружейное эмбарго: no switching to the blocked slot.
    /// </summary>
    [HarmonyPatch(typeof(GunControl), nameof(GunControl.SwitchWeapon))]
    internal static class WeaponSwitchPatch
    {
        private static bool Prefix(int targetSlot)
        {
            return !(RouletteManager.HasModifier(WaveModifier.WeaponEmbargo) && targetSlot == RouletteManager.BlockedWeaponSlot);
        }
    }
}
