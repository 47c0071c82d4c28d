namespace Brimstone
{
    /// <summary>
    /// Types of projectile graphics to spawn and what their damaging capabilities will be
    /// </summary>
    public enum ProjectileType
    {
        /// <summary>
        /// Selects the projectile graphic and the kind of damage it deals.
        /// </summary>
        CreatureMagical,
        CreaturePhysical,
        Player
    }
}
