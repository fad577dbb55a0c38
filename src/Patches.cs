using System.Collections.Generic;
using System.Reflection;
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

    /// <summary>
    /// Невесомость: CTRL does nothing, neither the slide nor the slam starts.
    /// </summary>
    [HarmonyPatch]
    internal static class ZeroGravityCtrlPatch
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(NewMovement), nameof(NewMovement.StartSlide));
            yield return AccessTools.Method(typeof(NewMovement), nameof(NewMovement.StartSlam));
        }

        private static bool Prefix()
        {
            return !RouletteManager.PlayerInZeroG;
        }
    }

    /// <summary>
    /// Невесомость: the whiplash sends V1 toward the arena's centre, the point that the black
    /// hole and the decay order also use.
    /// </summary>
    [HarmonyPatch(typeof(HookArm), nameof(HookArm.Throw))]
    internal static class HookToCentrePatch
    {
        private static void Postfix()
        {
            NewMovement player = NewMovement.Instance;
            EndlessGrid grid = EndlessGrid.Instance;
            if (!RouletteManager.PlayerInZeroG || player == null || player.rb == null || grid == null) return;

            Vector3 centre = grid.transform.position + new Vector3(37.5f, 0f, 37.5f);
            player.rb.velocity = (centre - player.transform.position).normalized * 40f;
        }
    }

    /// <summary>
    /// Рикошетная арена: a rocket or an enemy projectile that hits anything but an enemy or V1
    /// bounces instead of exploding.
    /// </summary>
    [HarmonyPatch]
    internal static class RicochetPatch
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(Grenade), "OnCollisionEnter");
            yield return AccessTools.Method(typeof(Projectile), "OnCollisionEnter");
        }

        private static bool Prefix(MonoBehaviour __instance, Collision collision)
        {
            Grenade grenade = __instance as Grenade;
            if (!RouletteManager.HasModifier(WaveModifier.RicochetArena) || (grenade != null && !grenade.rocket)) return true;

            GameObject other = collision.gameObject;
            if (other != null && (other.GetComponent<EnemyIdentifier>() != null || other.GetComponent<NewMovement>() != null)) return true;

            return !ModifierEffects.TryBounce(__instance, collision.GetContact(0).normal);
        }
    }
}
