using System.Collections.Generic;
using CyberGrindRoulette;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The host's part and no more: BepInEx loading the plug-in, and the game building its arena.
/// </summary>
public static class Host
{
    public const float FrameTime = 0.1f;

    // Small kinds and two heavy ones (0 and 4), by the game's numbers.
    private static readonly int[] EnemyKinds = { 1, 6, 12, 9, 0, 4 };

    /// <summary>As BepInEx: the plug-in goes on an object that scene loads keep.</summary>
    public static Plugin LoadPlugin()
    {
        var manager = new GameObject("BepInEx_Manager");
        Object.DontDestroyOnLoad(manager);
        return manager.AddComponent<Plugin>();
    }

    /// <summary>As the game: loads the arena scene with its 16x16 grid, V1, the guns, the HUD and the black-hole prefab.</summary>
    public static EndlessGrid LoadArena()
    {
        SceneManager.LoadScene("Endless");
        EndlessGrid grid = new GameObject("EndlessGrid").AddComponent<EndlessGrid>();
        grid.cubes = new EndlessCube[16][];
        for (int x = 0; x < 16; x++)
        {
            grid.cubes[x] = new EndlessCube[16];
            for (int z = 0; z < 16; z++)
            {
                var cube = new GameObject($"Cube {x},{z}");
                cube.transform.SetParent(grid.transform, false);
                cube.transform.localPosition = new Vector3(x * 5f, 0f, z * 5f);
                cube.AddComponent<MeshRenderer>().enabled = false;
                new GameObject("Top").transform.SetParent(cube.transform, false);
                grid.cubes[x][z] = cube.AddComponent<EndlessCube>();
            }
        }

        var v1 = new GameObject("V1");
        v1.transform.position = new Vector3(20f, 0f, 30f);
        v1.AddComponent<NewMovement>();
        v1.AddComponent<Punch>();
        v1.AddComponent<HookArm>();
        GunControl guns = v1.AddComponent<GunControl>();
        for (int slot = 1; slot <= 5; slot++) guns.slots.Add(new List<GameObject> { new GameObject("Weapon " + slot) });

        new GameObject("HUD").AddComponent<HudMessageReceiver>();
        var hole = new GameObject("BlackHole");
        hole.AddComponent<BlackHoleProjectile>();
        hole.SetActive(false);
        return grid;
    }

    /// <summary>As the game: a wave's enemies, at random places over the arena.</summary>
    public static List<EnemyIdentifier> SpawnEnemies(EndlessGrid grid, float health)
    {
        var enemies = new List<EnemyIdentifier>();
        foreach (int kind in EnemyKinds)
        {
            var enemy = new GameObject("Enemy " + kind);
            enemy.transform.position = new Vector3(Random.Range(0f, 75f), 2f, Random.Range(0f, 75f));
            enemy.AddComponent<MeshRenderer>();
            enemy.AddComponent<Rigidbody>().isKinematic = true;
            EnemyIdentifier eid = enemy.AddComponent<EnemyIdentifier>();
            eid.enemyType = (EnemyType)kind;
            eid.health = health;
            enemies.Add(eid);
        }
        grid.enemyAmount = enemies.Count;
        return enemies;
    }

    public static void Frame() => EngineLoop.Step(FrameTime);

    /// <summary>A shot of the gun in hand at the enemy; returns the damage it did, 1 being the gun's own.</summary>
    public static float Shoot(EnemyIdentifier enemy)
    {
        GunControl guns = GunControl.Instance;
        float before = enemy.health;
        enemy.DeliverDamage(enemy.gameObject, Vector3.zero, enemy.transform.position, 1f, guns.slots[guns.currentSlotIndex - 1][0]);
        return before - enemy.health;
    }
}
