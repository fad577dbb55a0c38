/*
 * Checks the modifiers that scale damage. Outgoing damage is read from the multiplier that
 * Host.Shoot returns, and incoming damage from V1's hp and hard damage. EnemyAt spawns an enemy
 * and moves it to a chosen distance from V1 for the modifiers that depend on range.
 */
using CyberGrindRoulette;
using UnityEngine;
using Xunit;
using static CyberGrindRoulette.RouletteManager;

public class DamageModifierTests
{
    private static NewMovement V1 => NewMovement.Instance;

    private static EnemyIdentifier EnemyAt(EndlessGrid grid, float distance)
    {
        EnemyIdentifier enemy = Host.SpawnEnemies(grid, 100f)[0];
        // Only x is offset, so the distance to V1 equals the given number.
        enemy.transform.position = V1.transform.position + new Vector3(distance, 0f, 0f);
        return enemy;
    }

    [Fact]
    public void AirSuperiority_MoreDamageAirborne_LessOnGround()
    {
        EnemyIdentifier enemy = EnemyAt(Game.ArenaWith(WaveModifier.AirSuperiority), 15f);
        V1.gc.onGround = false;
        // Airborne shots must deal x1.35 and grounded ones x0.8; the ground flag is cleared again
        // for later tests.
        Assert.Equal(1.35f, Host.Shoot(enemy), 3);
        V1.gc.onGround = true;
        Assert.Equal(0.8f, Host.Shoot(enemy), 3);
        V1.gc.onGround = false;
    }

    [Fact]
    public void SniperDuel_DoubleFar_HalfNear_PlainBetween()
    {
        EndlessGrid grid = Game.ArenaWith(WaveModifier.SniperDuel);
        // At 25 units a shot must deal x2, at 16 plain damage and at 5 units half.
        Assert.Equal(2f, Host.Shoot(EnemyAt(grid, 25f)), 3);
        Assert.Equal(1f, Host.Shoot(EnemyAt(grid, 16f)), 3);
        Assert.Equal(0.5f, Host.Shoot(EnemyAt(grid, 5f)), 3);
    }

    [Fact]
    public void GlassCannon_DoublesDamageBothWays_WithoutHardDamage()
    {
        EnemyIdentifier enemy = EnemyAt(Game.ArenaWith(WaveModifier.GlassCannon), 15f);
        Assert.Equal(2f, Host.Shoot(enemy), 3);
        V1.GetHurt(10, true, 1f, false, false, 0.35f, false);
        // Taking 10 damage must drop hp from 100 to 80 with no hard damage, so incoming damage is
        // doubled too.
        Assert.Equal(80, V1.hp);
        Assert.Equal(0f, V1.antiHp);
    }

    [Fact]
    public void Bloodlust_NoHardDamage_MoreHealing_DrainEachSecond()
    {
        Game.ArenaWith(WaveModifier.Bloodlust);
        V1.GetHurt(50, true, 1f, false, false, 0.35f, false);
        Assert.Equal(0f, V1.antiHp);
        V1.GetHealth(10, false);
        // After a 50 hit, healing 10 gives 65 rather than 60, so healing is scaled by 1.5; 15
        // frames later a drain has taken 6 more.
        Assert.Equal(65, V1.hp);
        Game.Frames(15);
        Assert.Equal(59, V1.hp);
    }

    [Fact]
    public void ParryHunt_WeakerGuns_ParryShockwaveHitsNearEnemiesOncePerSecond()
    {
        EndlessGrid grid = Game.ArenaWith(WaveModifier.ParryHunt);
        EnemyIdentifier near = EnemyAt(grid, 10f), far = EnemyAt(grid, 20f);
        Punch punch = V1.GetComponent<Punch>();

        // The enemy 10 units away is hit and the one at 20 is not. A second parry at once does
        // nothing, but one after 11 frames hits again. Gun shots then deal x0.6.
        punch.Parry();
        Assert.True(near.health < 100f);
        Assert.Equal(100f, far.health);
        float afterFirst = near.health;
        punch.Parry();
        Assert.Equal(afterFirst, near.health);
        Game.Frames(11);
        punch.Parry();
        Assert.True(near.health < afterFirst);

        Assert.Equal(0.6f, Host.Shoot(far), 3);
    }

    [Fact]
    public void WeaponEmbargo_BlocksOneSlot_OtherGunsStronger()
    {
        EnemyIdentifier enemy = EnemyAt(Game.ArenaWith(WaveModifier.WeaponEmbargo), 15f);
        GunControl guns = GunControl.Instance;
        guns.SwitchWeapon(BlockedWeaponSlot, null, false, false, false);
        Assert.NotEqual(BlockedWeaponSlot, guns.currentSlotIndex);
        // The next slot wraps as in the example: if slot 5 is blocked, 5 % 5 + 1 gives slot 1.
        int other = BlockedWeaponSlot % 5 + 1;
        guns.SwitchWeapon(other, null, false, false, false);
        Assert.Equal(other, guns.currentSlotIndex);
        Assert.Equal(1.25f, Host.Shoot(enemy), 3);
    }

    [Fact]
    public void TwoModifiers_Multiply()
    {
        EndlessGrid grid = Game.NewArena();
        // Waves are advanced until GlassCannon is rolled together with WeaponEmbargo or ParryHunt,
        // giving 2 × 1.25 = 2.5 or 2 × 0.6 = 1.2.
        for (int wave = 0; wave < 3000 && !(HasModifier(WaveModifier.GlassCannon) && (HasModifier(WaveModifier.WeaponEmbargo) || HasModifier(WaveModifier.ParryHunt))); wave++)
        {
            grid.NextWave();
        }
        float expected = HasModifier(WaveModifier.WeaponEmbargo) ? 2f * 1.25f : 2f * 0.6f;
        Assert.Equal(expected, Host.Shoot(EnemyAt(grid, 15f)), 3);
    }
}
