namespace CyberGrindRoulette
{
    /// <summary>
    /// The twelve cards of the deck, valued 1 to 12 as RefillDeck casts them.
    /// </summary>
    public enum WaveModifier
    {
        ZeroGravity = 1,
        FloorIsLava,
        PriorityTarget,
        AirSuperiority,
        Bloodlust,
        SniperDuel,
        RicochetArena,
        ParryHunt,
        BlackHole,
        GlassCannon,
        ArenaDecay,
        WeaponEmbargo
    }
}
