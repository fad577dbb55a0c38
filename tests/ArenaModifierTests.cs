/*
 * Checks each arena-changing wave modifier. Each test starts from Game.ArenaWith with that
 * modifier, steps frames with Game.Frames, and asserts on V1, the spawned enemies, the grid cubes
 * and RouletteManager's static state. V1 is the shared NewMovement.Instance, so tests that set its
 * ground flag clear it again at the end.
 */
using System.Linq;
using CyberGrindRoulette;
using UnityEngine;
using Xunit;
using static CyberGrindRoulette.RouletteManager;

public class ArenaModifierTests
{
    private static NewMovement V1 => NewMovement.Instance;

    [Fact]
    public void ZeroGravity_NoCtrl_SmallEnemiesFloat_HookPullsToCentre()
    {
        EndlessGrid grid = Game.ArenaWith(WaveModifier.ZeroGravity);
        Assert.Equal(0f, Physics.gravity.y);
        // Under zero gravity V1 must be rising at 14 or more, and slide and slam requests must
        // both be refused.
        Assert.True(V1.rb.velocity.y >= 14f);

        V1.StartSlide();
        V1.StartSlam();
        Assert.False(V1.sliding || V1.slamming);

        var enemies = Host.SpawnEnemies(grid, 10f);
        Game.Frames(1);
        foreach (EnemyIdentifier enemy in enemies)
        {
            Rigidbody rb = enemy.GetComponent<Rigidbody>();
            // Exactly the enemies that are not heavy must float, meaning a non-kinematic rigidbody
            // moving upward.
            Assert.Equal(!IsHeavyEnemy(enemy.enemyType), !rb.isKinematic && rb.velocity.y > 0f);
        }

        V1.GetComponent<HookArm>().Throw();
        Vector3 toCentre = (grid.transform.position + new Vector3(37.5f, 0f, 37.5f) - V1.transform.position).normalized;
        // A dot product above 0.99 means the hook pulls V1 within about 8 degrees of the point
        // 37.5 units along x and z from the grid's origin.
        Assert.True(Vector3.Dot(V1.rb.velocity.normalized, toCentre) > 0.99f);
    }

    [Fact]
    public void FloorIsLava_TouchHurtsAndThrowsUp_AtMostTwiceASecond()
    {
        Game.ArenaWith(WaveModifier.FloorIsLava);
        V1.gc.onGround = true;
        Game.Frames(1);
        // Standing on lava takes 10 hp at once and throws V1 upward. Four frames later there is no
        // second hit, but three more frames bring hp to 80, so the next hurt comes between 6 and 8
        // frames after the first.
        Assert.Equal(90, V1.hp);
        Assert.True(V1.rb.velocity.y > 0f);
        Game.Frames(4);
        Assert.Equal(90, V1.hp);
        Game.Frames(3);
        Assert.Equal(80, V1.hp);
        V1.gc.onGround = false;
    }

    [Fact]
    public void PriorityTarget_MarkedCountdown_ThenHardDamageUntilItDies()
    {
        EndlessGrid grid = Game.ArenaWith(WaveModifier.PriorityTarget);
        Host.SpawnEnemies(grid, 100f);
        Game.Frames(1);
        Assert.True(PriorityEnemy != null && !PriorityEnemy.dead);
        Assert.Equal(1f, PriorityEnemy.GetComponent<MeshRenderer>().material.color.r);
        Assert.True(PriorityBeacon.GetComponent<HoloMarkerAnimator>() != null);

        // Within 20 frames the countdown must fall, the panel must show a whole-second figure
        // other than the start's rounded-up value, and no hard damage must have been dealt yet.
        float start = PriorityTimer;
        Game.Frames(20);
        Assert.True(PriorityTimer < start);
        Assert.Contains(" СЕК", CornerHudText.text);
        Assert.DoesNotContain($"{Mathf.CeilToInt(start)} СЕК", CornerHudText.text);
        Assert.Equal(0f, V1.antiHp);

        while (PriorityTimer > 0f) Game.Frames(1);
        Game.Frames(15);
        Assert.True(V1.antiHp > 0f);
        Assert.Contains("ВРЕМЯ ВЫШЛО", CornerHudText.text);

        // Flagging the marked enemy dead must freeze hard damage at its current value for the next
        // 20 frames.
        PriorityEnemy.dead = true;
        float hardDamage = V1.antiHp;
        Game.Frames(20);
        Assert.Equal(hardDamage, V1.antiHp);
        Assert.Contains("ЦЕЛЬ УНИЧТОЖЕНА", CornerHudText.text);
    }

    [Fact]
    public void RicochetArena_RocketsBounceThreeTimes_NotOffEnemies()
    {
        EndlessGrid grid = Game.ArenaWith(WaveModifier.RicochetArena);
        var floor = new Collision(grid.cubes[0][0].gameObject, Vector3.up);
        var rocketObj = new GameObject("Rocket");
        Grenade rocket = rocketObj.AddComponent<Grenade>();
        rocket.rocket = true;
        Rigidbody rb = rocketObj.AddComponent<Rigidbody>();
        rb.velocity = new Vector3(0f, -30f, 10f);

        // The first hit reflects a y speed of -30 to 30. A second hit in the same frame leaves it
        // at 30, so it does not count as a bounce. Two more counted bounces leave the rocket
        // alive, and the hit after them destroys it.
        rocket.OnCollisionEnter(floor);
        Assert.Equal(30f, rb.velocity.y, 3);
        rocket.OnCollisionEnter(floor);
        Assert.Equal(30f, rb.velocity.y, 3);
        for (int bounce = 2; bounce <= 3; bounce++)
        {
            Game.Frames(2);
            rocket.OnCollisionEnter(floor);
            Assert.True(rocketObj != null);
        }
        Game.Frames(2);
        rocket.OnCollisionEnter(floor);
        Assert.True(rocketObj == null);

        var shotObj = new GameObject("Projectile");
        Projectile shot = shotObj.AddComponent<Projectile>();
        shotObj.AddComponent<Rigidbody>();
        // An ordinary projectile survives a floor hit but is destroyed when it hits an enemy.
        shot.OnCollisionEnter(floor);
        Assert.True(shotObj != null);
        shot.OnCollisionEnter(new Collision(Host.SpawnEnemies(grid, 10f)[0].gameObject, Vector3.up));
        Assert.True(shotObj == null);
    }

    [Fact]
    public void BlackHole_ChasesV1AtTwiceItsSpeed()
    {
        Game.ArenaWith(WaveModifier.BlackHole);
        BlackHoleProjectile hole = ActiveBlackHole.GetComponent<BlackHoleProjectile>();
        Assert.True(ActiveBlackHole.activeSelf);
        // The hole's speed is twice the cached prefab's, and after 10 frames it must be exactly
        // one speed's worth closer to a still V1, to two decimals.
        Assert.Equal(2f * CachedBlackHolePrefab.GetComponent<BlackHoleProjectile>().speed, hole.speed);

        float before = Vector3.Distance(hole.transform.position, V1.transform.position);
        Game.Frames(10);
        Assert.Equal(before - hole.speed, Vector3.Distance(hole.transform.position, V1.transform.position), 2);
    }

    [Fact]
    public void ArenaDecay_CellsFallAsEnemiesDie_KillV1_RestoredNextWave()
    {
        // Seeding fixes which cells the decay picks, so the outcome is the same on every run.
        Random.InitState(1);
        EndlessGrid grid = Game.ArenaWith(WaveModifier.ArenaDecay);
        V1.transform.position = grid.cubes[0][0].transform.position;
        var enemies = Host.SpawnEnemies(grid, 10f);
        Game.Frames(4);
        // No cell falls while all the enemies live; after all but one are flagged dead, the first
        // cell in DecayOrder must be at y -40 with V1 still alive.
        Assert.Empty(CollapsedCubeIds);

        foreach (EnemyIdentifier enemy in enemies.Skip(1)) enemy.dead = true;
        Game.Frames(20);
        Assert.NotEmpty(CollapsedCubeIds);
        Vector2Int first = DecayOrder[0];
        Transform fallen = grid.cubes[first.x][first.y].transform;
        Assert.Equal(-40f, fallen.position.y, 3);
        Assert.False(V1.dead);

        // Moving V1 over the fallen cell must kill it within one frame, and NextWave must put the
        // cell back at y 0.
        V1.transform.position = new Vector3(fallen.position.x, 0f, fallen.position.z);
        Game.Frames(1);
        Assert.True(V1.dead);

        grid.NextWave();
        Assert.Equal(0f, fallen.position.y);
    }
}
