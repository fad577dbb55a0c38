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
            if (LavaHitCooldown > 0f) LavaHitCooldown -= dt;

            if (HasModifier(WaveModifier.ZeroGravity))
            {
                FloatSmallEnemies();
            }
            if (HasModifier(WaveModifier.ArenaDecay))
            {
                LowerCollapsedCubes(grid, dt);
            }
            if (player == null || player.dead) return;

            // Пол — это лава: касание пола = 10 HP и подброс
            if (HasModifier(WaveModifier.FloorIsLava) && player.gc != null && player.gc.onGround && LavaHitCooldown <= 0f)
            {
                LavaHitCooldown = 0.5f;
                player.GetHurt(10, false, 1f, false, false, 0f, false);
                if (player.rb != null)
                {
                    Vector3 v = player.rb.velocity;
                    player.rb.velocity = new Vector3(v.x, 30f, v.z);
                }
            }

            // Приоритетная цель: после таймера жёсткий урон каждую секунду, пока цель жива
            if (HasModifier(WaveModifier.PriorityTarget) && PriorityEnemy != null && !PriorityEnemy.dead)
            {
                if (PriorityTimer > 0f)
                {
                    PriorityTimer -= dt;
                }
                else
                {
                    HardDamageTickTimer -= dt;
                    if (HardDamageTickTimer <= 0f)
                    {
                        HardDamageTickTimer = 1f;
                        player.GetHurt(10, false, 1f, false, false, 1f, false);
                    }
                }
            }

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
        /// Невесомость: every living enemy that isn't heavy is taken once, loses its kinematic
        /// hold and drifts up.
        /// </summary>
        private static void FloatSmallEnemies()
        {
            foreach (EnemyIdentifier eid in Object.FindObjectsOfType<EnemyIdentifier>())
            {
                if (eid == null || eid.dead || IsHeavyEnemy(eid.enemyType) || !ProcessedEnemyIds.Add(eid.GetInstanceID())) continue;

                Rigidbody rb = eid.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    rb.isKinematic = false;
                    rb.velocity = Vector3.up * 2f;
                    FloatingRigidbodies.Add(rb);
                }
            }
        }

        /// <summary>
        /// Распад арены: the cubes of collapsed cells sink 25 units a second, down to 40 below where they
        /// stood. RestoreArenaAfterDecay puts them back.
        /// </summary>
        private static void LowerCollapsedCubes(EndlessGrid grid, float dt)
        {
            if (grid == null || grid.cubes == null) return;

            foreach (Vector2Int coord in CollapsedCoords)
            {
                EndlessCube cube = grid.cubes[coord.x] != null ? grid.cubes[coord.x][coord.y] : null;
                if (cube != null && SavedCubeHeights.TryGetValue(cube.GetInstanceID(), out float savedY))
                {
                    Vector3 pos = cube.transform.position;
                    cube.transform.position = new Vector3(pos.x, Mathf.Max(savedY - 40f, pos.y - 25f * dt), pos.z);
                }
            }
        }

        /// <summary>
        /// Рикошетная арена: bounces the rocket or projectile off the surface it hit, reflecting
        /// its velocity. Returns false when it must explode as usual: after its third bounce, or
        /// without a Rigidbody. A contact within 0.1 second of its last bounce is not counted.
        /// </summary>
        public static bool TryBounce(Component shot, Vector3 normal)
        {
            int id = shot.GetInstanceID();
            if (RocketBounceCooldowns.TryGetValue(id, out float lastBounce) && Time.time - lastBounce < 0.1f) return true;

            RocketBounces.TryGetValue(id, out int bounces);
            Rigidbody rb = shot.GetComponent<Rigidbody>();
            if (bounces >= 3 || rb == null) return false;

            rb.velocity = Vector3.Reflect(rb.velocity, normal);
            RocketBounces[id] = bounces + 1;
            RocketBounceCooldowns[id] = Time.time;
            return true;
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
