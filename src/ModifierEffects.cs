using UnityEngine;
using static CyberGrindRoulette.RouletteManager;

namespace CyberGrindRoulette
{
    /// <summary>
    /// What the active modifiers do once the wave has started: each frame, and through the
    /// patches. Modifiers that are active together multiply.
    /// </summary>
    public static class ModifierEffects
    {
        /// <summary>
        /// Called by the plug-in every frame while the arena exists.
        /// </summary>
        public static void Update(EndlessGrid grid, NewMovement player)
        {
            float dt = Time.deltaTime;
            if (ShockwaveCooldown > 0f) ShockwaveCooldown -= dt;
            if (player == null || player.dead) return;

            // Жажда крови: -6 HP каждую секунду
            if (HasModifier(WaveModifier.Bloodlust))
            {
                BloodDrainTimer += dt;
                while (BloodDrainTimer >= 1f)
                {
                    BloodDrainTimer -= 1f;
                    player.GetHurt(6, false, 0f, false, false, 0f, false);
                }
            }
        }

        /// <summary>
        /// The factor the active modifiers put on damage dealt to an enemy. Gun damage is a hit
        /// that names its weapon; the parry shockwave's own hits are not gun damage.
        /// </summary>
        public static float EnemyDamageMultiplier(EnemyIdentifier enemy, bool fromGun)
        {
            float multiplier = 1f;
            NewMovement player = NewMovement.Instance;

            if (HasModifier(WaveModifier.AirSuperiority) && player != null && player.gc != null)
            {
                multiplier *= player.gc.onGround ? 0.8f : 1.35f;
            }
            if (HasModifier(WaveModifier.SniperDuel) && player != null)
            {
                float distance = Vector3.Distance(player.transform.position, enemy.transform.position);
                if (distance > 20f) multiplier *= 2f;
                else if (distance < 12f) multiplier *= 0.5f;
            }
            if (HasModifier(WaveModifier.GlassCannon))
            {
                multiplier *= 2f;
            }
            if (fromGun && !IsShockwaveActive)
            {
                if (HasModifier(WaveModifier.ParryHunt)) multiplier *= 0.6f;
                if (HasModifier(WaveModifier.WeaponEmbargo)) multiplier *= 1.25f;
            }
            return multiplier;
        }

        /// <summary>
        /// Охота за парированием: a parry hits every living enemy within 15 units of V1, then the
        /// shockwave rests for a second.
        /// </summary>
        public static void TriggerParryShockwave()
        {
            NewMovement player = NewMovement.Instance;
            if (!HasModifier(WaveModifier.ParryHunt) || ShockwaveCooldown > 0f || player == null) return;

            ShockwaveCooldown = 1f;
            IsShockwaveActive = true;
            try
            {
                foreach (EnemyIdentifier eid in Object.FindObjectsOfType<EnemyIdentifier>())
                {
                    if (eid != null && !eid.dead && Vector3.Distance(eid.transform.position, player.transform.position) <= 15f)
                    {
                        eid.DeliverDamage(eid.gameObject, Vector3.zero, eid.transform.position, 2f, null);
                    }
                }
            }
            finally
            {
                IsShockwaveActive = false;
            }
        }
    }
}
