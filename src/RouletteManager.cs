/*
 * Runs a per-wave modifier roulette for an endless grid arena, with all state held in static
 * fields. OnWaveStarted first undoes the previous wave through ResetAll, counts the wave and
 * leaves the first wave of a run plain. After that it deals one modifier per wave, or two once
 * every modifier has appeared in the run, from a shuffled deck that refills when empty and skips
 * incompatible pairs. Each dealt modifier is set up in GetModifierInfo, and its title and
 * description go to a corner overlay and a HUD message. UpdateArenaDecay, TryPickPriorityTarget
 * and SyncCornerHudVisibility are written for repeated calls and work on the same fields, and
 * ResetAll with RestoreArenaAfterDecay puts the world back before the next wave or run.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace CyberGrindRoulette
{
    /// <summary>
    /// Static holder for run, wave and per-modifier state; every field keeps its value until
    /// ResetAll or the matching setup method clears it.
    /// </summary>
    public static class RouletteManager
    {
        /// <summary>
        /// Gravity that ResetAll writes back after zero gravity; it is a fixed value, not a copy of
        /// whatever gravity was set before.
        /// </summary>
        public static readonly Vector3 VanillaGravity = new Vector3(0f, -40f, 0f);
        /// <summary>
        /// Deck size and hard-mode threshold in one: the deck is filled with enum values 1 through
        /// this count, and hard mode starts once that many distinct modifiers have been played.
        /// </summary>
        public const int TotalModifiersCount = 12;

        // Состояние рогалика
        public static int WavesPlayedInRun = 0;
        /// <summary>
        /// Sticky for the whole run: once set, only ResetAll(true) clears it.
        /// </summary>
        public static bool HardModeActive = false;
        /// <summary>
        /// A set, so it counts distinct modifiers; drawing the same one twice does not bring hard
        /// mode closer.
        /// </summary>
        public static readonly HashSet<WaveModifier> PlayedModifiersInRun = new HashSet<WaveModifier>();

        // Текущая волна
        public static readonly List<WaveModifier> ActiveModifiers = new List<WaveModifier>();

        /// <summary>
        /// Cards still to be dealt in the current shuffle; a card leaves the list when drawn, and
        /// the list is rebuilt by RefillDeck.
        /// </summary>
        private static readonly List<WaveModifier> ModifierDeck = new List<WaveModifier>();

        // Невесомость
        public static bool PlayerInZeroG = false;
        /// <summary>
        /// Cleared, together with FloatingRigidbodies and LavaHitCooldown, on every ResetAll.
        /// </summary>
        public static readonly HashSet<int> ProcessedEnemyIds = new HashSet<int>();
        public static readonly List<Rigidbody> FloatingRigidbodies = new List<Rigidbody>();

        // Лава
        public static float LavaHitCooldown = 0f;

        // Приоритетная цель
        public static bool WaitingForPriorityTarget = false;
        /// <summary>
        /// The chosen target is kept here even after it dies; UpdateCornerHudText checks its dead
        /// flag to show the destroyed state.
        /// </summary>
        public static EnemyIdentifier PriorityEnemy = null;
        /// <summary>
        /// Marker object parented under PriorityEnemy; ResetAll destroys it.
        /// </summary>
        public static GameObject PriorityBeacon = null;
        public static float PriorityTimer = 0f;
        public static float HardDamageTickTimer = 0f;

        // Жажда крови
        public static float BloodDrainTimer = 0f;

        // Рикошеты
        public static readonly Dictionary<int, int> RocketBounces = new Dictionary<int, int>();
        /// <summary>
        /// Both rocket dictionaries are keyed by an int id and emptied on every ResetAll.
        /// </summary>
        public static readonly Dictionary<int, float> RocketBounceCooldowns = new Dictionary<int, float>();

        // Чёрная дыра
        public static GameObject ActiveBlackHole = null;
        /// <summary>
        /// Found once and kept across waves and resets; only ActiveBlackHole, the clone, is
        /// destroyed by ResetAll.
        /// </summary>
        public static GameObject CachedBlackHolePrefab = null;

        // Парирование
        public static float ShockwaveCooldown = 0f;
        public static bool IsShockwaveActive = false;

        // Распад арены
        public static bool DecayInitialized = false;
        /// <summary>
        /// True while the combined grid mesh is switched off and per-cube renderers are on;
        /// RestoreArenaAfterDecay reverses that only when this is set.
        /// </summary>
        public static bool StaticMeshHiddenForDecay = false;
        /// <summary>
        /// Summed enemy weight when decay tracking starts, at least 1, used as the denominator of
        /// decay progress.
        /// </summary>
        public static float TotalWavePower = 0f;
        public static float DecayScanTimer = 0f;
        /// <summary>
        /// All 256 grid cells sorted outward from the centre; the first CollapsedBlocksCount
        /// entries are the cells that have collapsed.
        /// </summary>
        public static readonly List<Vector2Int> DecayOrder = new List<Vector2Int>();
        public static int CollapsedBlocksCount = 0;
        /// <summary>
        /// Instance ids of cubes whose cell has collapsed.
        /// </summary>
        public static readonly HashSet<int> CollapsedCubeIds = new HashSet<int>();
        /// <summary>
        /// Grid coordinates used by the kill check in UpdateArenaDecay; a coordinate is added even
        /// if its cube is missing.
        /// </summary>
        public static readonly HashSet<Vector2Int> CollapsedCoords = new HashSet<Vector2Int>();
        /// <summary>
        /// Original Y of each collapsed cube, keyed by instance id and written only once per cube,
        /// so RestoreArenaAfterDecay can return it to that height.
        /// </summary>
        public static readonly Dictionary<int, float> SavedCubeHeights = new Dictionary<int, float>();
        /// <summary>
        /// Child objects switched off on collapsed cubes, kept so they can be switched back on.
        /// </summary>
        public static readonly List<GameObject> DisabledCubeTops = new List<GameObject>();
        /// <summary>
        /// Only the renderers that this code turned on, so restoring turns off exactly those and
        /// leaves others as found.
        /// </summary>
        public static readonly List<Renderer> EnabledCubeRenderers = new List<Renderer>();

        // Оружейное эмбарго
        public static int BlockedWeaponSlot = 0;
        /// <summary>
        /// BlockedWeaponSlot is 0 after a reset and 1 to 5 once the embargo is set up; the name is
        /// filled in for HUD text at the same time.
        /// </summary>
        public static string BlockedWeaponName = "";

        // Тяжелые враги
        private static readonly HashSet<EnemyType> HeavyEnemies = new HashSet<EnemyType>
        {
            (EnemyType)0,
            (EnemyType)4,
            (EnemyType)5,
            (EnemyType)2,
            (EnemyType)7,
            (EnemyType)33,
            (EnemyType)34,
            (EnemyType)26,
            (EnemyType)19,
            (EnemyType)18,
            (EnemyType)29,
            (EnemyType)38,
            (EnemyType)40
        };

        /// <summary>
        /// Linear search over the current wave's list, which holds one or two entries.
        /// </summary>
        public static bool HasModifier(WaveModifier mod)
        {
            return ActiveModifiers.Contains(mod);
        }

        /// <summary>
        /// Looks up the HeavyEnemies set above; TryPickPriorityTarget uses the answer to give heavy
        /// targets 30 seconds instead of 15.
        /// </summary>
        public static bool IsHeavyEnemy(EnemyType type)
        {
            return HeavyEnemies.Contains(type);
        }

        // ===========================================================
        // ВЕС ВРАГОВ ДЛЯ РАСПАДА АРЕНЫ
        // ===========================================================
        public static float GetEnemyPowerWeight(EnemyIdentifier eid)
        {
            // Gives each enemy a weight for arena-decay progress: a null enemy counts 1.0, listed
            // types use their group weight and unlisted types fall to the default 4.0. For
            // example, two enemies of type 6 and one of type 0 sum to 3 + 3 + 8 = 14.
            if (eid == null) return 1.0f;

            switch (eid.enemyType)
            {
                // Микрофигня (вес 1.5)
                case (EnemyType)1:
                case (EnemyType)3:
                case (EnemyType)13:
                    return 1.5f;

                // Мелкая шваль (вес 3.0)
                case (EnemyType)6:
                case (EnemyType)12:
                case (EnemyType)14:
                case (EnemyType)15:
                case (EnemyType)21:
                case (EnemyType)31:
                    return 3.0f;

                // Средние мобы (вес 5.0)
                case (EnemyType)4:
                case (EnemyType)9:
                case (EnemyType)20:
                case (EnemyType)39:
                    return 5.0f;

                // Жирные / Летающие (вес 8.0)
                case (EnemyType)0:
                case (EnemyType)5:
                case (EnemyType)7:
                case (EnemyType)26:
                case (EnemyType)33:
                case (EnemyType)34:
                case (EnemyType)38:
                case (EnemyType)41:
                    return 8.0f;

                // Боссы и Архонты (вес 15.0)
                case (EnemyType)2:
                case (EnemyType)18:
                case (EnemyType)19:
                case (EnemyType)29:
                    return 15.0f;

                default:
                    return 4.0f;
            }
        }

        // ===========================================================
        // СИСТЕМА КОЛОДЫ
        // ===========================================================
        private static void RefillDeck()
        {
            // Builds a full deck of values 1 through TotalModifiersCount, so value 0 is never
            // dealt, and discards any cards left from the previous shuffle.
            ModifierDeck.Clear();
            for (int i = 1; i <= TotalModifiersCount; i++)
            {
                ModifierDeck.Add((WaveModifier)i);
            }

            // Перемешиваем методом Кнута
            for (int i = 0; i < ModifierDeck.Count; i++)
            {
                WaveModifier temp = ModifierDeck[i];
                // Range with int arguments excludes the upper bound, so the swap partner comes
                // from positions i to Count - 1 and every order is equally likely.
                int randomIndex = UnityEngine.Random.Range(i, ModifierDeck.Count);
                ModifierDeck[i] = ModifierDeck[randomIndex];
                ModifierDeck[randomIndex] = temp;
            }
        }

        /// <summary>
        /// Symmetric check of the two pairs that may not share a wave: FloorIsLava with ArenaDecay,
        /// and GlassCannon with Bloodlust.
        /// </summary>
        private static bool AreModifiersIncompatible(WaveModifier a, WaveModifier b)
        {
            // Распад арены и Лава не сочетаются
            if ((a == WaveModifier.FloorIsLava && b == WaveModifier.ArenaDecay) ||
                (a == WaveModifier.ArenaDecay && b == WaveModifier.FloorIsLava))
            {
                return true;
            }
            // Хрустальная пушка и Жажда крови не сочетаются
            if ((a == WaveModifier.GlassCannon && b == WaveModifier.Bloodlust) ||
                (a == WaveModifier.Bloodlust && b == WaveModifier.GlassCannon))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deals the first card that is neither in the exclude set nor incompatible with any card
        /// in it. The deck is refilled first if it is empty. With one draw per wave the set is
        /// empty and the top card is dealt. In hard mode the second draw passes the first pick, so
        /// a deck holding FloorIsLava skips over ArenaDecay to the next fitting card.
        /// </summary>
        private static WaveModifier DrawNextFromDeck(HashSet<WaveModifier> exclude)
        {
            if (ModifierDeck.Count == 0)
            {
                RefillDeck();
            }

            // Пытаемся найти совместимый модификатор в текущей колоде
            for (int i = 0; i < ModifierDeck.Count; i++)
            {
                WaveModifier candidate = ModifierDeck[i];
                if (exclude.Contains(candidate)) continue;

                bool isCompatible = true;
                foreach (WaveModifier chosen in exclude)
                {
                    if (AreModifiersIncompatible(candidate, chosen))
                    {
                        isCompatible = false;
                        break;
                    }
                }

                if (isCompatible)
                {
                    ModifierDeck.RemoveAt(i);
                    return candidate;
                }
            }

            // Если совместимого в старой колоде нет, чистим колоду и берем заново
            RefillDeck();
            // Reached only when every card left in the current deck is excluded or clashes. The
            // leftovers are thrown away and a fresh shuffle is scanned with the same rules.
            for (int i = 0; i < ModifierDeck.Count; i++)
            {
                WaveModifier candidate = ModifierDeck[i];
                if (exclude.Contains(candidate)) continue;

                bool isCompatible = true;
                foreach (WaveModifier chosen in exclude)
                {
                    if (AreModifiersIncompatible(candidate, chosen))
                    {
                        isCompatible = false;
                        break;
                    }
                }

                if (isCompatible)
                {
                    ModifierDeck.RemoveAt(i);
                    return candidate;
                }
            }

            // Запасной случай
            WaveModifier res = ModifierDeck[0];
            // Last resort, taken when even a fresh deck has no fitting card: the top card is dealt
            // without any compatibility check.
            ModifierDeck.RemoveAt(0);
            return res;
        }

        // ===========================================================
        // ИГРОВОЙ HUD (ВЕРХНИЙ ПРАВЫЙ УГОЛ)
        // ===========================================================
        public static GameObject CornerHudCanvasObj = null;
        public static Text CornerHudText = null;
        public static string CurrentHudHeader = "";
        public static string CurrentHudDescription = "";
        public static bool CornerHudShouldBeVisible = false;
        public static float HudRefreshTimer = 0f;

        /// <summary>
        /// Hides and forgets the overlay. Object.Destroy takes effect at the end of the frame, so
        /// the references are nulled at once to make the next EnsureCornerHud build a new one.
        /// </summary>
        public static void DestroyCornerHud()
        {
            CornerHudShouldBeVisible = false;
            CurrentHudHeader = "";
            CurrentHudDescription = "";
            if (CornerHudCanvasObj != null)
            {
                UnityEngine.Object.Destroy(CornerHudCanvasObj);
                CornerHudCanvasObj = null;
            }
            CornerHudText = null;
        }

        /// <summary>
        /// Builds the overlay only when it is missing. A canvas that survived without its Text
        /// component is destroyed and built again, so the two references are always set together.
        /// </summary>
        public static void EnsureCornerHud()
        {
            if (CornerHudCanvasObj != null && CornerHudText != null) return;

            if (CornerHudCanvasObj != null)
            {
                UnityEngine.Object.Destroy(CornerHudCanvasObj);
                CornerHudCanvasObj = null;
                CornerHudText = null;
            }

            // Builds a screen-space overlay canvas holding a dark translucent panel, with a child
            // Text that carries a drop shadow.
            CornerHudCanvasObj = new GameObject("CyberGrindRouletteCornerHUD");
            Canvas canvas = CornerHudCanvasObj.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 100; // Высокий sortingOrder поверх всех панелей HUD и стен

            CanvasScaler scaler = CornerHudCanvasObj.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // Layout values are in 1920x1080 reference units and scale with the real screen size.
            scaler.referenceResolution = new Vector2(1920f, 1080f);

            GameObject panelObj = new GameObject("RoulettePanel");
            panelObj.transform.SetParent(CornerHudCanvasObj.transform, false);

            Image panelBg = panelObj.AddComponent<Image>();
            panelBg.color = new Color(0.05f, 0.05f, 0.08f, 0.68f);

            RectTransform panelRt = panelObj.GetComponent<RectTransform>();
            panelRt.anchorMin = new Vector2(1f, 1f);
            panelRt.anchorMax = new Vector2(1f, 1f);
            panelRt.pivot = new Vector2(1f, 1f); // Жесткая граница правого верхнего угла
            // The panel is 560 by 130 reference units and sits 24 units in from the right and top
            // edges.
            panelRt.anchoredPosition = new Vector2(-24f, -24f);
            panelRt.sizeDelta = new Vector2(560f, 130f);

            GameObject txtObj = new GameObject("RouletteText");
            txtObj.transform.SetParent(panelObj.transform, false);

            CornerHudText = txtObj.AddComponent<Text>();
            // Text keeps Unity's default font if the built-in Arial cannot be loaded.
            Font defaultFont = Resources.GetBuiltinResource<Font>("Arial.ttf");
            if (defaultFont != null)
            {
                CornerHudText.font = defaultFont;
            }

            CornerHudText.fontSize = 19;
            CornerHudText.fontStyle = FontStyle.Bold;
            CornerHudText.alignment = TextAnchor.UpperRight; // Выравнивание по правому краю угла
            CornerHudText.color = new Color(1f, 0.88f, 0.25f, 1f); // Тёплый жёлтый signature color
            CornerHudText.supportRichText = true;

            // Легкая тень для идеальной читаемости на любом фоне
            Shadow shadow = txtObj.AddComponent<Shadow>();
            shadow.effectColor = new Color(0f, 0f, 0f, 0.95f);
            shadow.effectDistance = new Vector2(2f, -2f);

            RectTransform txtRt = txtObj.GetComponent<RectTransform>();
            txtRt.anchorMin = Vector2.zero;
            txtRt.anchorMax = Vector2.one;
            txtRt.offsetMin = new Vector2(14f, 8f);
            // The text fills the panel, inset 14 units left and right and 8 units top and bottom.
            txtRt.offsetMax = new Vector2(-14f, -8f);
        }

        /// <summary>
        /// Stores the header and description even when hiding, so a later SyncCornerHudVisibility
        /// can show them again. Hiding only deactivates the canvas and keeps it for reuse; showing
        /// builds the canvas if needed and then redraws the text.
        /// </summary>
        public static void SetCornerHud(string header, string desc, bool visible)
        {
            CurrentHudHeader = header;
            CurrentHudDescription = desc;
            CornerHudShouldBeVisible = visible;

            if (!visible)
            {
                if (CornerHudCanvasObj != null)
                {
                    CornerHudCanvasObj.SetActive(false);
                }
            }
            else
            {
                EnsureCornerHud();
                if (CornerHudCanvasObj != null)
                {
                    CornerHudCanvasObj.SetActive(true);
                }
                UpdateCornerHudText();
            }
        }

        // Фоновый страж видимости.
        // Гарантирует, что HUD появится на экране, как только грид становится активен,
        // и исчезнет, когда игрок умер или выходит в меню.
        public static void SyncCornerHudVisibility(EndlessGrid grid)
        {
            // The overlay shows only when all of these hold: the grid exists and is active in the
            // hierarchy, the player exists and is alive, at least one wave has started in this
            // run, and SetCornerHud last asked for it to be visible.
            NewMovement mov = NewMovement.Instance;
            bool shouldShow = grid != null &&
                              grid.gameObject.activeInHierarchy &&
                              mov != null &&
                              !mov.dead &&
                              WavesPlayedInRun > 0 &&
                              CornerHudShouldBeVisible;

            if (!shouldShow)
            {
                if (CornerHudCanvasObj != null && CornerHudCanvasObj.activeSelf)
                {
                    CornerHudCanvasObj.SetActive(false);
                }
            }
            else
            {
                // Rebuilds the canvas if it was destroyed, for example along with a scene.
                if (CornerHudCanvasObj == null || CornerHudText == null)
                {
                    EnsureCornerHud();
                }
                // Text is redrawn only when this method re-activates the canvas; while the canvas
                // stays visible, this method leaves the text as it is.
                if (CornerHudCanvasObj != null && !CornerHudCanvasObj.activeSelf)
                {
                    CornerHudCanvasObj.SetActive(true);
                    UpdateCornerHudText();
                }
            }
        }

        /// <summary>
        /// Draws the stored header and a smaller grey description, plus a third line for the
        /// priority target when that modifier is active. The third line shows one of four states:
        /// searching, countdown, time out or destroyed.
        /// </summary>
        public static void UpdateCornerHudText()
        {
            if (!CornerHudShouldBeVisible || CornerHudText == null || CornerHudCanvasObj == null) return;

            string timerText = "";
            // A null PriorityEnemy, whether no target was picked or a reset cleared it, falls
            // through to the destroyed text, just like a dead target.
            if (HasModifier(WaveModifier.PriorityTarget))
            {
                if (WaitingForPriorityTarget)
                {
                    timerText = "\n<color=#FF4444>ПОИСК ЦЕЛИ...</color>";
                }
                else if (PriorityEnemy != null && !PriorityEnemy.dead)
                {
                    // Rounded up, so 14.2 seconds left shows as 15 and only a timer at or below 0
                    // shows the time-out text.
                    int secs = Mathf.CeilToInt(Mathf.Max(0f, PriorityTimer));
                    string typeName = PriorityEnemy.enemyType.ToString().ToUpper();

                    if (secs > 0)
                        timerText = $"\n<color=#FF4444>ЦЕЛЬ [{typeName}]: {secs} СЕК</color>";
                    else
                        timerText = $"\n<color=#FF2222>ВРЕМЯ ВЫШЛО! ИДЁТ ЖЁСТКИЙ УРОН</color>";
                }
                else
                {
                    timerText = "\n<color=#55FF55>ЦЕЛЬ УНИЧТОЖЕНА</color>";
                }
            }

            CornerHudText.text = $"{CurrentHudHeader}\n<size=15><color=#E0E0E0>{CurrentHudDescription}</color></size>{timerText}";
        }

        /// <summary>
        /// Switches the arena from its single combined mesh to per-cube rendering so that cubes can
        /// be hidden one by one. The flag makes every call after the first do nothing until
        /// RestoreArenaAfterDecay clears it.
        /// </summary>
        public static void SwitchGridToIndividualRenderers(EndlessGrid grid)
        {
            if (StaticMeshHiddenForDecay || grid == null) return;

            StaticMeshHiddenForDecay = true;
            // The flag is set before any work, so a second call made partway through this one
            // cannot repeat it.
            EnabledCubeRenderers.Clear();

            // Отключаем статический комбайн-меш сетки
            GameObject staticObj = Traverse.Create(grid).Field("combinedGridStaticObject").GetValue<GameObject>();
            // The combined mesh is read from a non-public field of the grid through Harmony's
            // Traverse; the lookup gives null when there is nothing to read, and the mesh is then
            // left as is.
            if (staticObj != null)
            {
                staticObj.SetActive(false);
            }

            // Включаем рендереры отдельных кубов
            if (grid.cubes != null)
            {
                // The grid is walked as 16 by 16; null columns and null cubes are skipped.
                for (int x = 0; x < 16; x++)
                {
                    if (grid.cubes[x] == null) continue;
                    for (int z = 0; z < 16; z++)
                    {
                        EndlessCube cube = grid.cubes[x][z];
                        if (cube != null)
                        {
                            MeshRenderer mr = cube.GetComponent<MeshRenderer>();
                            // Only renderers that were off are switched on and recorded, so
                            // restoring does not switch off renderers that were on from the start.
                            if (mr != null && !mr.enabled)
                            {
                                mr.enabled = true;
                                EnabledCubeRenderers.Add(mr);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Undoes the decay's world changes in order: child objects back on, cube heights back,
        /// then per-cube renderers off and the combined mesh on. It can be called when no decay
        /// ran, since every list is empty and the flag is false then.
        /// </summary>
        public static void RestoreArenaAfterDecay()
        {
            // Восстанавливаем верхние слои клеток (обводку)
            for (int i = 0; i < DisabledCubeTops.Count; i++)
            {
                if (DisabledCubeTops[i] != null)
                {
                    DisabledCubeTops[i].SetActive(true);
                }
            }
            DisabledCubeTops.Clear();

            EndlessGrid grid = EndlessGrid.Instance;
            // Heights are matched by cube instance id, so only cubes recorded during collapse
            // move; the others keep their position.
            if (grid != null && grid.cubes != null && SavedCubeHeights.Count > 0)
            {
                for (int x = 0; x < 16; x++)
                {
                    if (grid.cubes[x] == null) continue;
                    for (int z = 0; z < 16; z++)
                    {
                        EndlessCube cube = grid.cubes[x][z];
                        if (cube != null)
                        {
                            int id = cube.GetInstanceID();
                            if (SavedCubeHeights.TryGetValue(id, out float originalY))
                            {
                                Vector3 pos = cube.transform.position;
                                cube.transform.position = new Vector3(pos.x, originalY, pos.z);
                            }
                        }
                    }
                }
            }
            // Cleared even when no grid was found, so stale ids cannot carry into a later wave.
            SavedCubeHeights.Clear();

            // Восстанавливаем оригинальный статический меш, отключая индивидуальные рендереры
            if (StaticMeshHiddenForDecay)
            {
                // Renderers are switched off before the combined mesh comes back, so the cubes are
                // not drawn twice.
                for (int i = 0; i < EnabledCubeRenderers.Count; i++)
                {
                    if (EnabledCubeRenderers[i] != null)
                    {
                        EnabledCubeRenderers[i].enabled = false;
                    }
                }
                EnabledCubeRenderers.Clear();

                if (grid != null)
                {
                    // Same Traverse lookup of the non-public field as in
                    // SwitchGridToIndividualRenderers.
                    GameObject staticObj = Traverse.Create(grid).Field("combinedGridStaticObject").GetValue<GameObject>();
                    if (staticObj != null)
                    {
                        staticObj.SetActive(true);
                    }
                }
                StaticMeshHiddenForDecay = false;
            }
        }

        // ===========================================================
        // СБРОС И ОЧИСТКА МИРА
        // ===========================================================
        public static void ResetAll(bool resetRunProgress = false)
        {
            // ГАРАНТИРОВАННЫЙ ВОЗВРАТ ГРАВИТАЦИИ — Жесткая защита от вечного 3D-плавания
            if (PlayerInZeroG)
            {
                // Gravity is written only when zero gravity was applied, so a reset in any other
                // wave leaves Physics.gravity untouched.
                Physics.gravity = VanillaGravity;
            }
            PlayerInZeroG = false;
            // Per-wave state for every modifier is cleared here, whichever modifiers were active.
            ProcessedEnemyIds.Clear();
            FloatingRigidbodies.Clear();
            LavaHitCooldown = 0f;

            // The beacon is a child of the target enemy, so it is destroyed on its own here in
            // case the enemy outlives the wave.
            if (PriorityBeacon != null)
            {
                UnityEngine.Object.Destroy(PriorityBeacon);
                PriorityBeacon = null;
            }
            WaitingForPriorityTarget = false;
            PriorityEnemy = null;
            PriorityTimer = 0f;

            HardDamageTickTimer = 0f;
            BloodDrainTimer = 0f;

            RocketBounces.Clear();
            RocketBounceCooldowns.Clear();

            if (ActiveBlackHole != null)
            {
                UnityEngine.Object.Destroy(ActiveBlackHole);
                ActiveBlackHole = null;
            }

            ShockwaveCooldown = 0f;
            IsShockwaveActive = false;

            // Runs before the decay fields below are cleared, because it needs SavedCubeHeights,
            // DisabledCubeTops, EnabledCubeRenderers and StaticMeshHiddenForDecay to undo the
            // changes.
            RestoreArenaAfterDecay();
            DecayInitialized = false;
            TotalWavePower = 0f;
            DecayScanTimer = 0f;
            DecayOrder.Clear();
            CollapsedBlocksCount = 0;
            CollapsedCubeIds.Clear();
            CollapsedCoords.Clear();

            BlockedWeaponSlot = 0;
            BlockedWeaponName = "";

            // Emptied on every reset, so each wave starts with no active modifiers until
            // OnWaveStarted deals new ones.
            ActiveModifiers.Clear();

            // Run progress survives a normal per-wave reset; only a full reset clears the wave
            // count, hard mode, the played set and the deck, so the next run starts from a fresh
            // shuffle.
            if (resetRunProgress)
            {
                WavesPlayedInRun = 0;
                HardModeActive = false;
                PlayedModifiersInRun.Clear();
                ModifierDeck.Clear();
            }

            // Hides the overlay and blanks its stored text; OnWaveStarted sets it again right
            // after its own reset.
            SetCornerHud("", "", visible: false);
        }

        /// <summary>
        /// Picks one random weapon slot, numbered 1 to 5, that holds at least one weapon, and
        /// records its display name. If the player is holding that slot, it switches to the lowest
        /// other non-empty slot.
        /// </summary>
        private static void SetupWeaponEmbargo()
        {
            GunControl gun = GunControl.Instance;
            List<int> validSlots = new List<int>();

            if (gun != null && gun.slots != null)
            {
                for (int i = 1; i <= 5; i++)
                {
                    // Slot number i maps to list index i - 1; a slot counts as valid only if its
                    // entry exists and is not empty.
                    if (gun.slots.Count >= i && gun.slots[i - 1] != null && gun.slots[i - 1].Count > 0)
                    {
                        validSlots.Add(i);
                    }
                }
            }

            if (validSlots.Count == 0)
            {
                // With no usable slot found, any of 1 to 5 is picked, because the int Range
                // excludes 6.
                validSlots.Add(UnityEngine.Random.Range(1, 6));
            }

            // One random choice among the valid slots; for example, with slots 1, 3 and 5 filled,
            // each has a one in three chance.
            BlockedWeaponSlot = validSlots[UnityEngine.Random.Range(0, validSlots.Count)];

            switch (BlockedWeaponSlot)
            {
                case 1: BlockedWeaponName = "РЕВОЛЬВЕР"; break;
                case 2: BlockedWeaponName = "ДРОБОВИК"; break;
                case 3: BlockedWeaponName = "ГВОЗДЕМЁТ"; break;
                case 4: BlockedWeaponName = "РЕЛЬСОТРОН"; break;
                case 5: BlockedWeaponName = "РАКЕТНИЦА"; break;
                default: BlockedWeaponName = "СЛОТ " + BlockedWeaponSlot; break;
            }

            // The switch loop stops at the first other non-empty slot; if none exists, the blocked
            // weapon stays in hand.
            if (gun != null && gun.currentSlotIndex == BlockedWeaponSlot)
            {
                for (int i = 1; i <= 5; i++)
                {
                    if (i != BlockedWeaponSlot && gun.slots.Count >= i && gun.slots[i - 1].Count > 0)
                    {
                        gun.SwitchWeapon(i, null, false, false, false);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Besides filling in the HUD title and description, this applies the modifier's
        /// start-of-wave effect. It sets zero gravity, flags a target search, spawns the black
        /// hole, orders the decay or blocks a weapon. Any modifier not listed leaves both strings
        /// empty.
        /// </summary>
        private static void GetModifierInfo(WaveModifier mod, EndlessGrid grid, out string title, out string desc)
        {
            title = "";
            desc = "";

            switch (mod)
            {
                case WaveModifier.ZeroGravity:
                    // Gravity is zeroed globally and the flag lets ResetAll put VanillaGravity
                    // back.
                    Physics.gravity = Vector3.zero;
                    PlayerInZeroG = true;
                    // Lifts the player with an upward speed of at least 14 and leaves a faster
                    // upward speed as it is; an upward speed of 3 becomes 14.
                    if (NewMovement.Instance != null && NewMovement.Instance.rb != null)
                    {
                        Vector3 v = NewMovement.Instance.rb.velocity;
                        NewMovement.Instance.rb.velocity = new Vector3(v.x, Mathf.Max(v.y, 14f), v.z);
                    }
                    title = "АБСОЛЮТНАЯ НЕВЕСОМОСТЬ";
                    desc = "3D-ПОЛЁТ • CTRL ОТКЛЮЧЁН • МЕЛКИЕ ВРАГИ ЛЕТАЮТ • КРЮК В ЦЕНТР";
                    break;

                case WaveModifier.FloorIsLava:
                    title = "ПОЛ — ЭТО ЛАВА";
                    desc = "ЛЮБОЕ КАСАНИЕ ПОЛА = 10 HP УРОНА И ПОДБРОС";
                    break;

                case WaveModifier.PriorityTarget:
                    // Only flags the search here; the target itself is chosen later by
                    // TryPickPriorityTarget, once a live enemy exists.
                    WaitingForPriorityTarget = true;
                    title = "ПРИОРИТЕТНАЯ ЦЕЛЬ";
                    desc = "УБЕЙ ПОМЕЧЕННОГО ВРАГА ДО КОНЦА ТАЙМЕРА";
                    break;

                case WaveModifier.AirSuperiority:
                    title = "ВОЗДУШНОЕ ПРЕВОСХОДСТВО";
                    desc = "+35% УРОНА В ВОЗДУХЕ • -20% УРОНА НА ЗЕМЛЕ";
                    break;

                case WaveModifier.Bloodlust:
                    title = "ЖАЖДА КРОВИ";
                    desc = "НЕТ СЕРОГО УРОНА И x1.5 ЛЕЧЕНИЕ • -6 HP В СЕКУНДУ";
                    break;

                case WaveModifier.SniperDuel:
                    title = "СНАЙПЕРСКАЯ ДУЭЛЬ";
                    desc = "ДАЛЬНИЙ БОЙ (>20м): УРОН x2 • БЛИЖНИЙ (<12м): УРОН x0.5";
                    break;

                case WaveModifier.RicochetArena:
                    title = "РИКОШЕТНАЯ АРЕНА";
                    desc = "РАКЕТЫ И СНАРЯДЫ ОТСКАКИВАЮТ ОТ СТЕН И ПОЛА";
                    break;

                case WaveModifier.ParryHunt:
                    title = "ОХОТА ЗА ПАРИРОВАНИЕМ";
                    desc = "-40% УРОН ПУШЕК • ПАРИРОВАНИЕ СОЗДАЁТ УДАРНУЮ ВОЛНУ";
                    break;

                case WaveModifier.BlackHole:
                    SpawnArenaBlackHole(grid);
                    title = "СИНГУЛЯРНОСТЬ";
                    desc = "УСКОРЕННАЯ В 2 РАЗА ЧЁРНАЯ ДЫРА ПРЕСЛЕДУЕТ V1";
                    break;

                case WaveModifier.GlassCannon:
                    title = "ХРУСТАЛЬНАЯ ПУШКА";
                    desc = "УРОН x2 ДЛЯ ВСЕХ • ЖЁСТКИЙ УРОН ОТКЛЮЧЁН";
                    break;

                case WaveModifier.ArenaDecay:
                    InitArenaDecay();
                    title = "РАСПАД АРЕНЫ";
                    desc = "КРАСНАЯ СЕТКА РАСШИРЯЕТСЯ ОТ ЦЕНТРА И МГНОВЕННО УБИВАЕТ V1";
                    break;

                case WaveModifier.WeaponEmbargo:
                    // Runs before the description is built, because the text uses
                    // BlockedWeaponName, which this call sets.
                    SetupWeaponEmbargo();
                    title = "ОРУЖЕЙНОЕ ЭМБАРГО";
                    desc = $"ОТКЛЮЧЕНО: {BlockedWeaponName} • УРОН ОСТАЛЬНЫХ ПУШЕК +25%";
                    break;
            }
        }

        public static void OnWaveStarted(EndlessGrid grid)
        {
            // Clears the previous wave's modifiers and world changes but keeps run progress.
            ResetAll(resetRunProgress: false);

            // The counter goes up before the check below, so the first wave of a run reads as 1.
            WavesPlayedInRun++;

            // Первая волна — обычная без каких-либо модификаторов. Модификаторы начинаются со второй.
            if (WavesPlayedInRun == 1)
            {
                // The first wave of a run gets no modifiers, only the overlay and a HUD message,
                // and returns before any card is drawn.
                string headerText = $"ВОЛНА {grid.currentWave}: ОБЫЧНАЯ";
                string descText = "РУЛЕТКА УСЛОЖНЕНИЙ СТАРТУЕТ СО СЛЕДУЮЩЕЙ ВОЛНЫ";
                SetCornerHud(headerText, descText, true);

                if (HudMessageReceiver.Instance != null)
                {
                    HudMessageReceiver.Instance.SendHudMessage($"{headerText} ({descText})", "", "", 0, true, false, true);
                }
                return;
            }

            // Проверяем, должен ли сложный режим активироваться
            if (HardModeActive || PlayedModifiersInRun.Count >= TotalModifiersCount)
            {
                // Hard mode turns on when the check runs with all 12 modifiers already played.
                // With one draw per wave, waves 2 to 13 deal all twelve, so wave 14 is the first
                // to get two modifiers.
                if (!HardModeActive)
                {
                    // Момент активации Сложного режима!
                    HardModeActive = true;
                }
            }

            // One modifier per wave normally, two in hard mode.
            int count = HardModeActive ? 2 : 1;

            HashSet<WaveModifier> chosen = new HashSet<WaveModifier>();
            List<string> titles = new List<string>();
            List<string> descs = new List<string>();

            for (int i = 0; i < count; i++)
            {
                // Earlier picks this wave are passed as the exclude set, so the second card
                // differs from the first and is not an incompatible partner.
                WaveModifier mod = DrawNextFromDeck(chosen);
                chosen.Add(mod);

                ActiveModifiers.Add(mod);
                PlayedModifiersInRun.Add(mod);

                string t, d;
                // Setup effects run in draw order, right after each card is dealt.
                GetModifierInfo(mod, grid, out t, out d);
                titles.Add(t);
                descs.Add(d);
            }

            // The overlay gets a coloured rich-text prefix. The HUD message below uses a plain
            // prefix and puts all descriptions on one line, separated by vertical bars.
            string prefix = HardModeActive ? "<color=#FF5555>[УСЛОЖНЁННЫЙ РЕЖИМ]</color> " : "";
            string combinedTitle = string.Join(" + ", titles);
            string combinedDesc = string.Join("\n", descs);

            string hudHeader = $"{prefix}ВОЛНА {grid.currentWave}: {combinedTitle}";
            SetCornerHud(hudHeader, combinedDesc, true);

            if (HudMessageReceiver.Instance != null)
            {
                string rawPrefix = HardModeActive ? "[УСЛОЖНЁННЫЙ РЕЖИМ] " : "";
                HudMessageReceiver.Instance.SendHudMessage($"{rawPrefix}ВОЛНА {grid.currentWave}: {combinedTitle}\n{string.Join(" | ", descs)}", "", "", 0, true, false, true);
            }
        }

        // ===========================================================
        // РАСПАД АРЕНЫ
        // ===========================================================
        private static void InitArenaDecay()
        {
            // Starts decay tracking from scratch: nothing collapsed and no power measured yet.
            DecayInitialized = false;
            StaticMeshHiddenForDecay = false;
            TotalWavePower = 0f;
            DecayScanTimer = 0f;
            CollapsedBlocksCount = 0;
            CollapsedCubeIds.Clear();
            CollapsedCoords.Clear();
            SavedCubeHeights.Clear();
            DecayOrder.Clear();
            // Lists all 256 cells before they are sorted.
            for (int x = 0; x < 16; x++)
            {
                for (int z = 0; z < 16; z++)
                {
                    DecayOrder.Add(new Vector2Int(x, z));
                }
            }
            // Orders cells by distance from the grid centre (7.5, 7.5) so the collapse spreads
            // outward. A jitter of up to ±0.45, drawn once per cell so that the sort's comparisons
            // stay consistent, keeps cells at about the same distance from falling in a fixed
            // pattern.
            Dictionary<Vector2Int, float> sortKeys = new Dictionary<Vector2Int, float>();
            foreach (Vector2Int c in DecayOrder)
            {
                // Without jitter, cell (7,7) scores about 0.71 and corner (0,0) about 10.61. Two
                // cells whose base distances differ by more than 0.9 always keep their order.
                sortKeys[c] = Vector2.Distance(new Vector2(c.x, c.y), new Vector2(7.5f, 7.5f)) + UnityEngine.Random.Range(-0.45f, 0.45f);
            }
            // Each cell's key is drawn once before sorting, so every comparison of the same pair
            // gives the same answer.
            DecayOrder.Sort((a, b) => sortKeys[a].CompareTo(sortKeys[b]));
        }

        public static void UpdateArenaDecay(EndlessGrid grid, NewMovement player)
        {
            // Decay needs the grid's cube array; without it nothing happens, not even the kill
            // check.
            if (grid == null || grid.cubes == null) return;

            // СКАНИРОВАНИЕ ВРАГОВ КАЖДЫЕ 0.35 СЕКУНДЫ
            DecayScanTimer -= Time.deltaTime;
            // The enemy scan runs at most once per 0.35 seconds; the kill check further down runs
            // on every call.
            if (DecayScanTimer <= 0f)
            {
                DecayScanTimer = 0.35f;

                // Scans the whole scene for enemies, which is why the scan is throttled.
                EnemyIdentifier[] enemies = UnityEngine.Object.FindObjectsOfType<EnemyIdentifier>();
                if (enemies != null)
                {
                    // Total power is measured at the first scan that finds living enemies, and
                    // collapse only starts after that.
                    if (!DecayInitialized)
                    {
                        // Measurement waits while the grid's enemy count is 0, and is also skipped
                        // at 900 or above.
                        if (grid.enemyAmount > 0 && grid.enemyAmount < 900)
                        {
                            float fullPower = 0f;
                            int countedAlive = 0;
                            foreach (EnemyIdentifier eid in enemies)
                            {
                                // Dead enemies and enemies of type 21 add no weight, both here and
                                // in the progress scan.
                                if (eid != null && !eid.dead && eid.enemyType != (EnemyType)21)
                                {
                                    fullPower += GetEnemyPowerWeight(eid);
                                    countedAlive++;
                                }
                            }

                            if (countedAlive > 0)
                            {
                                // The floor of 1 keeps the division in the progress formula from
                                // ever using zero.
                                TotalWavePower = Mathf.Max(fullPower, 1f);
                                DecayInitialized = true;
                            }
                        }
                    }
                    else
                    {
                        float currentPower = 0f;
                        foreach (EnemyIdentifier eid in enemies)
                        {
                            if (eid != null && !eid.dead && eid.enemyType != (EnemyType)21)
                            {
                                currentPower += GetEnemyPowerWeight(eid);
                            }
                        }

                        // Progress is the share of the starting power that has been killed; more
                        // power than at the start clamps it to 0.
                        float progress = Mathf.Clamp01(1f - (currentPower / TotalWavePower));
                        // At most floor(256 * 0.9) = 230 cells ever collapse, so the last 26 cells
                        // in DecayOrder stay standing.
                        int totalBlocks = Mathf.FloorToInt(16 * 16 * 0.9f);
                        int targetCount = Mathf.FloorToInt(totalBlocks * progress);

                        // Collapse only moves forward: if progress drops because enemies arrive,
                        // collapsed cells stay collapsed. For example, a total of 40 with 10 left
                        // gives progress 0.75 and a target of floor(172.5) = 172 cells.
                        if (targetCount > CollapsedBlocksCount)
                        {
                            // Свитч на индивидуальные клетки, как только сетка битая
                            SwitchGridToIndividualRenderers(grid);

                            // Collapses cells in DecayOrder until the target is reached; cells run
                            // from the centre outward.
                            while (CollapsedBlocksCount < targetCount && CollapsedBlocksCount < DecayOrder.Count)
                            {
                                Vector2Int coord = DecayOrder[CollapsedBlocksCount];
                                CollapsedBlocksCount++;
                                // The coordinate is marked even if its cube is missing, so the
                                // kill check still applies there.
                                CollapsedCoords.Add(coord);

                                // The inner index is coord.y, because the second grid axis is
                                // stored in the Vector2Int's y.
                                if (grid.cubes[coord.x] != null && grid.cubes[coord.x][coord.y] != null)
                                {
                                    EndlessCube cube = grid.cubes[coord.x][coord.y];
                                    int id = cube.GetInstanceID();
                                    CollapsedCubeIds.Add(id);

                                    // Сохраняем оригинальную высоту каждого куба для обратного подъема
                                    if (!SavedCubeHeights.ContainsKey(id))
                                    {
                                        // Only the first height seen is kept, so the height
                                        // restored is the one from before the cube collapsed.
                                        SavedCubeHeights[id] = cube.transform.position.y;
                                    }

                                    // ОТКЛЮЧАЕМ ДЕТЕЙ (обводку) у падающего куба
                                    for (int childIdx = 0; childIdx < cube.transform.childCount; childIdx++)
                                    {
                                        // Only children that were active are switched off and
                                        // recorded, so restoring does not turn on children that
                                        // were already hidden.
                                        GameObject childObj = cube.transform.GetChild(childIdx).gameObject;
                                        if (childObj != null && childObj.activeSelf)
                                        {
                                            childObj.SetActive(false);
                                            DisabledCubeTops.Add(childObj);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // УБИЙСТВО ПО X И Z, ЕСЛИ ИГРОК НА УРОВНЕ СЕТКИ
            if (player != null && !player.dead && CollapsedCoords.Count > 0)
            {
                // The kill check applies only once some cell has collapsed and only to a living
                // player.
                float gridY = grid.transform.position.y;
                Vector3 pPos = player.transform.position;
                // The player counts as at grid level from 4 units below the grid's Y to 2.6 units
                // above it; above that band, as in flight, no kill happens.
                if (pPos.y <= gridY + 2.6f && pPos.y >= gridY - 4.0f)
                {
                    // Cell size is the x distance between cubes [0][0] and [1][0], with 5 as the
                    // default when those cubes are missing or the gap is 0.1 or less.
                    float cubeScale = 5f;
                    if (grid.cubes[0] != null && grid.cubes[0][0] != null && grid.cubes[1] != null && grid.cubes[1][0] != null)
                    {
                        float spacing = Mathf.Abs(grid.cubes[1][0].transform.position.x - grid.cubes[0][0].transform.position.x);
                        if (spacing > 0.1f) cubeScale = spacing;
                    }

                    Vector3 origin = grid.transform.position;
                    // Cell indices are measured from cube [0][0], or from the grid's own position
                    // if that cube is missing.
                    if (grid.cubes[0] != null && grid.cubes[0][0] != null)
                    {
                        origin = grid.cubes[0][0].transform.position;
                    }

                    // Rounds to the nearest cell centre. With origin 0 and size 5, x = 12 gives
                    // 2.4, so column 2, and x = 13 gives 2.6, so column 3.
                    int playerCubeX = Mathf.RoundToInt((pPos.x - origin.x) / cubeScale);
                    int playerCubeZ = Mathf.RoundToInt((pPos.z - origin.z) / cubeScale);

                    // A player outside the 16 by 16 area is never killed by this check.
                    if (playerCubeX >= 0 && playerCubeX < 16 && playerCubeZ >= 0 && playerCubeZ < 16)
                    {
                        if (CollapsedCoords.Contains(new Vector2Int(playerCubeX, playerCubeZ)))
                        {
                            // Deals a huge damage amount so that standing over a collapsed cell
                            // kills the player.
                            player.GetHurt(999999, false, 1f, false, false, 0f, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clones a loaded BlackHoleProjectile at a fixed offset from the grid, doubles its speed
        /// and activates it. Nothing spawns if none can be found.
        /// </summary>
        private static void SpawnArenaBlackHole(EndlessGrid grid)
        {
            if (CachedBlackHolePrefab == null)
            {
                // Resources.FindObjectsOfTypeAll also returns inactive and non-scene objects; the
                // first non-null one is cached and used as the template.
                BlackHoleProjectile[] holes = Resources.FindObjectsOfTypeAll<BlackHoleProjectile>();
                foreach (var h in holes)
                {
                    if (h != null && h.gameObject != null) { CachedBlackHolePrefab = h.gameObject; break; }
                }
            }

            if (CachedBlackHolePrefab != null && grid != null)
            {
                // The clone is stored in ActiveBlackHole so that ResetAll can destroy it.
                Vector3 spawnPos = grid.transform.position + new Vector3(37.5f, 22f, 37.5f);
                ActiveBlackHole = UnityEngine.Object.Instantiate(CachedBlackHolePrefab, spawnPos, Quaternion.identity);
                BlackHoleProjectile bh = ActiveBlackHole.GetComponent<BlackHoleProjectile>();
                if (bh != null)
                {
                    bh.speed *= 2f; // УСКОРЕНИЕ ХОМИНГА В 2 РАЗА
                    // Activate is called after the speed change, so the clone starts with the
                    // doubled speed.
                    bh.Activate();
                }
            }
        }

        /// <summary>
        /// Picks one random living enemy as the wave's target once any exists, starts its timer,
        /// tints it red, puts a marker above it and redraws the overlay.
        /// </summary>
        public static void TryPickPriorityTarget(EndlessGrid grid)
        {
            // Does nothing unless a search is pending, so once a target is picked, later calls
            // return at once.
            if (!WaitingForPriorityTarget || grid == null) return;

            EnemyIdentifier[] enemies = UnityEngine.Object.FindObjectsOfType<EnemyIdentifier>();
            List<EnemyIdentifier> candidates = new List<EnemyIdentifier>();
            if (enemies != null)
            {
                foreach (var eid in enemies)
                {
                    if (eid != null && !eid.dead && eid.gameObject.activeInHierarchy && eid.enemyType != (EnemyType)21)
                    {
                        candidates.Add(eid);
                    }
                }
            }

            // With no candidate the search flag stays set, so a later call can try again.
            if (candidates.Count == 0)
            {
                return; // Ждем врага
            }

            // The flag is cleared only after a candidate exists, so the search cannot end without
            // a target.
            WaitingForPriorityTarget = false;
            PriorityEnemy = candidates[UnityEngine.Random.Range(0, candidates.Count)];
            // Heavy types from HeavyEnemies get 30 seconds and all others 15.
            PriorityTimer = IsHeavyEnemy(PriorityEnemy.enemyType) ? 30f : 15f;

            // ПЕРЕКРАШИВАЕМ ЦЕЛЬ В КРАСНЫЙ
            Shader colorShader = Shader.Find("Unlit/Color");
            // Tinting is skipped entirely when Shader.Find returns null for "Unlit/Color"; the
            // shader itself is not assigned to any renderer.
            Renderer[] renderers = PriorityEnemy.GetComponentsInChildren<Renderer>();
            if (renderers != null && colorShader != null)
            {
                foreach (var r in renderers)
                {
                    // Reading Renderer.material gives each renderer its own material instance, so
                    // the red tint touches only this enemy.
                    if (r != null && r.material != null)
                    {
                        r.material.color = new Color(1f, 0.2f, 0.2f, 1f);
                        if (r.material.HasProperty("_EmissiveColor")) r.material.SetColor("_EmissiveColor", Color.red);
                    }
                }
            }

            // СОЗДАЕМ ГОЛОГРАФИЧЕСКИЙ МАРКЕР
            PriorityBeacon = new GameObject("PriorityTargetHoloMarker");
            // As a child of the target, the marker follows it and is destroyed along with it.
            PriorityBeacon.transform.SetParent(PriorityEnemy.transform);
            // The offset is in the enemy's local space, so it scales and rotates with the enemy.
            PriorityBeacon.transform.localPosition = Vector3.up * 5.5f;

            // The marker's look is built by HoloMarkerAnimator.BuildVisuals right after the
            // component is added.
            HoloMarkerAnimator marker = PriorityBeacon.AddComponent<HoloMarkerAnimator>();
            if (marker != null)
            {
                marker.BuildVisuals();
            }

            // Redraws the overlay at once so it switches from the search text to the countdown.
            UpdateCornerHudText();
        }
    }
}
